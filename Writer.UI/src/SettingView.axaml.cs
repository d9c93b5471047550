/*
 * Settings panel that binds to the shared WriterConfig instance and lets a button reset that
 * instance's text control settings.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Writer.UI.Properties;

namespace Writer.UI;

public partial class SettingView : UserControl
{
    public SettingView()
    {
        // Assigned before the markup loads, so its bindings resolve against the shared
        // configuration.
        DataContext = WriterConfig.Instance;
        InitializeComponent();
    }

    private void ResetEditor_Click(object sender, RoutedEventArgs e)
    {
        WriterConfig.Instance.TextControlConfig.Reset();
    }
}
