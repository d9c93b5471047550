/*
 * Supplies Avalonia images for the file explorer: theme-coloured vector icons drawn from Phosphor
 * geometry, and Windows shell icons for files and drives. The static constructor renders the
 * default vector set on the UI thread and renders it again whenever the application theme variant
 * changes. GetFileIcon gives non-drive directories the folder image and sends everything else to
 * DoGetFileIcon. DoGetFileIcon checks a small or large cache, then asks the shell system image
 * list and rejects icons whose visible content is too small. It falls back to the plain SHGFI_ICON
 * handle. Any failure ends in the unknown-file image, and GetDriveIcon adds its own cache keyed by
 * drive name.
 */
using Avalonia;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using File.Base;
using File.Model;
using IconPacks.Avalonia.PhosphorIcons;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Vanara.PInvoke;
using Vanara.Windows.Shell;
using static Vanara.PInvoke.Shell32;

namespace File.Explorer;

/// <summary>
/// All state is static and shared by every caller in the process. The two shell-icon caches are
/// keyed by the tmpPath computed in DoGetFileIcon and are never pruned here.
/// </summary>
internal static class IconHelper
{
    /// <summary>
    /// Used only inside UpdateDefaultIcon, so changing it affects the vector icons the next time
    /// they are rendered. Small shell icons come from the 48-pixel SHIL_EXTRALARGE list instead.
    /// </summary>
    public static int SmallIconSize = 48;

    /// <summary>
    /// Vector icon size for the Large properties, matching the 256-pixel SHIL_JUMBO list used for
    /// large shell icons.
    /// </summary>
    public static int LargeIconSize = 256;

    /// <summary>
    /// Each cache is guarded by locking the dictionary instance itself, both for lookups and for
    /// inserts.
    /// </summary>
    private static readonly Dictionary<string, Avalonia.Media.IImage> CachedIcons = new();
    private static readonly Dictionary<string, Avalonia.Media.IImage> CachedLargeIcons = new();
    /// <summary>
    /// Keyed only by the drive name passed to GetDriveIcon.
    /// </summary>
    private static readonly Dictionary<string, Avalonia.Media.IImage> CachedDriveIcons = new();

    /// <summary>
    /// This property and the small ones after it are assigned by UpdateDefaultIcon and stay null
    /// until it first succeeds.
    /// </summary>
    public static Avalonia.Media.IImage MyComputerImage { get; set; }

    public static Avalonia.Media.IImage DriveImage { get; set; }

    public static Avalonia.Media.IImage FolderImage { get; set; }

    public static Avalonia.Media.IImage FolderImageSystem { get; set; }

    public static Avalonia.Media.IImage FolderImageHidden { get; set; }

    public static Avalonia.Media.IImage FolderOpenedImage { get; set; }

    public static Avalonia.Media.IImage EmptyFolderImage { get; set; }

    public static Avalonia.Media.IImage UnknownFileImage { get; set; }

    public static Avalonia.Media.IImage MissingFileImage { get; set; }

    public static Avalonia.Media.IImage HomeImage { get; set; }

    public static Avalonia.Media.IImage LockImage { get; set; }

    /// <summary>
    /// Large counterparts rendered at LargeIconSize, mostly with the duotone variants of the small
    /// set's shapes.
    /// </summary>
    public static Avalonia.Media.IImage MyComputerImageLarge { get; set; }

    public static Avalonia.Media.IImage DriveImageLarge { get; set; }

    public static Avalonia.Media.IImage FolderImageLarge { get; set; }

    public static Avalonia.Media.IImage FolderImageSystemLarge { get; set; }

    public static Avalonia.Media.IImage FolderImageHiddenLarge { get; set; }

    public static Avalonia.Media.IImage FolderOpenedImageLarge { get; set; }

    public static Avalonia.Media.IImage EmptyFolderImageLarge { get; set; }

    public static Avalonia.Media.IImage UnknownFileImageLarge { get; set; }

    public static Avalonia.Media.IImage MissingFileImageLarge { get; set; }

    public static Avalonia.Media.IImage HomeImageLarge { get; set; }

    public static Avalonia.Media.IImage LockImageLarge { get; set; }

    /// <summary>
    /// Subscribes to theme changes only if Application.Current already exists when the class is
    /// first used. The Invoke call renders synchronously, blocking a non-UI caller until it
    /// finishes, so the images are populated before the first member access returns.
    /// </summary>
    static IconHelper()
    {
        if (Application.Current != null)
        {
            Application.Current.ActualThemeVariantChanged += (s, e) =>
            {
                UpdateDefaultIcon();
            };
        }

        Dispatcher.UIThread.Invoke(() =>
        {
            UpdateDefaultIcon();
        });
    }

