/*
 * Tests the ImageLib helpers. They cover extension-based support checks, quarter-turn rotation,
 * thumbnail sizing, loading a file that isn't a picture, and reading EXIF rows from a JPEG with a
 * hand-built segment spliced in. Pure helpers use plain facts, and the bitmap cases run on the
 * headless UI thread.
 */
using Avalonia.Headless.XUnit;
using ImageLib;

namespace Viewers.Tests;

public class ImageLibTests
{
    [Fact]
    public void SupportedImages_AreMatchedByExtensionInAnyCase()
    {
        Assert.True(ImageHelper.IsSupportedImage("/p/a.JPG"));
        Assert.True(ImageHelper.IsSupportedImage("/p/a.png"));
        Assert.False(ImageHelper.IsSupportedImage("/p/a.mp4"));
        // A bare name "jpg" with no extension is not a picture.
        Assert.False(ImageHelper.IsSupportedImage("/p/jpg"));
    }

    [Fact]
    public void Rotation_StepsByQuarterTurns()
    {
        Assert.True(RotationHelper.IsValidRotation(270));
        Assert.False(RotationHelper.IsValidRotation(45));
        // Rotate steps 90 degrees either way: 90 forward is 180, and 90 back is 0.
        Assert.Equal(180, RotationHelper.Rotate(90, true));
        Assert.Equal(0, RotationHelper.Rotate(90, false));
        // From an off-grid angle, the next angle is the following multiple of 90 in that
        // direction: 45 goes to 90 or 0. 300 forward wraps to 0 rather than 360.
        Assert.Equal(90, RotationHelper.NextRotationAngle(45, true));
        Assert.Equal(0, RotationHelper.NextRotationAngle(45, false));
        Assert.Equal(0, RotationHelper.NextRotationAngle(300, true));
    }

    [AvaloniaFact]
    public async Task Thumbnail_KeepsAspectWithLongerSideAtSize()
    {
        using var folder = new TempFolder();
        // A 400x200 picture at size 100 scales its longer side to 100, and the 2:1 aspect gives
        // 100x50.
        var thumb = await ThumbHelper.GetThumbnailAsync(folder.Picture("a.png", 400, 200), 100);
        Assert.Equal(new Avalonia.PixelSize(100, 50), thumb.PixelSize);
    }

    [AvaloniaFact]
    public async Task LoadBitmap_GivesNullForUndecodableFile()
    {
        using var folder = new TempFolder();
        System.IO.File.WriteAllText(folder.File("bad.jpg"), "not a picture");
        Assert.Null(await ImageHelper.LoadBitmapAsync(folder.File("bad.jpg"), CancellationToken.None));
    }

    [Fact]
    public void Profile_ReadsExifRowsOfAJpeg()
    {
        using var folder = new TempFolder();
        var path = folder.Picture("exif.jpg");
        var jpeg = System.IO.File.ReadAllBytes(path);
        // The segment goes right after the JPEG's first two bytes, the start-of-image marker,
        // ahead of all other segments.
        System.IO.File.WriteAllBytes(path, [.. jpeg[..2], .. ExifSegment("TestCam"), .. jpeg[2..]]);

        var profiles = new ImageProfile(path).Profiles;

        Assert.Equal("TestCam", profiles["Make"]);
        // The width row comes from the encoded picture's default 64 pixels, not from the spliced
        // segment.
        Assert.Equal("64 pixels", profiles["Image Width"]);
    }

    /// <summary>
    /// An APP1 Exif segment whose IFD0 holds one Make entry.
    /// </summary>
    private static byte[] ExifSegment(string make)
    {
        // Exif ASCII values end with a NUL, which is counted in the length below.
        var text = System.Text.Encoding.ASCII.GetBytes(make + "\0");
        // TIFF header: "II" for little-endian, the magic 42, and IFD0 at offset 8, followed by an
        // entry count of 1.
        var tiff = new List<byte> { (byte)'I', (byte)'I', 42, 0, 8, 0, 0, 0, 1, 0 };
        // One 12-byte entry: tag 0x010F (Make) in little-endian order, type 2 (ASCII), the text
        // length as its count, and value offset 26. That offset is 8 header bytes plus 2 count
        // bytes plus 12 entry bytes plus 4 next-IFD bytes. The four trailing zeros end the IFD
        // chain, and the one-byte count limits the text to 255 bytes.
        tiff.AddRange([0x0F, 0x01, 2, 0, (byte)text.Length, 0, 0, 0, 26, 0, 0, 0, 0, 0, 0, 0]);
        tiff.AddRange(text);
        var body = new List<byte>(System.Text.Encoding.ASCII.GetBytes("Exif\0\0"));
        body.AddRange(tiff);
        // The big-endian segment length includes its own two bytes but not the FF E1 marker.
        var length = body.Count + 2;
        return [0xFF, 0xE1, (byte)(length >> 8), (byte)length, .. body];
    }
}
