/*
 * Creates thumbnails for files whose extension appears in VideoHelper.VideoExtensions. It captures
 * a screenshot through VideoHelper into a PNG file and then loads that file as an Avalonia Bitmap.
 * Init always reports success.
 */
using Avalonia.Media.Imaging;
using File.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VideoLib
{
	public class VideoThumbnailHandler : ThumbnailHandler
    {
        public override List<string> SupportedExtensions { get; } = VideoHelper.VideoExtensions;

        public override bool Init()
        {
            return true;
        }

        public override bool IsSupported(string fullPath)
        {
            // Path.GetExtension keeps the leading dot, and the result is lowercased. For example,
            // "Clip.MP4" yields ".mp4", so list entries match only in that form.
            string extension = System.IO.Path.GetExtension(fullPath).ToLower();
            return SupportedExtensions.Contains(extension);
        }

        public override async Task<Bitmap?> CreateThumbnailAsync(string fullPath, string thumbImageFileName, int size)
        {
            string outputImagePath = thumbImageFileName;
            if(string.IsNullOrEmpty(outputImagePath))
                outputImagePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetFileNameWithoutExtension(fullPath) + "_thumb.png");

            var bret = await VideoHelper.CaptureScreenshotAsync(fullPath, outputImagePath);
            // A Bitmap is loaded only when the capture reports success and the file actually
            // exists. Otherwise the method returns null.
            if (bret == true && System.IO.File.Exists(outputImagePath))
                return new Bitmap(outputImagePath);

            return await Task.FromResult<Bitmap?>(null);
        }
    }
}