    /// <summary>
    /// Any exception is swallowed. If rendering fails partway, properties assigned before the
    /// failure hold new images and the rest keep their previous values, which are null on the first
    /// run.
    /// </summary>
    public static void UpdateDefaultIcon()
    {
        try
        {
            // The brush starts as a mid gray. The theme resource "SemiColorText1" replaces it
            // whenever it resolves to a Color, so the dark-theme branch only matters when that
            // resource is absent.
            var color = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.FromRgb(105, 105, 105));
            if (Application.Current != null)
            {
                if (Application.Current!.ActualThemeVariant == Avalonia.Styling.ThemeVariant.Dark)
                {
                    color = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.FromRgb(105, 105, 105));
                }

                if (Application.Current.Resources.TryGetResource("SemiColorText1", null, out var c)
                    && c is Avalonia.Media.Color ac)
                {
                    color = new Avalonia.Media.SolidColorBrush(ac);
                }
            }
            var size = SmallIconSize;
            // Bundled asset used as the substitute whenever GeometryToBitmap returns null for an
            // icon.
            var unknown = new Avalonia.Media.Imaging.Bitmap(
                Avalonia.Platform.AssetLoader.Open(new Uri("avares://File.Explorer/Assets/unknown.png")));
            #region small
            MyComputerImage =
                Libs.UI.Image.ImageHelper.GeometryToBitmap(new PackIconPhosphorIcons { Kind = PackIconPhosphorIconsKind.DesktopRegular, Background = color }.Data, color, size) ?? unknown;
            DriveImage =
                Libs.UI.Image.ImageHelper.GeometryToBitmap(new PackIconPhosphorIcons { Kind = PackIconPhosphorIconsKind.DeviceMobileRegular, Background = color }.Data, color, size) ?? unknown;
            FolderImage =
                Libs.UI.Image.ImageHelper.GeometryToBitmap(new PackIconPhosphorIcons { Kind = PackIconPhosphorIconsKind.FolderRegular, Background = color }.Data, color, size) ?? unknown;
            FolderImageSystem =
                Libs.UI.Image.ImageHelper.GeometryToBitmap(new PackIconPhosphorIcons { Kind = PackIconPhosphorIconsKind.FolderStarRegular, Background = color }.Data, color, size) ?? unknown;
            FolderImageHidden =
                Libs.UI.Image.ImageHelper.GeometryToBitmap(new PackIconPhosphorIcons { Kind = PackIconPhosphorIconsKind.FolderDashedRegular, Background = color }.Data, color, size) ?? unknown;
            FolderOpenedImage =
                Libs.UI.Image.ImageHelper.GeometryToBitmap(new PackIconPhosphorIcons { Kind = PackIconPhosphorIconsKind.FolderOpenRegular, Background = color }.Data, color, size) ?? unknown;
            EmptyFolderImage =
                Libs.UI.Image.ImageHelper.GeometryToBitmap(new PackIconPhosphorIcons { Kind = PackIconPhosphorIconsKind.FolderSimpleRegular, Background = color }.Data, color, size) ?? unknown;
            UnknownFileImage =
                Libs.UI.Image.ImageHelper.GeometryToBitmap(new PackIconPhosphorIcons { Kind = PackIconPhosphorIconsKind.FileDashedRegular, Background = color }.Data, color, size) ?? unknown;
            MissingFileImage =
                Libs.UI.Image.ImageHelper.GeometryToBitmap(new PackIconPhosphorIcons { Kind = PackIconPhosphorIconsKind.FileXRegular, Background = color }.Data, color, size) ?? unknown;
            HomeImage =
                Libs.UI.Image.ImageHelper.GeometryToBitmap(new PackIconPhosphorIcons { Kind = PackIconPhosphorIconsKind.HouseSimpleRegular, Background = color }.Data, color, size) ?? unknown;
            LockImage =
                Libs.UI.Image.ImageHelper.GeometryToBitmap(new PackIconPhosphorIcons { Kind = PackIconPhosphorIconsKind.LockRegular, Background = color }.Data, color, size) ?? unknown;
            #endregion small
            // The large region reuses the same brush and fallback bitmap and changes only the
            // render size.
            size = LargeIconSize;
            #region large
            MyComputerImageLarge =
                Libs.UI.Image.ImageHelper.GeometryToBitmap(new PackIconPhosphorIcons { Kind = PackIconPhosphorIconsKind.DesktopRegular, Background = color }.Data, color, size) ?? unknown;
            DriveImageLarge =
                Libs.UI.Image.ImageHelper.GeometryToBitmap(new PackIconPhosphorIcons { Kind = PackIconPhosphorIconsKind.DeviceSsdRegular, Background = color }.Data, color, size) ?? unknown;
            FolderImageLarge =
                Libs.UI.Image.ImageHelper.GeometryToBitmap(new PackIconPhosphorIcons { Kind = PackIconPhosphorIconsKind.FolderDuotone, Background = color }.Data, color, size) ?? unknown;
            FolderImageSystemLarge =
                Libs.UI.Image.ImageHelper.GeometryToBitmap(new PackIconPhosphorIcons { Kind = PackIconPhosphorIconsKind.FolderStarDuotone, Background = color }.Data, color, size) ?? unknown;
            FolderImageHiddenLarge =
                Libs.UI.Image.ImageHelper.GeometryToBitmap(new PackIconPhosphorIcons { Kind = PackIconPhosphorIconsKind.FolderDashedDuotone, Background = color }.Data, color, size) ?? unknown;
            FolderOpenedImageLarge =
                Libs.UI.Image.ImageHelper.GeometryToBitmap(new PackIconPhosphorIcons { Kind = PackIconPhosphorIconsKind.FolderOpenDuotone, Background = color }.Data, color, size) ?? unknown;
            EmptyFolderImageLarge =
                Libs.UI.Image.ImageHelper.GeometryToBitmap(new PackIconPhosphorIcons { Kind = PackIconPhosphorIconsKind.FolderSimpleDuotone, Background = color }.Data, color, size) ?? unknown;
            UnknownFileImageLarge =
                Libs.UI.Image.ImageHelper.GeometryToBitmap(new PackIconPhosphorIcons { Kind = PackIconPhosphorIconsKind.FileDuotone, Background = color }.Data, color, size) ?? unknown;
            MissingFileImageLarge =
                Libs.UI.Image.ImageHelper.GeometryToBitmap(new PackIconPhosphorIcons { Kind = PackIconPhosphorIconsKind.FileXDuotone, Background = color }.Data, color, size) ?? unknown;
            HomeImageLarge =
                Libs.UI.Image.ImageHelper.GeometryToBitmap(new PackIconPhosphorIcons { Kind = PackIconPhosphorIconsKind.HouseSimpleDuotone, Background = color }.Data, color, size) ?? unknown;
            LockImageLarge =
                Libs.UI.Image.ImageHelper.GeometryToBitmap(new PackIconPhosphorIcons { Kind = PackIconPhosphorIconsKind.LockRegular, Background = color }.Data, color, size) ?? unknown;
            #endregion large
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Drives are excluded from the directory shortcut so they reach the shell lookup and get their
    /// own icons. Exceptions are logged, and a null result becomes the unknown-file image. The
    /// method returns null only if that property is itself null.
    /// </summary>
    public static Avalonia.Media.IImage? GetFileIcon(string path, bool large = false)
    {
        if (Directory.Exists(path) && !FolderUtils.IsDriver(path))
        {
            return large ? FolderImageLarge : FolderImage;
        }
        Avalonia.Media.IImage? image = null;
        try
        {
            image = DoGetFileIcon(path, large);
        }
        catch (Exception ex)
        {
            Utils.Logger.Error(ex);
        }
        return image ?? (large ? UnknownFileImageLarge : UnknownFileImage);
    }

