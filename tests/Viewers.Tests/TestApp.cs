using Avalonia;
using Avalonia.Headless;
using Avalonia.Themes.Fluent;

[assembly: AvaloniaTestApplication(typeof(Viewers.Tests.TestApp))]
// The tests share one UI thread and wait on it by running its jobs: one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Viewers.Tests;

public class TestApp : Application
{
    public override void Initialize() => Styles.Add(new FluentTheme());

    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<TestApp>()
        .UseSkia()
        .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });
}

public static class UiWait
{
    /// <summary>
    /// Runs the UI thread's queued jobs until the condition holds (false after 10 s).
    /// </summary>
    public static bool Until(Func<bool> condition)
    {
        var end = DateTime.Now.AddSeconds(10);
        while (!condition())
        {
            if (DateTime.Now > end)
                return false;
            Avalonia.Threading.Dispatcher.UIThread.RunJobs();
            Thread.Sleep(10);
        }
        return true;
    }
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

    /// <summary>
    /// Writes a short video (or, for .mp3, a tone) with ffmpeg, or copies the streams of source;
    /// extra arguments go before the output name.
    /// </summary>
    public string Media(string name, string source = null, params string[] extra)
    {
        var args = source != null ? new List<string> { "-i", source, "-c", "copy" }
            : name.EndsWith(".mp3") ? ["-f", "lavfi", "-i", "sine=frequency=440:duration=1"]
            : ["-f", "lavfi", "-i", "testsrc=duration=2:size=160x120:rate=10", "-pix_fmt", "yuv420p"];
        args.InsertRange(0, ["-v", "error", "-y"]);
        args.AddRange(extra);
        args.Add(File(name));
        var startInfo = new System.Diagnostics.ProcessStartInfo("ffmpeg");
        args.ForEach(startInfo.ArgumentList.Add);
        using var process = System.Diagnostics.Process.Start(startInfo);
        process.WaitForExit();
        return File(name);
    }

    public void Dispose()
    {
        try { System.IO.Directory.Delete(Path, true); } catch (IOException) { }
    }
}
