using Avalonia;

namespace Writer.UI;

class Program
{
    /// <summary>
    /// A second start with file arguments hands them to the running Writer and ends.
    /// </summary>
    [STAThread]
    public static void Main(string[] args)
    {
        if (!Libs.UI.App.CanRunNext(args, "WriterAppUniqueMutex", WriterApp.PipeName))
        {
            return;
        }
        BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
    }

    public static AppBuilder BuildAvaloniaApp() => Libs.UI.App.BuildAvaloniaApp<WriterApp>();
}
