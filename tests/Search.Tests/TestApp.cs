using Avalonia;
using Avalonia.Headless;
using Semi.Avalonia;

[assembly: AvaloniaTestApplication(typeof(Search.Tests.TestApp))]
// The tests share one UI thread and wait on it by running its jobs: one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
// One application for all tests: the loads that a test leaves running post to its UI thread, which
// a new application per test would hand to whichever thread asks for it first.
[assembly: AvaloniaTestIsolation(AvaloniaTestIsolationLevel.PerAssembly)]

namespace Search.Tests;

public class TestApp : Application
{
    public override void Initialize()
    {
        Styles.Add(new SemiTheme());
        // The explorer makes its default icons on the UI thread with its first item, as its panes
        // do before any search; made first on a search's worker thread, that waits on itself.
        _ = new File.Explorer.FolderItem(Path.GetTempPath());
    }

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<TestApp>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}
