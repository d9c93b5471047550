/*
 * Plugs image files into the quick-view framework: support checks defer to ImageHelper, and each
 * successful View call opens a separate viewer window.
 */
using System.Collections.Generic;
using System.IO;
using ImageLib;
using ImageViewer;
using QuickView.Common;

namespace QuickViewer.Image;

public class ImageQuickViewer : QuickView.Common.QuickViewer
{
    public override bool Init()
    {
        return true;
    }

    public override bool CanHandle(string fullPath)
    {
        return ImageHelper.IsSupportedImage(fullPath);
    }

    public override bool View(string fullPath)
    {
        // An unsupported path throws NotSupportedException naming its extension instead of
        // returning false.
        if (CanHandle(fullPath))
        {
            var imageViewer = new WindowImageViewer();
            // The image is loaded before the window is shown.
            imageViewer.ShowImage(fullPath);
            imageViewer.Show();
            return true;
        }
        else
        {
            throw new System.NotSupportedException($"The file type '{Path.GetExtension(fullPath)}' is not supported for quick viewing.");
        }
    }

    public override string Name { get; } = "ImageQuickViewer";
    public override int Priority { get; } = 1;
    public override List<string> SupportedExtensions { get; } = ImageHelper.SupportedExt;
}
