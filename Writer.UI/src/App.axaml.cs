using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using CheckLib;

namespace Writer.UI;

/// <summary>
/// The Writer's application: it opens the main window with the program's arguments and takes the
/// arguments of later starts over the pipe.
/// </summary>
public partial class WriterApp : Application
{
    public const string PipeName = "WriterAppPipe";

    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // Writer.UI.appsettings.json beside the program may set the web addresses.
            CheckJson.LoadStaticSettings("Writer.UI", typeof(ConstDefine), typeof(ConstDefineChecker));
            var mainWindow = new MainWindow();
            desktop.MainWindow = mainWindow;
            mainWindow.Args = desktop.Args;
            Libs.UI.App.StartPipeServer(PipeName, args =>
            {
                mainWindow.HandleArgs(args, false);
                mainWindow.Activate();
            });
            desktop.Exit += (s, e) => Libs.UI.App.StopPipeServer();
        }
        base.OnFrameworkInitializationCompleted();
    }
}
