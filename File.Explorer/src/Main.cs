/*
 * Startup hooks. Init creates Setting.Instance first, then registers the image and video thumbnail
 * handlers with ThumbnailManager. Init2 needs the main window and sets up the file hotkeys.
 */
using Avalonia.Controls;
using File.Base;
using File.Model;
using ImageViewer;
using VideoLib;
using Avalonia.Media;
using Libs.UI.Hotkey;
using Utils;
using System.IO;
namespace File.Explorer;

public static class Main
{
    public static void Init()
    {
        _ = Setting.Instance; // init
        ImageThumbnailHandler imageThumbnailHandler = new ImageThumbnailHandler();
        ThumbnailManager.Instance.AddThumbnailHandler(imageThumbnailHandler);

        VideoThumbnailHandler videoThumbnailHandler = new VideoThumbnailHandler();
        ThumbnailManager.Instance.AddThumbnailHandler(videoThumbnailHandler);
    }

    public static void Init2(Window window)
    {
        Explorer.FileHotkey.Instance.Init(window);
    }
}
