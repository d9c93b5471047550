// Stand-in for Ursa's MessageBox (the Ursa library is not served here): a modal dialog with the
// message, an icon mark and the buttons asked for; ShowAsync returns the button pressed.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Metadata;

[assembly: XmlnsDefinition("https://irihi.tech/ursa", "Ursa.Controls")]
[assembly: XmlnsDefinition("https://irihi.tech/ursa/behaviors", "Ursa.Controls")]

namespace Ursa.Controls;

public enum MessageBoxIcon { None, Information, Success, Warning, Error, Question }

public enum MessageBoxButton { OK, OKCancel, YesNo, YesNoCancel }

public enum MessageBoxResult { None, OK, Cancel, Yes, No }

public static class MessageBox
{
    public static Task<MessageBoxResult> ShowAsync(string message, string? title = null,
        MessageBoxIcon icon = MessageBoxIcon.None, MessageBoxButton button = MessageBoxButton.OK)
    {
        var results = button switch
        {
            MessageBoxButton.OKCancel => new[] { MessageBoxResult.OK, MessageBoxResult.Cancel },
            MessageBoxButton.YesNo => new[] { MessageBoxResult.Yes, MessageBoxResult.No },
            MessageBoxButton.YesNoCancel => new[] { MessageBoxResult.Yes, MessageBoxResult.No, MessageBoxResult.Cancel },
            _ => new[] { MessageBoxResult.OK },
        };
        // Closing the box without a button counts as Cancel where Cancel is offered.
        var result = results.Contains(MessageBoxResult.Cancel) ? MessageBoxResult.Cancel : MessageBoxResult.None;
        var dialog = new Window
        {
            Title = title ?? "",
            SizeToContent = SizeToContent.WidthAndHeight,
            MinWidth = 300,
            MaxWidth = 600,
            CanResize = false,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
        };
        var buttons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right };
        foreach (var r in results)
        {
            var b = new Button { Content = r.ToString(), MinWidth = 80, IsDefault = r is MessageBoxResult.OK or MessageBoxResult.Yes, IsCancel = r == MessageBoxResult.Cancel };
            b.Click += (_, _) => { result = r; dialog.Close(); };
            buttons.Children.Add(b);
        }
        var mark = icon switch
        {
            MessageBoxIcon.Information => "i", MessageBoxIcon.Success => "✓", MessageBoxIcon.Warning => "!",
            MessageBoxIcon.Error => "✕", MessageBoxIcon.Question => "?", _ => "",
        };
        var text = new DockPanel { LastChildFill = true };
        text.Children.Add(new TextBlock { Text = mark, FontSize = 24, FontWeight = FontWeight.Bold, Margin = new Thickness(0, 0, 16, 0), IsVisible = mark != "", [DockPanel.DockProperty] = Dock.Left });
        text.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center });
        var content = new DockPanel { Margin = new Thickness(20) };
        buttons.Margin = new Thickness(0, 20, 0, 0);
        DockPanel.SetDock(buttons, Dock.Bottom);
        content.Children.Add(buttons);
        content.Children.Add(text);
        dialog.Content = content;

        var done = new TaskCompletionSource<MessageBoxResult>();
        dialog.Closed += (_, _) => done.TrySetResult(result);
        var lifetime = Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
        var owner = lifetime?.Windows.FirstOrDefault(w => w.IsActive) ?? lifetime?.MainWindow;
        if (owner is { IsVisible: true })
            dialog.ShowDialog(owner);
        else
            dialog.Show();
        return done.Task;
    }
}
