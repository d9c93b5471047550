/*
 * Avalonia window whose constructor builds the controls declared in its markup through
 * InitializeComponent.
 */
using Avalonia.Controls;

namespace Writer.UI;

public partial class SettingWindow : Window
{
    public SettingWindow()
    {
        InitializeComponent();
    }
}