    private static Avalonia.Media.IImage? DoGetFileIcon(string path, bool large = false)
    {
        // Lower-casing makes the extension cache key case-insensitive, so "a.TXT" and "b.txt"
        // share ".txt". A path with no extension yields an empty string.
        var extension = Path.GetExtension(path).ToLower() ?? "";
        var isLink = FileUtils.IsLink(path);
        // The full path is the cache key when the extension is listed in FileWithIcon, when the
        // file is a link, or when there is no extension. Otherwise all files with that extension
        // share one entry. If Setting.Instance is null, the comparison is false and the extension
        // rule applies.
        var tmpPath = (Setting.Instance?.FileWithIcon.Contains(extension) == true) || isLink ||
                      string.IsNullOrWhiteSpace(extension) ? path : extension;
        // 尝试从缓存中获取
        if (large)
        {
            // The lock covers only the lookup. Two threads missing the same key both query the
            // shell, and the later insert replaces the earlier one.
            lock (CachedLargeIcons)
            {
                if (CachedLargeIcons.TryGetValue(tmpPath, out var iconView))
                {
                    return iconView;
                }
            }
        }
        else
        {
            lock (CachedIcons)
            {
                if (CachedIcons.TryGetValue(tmpPath, out var iconView))
                {
                    return iconView;
                }
            }
        }
        SHFILEINFO shInfo = default;
        var attr = FileAttributes.Normal;
        var flags = SHGFI.SHGFI_SYSICONINDEX;

        // Links omit SHGFI_USEFILEATTRIBUTES, so the shell inspects the actual file and adds the
        // link overlay.
        if (isLink)
        {
            attr = FileAttributes.None;
            // 获取链接指向指向的目标文件的图标
            flags = SHGFI.SHGFI_LINKOVERLAY | SHGFI.SHGFI_SYSICONINDEX;
        }
        else
        {
            attr = FileAttributes.Normal;
            // With SHGFI_USEFILEATTRIBUTES and Normal, the shell picks the icon from the name
            // alone without touching the file. This matches sharing one cache entry per extension.
            flags = SHGFI.SHGFI_SYSICONINDEX | SHGFI.SHGFI_USEFILEATTRIBUTES;
        }

        HICON hIcon = default;
        try
        {
            // The return value is not checked. Success is judged by shInfo.iIcon, the index into
            // the system image list.
            SHGetFileInfo(path, attr, ref shInfo, Marshal.SizeOf(shInfo), flags);
            var imageList = GetImageList(large);
            // 成功后，iIcon表示了图标在系统图像列表中的位置
            if (imageList != null && shInfo.iIcon >= 0)
            {
                // IsIconValidSize rejects icons whose opaque content fills too little of the slot.
                // For example, a 48-pixel icon centred in a 256-pixel jumbo cell covers at most
                // 48/256 = 0.19 of each side. Clearing hIcon sends such icons to the fallback
                // below.
                hIcon = (HICON)imageList?.GetIcon(shInfo.iIcon, Vanara.PInvoke.ComCtl32.IMAGELISTDRAWFLAGS.ILD_TRANSPARENT);
                if (!IsIconValidSize(hIcon))
                {
                    hIcon = default;
                }
            }
        }
        catch (Exception ex)
        {
            Utils.Logger.Error(ex);
        }

        // Exceptions from this second query are not caught here and propagate to GetFileIcon,
        // which logs them. SHGFI_ICON alone returns the shell's standard large icon handle in
        // shInfo.hIcon.
        if (hIcon == default || hIcon.IsInvalid)
        {
            flags = SHGFI.SHGFI_ICON;
            attr = FileAttributes.None;

            SHGetFileInfo(path, attr, ref shInfo, Marshal.SizeOf(shInfo), flags);
            hIcon = shInfo.hIcon;
        }

        if (hIcon == default || hIcon.IsInvalid)
        {
            Utils.Logger.Error($"无法获取 {path} 的图标");
            // Failures are not cached, so the next call for the same key queries the shell again.
            return null;
        }

        // The conversion must happen before DestroyIcon, because the bitmap is read from the
        // handle, which the destroy call releases.
        var image = Libs.UI.Image.ImageHelper.IconToBitmap((IntPtr)hIcon);
        User32.DestroyIcon(hIcon);
        // A failed conversion is not cached, so later calls retry it.
        if (image == null)
        {
            return null;
        }

        if (large)
        {
            lock (CachedLargeIcons)
            {
                CachedLargeIcons[tmpPath] = image;
            }
        }
        else
        {
            lock (CachedIcons)
            {
                CachedIcons[tmpPath] = image;
            }
        }
        return image;
    }

