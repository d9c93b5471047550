using Avalonia;
using Avalonia.Media.Imaging;

namespace ImageLib;

public static class ThumbHelper
{
    /// <summary>
    /// A copy of the picture whose longer side is size pixels (a smaller picture keeps its size);
    /// null when the file can't be decoded.
    /// </summary>
    public static async Task<Bitmap> GetThumbnailAsync(string fullPath, int size)
    {
        using var full = await ImageHelper.LoadBitmapAsync(fullPath, CancellationToken.None);
        if (full is null || size <= 0)
            return null;

        var width = full.PixelSize.Width;
        var height = full.PixelSize.Height;
        var ratio = Math.Min(1.0, (double)size / Math.Max(width, height));
        var target = new PixelSize(Math.Max(1, (int)Math.Round(width * ratio)), Math.Max(1, (int)Math.Round(height * ratio)));
        return full.CreateScaledBitmap(target, BitmapInterpolationMode.HighQuality);
    }
}
