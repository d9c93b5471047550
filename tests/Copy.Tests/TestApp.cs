using Avalonia;
using Avalonia.Headless;
using Avalonia.Themes.Fluent;

[assembly: AvaloniaTestApplication(typeof(Copy.Tests.TestApp))]
// The tests share one UI thread and wait on it by running its jobs: one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
// One application for all tests: the loads that a test leaves running post to its UI thread, which
// a new application per test would hand to whichever thread asks for it first.
[assembly: AvaloniaTestIsolation(AvaloniaTestIsolationLevel.PerAssembly)]

namespace Copy.Tests;

public class TestApp : Application
{
    public override void Initialize()
    {
        Styles.Add(new FluentTheme());
        Styles.Add(new Semi.Avalonia.SemiTheme());
    }

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<TestApp>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}
