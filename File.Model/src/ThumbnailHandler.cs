/*
 * Base thumbnail handler whose defaults report no support, fail initialization and produce a null
 * bitmap, along with the info record and routed event args that carry a thumbnail result.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace File.Model
{
    public class ThumbCreatedEventArgs : RoutedEventArgs
    {
        public ThumbCreatedEventArgs() { }
        public ThumbCreatedEventArgs(RoutedEvent routedEvent) : base(routedEvent) { }
        public ThumbInfo ThumbInfo { get; set; }
    }

    public class ThumbInfo
    {
        public string FullPath { get; set; }
        public int Size { get; set; }
        public string ThumbImageFileName { get; set; }

        /// <summary>
        /// Callback and ThumbImage are left out of JSON, so a stored ThumbInfo keeps the path,
        /// size, file name, write time and data, but not the bitmap or callback.
        /// </summary>
        [JsonIgnore]
        public Action<ThumbInfo> Callback { get; set; }
        public DateTime? ImageLastWriteTime { get; set; }

        [JsonIgnore]
        public Bitmap ThumbImage { get; set; }
        public object data { get; set; }
    }

    public class ThumbnailHandler
    {
        public virtual bool Init()
        {
            return false;
        }

        public virtual bool IsSupported(string fullPath)
        {
            return false;
        }

        public virtual async Task<Bitmap> CreateThumbnailAsync(string fullPath, string thumbImageFileName, int size)
        {
            // Completes at once with null.
            return await Task.FromResult<Bitmap>(null);
        }

        public virtual List<string> SupportedExtensions { get; } = [];
    }
}
