using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace AutoUpdater;

/// <summary>
/// The window that tells of a new version; "-test" opens it as the main window.
/// </summary>
public partial class WindowNewVersion : Window
{
    public WindowNewVersion()
    {
        InitializeComponent();
    }

    private void OnClose(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
