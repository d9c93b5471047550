/*
 * Avalonia user control that creates its own view model and binds to it.
 */
using Avalonia.Controls;

namespace Libs.UI.Hotkey;

public partial class HotkeySettingsView : UserControl {
	public HotkeySettingsViewModel Model { get; set; } = new();

	public HotkeySettingsView() {
		// The data context is set before the markup loads, so bindings find the model immediately.
		DataContext = Model;
		InitializeComponent();
	}
}
