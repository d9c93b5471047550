/*
 * Code-behind for the rename-settings window, which edits the saved RenameSetting that conflicts
 * are renamed with.
 */
using Avalonia.Controls;
using Avalonia.Platform;
using File.Model;

namespace File.Copy
{
    public partial class SettingWindow : Window
    {
        public SettingWindow()
        {
            // The rename types' names come from this assembly's resources.
            Libs.UI.EnumToLocalizedStringConverter.ResourceManager = File.Copy.Properties.Resource.ResourceManager;
            DataContext = Setting.Instance.RenameSetting;
            // Loads the markup's choices and centred startup position; skipping it leaves the
            // window empty.
            InitializeComponent();
        }

        private void OK_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            Setting.Instance.Save();
            Close();
        }
    }
}
