/*
 * Holds the text and flags the viewer's status bar binds to, and passes a set of viewer options
 * through to the shared ImageSetting. ImageInfo is rebuilt whenever ImageSize or ImageFileSize is
 * set. The pass-through properties raise no change themselves. Instead, the constructor subscribes
 * to ImageSetting.PropertyChanged, and the handler re-raises every change under the same name,
 * also refreshing ScaleString when Scale changes. The action events are settable handler
 * properties that this class never invokes.
 */
using Avalonia.Media;
using File.Model;
using ImageLib;
using ReactiveUI;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Utils;
using File.Base;
using System.Text.Json.Serialization;
using Avalonia.Media.Transformation;

namespace ImageViewer
{
    /// <summary>
    /// Model for the viewer status bar
    /// </summary>
    public class ViewerStatusBarModel : ReactiveObject
    {
        /// <summary>
        /// Read once from Setting.Instance, so status bar models share one settings object; the
        /// constructor's subscription is bound to this reference, which the get-only property keeps
        /// fixed.
        /// </summary>
        public ImageSetting ImageSetting { get; } = Setting.Instance.ImageSetting;

        /// <summary>
        /// Event handler for rotate 90 degrees clockwise
        /// </summary>
        public EventHandler Rotate90CWClicked { get; set; }
        /// <summary>
        /// Event handler for rotate 90 degrees counter-clockwise
        /// </summary>
        public EventHandler Rotate90CCWClicked { get; set; }
        /// <summary>
        /// Event handler for full screen
        /// </summary>
        public EventHandler FullScreenClicked { get; set; }
        /// <summary>
        /// Event handler for previous image
        /// </summary>
        public EventHandler PrevEvent { get; set; }
        /// <summary>
        /// Event handler for next image
        /// </summary>
        public EventHandler NextEvent { get; set; }


        /// <summary>
        /// Shown until ImageSetting first reports a Scale change, since only that handler rewrites
        /// it.
        /// </summary>
        string _scaleString = "100%";

        [JsonIgnore]
        public string ScaleString
        {
            get => _scaleString;
            set => this.RaiseAndSetIfChanged(ref _scaleString, value);
        }

        string _imageSize;
        string _imageFileSize;
        string _imageInfo;
        string _fullFileName;

        [JsonIgnore]
        public string ImageSize
        {
            get => _imageSize;
            set
            {
                this.RaiseAndSetIfChanged(ref _imageSize, value);
                // Joins both parts with two spaces; an unset part is null and concatenates as
                // empty, so ImageSize "800x600" with no file size yet gives "800x600  ".
                ImageInfo = _imageSize + "  " + _imageFileSize;
            }
        }
        [JsonIgnore]
        public string ImageFileSize
        {
            get => _imageFileSize;
            set
            {
                this.RaiseAndSetIfChanged(ref _imageFileSize, value);
                // Same join as in ImageSize, so either part can be set first and ImageInfo is
                // complete once both are set.
                ImageInfo = _imageSize + "  " + _imageFileSize;
            }
        }
        [JsonIgnore]
        public string ImageInfo
        {
            get => _imageInfo;
            set => this.RaiseAndSetIfChanged(ref _imageInfo, value);
        }
        [JsonIgnore]
        public string FullFileName
        {
            get => _fullFileName;
            set => this.RaiseAndSetIfChanged(ref _fullFileName, value);
        }

        /// <summary>
        /// Navigation buttons start enabled until the owner sets these flags.
        /// </summary>
        bool _isPrevEnable = true;
        [JsonIgnore]
        public bool IsPrevEnable
        {
            get => _isPrevEnable;
            set => this.RaiseAndSetIfChanged(ref _isPrevEnable, value);
        }

        bool _isNextEnable = true;
        [JsonIgnore]
        public bool IsNextEnable
        {
            get => _isNextEnable;
            set => this.RaiseAndSetIfChanged(ref _isNextEnable, value);
        }

        /// <summary>
        /// These pass through to ImageSetting; its change is raised again under the same name.
        /// </summary>
        [JsonIgnore]
        public bool WheelZoom
        {
            get => ImageSetting.WheelZoom;
            // Raises nothing here; bindings learn of the change only when ImageSetting raises
            // WheelZoom and the handler below re-raises it.
            set => ImageSetting.WheelZoom = value;
        }
        [JsonIgnore]
        public bool GalleryVisible
        {
            get => ImageSetting.GalleryVisible;
            set => ImageSetting.GalleryVisible = value;
        }
        [JsonIgnore]
        public bool ShowVideo
        {
            get => ImageSetting.ShowVideo;
            set => ImageSetting.ShowVideo = value;
        }
        [JsonIgnore]
        public bool IsImageInformationVisible
        {
            get => ImageSetting.IsImageInformationVisible;
            set => ImageSetting.IsImageInformationVisible = value;
        }
        [JsonIgnore]
        public double Scale
        {
            get => ImageSetting.Scale;
            set => ImageSetting.Scale = value;
        }

        public ViewerStatusBarModel()
        {
            // This subscription is what makes the pass-through properties observable to bindings
            // on this model.
            ImageSetting.PropertyChanged += ViewerStatusBarModel_PropertyChanged;
        }

        private void ViewerStatusBarModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Forwards any setting name unchanged; it matches a property here only where the
            // pass-through uses ImageSetting's own name.
            this.RaisePropertyChanged(e.PropertyName);
            if(e.PropertyName == nameof(ImageSetting.Scale))
            {
                // Scale times 100 is truncated by the int cast, so 1.256 shows "125%" and 0.333
                // shows "33%".
                ScaleString = $"{(int)(ImageSetting.Scale*100)}%";
            }
        }
    }
}
