/*
 * Image view options (scale, gallery and information visibility, video, wheel zoom) that raise
 * change notifications; Setting.Inited subscribes to them, so edits are passed to
 * SettingBase.Setting_PropertyChanged.
 */
using ReactiveUI;

namespace File.Model
{
    public class ImageSetting : ReactiveObject
    {
        /// <summary>
        /// Initialised from a float literal; 1.0f converts exactly to 1.0.
        /// </summary>
        private double _scale = 1.0f;
        public double Scale
        {
            get => _scale;
            set => this.RaiseAndSetIfChanged(ref _scale, value);
        }

        private bool _gallerylVisible = true;
        public bool GalleryVisible
        {
            get => _gallerylVisible;
            set => this.RaiseAndSetIfChanged(ref _gallerylVisible, value);
        }

        private bool _isImageInformationVisible = false;
        public bool IsImageInformationVisible
        {
            get => _isImageInformationVisible;
            set => this.RaiseAndSetIfChanged(ref _isImageInformationVisible, value);
        }

        private bool _showVideo = true;
        public bool ShowVideo
        {
            get => _showVideo;
            set => this.RaiseAndSetIfChanged(ref _showVideo, value);
        }

        private bool _wheelZoom = true;
        public bool WheelZoom
        {
            get => _wheelZoom;
            set => this.RaiseAndSetIfChanged(ref _wheelZoom, value);
        }
    }
}
