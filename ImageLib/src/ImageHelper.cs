using Avalonia.Media.Imaging;

namespace ImageLib;

/// <summary>
/// The picture formats the viewer decodes, and loading one as a Bitmap.
/// </summary>
public static class ImageHelper
{
    /// <summary>
    /// Lower-case extensions with the leading dot, as Path.GetExtension gives them.
    /// </summary>
    public static List<string> SupportedExt { get; } =
        [".jpg", ".jpeg", ".png", ".bmp", ".gif", ".webp", ".ico"];

    public static bool IsSupportedImage(string fullPath)
    {
        if (string.IsNullOrEmpty(fullPath))
            return false;
        return SupportedExt.Contains(Path.GetExtension(fullPath).ToLower());
    }

    /// <summary>
    /// Reads the file off the calling thread and decodes it; null for an unsupported or
    /// undecodable file. Cancelling throws OperationCanceledException.
    /// </summary>
    public static async Task<Bitmap> LoadBitmapAsync(string fullPath, CancellationToken token)
    {
        if (!IsSupportedImage(fullPath) || !System.IO.File.Exists(fullPath))
            return null;

        var bytes = await System.IO.File.ReadAllBytesAsync(fullPath, token);
        token.ThrowIfCancellationRequested();
        try
        {
            using var stream = new MemoryStream(bytes);
            return new Bitmap(stream);
        }
        catch (Exception)
        {
            return null;
        }
    }
}
