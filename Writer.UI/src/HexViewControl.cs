/*
 * Reads the whole file into memory, formats it on a worker thread and shows the result in a
 * read-only AvaloniaEdit editor. The font size follows EditorInfo.Scale. Copy, select all and
 * focus go to the inner editor.
 */
using System.Text;
using Avalonia.Media;
using AvaloniaEdit;
using EditorCore;

namespace Writer.UI;

/// <summary>
/// The hex view in its plainest form: the file's bytes, read only, sixteen to a line with the
/// offset in front and the printable characters behind.
/// </summary>
public class HexViewControl : EditorCoreCtrl
{
    private readonly TextEditor _textEditor = new()
    {
        IsReadOnly = true,
        ShowLineNumbers = false,
        FontFamily = new FontFamily("Cascadia Code,Consolas,DejaVu Sans Mono,monospace"),
    };

    public HexViewControl()
    {
        EditorInfo.EditorType = EditorType.HexView;
        _textEditor.FontSize = GetFontSize();
        EditorInfo.PropertyChanged += (s, e) =>
        {
            if (e.PropertyName == nameof(EditorInfo.Scale))
                _textEditor.FontSize = GetFontSize();
        };
        Content = _textEditor;
    }

    public override async Task LoadFileAsync(string fullFileName, Encoding fileEncoding)
    {
        // fileEncoding is not used, because the view shows raw bytes.
        var bytes = await File.ReadAllBytesAsync(fullFileName);
        FullFileName = fullFileName;
        // Formatting runs off the calling thread; the text is assigned after the await.
        _textEditor.Text = await Task.Run(() => Format(bytes));
    }

    public static string Format(byte[] bytes)
    {
        var text = new StringBuilder();
        for (var offset = 0; offset < bytes.Length; offset += 16)
        {
            // For 20 bytes, the first line holds 16 and the second starts at 00000010 with 4 bytes
            // plus 12 blank three-space slots, so its character column lines up.
            var count = Math.Min(16, bytes.Length - offset);
            text.Append(offset.ToString("X8")).Append("  ");
            for (var i = 0; i < 16; i++)
                text.Append(i < count ? bytes[offset + i].ToString("X2") + " " : "   ");
            text.Append(' ');
            for (var i = 0; i < count; i++)
            {
                var b = bytes[offset + i];
                // Only bytes 0x20 to 0x7E show as themselves; every other byte is a dot.
                text.Append(b >= 0x20 && b < 0x7F ? (char)b : '.');
            }
            text.Append('\n');
        }
        return text.ToString();
    }

    public override void CopyCommmand() => _textEditor.Copy();

    public override void SelectAllCommmand() => _textEditor.SelectAll();

    public override void SetEditorFocus() => _textEditor.TextArea.Focus();
}