    /// <summary>
    /// Returns the 256-pixel jumbo list for large and the 48-pixel extra-large list otherwise. The
    /// list is requested from the shell on each call. It is null when SHGetImageList fails, which
    /// DoGetFileIcon checks for.
    /// </summary>
    private static Vanara.PInvoke.ComCtl32.IImageList GetImageList(bool large)
    {
        Vanara.PInvoke.ComCtl32.IImageList? iImageListSmall = null;
        Vanara.PInvoke.ComCtl32.IImageList? iImageListLarge = null;
        if (large)
        {
            if (iImageListLarge == null)
            {
                var flag = SHIL.SHIL_JUMBO;
                object obj;
                if (SHGetImageList(flag, typeof(Vanara.PInvoke.ComCtl32.IImageList).GUID, out obj).Succeeded)
                {
                    iImageListLarge = obj as Vanara.PInvoke.ComCtl32.IImageList;
                }
            }

            return iImageListLarge!;
        }

        if (iImageListSmall == null)
        {
            var flag = SHIL.SHIL_EXTRALARGE;
            object obj;
            if (SHGetImageList(flag, typeof(Vanara.PInvoke.ComCtl32.IImageList).GUID, out obj).Succeeded)
            {
                iImageListSmall = obj as Vanara.PInvoke.ComCtl32.IImageList;
            }
        }

        return iImageListSmall!;
    }

