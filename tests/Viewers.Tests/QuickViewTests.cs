/*
 * Checks that QuickViewerManager picks the viewer by file type and gives none for a plain text
 * file or a missing file.
 */
using QuickView;

namespace Viewers.Tests;

public class QuickViewTests
{
    [Fact]
    public void Manager_HandsEachFileToThePlugInForItsType()
    {
        using var folder = new TempFolder();
        string[] names = ["a.jpg", "b.mp4", "c.html", "d.txt"];
        foreach (var name in names)
            System.IO.File.WriteAllText(folder.File(name), "");

        var viewers = names.Select(n => QuickViewerManager.Instance.GetQuickViewer(folder.File(n))?.GetType().Name).ToList();

        Assert.Equal(["ImageQuickViewer", "VideoQuickViewer", "WebViewQuickViewer", null], viewers);
        // The .jpg extension alone is not enough: a file that doesn't exist is not supported.
        Assert.False(QuickViewerManager.Instance.IsSupportedQuickView(folder.File("missing.jpg")));
    }
}
