using Avalonia;
using Avalonia.Headless;

[assembly: AvaloniaTestApplication(typeof(Rename.Tests.TestApp))]
// The tests share one UI thread and wait on it by running its jobs: one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Rename.Tests;

// The rename views take their button and card themes from Semi, as the program's App gives them.
public class TestApp : Application
{
    public override void Initialize() => Styles.Add(new Semi.Avalonia.SemiTheme());

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<TestApp>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}
