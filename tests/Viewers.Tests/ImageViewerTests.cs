/*
 * Opens the image viewer window on the middle of three pictures in a folder that also holds a text
 * file. It waits until the gallery lists just the pictures, steps through them with the browser's
 * navigation events, and then zooms with the mouse wheel.
 */
using Avalonia;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using ImageViewer;

namespace Viewers.Tests;

public class ImageViewerTests
{
    [AvaloniaFact]
    public void Window_StepsThroughThePicturesOfTheFolderAndZooms()
    {
        using var folder = new TempFolder();
        folder.Picture("a.png");
        var start = folder.Picture("b.jpg");
        folder.Picture("c.png");
        System.IO.File.WriteAllText(folder.File("notes.txt"), "");
        var window = new WindowImageViewer { Width = 800, Height = 600 };
        window.ShowImage(start);
        window.Show();

        var gallery = window.Model.GalleryControlModel;
        // A count of 3 shows notes.txt is left out; the wait also covers the asynchronous folder
        // scan.
        Assert.True(UiWait.Until(() => gallery.Contents.Count == 3 && gallery.SelectedIndex >= 0));
        var paths = gallery.Contents.Select(c => c.FullPath).ToList();
        // Positions come from the gallery's own order, not an assumed sort.
        var index = paths.IndexOf(start);
        Assert.Equal(index, gallery.SelectedIndex);

        var browser = window.GetVisualDescendants().OfType<ImageBrowserControl>().First();
        browser.RaiseEvent(new RoutedEventArgs(ImageBrowserControl.NavRightEvent));
        // Stepping right wraps modulo 3, and the window title follows the file name.
        Assert.Equal(paths[(index + 1) % 3], window.Model.FullFileName);
        Assert.Equal(System.IO.Path.GetFileName(paths[(index + 1) % 3]), window.Title);
        // Two steps left from index+1 land on index-1, which is (index+2) mod 3.
        browser.RaiseEvent(new RoutedEventArgs(ImageBrowserControl.NavLeftEvent));
        browser.RaiseEvent(new RoutedEventArgs(ImageBrowserControl.NavLeftEvent));
        Assert.Equal(paths[(index + 2) % 3], window.Model.FullFileName);

        var picture = window.Model.ImageBrowserControlModel.ImageViewerControlModel;
        // The wheel is sent only after the picture has loaded.
        Assert.True(UiWait.Until(() => picture.ImageSource != null));
        var viewer = window.GetVisualDescendants().OfType<ImageViewerControl>().First();
        // MouseWheel takes a window point, so the viewer's centre is translated into window
        // coordinates.
        var centre = viewer.TranslatePoint(new Point(viewer.Bounds.Width / 2, viewer.Bounds.Height / 2), window).Value;
        window.MouseWheel(centre, new Vector(0, 1));

        // One notch up sets the scale to 1.3, compared to three decimals.
        Assert.Equal(1.3, picture.Scale, 3);
        window.Close();
    }
}
