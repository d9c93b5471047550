/*
 * Produces thumbnails of one fixed size through a background queue backed by memory and disk
 * caches. GetThumbAsync only enqueues a request. A loop started by the constructor dequeues it,
 * reuses a cached PNG while the source's write time still matches, and otherwise asks the handler
 * registered for the extension. It then raises ThumbCreated and runs the callback. Cache records
 * are loaded from and saved to a JSON file in a size-specific folder, with saves batched by a
 * one-second timer.
 */
using Avalonia.Media.Imaging;
using File.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Utils;

namespace File.Base;

/// <summary>
/// 缩略图管理
/// </summary>
public class ThumbnailCreater
{
    /// <summary>
    /// Raised on the background loop after every processed request, including those where no
    /// thumbnail could be made.
    /// </summary>
    public EventHandler<ThumbCreatedEventArgs>? ThumbCreated;

    /// <summary>
    /// 缩略图大小
    /// </summary>
    public int ThumbnailSize { get; set; } = 128;

    /// <summary>
    /// Filled by GetThumbAsync from any thread and drained only by ProcessQueueAsync, in arrival
    /// order.
    /// </summary>
    private ConcurrentQueue<ThumbInfo> _queue = new ConcurrentQueue<ThumbInfo>();

    public string ThumbFolderPath { get; set; }

    public CancellationTokenSource CancellationToken { get; set; } = new CancellationTokenSource();

    /// <summary>
    /// Maps a source path to its thumbnail record, including the write time and PNG file name; the
    /// timer serializes this dictionary.
    /// </summary>
    public Dictionary<string, ThumbInfo> ThumbInfoCache { get; set; } = new Dictionary<string, ThumbInfo>();

    public string ThumbInfoCacheFileName { get; set; } = "ThumbInfoCache.json";

    public bool UpdateThumbForce { get; set; }

    /// <summary>
    /// Keys are compared with lower-cased extensions that keep their leading dot, as
    /// Path.GetExtension returns them.
    /// </summary>
    public Dictionary<string, ThumbnailHandler> SupportedFileExt { get; set; } = new Dictionary<string, ThumbnailHandler>();

    /// <summary>
    /// The first handler registered for an extension keeps it; later handlers listing the same
    /// extension are ignored for it.
    /// </summary>
    public void AddThumbnailHandler(ThumbnailHandler handler)
    {
        if (handler == null)
        {
            throw new ArgumentNullException(nameof(handler), "Handler cannot be null.");
        }

        foreach (var ext in handler.SupportedExtensions)
        {
            if (!SupportedFileExt.ContainsKey(ext))
            {
                SupportedFileExt.Add(ext, handler);
            }
        }
    }

    private System.Timers.Timer? _timer;

