/*
 * Starts the desktop app by loading its XAML markup and building the viewer window. When
 * command-line arguments are given, the first one is shown in that window, which then becomes the
 * main window.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;

namespace ImageViewer;

public class App : Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var wmImageViewer=new WindowImageViewer();

            if (desktop.Args is { Length: > 0 } args)
                wmImageViewer.ShowImage(args[0]);

            desktop.MainWindow = wmImageViewer;
        }

        base.OnFrameworkInitializationCompleted();
    }
}
