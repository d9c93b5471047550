/*
 * Bundles the child models of the viewer window and keeps them in step. Setting FullFileName
 * pushes the path into the toolbar, browser, information, gallery and status-bar models, and gives
 * the gallery the file's folder to load. Gallery selection changes feed back into FullFileName.
 * Status-bar setting changes are forwarded to the browser, gallery and information models, while
 * image dimensions and file size flow back to the status bar. Gallery height and information width
 * are read from and written to the shared Setting store.
 */
using ReactiveUI;
using System.IO;

namespace ImageViewer
{
    public class WindowImageViewerModel : ReactiveObject
    {
        public string FullFileName
        {
            // The getter reads back from the browser model, so it returns whatever that model
            // currently holds, not a separate field.
            get { return ImageBrowserControlModel.FullFileName; }
            set
            {
                ViewerToolBarModel.FullFileName = value;
                ImageBrowserControlModel.FullFileName = value;
                ImageInformationControlModel.FullFileName = value;
                // When the gallery model raises its change for this property, this assignment can
                // re-enter this setter through GalleryControlModel_PropertyChanged.
                GalleryControlModel.CurrentFullFileName = value;
                ViewerStatusBarModel.FullFileName = value;
                // For example, "C:\pics\a.jpg" gives "C:\pics". GetDirectoryName returns null for
                // a root path or a null value.
                GalleryControlModel.PathToLoad = System.IO.Path.GetDirectoryName(value);
            }
        }

        public int GalleryHeight
        {
            get { return _galleryHeight; }
            set
            {
                // SetSetting runs on every assignment, even an unchanged one, under the key
                // "WindowImageViewerModel.GalleryHeight". If Setting.Instance is null, the value
                // is kept only in memory.
                this.RaiseAndSetIfChanged(ref _galleryHeight, value);
                File.Model.Setting.Instance?.SetSetting($"{nameof(WindowImageViewerModel)}.{nameof(GalleryHeight)}", value);
            }
        }
        /// <summary>
        /// The field initializer loads the stored height with a default of 50. The trailing ?? 50
        /// covers the case where no Setting instance exists.
        /// </summary>
        private int _galleryHeight = File.Model.Setting.Instance?.GetSetting($"{nameof(WindowImageViewerModel)}.{nameof(GalleryHeight)}", 50) ?? 50;

        public int ImageInfoWidth
        {
            get { return _imageInfoWidth; }
            set
            {
                this.RaiseAndSetIfChanged(ref _imageInfoWidth, value);
                File.Model.Setting.Instance?.SetSetting($"{nameof(WindowImageViewerModel)}.{nameof(ImageInfoWidth)}", value);
            }
        }
        /// <summary>
        /// The stored width is loaded the same way, with a default of 250 both inside the store and
        /// when there is no instance.
        /// </summary>
        private int _imageInfoWidth = File.Model.Setting.Instance?.GetSetting($"{nameof(WindowImageViewerModel)}.{nameof(ImageInfoWidth)}", 250) ?? 250;

        public ImageBrowserControlModel ImageBrowserControlModel { get; set; } = new ImageBrowserControlModel();
        public ViewerStatusBarModel ViewerStatusBarModel { get; set; } = new ViewerStatusBarModel();
        public ViewerToolBarModel ViewerToolBarModel { get; set; } = new ViewerToolBarModel(); 
        public ImageInformationControlModel ImageInformationControlModel { get; set; } = new ImageInformationControlModel();
        public GalleryControlModel GalleryControlModel { get; set; } = new GalleryControlModel();
        /// <summary>
        /// The window applies these minimums to the grid. The gallery's default height of 50 equals
        /// this minimum.
        /// </summary>
        public int GalleryMinHeight { get; set; } = 50;
        public int ImageInfoMinWidth { get; set; } = 100;
        public WindowImageViewerModel()
        {
            // Current ImageSetting values are copied before the handlers subscribe; after that,
            // ViewerStatusBarModel_PropertyChanged forwards each change.
            ImageBrowserControlModel.WheelZoom = ViewerStatusBarModel.ImageSetting.WheelZoom;
            GalleryControlModel.IsEnableLoadThumbImage = ViewerStatusBarModel.ImageSetting.GalleryVisible;
            GalleryControlModel.ShowVideo = ViewerStatusBarModel.ImageSetting.ShowVideo;
            ImageInformationControlModel.IsImageInformationVisible = ViewerStatusBarModel.ImageSetting.IsImageInformationVisible;
            ViewerStatusBarModel.PropertyChanged += ViewerStatusBarModel_PropertyChanged;
            ImageBrowserControlModel.PropertyChanged += ImageBrowserControlModel_PropertyChanged;
            ImageBrowserControlModel.ImageViewerControlModel.PropertyChanged += ImageViewerControlModel_PropertyChanged;
            GalleryControlModel.PropertyChanged += GalleryControlModel_PropertyChanged;
            ImageBrowserControlModel.GetGalleryControlModel = GalleryControlModel;
        }

        private void ImageViewerControlModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // This fires on either dimension. For example, width 1920.7 and height 1080 give "1920
            // x 1080", and a new width can briefly pair with the old height until the height event
            // arrives.
            if(e.PropertyName == nameof(ImageViewerControlModel.ImageHeight) ||
                e.PropertyName == nameof(ImageViewerControlModel.ImageWidth))
            {
                ViewerStatusBarModel.ImageSize = $"{(int)ImageBrowserControlModel.ImageViewerControlModel.ImageWidth} x " +
                    $"{(int)ImageBrowserControlModel.ImageViewerControlModel.ImageHeight}";
            }
        }

        private void GalleryControlModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName == nameof(GalleryControlModel.CurrentFullFileName))
            {
                // A selection made in the gallery, such as SelectNext from the window, propagates
                // to all other models through the FullFileName setter.
                this.FullFileName = GalleryControlModel.CurrentFullFileName;
            }
        }

        private void ImageBrowserControlModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ImageBrowserControlModel.ImageFileSize))
            {
                ViewerStatusBarModel.ImageFileSize = ImageBrowserControlModel.ImageFileSize;
            }
        }

        private void ViewerStatusBarModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The property names are checked on ViewerStatusBarModel, but the values are read from
            // its ImageSetting object.
            if (e.PropertyName == nameof(ViewerStatusBarModel.WheelZoom))
            {
                ImageBrowserControlModel.WheelZoom = ViewerStatusBarModel.ImageSetting.WheelZoom;
                return;
            }
            if (e.PropertyName == nameof(ViewerStatusBarModel.GalleryVisible))
            {
                GalleryControlModel.IsEnableLoadThumbImage = ViewerStatusBarModel.ImageSetting.GalleryVisible;
                return;
            }
            if (e.PropertyName == nameof(ViewerStatusBarModel.ShowVideo))
            {
                GalleryControlModel.ShowVideo = ViewerStatusBarModel.ImageSetting.ShowVideo;
                return;
            }
            if (e.PropertyName == nameof(ViewerStatusBarModel.IsImageInformationVisible))
            {
                ImageInformationControlModel.IsImageInformationVisible = ViewerStatusBarModel.ImageSetting.IsImageInformationVisible;
                return;
            }
        }
    }
}
