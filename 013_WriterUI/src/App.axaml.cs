using System.Text.Json;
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
            LoadUrlSettings();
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

    /// <summary>
    /// Read once at the start: Writer.UI.appsettings.json beside the program may set the web
    /// addresses of ConstDefine and ConstDefineChecker, one object for each class, by property
    /// name. Without the file the built-in addresses stay.
    /// </summary>
    public static void LoadUrlSettings()
    {
        Dictionary<string, Dictionary<string, string>> settings;
        try
        {
            settings = JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(CheckJson.LoadConfigFile(false, "Writer.UI"));
        }
        catch (Exception)
        {
            return;
        }
        foreach (var type in new[] { typeof(ConstDefine), typeof(ConstDefineChecker) })
        {
            if (settings?.TryGetValue(type.Name, out var values) != true)
            {
                continue;
            }
            foreach (var (key, value) in values)
            {
                var property = type.GetProperty(key);
                if (property?.CanWrite == true)
                {
                    property.SetValue(null, value);
                }
            }
        }
    }
}
