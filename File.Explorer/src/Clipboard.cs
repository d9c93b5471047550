/*
 * Reads and writes the Windows clipboard through the WPF clipboard API and converts what it finds
 * into types the explorer can use. File lists travel as a file-drop list plus a one-byte
 * "Preferred Dropeffect" stream that records copy versus move. FilesToClipboard writes that pair
 * and GetFilesFromClipboard reads it back. The text, HTML, RTF, CSV and image getters let a paste
 * turn non-file content into new files. Raw DIB clipboard data is turned into a loadable bitmap by
 * putting a BMP file header in front of it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using File.Base;
using File.Model;
using Utils;

namespace File.Explorer;

/// <summary>
/// 存储一些与剪切板相关的函数
/// </summary>
public static class Clipboard
{
    /// <summary>
    /// 判断剪切板是否有内容
    /// </summary>
    /// <returns></returns>
    public static bool HasContent()
    {
        // True when at least one of the listed formats is present; content in any other clipboard
        // format counts as empty.
        if (System.Windows.Clipboard.ContainsFileDropList()
            || System.Windows.Clipboard.ContainsData(System.Windows.DataFormats.Html)
            || System.Windows.Clipboard.ContainsData(System.Windows.DataFormats.Rtf)
            || System.Windows.Clipboard.ContainsData(System.Windows.DataFormats.Text)
            || System.Windows.Clipboard.ContainsData(System.Windows.DataFormats.UnicodeText)
            || System.Windows.Clipboard.ContainsData(System.Windows.DataFormats.CommaSeparatedValue)
            || System.Windows.Clipboard.ContainsData(System.Windows.DataFormats.Bitmap)
            || System.Windows.Clipboard.ContainsData(System.Windows.DataFormats.EnhancedMetafile)
            || System.Windows.Clipboard.ContainsData("System.Drawing.Bitmap")
            || System.Windows.Clipboard.ContainsData("System.Windows.Interop.InteropBitmap")
            || System.Windows.Clipboard.ContainsData("System.Windows.Media.Imaging.BitmapSource")
           )
            return true;

        return false;
    }

    /// <summary>
    /// 将文件列表放入剪切板
    /// </summary>
    /// <param name="fullPaths"></param>
    /// <param name="copy"></param>
    public static void FilesToClipboard(List<string> fullPaths, bool copy)
    {
        // Failures are logged and swallowed, so a caller cannot tell whether the clipboard was
        // changed.
        try
        {
            // 将文件路径合并为一个字符串，用换行符分隔
            var text = string.Join("\r\n", fullPaths);

            // 创建一个 DataObject
            var dataObject = new System.Windows.DataObject();

            // 添加文本数据
            dataObject.SetText(text);

            // 添加文件拖放列表数据
            var fileDropList = new StringCollection();
            // The same paths go in twice: as plain text joined by CRLF for text targets, and as a
            // file-drop list for shell paste targets.
            fileDropList.AddRange(fullPaths.ToArray());
            dataObject.SetFileDropList(fileDropList);

            // 设置首选的拖放效果为复制
            var dropEffect = new MemoryStream();
            // One byte records the intent: DragDropEffects.Copy is 1 and Move is 2.
            // GetFilesFromClipboard reads this byte back to choose between copy and move.
            dropEffect.WriteByte(copy ? (byte) System.Windows.DragDropEffects.Copy : (byte) System.Windows.DragDropEffects.Move);
            dataObject.SetData("Preferred Dropeffect", dropEffect);

            // 将 DataObject 设置到剪贴板
            System.Windows.Clipboard.SetDataObject(dataObject);
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
    }

    /// <summary>
    /// 获取剪切板中的文件列表
    /// </summary>
    /// <param name="isCopy"></param>
    /// <returns></returns>
    public static List<string> GetFilesFromClipboard(out bool isCopy)
    {
        var fullPaths = new List<string>();
        // Defaults to copy when the clipboard carries no drop-effect stream, or when reading it
        // throws.
        isCopy = true;
        try
        {
            // 获取文件列表
            if (System.Windows.Clipboard.ContainsFileDropList())
            {
                var files = System.Windows.Clipboard.GetFileDropList();
                foreach (var it in files)
                {
                    // Blank entries are dropped, so the list holds only non-blank paths and may be
                    // empty.
                    if (!string.IsNullOrWhiteSpace(it))
                        fullPaths.Add(it);
                }
            }

            // 获取剪贴板操作类型
            var dropeffect = System.Windows.Clipboard.GetData("Preferred Dropeffect");
            // Only the Copy bit is tested. A byte of 2 (Move) gives false, while 5 (Copy plus
            // Link) still gives true.
            if (dropeffect is MemoryStream ms)
                isCopy = (ms.ReadByte() & (int) System.Windows.DragDropEffects.Copy) != 0;
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }

        return fullPaths;
    }

    /// <summary>
    /// 获取剪切板中的HTML内容
    /// </summary>
    /// <returns></returns>
    public static string GetHtmlFromClipboard()
    {
        var html = System.Windows.Clipboard.GetText(System.Windows.TextDataFormat.Html);

        if (string.IsNullOrWhiteSpace(html)) return null;

        // Clipboard HTML carries a header before the markup. The text is cut at the first exact,
        // case-sensitive "<html>"; when that tag is missing, the header is kept.
        var htmlIndex = html.IndexOf("<html>");
        if (htmlIndex >= 0) html = html.Substring(htmlIndex);

        return html;
    }

    public static string GetRtfFromClipboard()
    {
        // The RTF text is returned unchanged, with no blank check; Paste does that check itself.
        var csv = System.Windows.Clipboard.GetText(System.Windows.TextDataFormat.Rtf);

        return csv;
    }

    public static string GetCsvFromClipboard()
    {
        var csv = System.Windows.Clipboard.GetText(System.Windows.TextDataFormat.CommaSeparatedValue);

        return csv;
    }

    public static string GetClipboardText()
    {
        // Unicode text is preferred and ANSI text is the fallback. Null means both are blank.
        var text = System.Windows.Clipboard.GetText(System.Windows.TextDataFormat.UnicodeText);
        if (!string.IsNullOrWhiteSpace(text)) return text;

        text = System.Windows.Clipboard.GetText(System.Windows.TextDataFormat.Text);
        if (!string.IsNullOrWhiteSpace(text)) return text;

        return null;
    }

    /// <summary>
    /// Walks the formats in the order the data object lists them and returns the first one that
    /// yields an image. The result is always a new Bitmap the caller owns, or null.
    /// </summary>
    public static Bitmap GetBitmapFromClipboard()
    {
        var dataObject = System.Windows.Clipboard.GetDataObject();
        if (dataObject == null) return null;

        var clipboardItems = dataObject.GetFormats();
        if (clipboardItems == null) return null;

        foreach (var it in clipboardItems)
            if (it == System.Windows.DataFormats.Bitmap
                || it == System.Windows.DataFormats.EnhancedMetafile
                || it == System.Windows.DataFormats.Dib
                || it == "System.Drawing.Bitmap"
                || it == "System.Windows.Interop.InteropBitmap"
                || it == "System.Windows.Media.Imaging.BitmapSource"
               )
            {
                var content = dataObject.GetData(it);
                if (content == null) continue;

                // Runtime types are compared exactly, so only the listed types take each branch.
                if (content.GetType() == typeof(System.Windows.Media.Imaging.BitmapSource)
                    || content.GetType() == typeof(System.Windows.Interop.InteropBitmap)
                   )
                {
                    if (content is System.Windows.Media.Imaging.BitmapSource imgSource)
                        using (MemoryStream ms = new MemoryStream())
                        {
                            // The WPF image is encoded as BMP into memory so that System.Drawing
                            // can load it.
                            var encoder = new System.Windows.Media.Imaging.BmpBitmapEncoder();
                            encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(imgSource));
                            encoder.Save(ms);

                            // The bitmap is copied because a GDI+ bitmap loaded from a stream
                            // needs that stream for its lifetime, and the stream is disposed on
                            // return.
                            using (var bitmap = new Bitmap(ms)) return new Bitmap(bitmap);
                        }
                }
                else if (content.GetType() == typeof(System.Drawing.Bitmap))
                {
                    // The Bitmap taken from the clipboard is disposed once it has been copied.
                    using (var bitmap = content as Bitmap)
                    {
                        if (bitmap != null) return new Bitmap(bitmap);
                    }
                }
                else if (it == System.Windows.DataFormats.Dib && content.GetType() == typeof(MemoryStream))
                {
                    // DIB data arrives as a MemoryStream without a file header, so BitmapFromDIB
                    // adds one.
                    var bytes = (content as MemoryStream)?.ToArray();
                    if (bytes != null)
                        return BitmapFromDIB(bytes);
                }
            }

        return null;
    }

    public static void SetText(string text)
    {
        System.Windows.Clipboard.SetText(text);
    }

    // 做DIB数据的头处理
    public static Bitmap BitmapFromDIB(byte[] DIBByte)
    {
        // Builds an in-memory BMP file from a DIB. The DIB starts with its info header, whose
        // first Int32 is the header size; the method writes a 14-byte file header in front of it.
        Stream streamDIB = new MemoryStream(DIBByte);
        var bin = new BinaryReader(streamDIB);
        var headerSize = bin.ReadInt32();
        var imageSize = (int) streamDIB.Length - headerSize;
        // This equals 14 plus the whole DIB length. For example, a DIB of 1000 bytes gives a
        // fileSize of 1014.
        var fileSize = 14 + headerSize + imageSize;

        // 需要到第32个节才能取到颜色表的长度
        streamDIB.Position = 32;
        // 第32节开始指向的是ClrUsed数据，表示本次DIB实际使用的颜色数，
        // 如果为零，则是2的调色板次方，乘以4字节表示进入两次幂
        // 这里的2表示使用两个数据，1left 2right，
        var clrUsed = 4 * bin.ReadInt32();
        if (clrUsed == 0)
        {
            // 从第14节开始是BitmapInfoHeader数据区，该数据表示BitCout描述了每个颜色位的数量
            streamDIB.Position = 14;
            var bitCount = bin.ReadInt16();

            // Only formats below 16 bits use a palette. For bitCount 8, 2 << 7 is 256 entries,
            // times 4 bytes gives 1024 bytes; for 24-bit images it stays 0.
            if (bitCount < 16) clrUsed = 4 * (2 << (bitCount - 1));
        }

        // 创建一个位图BMP文件头
        var memoryStream = new MemoryStream(fileSize);
        var writer = new BinaryWriter(memoryStream);

        // Bitmap文件的第一个节写入“BM”字符串
        writer.Write((byte) 66);
        writer.Write((byte) 77);
        // The file header is laid out as "BM", the Int32 file size, 4 reserved zero bytes, and
        // then the Int32 offset to the pixel bits. For a 40-byte header with a 1024-byte palette,
        // that offset is 14 + 40 + 1024 = 1078.
        writer.Write(fileSize); // write information

        // 写入Reserved值默认为0，如果出错则通过ps修改youself
        writer.Write(0);

        // 将所有数据应用到位图中，Mark一个BitmapHeader的大小跟一个数据头的大小
        writer.Write(14 + headerSize + clrUsed); // write offset

        // 指向开始制定位置
        streamDIB.Position = 0;
        var bytes = new byte[(int) streamDIB.Length];
        // The whole DIB, info header included, is copied in right after the 14-byte file header.
        streamDIB.ReadExactly(bytes, 0, (int) streamDIB.Length);
        // read theinformation of bitmap
        writer.Write(bytes, 0, bytes.Length);

        // 指向Bitmap字节的开始
        memoryStream.Position = 0;

        // The stream is rewound first because Bitmap reads from its current position. The stream
        // must stay alive for as long as the returned Bitmap is used.
        return new Bitmap(memoryStream);
    }
}
