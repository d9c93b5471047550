/*
 * Thumbnail handler for the image formats ImageHelper recognises, passing thumbnail creation to
 * ThumbHelper at the requested size.
 */
using Avalonia.Media.Imaging;
using ImageLib;
using System.Collections.Immutable;
using File.Model;

namespace ImageViewer
{
    public class ImageThumbnailHandler : ThumbnailHandler
    {
        /// <summary>
        /// Needs no setup, so initialisation always reports success.
        /// </summary>
        public override bool Init()
        {
            return true;
        }

        public override bool IsSupported(string fullPath)
        {
            return ImageHelper.IsSupportedImage(fullPath);
        }

        public override async Task<Bitmap?> CreateThumbnailAsync(string fullPath, string thumbImageFileName, int size)
        {
            return await ThumbHelper.GetThumbnailAsync(fullPath, size);
        }

        /// <summary>
        /// The extension list comes from ImageHelper, the same helper that IsSupported asks.
        /// </summary>
        public override List<string> SupportedExtensions { get; } = ImageHelper.SupportedExt;
    }
}
