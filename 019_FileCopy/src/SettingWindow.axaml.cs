/*
 * Code-behind for the settings window, whose constructor only builds it from its markup.
 */
using Avalonia.Controls;
using Avalonia.Platform;

namespace File.Copy
{
    public partial class SettingWindow : Window
    {
        public SettingWindow()
        {
            // Loads the markup's welcome text and centred startup position; skipping it leaves the
            // window empty.
            InitializeComponent();
        }
    }
}
