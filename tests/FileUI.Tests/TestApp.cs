using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Headless;
using Semi.Avalonia;

[assembly: AvaloniaTestApplication(typeof(FileUI.Tests.TestApp))]

namespace FileUI.Tests;

public class TestApp : Application
{
    public override void Initialize() => Styles.Add(new SemiTheme());

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<TestApp>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    /// <summary>The program's settings go to a folder of this run, not the user's.</summary>
    [ModuleInitializer]
    internal static void UseTemporarySettingsFolder() =>
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory("FileUITests").FullName);
}
