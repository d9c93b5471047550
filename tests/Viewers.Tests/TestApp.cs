using Avalonia;
using Avalonia.Headless;
using Avalonia.Themes.Fluent;

[assembly: AvaloniaTestApplication(typeof(Viewers.Tests.TestApp))]

namespace Viewers.Tests;

public class TestApp : Application
{
    public override void Initialize() => Styles.Add(new FluentTheme());

    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<TestApp>()
        .UseSkia()
        .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });
}

/// <summary>
/// A fresh folder under the temp folder for one test's files.
/// </summary>
public sealed class TempFolder : IDisposable
{
    public string Path { get; } = System.IO.Directory.CreateDirectory(
        System.IO.Path.Combine(System.IO.Path.GetTempPath(), "viewers-" + Guid.NewGuid().ToString("N"))).FullName;

    public string File(string name) => System.IO.Path.Combine(Path, name);

    /// <summary>
    /// Writes a width x height picture in the format of the name's extension (png or jpg).
    /// </summary>
    public string Picture(string name, int width = 64, int height = 48)
    {
        using var bitmap = new SkiaSharp.SKBitmap(width, height);
        bitmap.Erase(SkiaSharp.SKColors.CornflowerBlue);
        var format = name.EndsWith(".png") ? SkiaSharp.SKEncodedImageFormat.Png : SkiaSharp.SKEncodedImageFormat.Jpeg;
        using var data = bitmap.Encode(format, 90);
        System.IO.File.WriteAllBytes(File(name), data.ToArray());
        return File(name);
    }

    public void Dispose()
    {
        try { System.IO.Directory.Delete(Path, true); } catch (IOException) { }
    }
}
