// Stand-in for WPF's clipboard (System.Windows.Clipboard, DataObject, DataFormats), which is
// Windows only: it keeps what is set in this process and gives it back, so copy and paste inside
// the program work; other programs don't see it. As a real clipboard hands each reader its own
// copy, a stream is read back from its start and a cloneable object (a bitmap) is cloned.
using System.Collections.Specialized;

namespace System.Windows
{
    public static class DataFormats
    {
        public const string Text = "Text";
        public const string UnicodeText = "UnicodeText";
        public const string Rtf = "Rich Text Format";
        public const string Html = "HTML Format";
        public const string CommaSeparatedValue = "CSV";
        public const string Bitmap = "Bitmap";
        public const string EnhancedMetafile = "EnhancedMetafile";
        public const string Dib = "DeviceIndependentBitmap";
        public const string FileDrop = "FileDrop";
    }

    public enum TextDataFormat
    {
        Text,
        UnicodeText,
        Rtf,
        Html,
        CommaSeparatedValue,
    }

    [Flags]
    public enum DragDropEffects
    {
        Copy = 1,
        Move = 2,
    }

    public interface IDataObject
    {
        object GetData(string format);
        bool GetDataPresent(string format);
        string[] GetFormats();
    }

    public class DataObject : IDataObject
    {
        private readonly Dictionary<string, object> _data = new();

        /// <summary>The text is there as UnicodeText and as Text.</summary>
        public void SetText(string textData)
        {
            _data[DataFormats.UnicodeText] = textData;
            _data[DataFormats.Text] = textData;
        }

        public void SetFileDropList(StringCollection fileDropList)
        {
            var files = new string[fileDropList.Count];
            fileDropList.CopyTo(files, 0);
            _data[DataFormats.FileDrop] = files;
        }

        public void SetData(string format, object data) => _data[format] = data;

        public object GetData(string format) => _data.GetValueOrDefault(format) switch
        {
            MemoryStream ms => new MemoryStream(ms.ToArray()),
            ICloneable c => c.Clone(),
            var other => other,
        };

        public bool GetDataPresent(string format) => _data.ContainsKey(format);

        public string[] GetFormats() => _data.Keys.ToArray();
    }

    public static class Clipboard
    {
        private static readonly object Sync = new();
        private static IDataObject _current;

        private static IDataObject Current
        {
            get { lock (Sync) return _current; }
        }

        public static void SetDataObject(IDataObject data)
        {
            lock (Sync) _current = data;
        }

        public static IDataObject GetDataObject() => Current;

        public static bool ContainsData(string format) => Current?.GetDataPresent(format) == true;

        public static bool ContainsFileDropList() => ContainsData(DataFormats.FileDrop);

        public static object GetData(string format) => Current?.GetData(format);

        public static StringCollection GetFileDropList()
        {
            var list = new StringCollection();
            if (GetData(DataFormats.FileDrop) is string[] files)
                list.AddRange(files);
            return list;
        }

        /// <summary>The text in that format, or an empty string.</summary>
        public static string GetText(TextDataFormat format)
        {
            var name = format switch
            {
                TextDataFormat.UnicodeText => DataFormats.UnicodeText,
                TextDataFormat.Rtf => DataFormats.Rtf,
                TextDataFormat.Html => DataFormats.Html,
                TextDataFormat.CommaSeparatedValue => DataFormats.CommaSeparatedValue,
                _ => DataFormats.Text,
            };
            return GetData(name) as string ?? string.Empty;
        }

        public static void SetText(string text)
        {
            var data = new DataObject();
            data.SetText(text);
            SetDataObject(data);
        }
    }
}

namespace System.Windows.Media.Imaging
{
    /// <summary>WPF's bitmap: nothing makes one here, so no clipboard entry holds one.</summary>
    public abstract class BitmapSource
    {
    }

    public sealed class BitmapFrame : BitmapSource
    {
        private BitmapFrame()
        {
        }

        public static BitmapFrame Create(BitmapSource source) => new();
    }

    public sealed class BmpBitmapEncoder
    {
        public IList<BitmapFrame> Frames { get; } = new List<BitmapFrame>();

        public void Save(Stream stream) => throw new NotSupportedException("WPF imaging is not available here.");
    }
}

namespace System.Windows.Interop
{
    public sealed class InteropBitmap : Media.Imaging.BitmapSource
    {
        private InteropBitmap()
        {
        }
    }
}
