/*
 * Avalonia window whose constructor only calls InitializeComponent to build its markup-defined
 * content.
 */
using Avalonia.Controls;
using Libs.UI.Properties;

namespace Libs.UI.Hotkey;

/// <summary>
///     快捷键设置窗口
/// </summary>
public partial class HotkeySettingsWindow : Window
{
    public HotkeySettingsWindow()
    {
        InitializeComponent();
    }
}
