using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using AutoUpdater;
using NetSparkleUpdater.Enums;

[assembly: AvaloniaTestApplication(typeof(AutoUpdater.Tests.TestAppBuilder))]
// The tests share one UI thread and wait on it by running its jobs: one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace AutoUpdater.Tests;

public class TestAppBuilder
{
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}

/// <summary>
/// Runs the updater's jobs against the local feed server (stubs/LocalServer) on a free port of
/// 127.0.0.1. Its feed offers 2.0.0 for "pelvator" and 1.0.0 for "renrirex"; the reference assembly
/// AutoUpdater.dll is 1.0.0.0.
/// </summary>
public class AutoUpdaterTests
{
    private static readonly Task<string> Server = StartServer();
    private static readonly List<Window> Opened = new();

    static AutoUpdaterTests()
    {
        // DoUpdate loads its icon from the entry assembly, which is AutoUpdater when it runs.
        Assembly.SetEntryAssembly(typeof(App).Assembly);
        Window.WindowOpenedEvent.AddClassHandler(typeof(Window), (sender, _) => Opened.Add((Window)sender));
    }

    private static async Task<string> StartServer()
    {
        var server = LocalServer.LocalServer.Build(["--urls", "http://127.0.0.1:0"]);
        await server.StartAsync();
        return server.Urls.First();
    }

    private static ClassicDesktopStyleApplicationLifetime Start(params string[] args)
    {
        var lifetime = new ClassicDesktopStyleApplicationLifetime { Args = args };
        // A new App each time: the lifetime can be set only before an application is initialized.
        new App { ApplicationLifetime = lifetime }.OnFrameworkInitializationCompleted();
        return lifetime;
    }

    /// <summary>The text of the first window opened after <paramref name="before"/> windows.</summary>
    private static async Task<string> WaitForWindowText(int before)
    {
        for (var i = 0; i < 100 && Opened.Count == before; i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(100);
        }
        var window = Assert.Single(Opened.Skip(before));
        return string.Join("\n", window.GetLogicalDescendants().OfType<TextBlock>().Select(t => t.Text));
    }

    private static async Task WaitForCheck(string check)
    {
        for (var i = 0; i < 100 && !LocalServer.LocalServer.UpdateChecks.Contains(check); i++)
        {
            await Task.Delay(100);
        }
        Assert.Contains(check, LocalServer.LocalServer.UpdateChecks);
    }

    [AvaloniaFact]
    public void TestOptionOpensWindowNewVersion()
    {
        var lifetime = Start("-TEST");

        Assert.IsType<WindowNewVersion>(lifetime.MainWindow);
    }

    [AvaloniaFact]
    public async Task ShowUiCheckReportsInstalledVersionAndShowsNewerOne()
    {
        var url = await Server;
        var before = Opened.Count;
        // Spelled as File's main window passes them; options match case-insensitively.
        Start("-showui", "-ReferenceAssembly", "AutoUpdater.dll",
            "-UrlAppCast", $"{url}/m/update/pelvator/appcast.xml",
            "-UrlCheckUpdate", $"{url}/m/update/check/?product=showui");

        Assert.Contains("Version 2.0.0 is available. You have version 1.0.0.0.", await WaitForWindowText(before));
        await WaitForCheck("showui 1.0.0.0");
    }

    [AvaloniaFact]
    public async Task ValueOptionGivenLastIsIgnored()
    {
        var url = await Server;
        var before = Opened.Count;
        Start("-showui", "-urlAppCast", $"{url}/m/update/renrirex/appcast.xml", "-urlCheckUpdate");

        Assert.Contains("You have the latest version (1.0.0.0).", await WaitForWindowText(before));
    }

    [AvaloniaFact]
    public async Task FeedVersionIsComparedWithReferenceAssembly()
    {
        var url = await Server;
        async Task<UpdateStatus> Check(string product)
        {
            var update = new DoUpdate { ReferenceAssembly = "AutoUpdater.dll", UrlAppCast = $"{url}/m/update/{product}/appcast.xml" };
            update.Init();
            return (await update._sparkle!.CheckForUpdatesNoCheckingUI()).Status;
        }

        Assert.Equal(UpdateStatus.UpdateAvailable, await Check("pelvator"));
        Assert.Equal(UpdateStatus.UpdateNotAvailable, await Check("renrirex"));
        Assert.Equal(UpdateStatus.CouldNotDetermine, await Check("missing"));
    }

    [AvaloniaFact]
    public async Task SilentCheckShowsAvailableUpdate()
    {
        var url = await Server;
        var before = Opened.Count;
        var update = new DoUpdate
        {
            ReferenceAssembly = "AutoUpdater.dll",
            UrlAppCast = $"{url}/m/update/pelvator/appcast.xml",
            UrlCheckUpdate = $"{url}/m/update/check/?product=silent"
        };
        update.Init();

        // With an update available the silent check returns instead of ending the process.
        await update.UpdateAsync(false);

        Assert.Contains("PelvaTor 2.0.0", await WaitForWindowText(before));
        await WaitForCheck("silent 1.0.0.0");
    }
}
