/*
 * Treats the extensions from VideoHelper's video and audio lists as quick-viewable, and opens a
 * matching file by starting VideoPlayer.exe from this assembly's folder with the file path as its
 * only argument.
 */
using QuickView.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using VideoLib;

namespace QuickViewer.Video;

public class VideoQuickViewer : QuickView.Common.QuickViewer
{
    public override bool Init()
    {
        return true;
    }

    public override List<string> SupportedExtensions { get; }

    public VideoQuickViewer()
    {
        SupportedExtensions = new List<string>();
        SupportedExtensions.AddRange(VideoHelper.VideoExtensions);
        SupportedExtensions.AddRange(VideoHelper.AudioExtensions);
    }

    public override bool CanHandle(string fullPath)
    {
        // The extension keeps its leading dot and is lower-cased, so list entries must be
        // lower-case with a dot to match.
        var ext = Path.GetExtension(fullPath).ToLower();
        return SupportedExtensions.Contains(ext);
    }

    public override bool View(string fullPath)
    {
        if (CanHandle(fullPath))
        {
            var exeFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (exeFolder == null)
                return false;

            var videoPlayerPath = Path.Combine(exeFolder, "VideoPlayer.exe");
            // A missing player returns false, while an unsupported extension throws below.
            if (!System.IO.File.Exists(videoPlayerPath))
                return false;
            var startInfo = new ProcessStartInfo(videoPlayerPath);
            startInfo.ArgumentList.Add(fullPath);
            // The started process is not waited on, so true only means a launch was requested.
            Process.Start(startInfo);
            return true;
        }
        throw new NotSupportedException($"The file type '{Path.GetExtension(fullPath)}' is not supported for quick viewing.");
    }
}
