using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Headless;
using Avalonia.Threading;

[assembly: AvaloniaTestApplication(typeof(Explorer.Tests.TestApp))]
// The tests share one UI thread and wait on it by running its jobs: one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
// One application for all tests: the loads that a test leaves running post to its UI thread, which
// a new application per test would hand to whichever thread asks for it first.
[assembly: AvaloniaTestIsolation(AvaloniaTestIsolationLevel.PerAssembly)]

namespace Explorer.Tests;

public class TestApp : Application
{
    public override void Initialize()
    {
        Styles.Add(new Semi.Avalonia.SemiTheme());
        Styles.Add(new Semi.Avalonia.DataGrid.DataGridSemiTheme());
    }

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<TestApp>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    /// <summary>
    /// Settings and favorites are written under a folder of the test run, not the user's.
    /// </summary>
    [ModuleInitializer]
    internal static void UseTempConfig() =>
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory("explorer-config").FullName);

    /// <summary>
    /// Runs the UI jobs until the condition holds (loads run on the thread pool and post back).
    /// </summary>
    public static bool WaitFor(Func<bool> condition, int timeoutMs = 30000)
    {
        var end = DateTime.Now.AddMilliseconds(timeoutMs);
        while (DateTime.Now < end)
        {
            Dispatcher.UIThread.RunJobs();
            if (condition()) return true;
            Thread.Sleep(20);
        }
        return condition();
    }

    /// <summary>
    /// A folder made for one test: the given entries, folders ending in "/".
    /// </summary>
    public static string MakeFolder(params string[] entries)
    {
        // Under the test's own folder: the tree expands and watches every parent of the folder
        // shown, and the system's temp folder changes all the time.
        var root = Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "folders", Guid.NewGuid().ToString("N")[..8])).FullName;
        foreach (var entry in entries)
        {
            var path = Path.Combine(root, entry);
            if (entry.EndsWith('/')) Directory.CreateDirectory(path);
            else
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                System.IO.File.WriteAllText(path, new string('x', entry.Length));
            }
        }
        return root;
    }
}
