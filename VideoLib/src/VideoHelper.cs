/*
 * Static helpers for media files: extension-based audio and video checks, locating and configuring
 * the FFmpeg binaries folder for FFMpegCore, reading a video's rotation, normalizing angles and
 * saving a single frame as an image. CaptureScreenshotAsync configures FFmpeg itself before each
 * capture, so callers need not call InitFFMpeg first.
 */
using FFMpegCore;

namespace VideoLib;
public class VideoHelper
{
    public static bool IsAudio(string fullPath)
    {
        // Matching ignores case because the extension is lowered. A path without an extension
        // yields an empty string, which neither list contains.
        string extension = Path.GetExtension(fullPath).ToLower();

        return AudioExtensions.Contains(extension);
    }

    public static bool IsVideo(string fullPath)
    {
        string extension = Path.GetExtension(fullPath).ToLower();

        return VideoExtensions.Contains(extension);
    }

    public static List<string> VideoExtensions { get; } =
        [
              ".mp4",".avi",".mkv",".mov",".wmv",".flv",".webm",".mpeg",".mpg",".3gp",
        ];

    public static List<string> AudioExtensions { get; } =
        [
            ".mp3",".wav",".aac",".ogg",".flac",".m4a",".wma"
        ];

    public static string GetFFMpegPath()
    {

        // Binaries are looked for in an ffmpeg folder next to this assembly; when that directory
        // cannot be determined, the current directory is used.
        return Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) ?? ".\\", "ffmpeg");
    }


    public static void InitFFMpeg()
    {
        GlobalFFOptions.Configure(new FFOptions { BinaryFolder = GetFFMpegPath() });
    }

    public static double GetVideoRotation(string videoPath)
    {
        // A missing file yields zero rotation rather than an error.
        if (!System.IO.File.Exists(videoPath))
            return 0;

        var profile = new VideoProfile(videoPath);
        return profile.GetRotation();
    }

    /// <summary>
    /// Maps any angle into [0, 360): -90 becomes (-90 + 360) % 360 = 270, and 450 becomes (90 +
    /// 360) % 360 = 90.
    /// </summary>
    public static double NormalizeRotation(double rotation) =>
        (rotation % 360 + 360) % 360;


    public static async Task<bool> CaptureScreenshotAsync(string videoPath, string outputImagePath, int seekSeconds = 1)
    {
        if (!System.IO.File.Exists(videoPath) || string.IsNullOrWhiteSpace(outputImagePath))
            return false;

        var dir = Path.GetDirectoryName(outputImagePath);
        // Creates the output folder if needed; an empty directory, as with a bare file name, is
        // skipped.
        if (!Directory.Exists(dir) && !string.IsNullOrEmpty(dir))
            Directory.CreateDirectory(dir);

        try
        {
            InitFFMpeg();

            // Capture frame
            return await FFMpeg.SnapshotAsync(
                input: videoPath,
                output: outputImagePath,
                size: null,
                captureTime: TimeSpan.FromSeconds(seekSeconds)
            );
        }
        catch (Exception ex)
        {
            // Any FFmpeg or file error is logged and reported as false instead of being thrown.
            Utils.Logger.Error(ex);
            return false;
        }
    }

}
