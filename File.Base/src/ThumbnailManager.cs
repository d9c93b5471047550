/*
 * Shared single entry point that routes thumbnail requests to one of two ThumbnailCreater
 * instances, 128 and 256 pixels, by the requested size. Handlers are registered with both, and
 * each creator's ThumbCreated is re-raised through this class's event.
 */
using Avalonia.Media.Imaging;
using File.Model;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;

namespace File.Base;

/// <summary>
/// 缩略图管理
/// </summary>
public class ThumbnailManager
{
    public EventHandler<ThumbCreatedEventArgs>? ThumbCreated;

    /// <summary>
    /// These static fields must stay above Instance. Static initializers run in textual order, so
    /// the creators built by Instance would otherwise receive 0.
    /// </summary>
    public static int SmallThumbnailSize = 128;

    public static int LargeThumbnailSize = 256;

    public static ThumbnailManager Instance { get; } = new ThumbnailManager();

    ThumbnailCreater SmallCreater { get; set; } = new ThumbnailCreater(SmallThumbnailSize);

    ThumbnailCreater LargeCreater { get; set; } = new ThumbnailCreater(LargeThumbnailSize);

    public void AddThumbnailHandler(ThumbnailHandler handler)
    {
        SmallCreater.AddThumbnailHandler(handler);
        LargeCreater.AddThumbnailHandler(handler);
    }

    private ThumbnailManager()
    {
        // Forwarded events keep the creator as sender, not this manager.
        SmallCreater.ThumbCreated += (sender, args) =>
        {
            ThumbCreated?.Invoke(sender, args);
        };

        LargeCreater.ThumbCreated += (sender, args) =>
        {
            ThumbCreated?.Invoke(sender, args);
        };
    }

    private ThumbnailCreater GetThumbnailSize(int size)
    {
        // Sizes up to 128 use the small creator and anything larger the 256 one. So 64 gets
        // 128-pixel thumbnails and 200 gets 256-pixel ones.
        if (size <= SmallThumbnailSize)
        {
            return SmallCreater;
        }

        return LargeCreater;
    }

    public void GetThumbAsync(string fullName, int size, Action<ThumbInfo>? callback = null)
    {
        GetThumbnailSize(size).GetThumbAsync(fullName, callback);
    }

    public void Close()
    {
        SmallCreater?.Close();
        LargeCreater?.Close();
    }

    public void ClearCache()
    {
        // If the first ClearCache throws, the large cache is not cleared.
        SmallCreater?.ClearCache();
        LargeCreater?.ClearCache();
    }

    public bool IsSupported(string filePath)
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            return false;
        }

        var extension = Path.GetExtension(filePath).ToLower();

        // The small creator's table stands for both, because AddThumbnailHandler adds every
        // handler to both creators.
        return SmallCreater.SupportedFileExt.Keys.Contains(extension);
    }

    public ThumbnailHandler? GetThumbnailHandler(string filePath)
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            return null;
        }

        var extension = Path.GetExtension(filePath).ToLower();

        if (SmallCreater.SupportedFileExt.TryGetValue(extension, out var handler))
        {
            return handler;
        }
        
        return null;
    }
}
