// Stand-in for the NetSparkleUpdater Avalonia UI package, which is not served here: one plain
// window that shows what the check found (the newest update with its version and notes, no
// update, or why the feed could not be read), with the application's icon.
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using NetSparkleUpdater.Enums;

namespace NetSparkleUpdater.UI.Avalonia;

public class UIFactory
{
    private readonly WindowIcon _applicationIcon;

    /// <summary>
    /// The two texts shape release notes shown as HTML; this plain window shows the notes as text,
    /// so they are left aside.
    /// </summary>
    public UIFactory(WindowIcon applicationIcon, string releaseNotesHeader = "", string releaseNotesTemplate = "")
    {
        _applicationIcon = applicationIcon;
    }

    internal Window ShowResult(UpdateInfo info, string installedVersion)
    {
        var newest = info.Updates.FirstOrDefault();
        var message = info.Status switch
        {
            UpdateStatus.UpdateAvailable => $"Version {newest!.Version} is available. You have version {installedVersion}.",
            UpdateStatus.UpdateNotAvailable => $"You have the latest version ({installedVersion}).",
            _ => $"Could not check for updates: {info.Error}",
        };
        var close = new Button { Content = "Close", HorizontalAlignment = HorizontalAlignment.Right };
        var panel = new StackPanel { Margin = new(16), Spacing = 10 };
        panel.Children.Add(new TextBlock { Text = message, FontWeight = FontWeight.SemiBold, TextWrapping = TextWrapping.Wrap });
        if (newest != null)
        {
            panel.Children.Add(new TextBlock { Text = newest.Title, TextWrapping = TextWrapping.Wrap });
            panel.Children.Add(new ScrollViewer
            {
                MaxHeight = 240,
                Content = new TextBlock { Text = newest.ReleaseNotes, TextWrapping = TextWrapping.Wrap }
            });
        }
        panel.Children.Add(close);
        var window = new Window
        {
            Title = "Software Update",
            Icon = _applicationIcon,
            Width = 460,
            SizeToContent = SizeToContent.Height,
            WindowStartupLocation = WindowStartupLocation.CenterScreen,
            Content = panel,
        };
        close.Click += (_, _) => window.Close();
        window.Show();
        return window;
    }
}