    public ThumbnailCreater(int thumbnailSize)
    {
        // The folder path is fixed here from the size (for example Cache128), so changing
        // ThumbnailSize later does not move the folder or the cache.
        ThumbnailSize = thumbnailSize;

        ThumbFolderPath = Path.Combine([Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            SettingDefine.CompanyName, SettingDefine.ProductName, "Thumb", $"Cache{ThumbnailSize}"]);

        var fileName = Path.Combine(ThumbFolderPath, ThumbInfoCacheFileName);

        // 从JSON文件中加载ThumbInfoCache
        try
        {
            // A missing or unreadable cache file leaves the empty dictionary in place; read errors
            // are logged.
            if (System.IO.File.Exists(fileName))
            {
                var content = System.IO.File.ReadAllText(fileName);
                var thumbInfoCache = JsonSerializer.Deserialize<Dictionary<string, ThumbInfo>>(content);
                if (thumbInfoCache != null)
                {
                    ThumbInfoCache = thumbInfoCache;
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }

        try
        {
            // AutoReset stays true, but the handler stops the timer first, so each start produces
            // one save. AddThumbToCache restarts the timer, which delays the write until a second
            // passes without new entries. The first save comes one second after construction.
            _timer = new System.Timers.Timer(1000);

            _timer.Elapsed += (sender, e) =>
            {
                _timer?.Stop();
                JsonSerializerOptions options = new JsonSerializerOptions
                {
                    WriteIndented = true // 这会使JSON输出格式化
                };
                string json = JsonSerializer.Serialize(ThumbInfoCache, options);

                string? directoryPath = Path.GetDirectoryName(fileName);
                if (!string.IsNullOrWhiteSpace(directoryPath) && !Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }

                System.IO.File.WriteAllText(fileName, json);

            };

            _timer.Start();
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }

        // The queue loop runs on the thread pool for the object's lifetime, until
        // CancellationToken is cancelled.
        Task.Run(() => ProcessQueueAsync());
    }

    /// <summary>
    /// Returns immediately after fixing the PNG name from the path. The callback runs later on the
    /// background loop, not on the caller's thread.
    /// </summary>
    public void GetThumbAsync(string fullName, Action<ThumbInfo>? callback = null)
    {
        var thumbInfo = new ThumbInfo
        {
            FullPath = fullName,
            Size = ThumbnailSize,
            ThumbImageFileName = GetThumbFileName(fullName),
            Callback = callback,
        };
        _queue.Enqueue(thumbInfo);
    }

    public void Close()
    {
        CancellationToken?.Cancel();
    }

    public void ClearCache()
    {
        // Deletes the folder with its PNGs and JSON file. Directory.Delete throws if the folder is
        // missing, and the in-memory ThumbInfoCache is left as it is.
        Directory.Delete(ThumbFolderPath, true);
    }

    protected async Task ProcessQueueAsync()
    {
        while (true)
        {
            // Checked once per pass. A cancelled Task.Delay throws, the catch logs it, and the
            // next pass leaves the loop here.
            if (CancellationToken.IsCancellationRequested)
            {
                break;
            }

            try
            {
                // Handles one request at a time: the next is not dequeued until this one's
                // generation, event and callback have finished.
                if (_queue.TryDequeue(out var thumbInfo))
                {
                    await UpdateThumbAsync(thumbInfo);

                    ThumbCreated?.Invoke(this, new ThumbCreatedEventArgs
                    {
                        ThumbInfo = thumbInfo
                    });

                    if (thumbInfo.Callback != null)
                    {
                        thumbInfo.Callback.Invoke(thumbInfo);
                    }
                }
                else
                {
                    await Task.Delay(10, CancellationToken.Token);
                }
            }
            catch (Exception ex)
            {
                // A failing request is logged and skipped; its event and callback do not fire if
                // the failure came before them.
                Logger.Error(ex);
            }
        }
    }

    private void AddThumbToCache(ThumbInfo thumbInfo)
    {
        if (string.IsNullOrWhiteSpace(thumbInfo.FullPath) || thumbInfo.ThumbImage == null)
        {
            return;
        }

        // 将缩略图添加到缓存中
        FileInfo fileInfo = new FileInfo(thumbInfo.FullPath);
        thumbInfo.ImageLastWriteTime = fileInfo.LastWriteTime;

        if (!Directory.Exists(ThumbFolderPath))
        {
            Directory.CreateDirectory(ThumbFolderPath);
        }

        // An existing PNG is kept rather than overwritten. A forced refresh still gets a new file
        // because RemoveCache deletes the old one first.
        if (!string.IsNullOrEmpty(thumbInfo.ThumbImageFileName) && !System.IO.File.Exists(thumbInfo.ThumbImageFileName))
        {
            thumbInfo.ThumbImage.Save(thumbInfo.ThumbImageFileName);
        }

        // Keyed by the normalized FileInfo.FullName. An existing entry for that key is replaced.
        ThumbInfoCache[fileInfo.FullName] = thumbInfo;

        // Restarting resets the one-second countdown, so a burst of new thumbnails causes a single
        // save.
        if (_timer != null)
        {
            _timer.Stop();
            _timer.Start();
        }
    }

    /// <summary>
    /// 用文件完整路径的Md5码作为文件名
    /// </summary>
    /// <param name="fullPath"></param>
    /// <returns></returns>
    private string GetThumbFileName(string fullPath)
    {
        // The hex digest is upper case and 32 characters long, and differently cased spellings of
        // one path give different names.
        string fileName = BitConverter.ToString(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(fullPath))).Replace("-", "") + ".png";

        return Path.Combine(ThumbFolderPath, fileName);
    }

    private void RemoveCache(ThumbInfo thumbInfo)
    {
        // Does nothing when the source file no longer exists, so entries for deleted files remain
        // in the cache.
        if (string.IsNullOrWhiteSpace(thumbInfo.FullPath) || !System.IO.File.Exists(thumbInfo.FullPath))
        {
            return;
        }

        if (ThumbInfoCache.ContainsKey(thumbInfo.FullPath))
        {
            ThumbInfoCache.Remove(thumbInfo.FullPath);
        }

        if (!string.IsNullOrEmpty(thumbInfo.ThumbImageFileName) && System.IO.File.Exists(thumbInfo.ThumbImageFileName))
        {
            System.IO.File.Delete(thumbInfo.ThumbImageFileName);
        }
    }

    /// <summary>
    /// Returns true and sets thumbInfo.ThumbImage when a usable cached image exists. A stale or
    /// unloadable entry is removed and false is returned, so the caller regenerates it. A
    /// write-time difference in either direction counts as stale.
    /// </summary>
    private bool GetThumbFromCache(ThumbInfo thumbInfo)
    {
        if (string.IsNullOrWhiteSpace(thumbInfo.FullPath) || !System.IO.File.Exists(thumbInfo.FullPath))
        {
            return false;
        }

        // 检查缓存中是否已经存在缩略图
        if (ThumbInfoCache.TryGetValue(thumbInfo.FullPath, out var cachedThumb))
        {
            // 判断文件修改时间是否改变
            FileInfo fileInfo = new FileInfo(thumbInfo.FullPath);
            if (cachedThumb.ImageLastWriteTime != fileInfo.LastWriteTime)
            {
                // 如果文件修改时间改变，删除缓存并返回false
                RemoveCache(thumbInfo);

                return false;
            }

            // 如果缩略图已经被释放，从ThumbImageFileName读取文件生成图像，赋值到 cachedThumb.ThumbImage
            if (cachedThumb.ThumbImage == null && !string.IsNullOrEmpty(cachedThumb.ThumbImageFileName))
            {
                if (System.IO.File.Exists(cachedThumb.ThumbImageFileName))
                {
                    cachedThumb.ThumbImage = new Bitmap(cachedThumb.ThumbImageFileName);
                }
            }

            // 如果仍然没有缩略图，删除缓存并返回false
            if (cachedThumb.ThumbImage == null)
            {
                RemoveCache(thumbInfo);

                return false;
            }

            thumbInfo.ThumbImage = cachedThumb.ThumbImage;

            return true;
        }

        // 如果缩略图不在内存缓存中，检查磁盘缓存 根据文件完整路径的Md5码检查文件形成的缩略图名称是否存在
        string thumbImageFileName = GetThumbFileName(thumbInfo.FullPath);
        // A PNG left from an earlier session but missing from the dictionary is loaded and
        // registered again, which records the current write time.
        if (System.IO.File.Exists(thumbImageFileName))
        {
            thumbInfo.ThumbImage = new Bitmap(thumbImageFileName);

            // 将缩略图添加到缓存中
            AddThumbToCache(thumbInfo);

            return true;
        }

        return false;
    }

    public bool IsSupported(string filePath)
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            return false;
        }

