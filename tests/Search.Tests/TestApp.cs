using Avalonia;
using Avalonia.Headless;
using Semi.Avalonia;

[assembly: AvaloniaTestApplication(typeof(Search.Tests.TestApp))]

namespace Search.Tests;

public class TestApp : Application
{
    public override void Initialize() => Styles.Add(new SemiTheme());

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<TestApp>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}