    /// <summary>
    /// 判读图标的有效尺寸
    /// </summary>
    public static bool IsIconValidSize(Vanara.PInvoke.HICON hIcon, int expectedSize = 256)
    {
        // The handle is wrapped and cloned, then drawn into a managed bitmap. The cutoff is 0.6 of
        // width and height, and the expectedSize argument does not take part.
        var icon = (System.Drawing.Icon)Icon.FromHandle((IntPtr)hIcon).Clone();
        float minFillRatio = 0.6f;
        var bitmap = icon.ToBitmap();
        if (bitmap == null)
        {
            // The exception propagates to the try block in DoGetFileIcon, where it is logged.
            throw new ArgumentNullException(nameof(bitmap));
        }

        // 检查图像基本属性
        if (bitmap.Width <= 0 || bitmap.Height <= 0)
        {
            return false;
        }

        var width = bitmap.Width;
        var height = bitmap.Height;

        // 计算内容边界框（排除透明区域）
        var minX = width;
        // The box starts inverted (min at the far edge, max at -1), so the first content pixel
        // sets both ends. If no pixel qualifies, max stays below min.
        var minY = height;
        var maxX = -1;
        var maxY = -1;

        // Locking in Format32bppArgb fixes 4 bytes per pixel in B, G, R, A order, which is why
        // alpha is read at offset x * 4 + 3.
        var bitmapData = bitmap.LockBits(
            new Rectangle(0, 0, width, height),
            System.Drawing.Imaging.ImageLockMode.ReadOnly,
            PixelFormat.Format32bppArgb);

        var scan0 = bitmapData.Scan0;

        var stride = bitmapData.Stride;

        unsafe
        {
            var pixelData = (byte*)scan0.ToPointer();

            for (var y = 0; y < height; y++)
            {
                // Rows are addressed by Stride rather than width * 4, because GDI+ may pad each
                // row.
                var rowPtr = pixelData + (y * stride);
                for (var x = 0; x < width; x++)
                {
                    // 获取当前像素的Alpha值（第4个字节）
                    var alpha = rowPtr[x * 4 + 3];

                    // 检测不透明或半透明像素（设置阈值为16，可调整）
                    if (alpha > 16)
                    {
                        if (x < minX)
                        {
                            minX = x;
                        }

                        if (x > maxX)
                        {
                            maxX = x;
                        }

                        if (y < minY)
                        {
                            minY = y;
                        }

                        if (y > maxY)
                        {
                            maxY = y;
                        }
                    }
                }
            }
        }

        // 解锁位图数据
        bitmap.UnlockBits(bitmapData);

        // 没有检测到内容像素
        if (maxX < minX || maxY < minY)
        {
            // A fully transparent icon counts as invalid.
            return false;
        }

        // 计算内容边界框尺寸
        var contentWidth = maxX - minX + 1;
        // Example: content spanning x = 100..147 in a 256-wide bitmap gives 48 / 256 = 0.1875,
        // below 0.6, so the icon fails. Content spanning x = 20..235 gives 216 / 256 ≈ 0.84 and
        // passes on that axis.
        var contentHeight = maxY - minY + 1;

        // 计算内容填充率
        var widthRatio = (float)contentWidth / width;
        var heightRatio = (float)contentHeight / height;

        // 验证内容填充率是否达标
        return widthRatio >= minFillRatio && heightRatio >= minFillRatio;
    }

