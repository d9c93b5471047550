/*
 * Starts the desktop app, returning early without starting it if CanRunNext, given the arguments,
 * a mutex name and the pipe name, returns false; otherwise it hooks exception logging and runs
 * Avalonia.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using File.UI;
using Libs.UI;
using Utils;

namespace File;

class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        if (!Libs.UI.App.CanRunNext(args, "FileAppUniqueMutex", File.UI.App.PipeName))
        {
            return;
        }
        // Both handlers are attached before the app starts, so failures during startup are logged
        // too.
        AppDomain.CurrentDomain.UnhandledException += HandleUnhandledException;
        TaskScheduler.UnobservedTaskException += HandleUnobservedTaskException;
        BuildAvaloniaApp()
            .StartWithClassicDesktopLifetime(args);
    }

    // Avalonia configuration, don't remove; also used by visual designer.
    public static AppBuilder BuildAvaloniaApp() => 
        Libs.UI.App.BuildAvaloniaApp<File.UI.App>();

    static void HandleUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        // ExceptionObject is typed as object, so anything that is not an Exception goes unlogged.
        if (e.ExceptionObject is Exception error)
        {
            Logger.Error(error);
        }
    }

    static void HandleUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
    {
        Logger.Error(e.Exception);
        e.SetObserved();
    }
}
