/*
 * Tests VideoLib and the video side of the image information panel against clips made by
 * TempFolder.Media, which starts ffmpeg, so ffmpeg has to be runnable. It covers rotation
 * metadata, thumbnails, information rows, and the player stepping through a folder's media.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using ImageViewer;
using VideoLib;

namespace Viewers.Tests;

public class VideoTests
{
    [Fact]
    public void Rotation_IsReadFromTheVideo()
    {
        using var folder = new TempFolder();
        var plain = folder.Media("plain.mp4");
        // Copies the plain clip's streams and tags the first video stream with rotate=90.
        var rotated = folder.Media("rotated.mp4", plain, "-metadata:s:v:0", "rotate=90");

        Assert.Equal(0, VideoHelper.GetVideoRotation(plain));
        // Either sign of a quarter turn is accepted, and normalisation maps -90 to 270.
        Assert.Equal(90, Math.Abs(VideoHelper.GetVideoRotation(rotated)));
        Assert.Equal(270, VideoHelper.NormalizeRotation(-90));
    }

    [AvaloniaFact]
    public async Task Thumbnail_IsAFrameOfTheVideo()
    {
        using var folder = new TempFolder();
        var clip = folder.Media("clip.mp4");

        var bitmap = await new VideoThumbnailHandler().CreateThumbnailAsync(clip, folder.File("thumb.png"), 100);

        // The thumbnail comes out at the clip's full 160x120 even though 100 is passed.
        Assert.Equal(new Avalonia.PixelSize(160, 120), bitmap.PixelSize);
    }

    [Fact]
    public void InformationPanel_ShowsTheVideosData()
    {
        using var folder = new TempFolder();
        var clip = folder.Media("clip.mp4");
        // Registers the video handler with the shared ThumbnailManager before the information
        // model reads the clip.
        File.Base.ThumbnailManager.Instance.AddThumbnailHandler(new VideoThumbnailHandler());

        var model = new ImageInformationControlModel { IsImageInformationVisible = true, FullFileName = clip };

        var rows = model.ImageInformationItems.ToDictionary(i => i.Name, i => i.Value);
        // Frame size and duration match the 160x120, two-second clip that Media generates.
        Assert.Equal("160 x 120", rows["FrameSize"]);
        Assert.Equal("00:00:02", rows["Duration"]);
    }

    [AvaloniaFact]
    public void Player_StepsToTheNextMediaFileOfTheFolder()
    {
        using var folder = new TempFolder();
        var first = folder.Media("a.mp4");
        folder.Media("b.mp4");
        folder.Media("c.mp3");
        var model = new MediaPlayerViewModel();
        var view = new MediaPlayerView { DataContext = model };
        new Window { Content = view }.Show();

        // After PlayFile and UpdateFolderFiles, a.mp4 should be index 0 of the folder's three
        // media files.
        view.PlayFile(first);
        view.UpdateFolderFiles(first);
        Assert.True(UiWait.Until(() => model.CurrentFileIndex == 0));
        Assert.False(model.IsAudio);

        // The Next button is found by its tooltip resource and is clicked once it is enabled.
        var next = view.GetVisualDescendants().OfType<Button>()
            .First(b => Equals(ToolTip.GetTip(b), VideoLib.Properties.Resource.NextVideo));
        Assert.True(UiWait.Until(() => next.IsEnabled));
        // Two clicks step a.mp4 to b.mp4 to c.mp3.
        next.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        next.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

        Assert.Equal(2, model.CurrentFileIndex);
        // The title holds the name and the 1-based position out of the count. At the last file,
        // the model reports audio and Next is disabled.
        Assert.Equal("c.mp3 [ 3/3 ]", model.WindowTitle);
        Assert.True(model.IsAudio);
        Assert.False(model.IsNextVideoEnable);
    }
}
