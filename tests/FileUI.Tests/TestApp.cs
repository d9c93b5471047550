using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Headless;
using Semi.Avalonia;

[assembly: AvaloniaTestApplication(typeof(FileUI.Tests.TestApp))]
// The tests share one UI thread and wait on it by running its jobs: one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
// One application for all tests: the loads that a test leaves running post to its UI thread, which
// a new application per test would hand to whichever thread asks for it first.
[assembly: AvaloniaTestIsolation(AvaloniaTestIsolationLevel.PerAssembly)]

namespace FileUI.Tests;

public class TestApp : Application
{
    public override void Initialize() => Styles.Add(new SemiTheme());

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<TestApp>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    /// <summary>
    /// The folders the tests open, and the program's settings, lie beside the tests: the explorer
    /// reloads a folder whenever an entry is added to it, and the system's temporary folder changes
    /// all the time.
    /// </summary>
    public static string Root { get; } = Path.Combine(AppContext.BaseDirectory, "TestFolders", Guid.NewGuid().ToString("N"));

    [ModuleInitializer]
    internal static void UseSettingsFolderOfThisRun() =>
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(Root, "config")).FullName);
}
