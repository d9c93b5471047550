/*
 * Starts the desktop app through the shared builder in Libs.UI. When at least one argument is
 * given, the first becomes the file of a VideoLib player window set as main window. With no
 * arguments, no main window is set.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;

namespace VideoPlayer;

/// <summary>
/// The video player program: "VideoPlayer.exe file" opens the file in VideoLib's WindowPlayer.
/// </summary>
public class App : Application
{
    public override void Initialize()
    {
        Styles.Add(new Semi.Avalonia.SemiTheme());
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime { Args: [var path, ..] } desktop)
        {
            desktop.MainWindow = new VideoLib.WindowPlayer(path);
        }
        base.OnFrameworkInitializationCompleted();
    }
}

public static class Program
{
    [STAThread]
    public static int Main(string[] args) =>
        Libs.UI.App.BuildAvaloniaApp<App>().StartWithClassicDesktopLifetime(args);
}
