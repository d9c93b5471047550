/*
 * Holds the name/value details shown for one file and rebuilds them whenever the visibility flag
 * or the file path changes. Each setter stores the value, raises the change notification, then
 * calls the rebuild, which clears the collection and refills it only when the file exists and the
 * panel is visible. Images are read through ImageProfile, and other files through VideoProfile
 * only when the thumbnail manager picks a video thumbnail handler for them.
 */
using File.Base;
using File.Model;
using ImageLib;
using ReactiveUI;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Windows.Input;
using VideoLib;

namespace ImageViewer
{
    public class ImageInformationItem
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class ImageInformationControlModel : ReactiveObject
    {
        private bool _isImageInformationVisible;
        public bool IsImageInformationVisible
        {
            set
            {
                // Returning early on an unchanged value skips the rebuild, so setting the same
                // value twice does not reread the file.
                if (this._isImageInformationVisible == value) return;
                this.RaiseAndSetIfChanged(ref _isImageInformationVisible, value);
                UpdateInfomations();
            }
            get => _isImageInformationVisible; 
        }

        private string _fullFileName;
        public string FullFileName 
        { 
            set
            {
                if (this._fullFileName == value) return;
                this.RaiseAndSetIfChanged(ref _fullFileName, value);
                UpdateInfomations();
            }
            get => _fullFileName; 
        }

        private void UpdateInfomations()
        {
            // Clearing first means a hidden panel, empty path or missing file leaves an empty list
            // rather than stale details.
            ImageInformationItems.Clear();
            if (String.IsNullOrEmpty(FullFileName) || !System.IO.File.Exists(FullFileName) || !this.IsImageInformationVisible) return;

            if (ImageHelper.IsSupportedImage(FullFileName))
            {
                ImageProfile profile = new ImageProfile(FullFileName);
                var keyValues = profile.Profiles;
                foreach (var p in keyValues)
                {
                    ImageInformationItems.Add(new ImageInformationItem { Name = p.Key, Value = p.Value });
                }
            }
            else
            {
                var thumbhandle = ThumbnailManager.Instance.GetThumbnailHandler(FullFileName);
                if(thumbhandle is VideoThumbnailHandler)
                {
                    VideoProfile profile = new VideoProfile(FullFileName, true);
                    var keyValues = profile.Profiles;
                    foreach (var p in keyValues)
                    {
                        ImageInformationItems.Add(new ImageInformationItem { Name = p.Key, Value = p.Value });
                    }
                }
            }
        }

        public ObservableCollection<ImageInformationItem> ImageInformationItems { get; set; } = new ObservableCollection<ImageInformationItem>();  
    }
}