    /// <summary>
    /// Same bounding-box test, but it draws the icon itself into an expectedSize square with
    /// DrawIconEx and reads the pixels back through GetDIBits, with a default cutoff of 0.7.
    /// </summary>
    public static bool IsIconValidSize2(Vanara.PInvoke.HICON hIcon, int expectedSize = 256, float minFillRatio = 0.7f)
    {
        if (hIcon.IsNull)
        {
            return false;
        }

        var iconInfo = new Vanara.PInvoke.User32.ICONINFO();
        // GetIconInfo fails for a handle that is not a valid icon, and false is returned before
        // any GDI objects are created.
        if (!User32.GetIconInfo(hIcon, iconInfo))
        {
            return false;
        }

        // 获取图标的位图信息
        var memDC = Gdi32.CreateCompatibleDC(Gdi32.GdiGetDC(default));
        // A 32-bit bitmap is created so the alpha channel survives DrawIconEx and can be read
        // back.
        var bitmap = Gdi32.CreateBitmap(expectedSize, expectedSize, 1, 32, IntPtr.Zero);
        var oldBitmap = memDC.SelectObject(bitmap);

        using var g = System.Drawing.Graphics.FromHdc(memDC.DangerousGetHandle());
        g.Clear(Color.Transparent);
        User32.DrawIconEx(memDC, 0, 0, hIcon, expectedSize, expectedSize, 0, Gdi32.SafeHBRUSH.Null, User32.DrawIconExFlags.DI_NORMAL);

        // 获取像素数据
        var bmi = new Vanara.PInvoke.Gdi32.BITMAPINFO
        {
            bmiHeader = new Vanara.PInvoke.Gdi32.BITMAPINFOHEADER
            {
                biSize = (uint)Marshal.SizeOf(typeof(Vanara.PInvoke.Gdi32.BITMAPINFOHEADER)),
            },
        };
        bmi.bmiHeader.biWidth = expectedSize;
        // A negative height requests top-down rows, so buffer row y is image row y, as the loop
        // below assumes.
        bmi.bmiHeader.biHeight = -expectedSize;       // 自上而下扫描
        bmi.bmiHeader.biPlanes = 1;
        bmi.bmiHeader.biBitCount = 32;                // RGBA格式
        bmi.bmiHeader.biCompression = 0;

        // With the default size this is 256 * 256 * 4 = 262144 bytes. 32-bit rows need no padding,
        // so a row is exactly expectedSize * 4 bytes.
        var pixelData = new byte[expectedSize * expectedSize * 4]; // 4 bytes per pixel (BGRA)
        var result = Gdi32.GetDIBits(memDC, bitmap, 0, (uint)expectedSize, pixelData, ref bmi, Gdi32.DIBColorMode.DIB_RGB_COLORS);

        // 检查DIB是否成功获取
        if (result == 0 || result == IntPtr.Zero)
        {
            return false;
        }

        var minX = expectedSize;
        var minY = expectedSize;
        var maxX = -1;
        var maxY = -1;

        // 遍历像素检测有效边界
        for (var y = 0; y < expectedSize; y++)
        {
            for (var x = 0; x < expectedSize; x++)
            {
                // The index needs no stride term because 32-bit rows are already DWORD aligned.
                var index = (y * expectedSize + x) * 4;
                var alpha = pixelData[index + 3]; // Alpha通道

                if (alpha > 16) // 根据实际内容调整阈值
                {
                    minX = Math.Min(minX, x);
                    maxX = Math.Max(maxX, x);
                    minY = Math.Min(minY, y);
                    maxY = Math.Max(maxY, y);
                }
            }
        }

        // 清理资源
        Gdi32.DeleteDC(memDC);

        // 无效内容检测
        if (maxX < minX || maxY < minY)
        {
            return false;
        }

        // 计算内容区域填充比例
        var actualWidth = maxX - minX + 1;
        var actualHeight = maxY - minY + 1;

        var widthRatio = (float)actualWidth / expectedSize;
        var heightRatio = (float)actualHeight / expectedSize;

        return widthRatio >= minFillRatio && heightRatio >= minFillRatio;
    }

    /// <summary>
    /// The lock is held across the shell lookup in GetFileIcon, so concurrent drive requests run
    /// one at a time. Because a drive path skips the directory shortcut, its icon comes from the
    /// shell.
    /// </summary>
    public static Avalonia.Media.IImage? GetDriveIcon(string name, bool large)
    {
        Avalonia.Media.IImage? img = null;
        lock (CachedDriveIcons)
        {
            if (CachedDriveIcons.TryGetValue(name, out var iconView))
            {
                img = iconView;
            }
            else
            {
                // GetFileIcon already substitutes the unknown-file image, so a failed shell lookup
                // is cached as that image. The drive fallback below applies only when that
                // substitute is null.
                img = GetFileIcon(name, large);
                if (img != null)
                {
                    CachedDriveIcons[name] = img;
                }
            }
        }
        return img ?? (large ? DriveImageLarge: DriveImage);
    }
}
