/*
 * Converts images between Avalonia and System.Drawing bitmaps, renders a geometry into a square
 * bitmap, crops a region, loads bitmaps from app assets or over HTTP, and replaces one color with
 * another. Most conversions save an encoded image into a MemoryStream, rewind it, and decode it on
 * the other side. The Windows-only helpers turn native icon or HBITMAP handles into System.Drawing
 * bitmaps and then pass them to the System.Drawing-to-Avalonia overload. ReplaceColor first
 * redraws its input at 32 bits per pixel, so it can step through the raw pixel bytes four at a
 * time.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading.Tasks;

using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

using Bitmap = System.Drawing.Bitmap;

namespace Libs.UI.Image
{
    public static class ImageHelper
    {
        /// <summary>
        /// 将 Geometry 渲染为 Bitmap，并调整大小使其完全显示
        /// </summary>
        /// <param name="geometry">需要渲染的 Geometry 图形</param>
        /// <param name="brush">填充画笔</param>
        /// <returns>渲染后的 Bitmap 图像</returns>
        public static Avalonia.Media.Imaging.Bitmap? GeometryToBitmap(Geometry geometry, Avalonia.Media.Brush brush, int size = 72)
        {
            // A null geometry, or bounds with zero or negative width or height, gives null instead
            // of an image.
            if (geometry == null)
                return null;

            // 获取 Geometry 的边界框
            var bounds = geometry.Bounds;
            if (bounds.Width <= 0 || bounds.Height <= 0)
                return null;

            // 计算适当的比例，使其完全显示在 size×size 的 Bitmap 中
            var scale = (size - size * 0.15) / Math.Max(bounds.Width, bounds.Height);
            var drawingImage = new DrawingImage
            {
                Drawing = new GeometryDrawing
                {
                    Geometry = geometry,
                    Brush = brush
                }
            };

            var pixelSize = new PixelSize(size, size);
            Avalonia.Media.Imaging.Bitmap? resizedBitmap;

            using (var stream = new MemoryStream())
            {
                using (var rtBitmap = new RenderTargetBitmap(pixelSize))
                {
                    using (var context = rtBitmap.CreateDrawingContext())
                    {
                        // 计算缩放比例并缩放画布
                        context.PushTransform(Matrix.CreateTranslation(-bounds.X, -bounds.Y) * Matrix.CreateScale(scale, scale));
                        drawingImage.Drawing.Draw(context);
                    }

                    // Saving comes after the drawing context's using block has ended, so the saved
                    // image contains the finished drawing.
                    rtBitmap.Save(stream);
                }
                // The stream is rewound because Save leaves its position at the end, and the
                // decoder reads from the current position.
                stream.Seek(0, SeekOrigin.Begin);
                resizedBitmap = new Avalonia.Media.Imaging.Bitmap(stream);
            }
            return resizedBitmap;
        }

        /// <summary>
        /// Encodes the System.Drawing bitmap as PNG in memory, which keeps its alpha channel, and
        /// decodes that into an Avalonia bitmap; null input gives null.
        /// </summary>
        public static Avalonia.Media.Imaging.Bitmap? BitmapToBitmap(Bitmap bitmap)
        {
            if (bitmap == null)
                return null;

            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                stream.Seek(0, SeekOrigin.Begin);
                var ret = new Avalonia.Media.Imaging.Bitmap(stream);
                return ret;
            }
        }

        public static Avalonia.Media.Imaging.Bitmap? LoadFromResource(Uri resourceUri)
        {
            // Has no null handling or catch, so any exception thrown while opening or decoding the
            // asset reaches the caller.
            return new Avalonia.Media.Imaging.Bitmap(AssetLoader.Open(resourceUri));
        }

        public static async Task<Avalonia.Media.Imaging.Bitmap?> LoadFromWeb(Uri url)
        {
            using var httpClient = new HttpClient();
            try
            {
                // Each call creates and disposes its own HttpClient.
                var response = await httpClient.GetAsync(url);
                // A non-success status throws HttpRequestException, which the catch below turns
                // into a console message and a null result; decoding errors are not caught.
                response.EnsureSuccessStatusCode();

                var bitmapBytes = await response.Content.ReadAsByteArrayAsync();

                return new Avalonia.Media.Imaging.Bitmap(new MemoryStream(bitmapBytes));
            }
            catch (HttpRequestException e)
            {
                Console.WriteLine($"An error occurred while downloading image '{url}' : {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// Converts the other way. The Avalonia bitmap is saved into memory and loaded by
        /// System.Drawing, and null input gives null.
        /// </summary>
        public static Bitmap? BitmapToBitmap(Avalonia.Media.Imaging.Bitmap bitmap)
        {
            if (bitmap == null)
                return null;

            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream);
                stream.Seek(0, SeekOrigin.Begin);
                using var source = new Bitmap(stream);
                // The result is copied from a bitmap that was loaded from the stream, because
                // System.Drawing needs a stream-loaded bitmap's stream to stay open; the copy
                // stays usable after the stream is disposed.
                var ret = new Bitmap(source);
                return ret;
            }
        }

        public static Avalonia.Media.Imaging.Bitmap? GetBitmapRegion(Avalonia.Media.Imaging.Bitmap bitmap, Avalonia.Rect rect)
        {
            // A zero width or height gives null; negative sizes pass and are made positive below.
            if (bitmap == null || rect.Width == 0 || rect.Height == 0)
                return null;

            using (var stream = new MemoryStream())
            {
                // Fractions are truncated, so a rect 10.7 wide gives a 10-pixel-wide output.
                var pixelSize = new PixelSize((int)Math.Abs(rect.Width), (int)Math.Abs(rect.Height));
                using (var rtBitmap = new RenderTargetBitmap(pixelSize))
                {
                    using (var context = rtBitmap.CreateDrawingContext())
                    {
                        // The part of the source under rect is drawn at the output's origin; for
                        // example, rect (20,30,100,50) gives a 100x50 bitmap of that area.
                        context.DrawImage(bitmap, rect, new Avalonia.Rect(0, 0, pixelSize.Width, pixelSize.Height));
                    }

                    rtBitmap.Save(stream);
                    stream.Seek(0, SeekOrigin.Begin);
                    var ret = new Avalonia.Media.Imaging.Bitmap(stream);
                    return ret;
                }
            }
        }


    #region System.Drawing 转换 (Windows专用)
        /// <summary>
        /// 将 System.Drawing.Icon 转换为 bitmap
        /// </summary>
        /// <param name="hIcon"></param>
        /// <returns></returns>
        [SupportedOSPlatform("windows")]
        public static Avalonia.Media.Imaging.Bitmap? IconToBitmap(IntPtr hIcon)
        {
            // 从句柄创建 Icon 对象
            var icon = (Icon)Icon.FromHandle(hIcon).Clone();
            // 将 Icon 转为 Bitmap
            var bitmap = icon.ToBitmap();
            // The icon is cloned from the handle and turned into a System.Drawing bitmap, which
            // then takes the PNG path of the System.Drawing overload.
            return BitmapToBitmap(bitmap);
        }

        /// <summary>
        /// 将 HBITMAP 转换为 bitmap
        /// </summary>
        /// <param name="hBitmap"></param>
        /// <returns></returns>
        [SupportedOSPlatform("windows")]
        public static Avalonia.Media.Imaging.Bitmap? HBitmap2itmap(IntPtr hBitmap)
        {
            // 从 HBITMAP 创建 Bitmap
            var bitmap = System.Drawing.Image.FromHbitmap(hBitmap);
            // Follows the same path as IconToBitmap, starting from a GDI bitmap handle.
            return BitmapToBitmap(bitmap);
        }


        /// <summary>
        /// Redraws the image onto a new bitmap of the same size in 32bpp premultiplied ARGB, so
        /// every pixel is four bytes whatever the source format; the caller owns the new bitmap.
        /// </summary>
        [SupportedOSPlatform("windows")]
        public static Bitmap ConvertTo32bpp(Bitmap img)
        {
            var bmp = new Bitmap(img.Width, img.Height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            using (var gr = Graphics.FromImage(bmp))
                gr.DrawImage(img, new System.Drawing.Rectangle(0, 0, img.Width, img.Height));
            return bmp;
        }

        /// <summary>
        /// 将一种颜色替换为另一种颜色
        /// </summary>
        /// <param name="img">图片</param>
        /// <param name="tolerance">容差</param>
        /// <param name="colorOld">被替换的颜色</param>
        /// <param name="colorNew">新的颜色</param>
        /// <returns></returns>
        [SupportedOSPlatform("windows")]
        public static Bitmap ReplaceColor(Bitmap img, int tolerance, System.Drawing.Color colorOld, System.Drawing.Color colorNew)
        {
            // The copy is still 32 bits per pixel, so each row holds width × 4 bytes with no
            // padding, and the loop's step of 4 lands on every pixel.
            var bmp = new Bitmap(ConvertTo32bpp(img));
            var rect = new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height);
            var bmpData = bmp.LockBits(rect, ImageLockMode.ReadWrite, bmp.PixelFormat);
            var ptr = bmpData.Scan0;
            // The stride can be negative for bottom-up bitmaps, so its absolute value is used; for
            // example, 10x5 pixels gives 40 × 5 = 200 bytes.
            var bytes = System.Math.Abs(bmpData.Stride) * bmp.Height;
            var rgbValues = new byte[bytes];
            Marshal.Copy(ptr, rgbValues, 0, bytes);

            var len = rgbValues.Length;
            var oldR = colorOld.R;
            var oldG = colorOld.G;
            var oldB = colorOld.B;

            // GDI+ stores each pixel as B, G, R, A. Each color channel must be within tolerance of
            // the old color, and the old alpha is not compared. With tolerance 10 and old
            // (R200,G100,B50), a pixel R205,G95,B55 matches and all four of its bytes are
            // overwritten.
            for (var index = 0; index < len; index += 4)
            {
                if (System.Math.Abs(rgbValues[index] - oldB) <= tolerance &&
                    System.Math.Abs(rgbValues[index + 1] - oldG) <= tolerance &&
                    System.Math.Abs(rgbValues[index + 2] - oldR) <= tolerance)
                {
                    rgbValues[index + 0] = colorNew.B;
                    rgbValues[index + 1] = colorNew.G;
                    rgbValues[index + 2] = colorNew.R;
                    rgbValues[index + 3] = colorNew.A;
                }
            }
            // The edited bytes reach the bitmap only through this copy back, and the copy has to
            // happen before UnlockBits.
            Marshal.Copy(rgbValues, 0, ptr, bytes);
            bmp.UnlockBits(bmpData);

            return bmp;
        }
        #endregion
    }
}
