using Avalonia;
using Avalonia.Headless;
using Avalonia.Themes.Fluent;

[assembly: AvaloniaTestApplication(typeof(Classify.Tests.TestApp))]
// The tests share one UI thread and wait on it by running its jobs: one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Classify.Tests;

public class TestApp : Application
{
    public override void Initialize()
    {
        Styles.Add(new FluentTheme());
        Resources["FileProcessStatusIconConverter"] = new File.Classify.Converters.FileProcessStatusIconConverter();
        Resources["FileProcessStatusConverter"] = new File.Classify.Converters.FileProcessStatusConverter();
    }

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<TestApp>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}
