using Avalonia;
using Avalonia.Headless;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Themes.Fluent;

[assembly: AvaloniaTestApplication(typeof(Writer.Tests.TestApp))]

namespace Writer.Tests;

public class TestApp : Application
{
    public override void Initialize()
    {
        // Settings and sign-in state go to a folder of the test run, not the user's.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "WriterTests", "config-" + Guid.NewGuid().ToString("N")));
        Styles.Add(new FluentTheme());
        Styles.Add(new StyleInclude(new Uri("avares://Writer.Tests/")) { Source = new Uri("avares://AvaloniaEdit/Themes/Fluent/AvaloniaEdit.xaml") });
    }

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<TestApp>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}
