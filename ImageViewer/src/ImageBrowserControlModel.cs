/*
 * Holds an image browser's view state for binding: arrow visibility, the current file path with
 * its size text, and the wheel-zoom mode. Setting the path fills in the size, and setting the zoom
 * mode pushes its inverse into the nested viewer model.
 */
using System.IO;
using ReactiveUI;
using Utils;

namespace ImageViewer;

public class ImageBrowserControlModel : ReactiveUI.ReactiveObject
{
    private bool _leftNavVisible;
    private bool _navVisible = true;
    private bool _rightNavVisible;
    private string _fullFileName;
    private string _imageFileSize;
    private bool _wheelZoom = true;

    public ImageViewerControlModel ImageViewerControlModel { get; set; } = new ImageViewerControlModel();
    public GalleryControlModel GetGalleryControlModel { get; set; }

    public bool NavVisible
    {
        get => _navVisible;
        set => this.RaiseAndSetIfChanged(ref _navVisible, value);
    }

    public bool LeftNavVisible
    {
        // An arrow shows only while its own flag and NavVisible are both true, so LeftNavVisible
        // set true reads false while NavVisible is false.
        get => _leftNavVisible && NavVisible;
        set => this.RaiseAndSetIfChanged(ref _leftNavVisible, value);
    }

    public bool RightNavVisible
    {
        get => _rightNavVisible && NavVisible;
        set => this.RaiseAndSetIfChanged(ref _rightNavVisible, value);
    }

    public string FullFileName
    {
        get => _fullFileName;
        set
        {
            if (_fullFileName == value) return;

            this.RaiseAndSetIfChanged(ref _fullFileName, value);
            // The size text changes only when the path is non-empty and names an existing file;
            // otherwise the earlier text stays.
            if (!string.IsNullOrEmpty(value) && System.IO.File.Exists(value))
            {
                FileInfo info = new FileInfo(value ?? "");
                ImageFileSize = File.Base.FileUtils.GetFileSizeString(info.Length);
            }
        }
    }

    public string ImageFileSize
    {
        get => _imageFileSize;
        set => this.RaiseAndSetIfChanged(ref _imageFileSize, value);
    }

    public bool WheelZoom
    {
        get => _wheelZoom;
        set
        {
            this.RaiseAndSetIfChanged(ref _wheelZoom, value);
            // WheelZoom true sets CtrlZoom false, and the reverse. This runs on every set, even
            // when the value is unchanged.
            ImageViewerControlModel.ZoomSetting.CtrlZoom = !value;
        }
    }
}
