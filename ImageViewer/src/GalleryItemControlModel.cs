/*
 * ReactiveUI view model for one gallery entry that holds a name, a thumbnail bitmap, a full path
 * and a video flag, with each setter raising change notification only when the value differs.
 * Setting FullPath also asks ThumbnailManager for that path's handler and sets IsVideo when it is
 * a VideoThumbnailHandler.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using ReactiveUI;

namespace ImageViewer;

public class GalleryItemControlModel:ReactiveObject
{
   private string  _name;
   private Bitmap _thumbImage;

   private bool _isVideo;
   

   private string  _fullPath;


   public string  Name
   {
      get { return _name; }
      set { this.RaiseAndSetIfChanged(ref _name, value); }
   }

   public Bitmap ThumbImage
   {
      get { return _thumbImage; }
      set { this.RaiseAndSetIfChanged(ref _thumbImage, value); }
   }


   public bool IsVideo
   {
      get
      {
         return _isVideo;
      }
      set
      {
         this.RaiseAndSetIfChanged(ref _isVideo, value);
      }
   }



   public string FullPath
   {
      get { return _fullPath; }
      set
      {
         this.RaiseAndSetIfChanged(ref _fullPath, value);
         // This runs on every assignment, even when the path is unchanged, because
         // RaiseAndSetIfChanged does not stop the lines after it.
         var hr=File.Base.ThumbnailManager.Instance.GetThumbnailHandler(value);
         IsVideo = hr is VideoLib.VideoThumbnailHandler;
      }
   }

   public GalleryItemControlModel()
   {
   }

   public GalleryItemControlModel(string fullPath)
   {
      FullPath = fullPath;
      // Name is only the file-name part of the path, e.g. "C:\pics\a.mp4" gives "a.mp4".
      Name=System.IO.Path.GetFileName(fullPath);

   }
}