        var extension = Path.GetExtension(filePath).ToLower();

        return SupportedFileExt.Keys.Contains(extension);
    }

    public ThumbnailHandler? GetThumbnailHandler(string filePath)
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            return null;
        }

        var extension = Path.GetExtension(filePath).ToLower();

        if (SupportedFileExt.TryGetValue(extension, out var handler))
        {
            return handler;
        }

        return null;
    }

    private async Task UpdateThumbAsync(ThumbInfo thumbInfo)
    {
        // Missing or unsupported files return without an image, but the caller still raises the
        // event and callback.
        if (string.IsNullOrWhiteSpace(thumbInfo.FullPath) || !System.IO.File.Exists(thumbInfo.FullPath) || !IsSupported(thumbInfo.FullPath))
        {
            return;
        }

        // 如果在缩略图目录下，则直接拿来用
        if (Path.GetDirectoryName(thumbInfo.FullPath)?.Equals(ThumbFolderPath, StringComparison.OrdinalIgnoreCase) == true)
        {
            // A file already inside the thumbnail folder serves as its own thumbnail and is not
            // added to the cache.
            thumbInfo.ThumbImageFileName = thumbInfo.FullPath;
            thumbInfo.ThumbImage = new Bitmap(thumbInfo.ThumbImageFileName);

            return;
        }

        if (UpdateThumbForce)
        {
            RemoveCache(thumbInfo);
        }
        else if (GetThumbFromCache(thumbInfo))
        {
            return;
        }

        // 获取文件缩略图
        thumbInfo.ThumbImage = await CreateThumbnailAsync(thumbInfo.FullPath, thumbInfo.ThumbImageFileName);

        // 将缩略图添加到缓存中
        AddThumbToCache(thumbInfo);
    }

    /// <summary>
    /// Returns null when no handler matches or the handler throws. When a handler runs, its
    /// duration is logged at debug level.
    /// </summary>
    private async Task<Bitmap?> CreateThumbnailAsync(string filePath, string thumbImageFileName)
    {
        var extension = Path.GetExtension(filePath).ToLower();

        if (SupportedFileExt.TryGetValue(extension, out var handler))
        {
            if (handler != null)
            {
                Stopwatch sw = Stopwatch.StartNew();

                Bitmap? bitmap = null;
                try
                {
                    bitmap = await handler.CreateThumbnailAsync(filePath, thumbImageFileName, ThumbnailSize);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }

                sw.Stop();
                Logger.Debug($"ThumbnailManager.CreateThumbnailAsync {filePath} {sw.ElapsedMilliseconds}ms");

                return bitmap;
            }
        }

        return null;
    }
}
