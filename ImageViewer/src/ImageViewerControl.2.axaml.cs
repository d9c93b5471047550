/*
 * Holds the bindable state for an image and video viewer: image source, box and image sizes,
 * scale, rotation, scroll bar visibility, a loading flag and video flags, plus plain option
 * objects for zoom and scaling. Setting FullFileName asks the thumbnail manager for a handler and
 * sets IsVideo from it, and every IsVideo assignment then clears IsVideoPlaying. IsLoading holds
 * back its change notice when loading starts, so short loads never report true to bindings.
 */
using System.Threading.Tasks;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using ReactiveUI;
using VideoLib;

namespace ImageViewer
{
    /// <summary>
    /// Plain option holder; only ZoomSpeed (0.3) and HorizontalReverseScroll (true) start with
    /// non-default values, the other flags start false.
    /// </summary>
    public class ZoomSetting
    {
        public double ZoomSpeed { get; set; } = 0.3;
        public bool HorizontalReverseScroll { get; set; } = true;
        public bool AvoidZoomingOut { get; set; }
        public bool CtrlZoom { get; set; }
        public bool ScrollEnabled { get; set; }
    }

    /// <summary>
    /// Plain option holder for image scaling; every flag starts false.
    /// </summary>
    public class ImageScaling
    {
        public bool StretchImage { get; set; }
        public bool IsScalingSetToNearestNeighbor { get; set; }
        public bool AutoFit { get; set; }
    }

    public class ImageViewerControlModel : ReactiveObject
    {
        /// <summary>
        /// The box starts at 100 by 100, while the image size stays 0 until it is set.
        /// </summary>
        private double _imageBoxWidth = 100;
        private double _imageBoxHeight = 100;

        private IImage _imageSource;
        private double _imageWidth;
        private double _imageHeight;
        private ScrollBarVisibility _toggleScrollBarVisibility = ScrollBarVisibility.Auto;
        private double _scale = 1;
        public IImage ImageSource
        {
            get => _imageSource;
            set
            {
                this.RaiseAndSetIfChanged(ref _imageSource, value);
            }
        }
        public double ImageBoxWidth
        {
            get => _imageBoxWidth;
            set
            {
                this.RaiseAndSetIfChanged(ref _imageBoxWidth, value);
            }
        }
        public double ImageBoxHeight
        {
            get => _imageBoxHeight;
            set
            {
                this.RaiseAndSetIfChanged(ref _imageBoxHeight, value);
            }
        }

        public double ImageWidth
        {
            get => _imageWidth;
            set
            {
                this.RaiseAndSetIfChanged(ref _imageWidth, value);
            }
        }
        public double ImageHeight
        {
            get => _imageHeight;
            set
            {
                this.RaiseAndSetIfChanged(ref _imageHeight, value);
            }
        }
        public ScrollBarVisibility ToggleScrollBarVisibility
        {
            get => _toggleScrollBarVisibility;
            set
            {
                this.RaiseAndSetIfChanged(ref _toggleScrollBarVisibility, value);
            }
        }
        public double Scale
        {
            get => _scale;
            set
            {
                this.RaiseAndSetIfChanged(ref _scale, value);
            }
        }

        private double _rotationAngle;
        public double RotationAngle
        {
            get => _rotationAngle;
            set
            {
                this.RaiseAndSetIfChanged(ref _rotationAngle, value);
            }
        }

        public bool? _isLoading = false;
        /// <summary>
        /// The nullable value is compared as is, so null counts as a distinct state and does not
        /// start the delayed notice.
        /// </summary>
        public bool? IsLoading
        {
            get => _isLoading;
            set
            {
                if (_isLoading == value)
                    return;

                _isLoading = value;

                if (_isLoading == true)
                {
                    // The notice fires 3000 ms later from a background task and only if the flag
                    // is still true then; setting true and then false within that time raises just
                    // the false notice.
                    Task.Run(async () =>
                    {
                        await Task.Delay(3000);
                        if (_isLoading == true)
                            this.RaisePropertyChanged(nameof(IsLoading));
                    });
                }
                else
                {
                    this.RaisePropertyChanged(nameof(IsLoading));
                }
            }
        }

        private bool _isVideo = true;
        public bool IsVideo
        {
            get => _isVideo;
            // IsVideoPlaying is set false on every assignment, even when IsVideo itself keeps its
            // value.
            set { this.RaiseAndSetIfChanged(ref _isVideo, value); IsVideoPlaying = false; }
        }

        private bool _isVideoPlaying = true;
        public bool IsVideoPlaying
        {
            get => _isVideoPlaying;
            set
            {
                this.RaiseAndSetIfChanged(ref _isVideoPlaying, value);
            }
        }


        private string _fullFileName;
        public string FullFileName
        {
            get => _fullFileName;
            set
            {
                this.RaiseAndSetIfChanged(ref _fullFileName, value);
                // This runs on every assignment, even an unchanged name; IsVideo becomes true only
                // when the returned handler is a VideoThumbnailHandler.
                IsVideo = File.Base.ThumbnailManager.Instance.GetThumbnailHandler(value) is VideoThumbnailHandler;
            }
        }

        /// <summary>
        /// These helper objects are created with the model, so they are never null unless a caller
        /// replaces them through the setters.
        /// </summary>
        public MediaPlayerViewModel MediaPlayerViewModel { get; set; } = new MediaPlayerViewModel();

        public ZoomSetting ZoomSetting { get; set; } = new ZoomSetting();
        public ImageScaling ImageScaling { get; set; } = new ImageScaling();
    }
}
