using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using File.Base;
using File.Model;

namespace File.UI;

/// <summary>
/// The file manager's application: it opens the main window with the program's arguments and takes
/// the arguments of later starts over the pipe.
/// </summary>
public partial class App : Application
{
    public static string PipeName { get; } = "FileAppPipe";

    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // File.UI.appsettings.json beside the program may set the update addresses.
            CheckLib.CheckJson.LoadStaticSettings("File.UI", typeof(SettingDefine));
            var mainWindow = new MainWindow();
            desktop.MainWindow = mainWindow;
            mainWindow.HandleArgs(desktop.Args);
            Libs.UI.App.StartPipeServer(PipeName, args =>
            {
                mainWindow.HandleArgs(args);
                mainWindow.Activate();
            });
            desktop.Exit += (_, _) =>
            {
                Libs.UI.App.StopPipeServer();
                ThumbnailManager.Instance.Close();
                Setting.Instance.Save();
            };
        }

        base.OnFrameworkInitializationCompleted();
    }
}
