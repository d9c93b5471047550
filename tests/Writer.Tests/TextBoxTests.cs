/*
 * Tests the editor TextBox. Each case loads a file into a TextBox shown in a window, runs the UI
 * jobs, and checks encoding detection and byte-exact saving, line ending conversion, a second load
 * replacing the first, Ctrl+Shift+K line deletion, and opening a .docx as plain text.
 */
using System.Text;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using AvaloniaEdit;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using EditorCore;

namespace Writer.Tests;

public class TextBoxTests
{
    private static string TempFile(string name, byte[] bytes)
    {
        // Each file gets its own folder so same-named files in different tests don't collide. With
        // null bytes the path is returned unwritten for the caller to fill.
        var folder = Path.Combine(Path.GetTempPath(), "WriterTests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        var path = Path.Combine(folder, name);
        if (bytes != null)
            System.IO.File.WriteAllBytes(path, bytes);
        return path;
    }

    private static async Task<TextControl.TextBox> Load(string path)
    {
        // The box is shown in a window before loading, and the jobs run afterwards so updates
        // posted during the load are applied.
        var box = new TextControl.TextBox();
        new Window { Content = box }.Show();
        await box.LoadFileAsync(path);
        Dispatcher.UIThread.RunJobs();
        return box;
    }

    [AvaloniaFact]
    public async Task Utf16AndLegacyCodePageFilesSaveBackByteForByte()
    {
        // GB18030 comes from the code pages provider, so it must be registered before GetEncoding
        // is called.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        // UTF-16 little-endian with its byte order mark and CRLF breaks.
        var utf16 = Encoding.Unicode.GetPreamble().Concat(Encoding.Unicode.GetBytes("Hello wörld\r\nsecond line\r\n")).ToArray();
        var gb = Encoding.GetEncoding("gb18030").GetBytes(
            "今天天气很好，我们一起去公园散步。公园里有很多人，有的在跑步，有的在下棋，还有的在唱歌。\r\n" +
            "我们走到湖边，看见湖水清澈见底，小鱼在水里游来游去，真是一个美丽的地方。\r\n");
        // 1200 and 54936 are the code pages of UTF-16 LE and GB18030. Each file must load
        // unmodified and save back to exactly its original bytes.
        foreach (var (name, bytes, codePage) in new[] { ("utf16.txt", utf16, 1200), ("gb18030.txt", gb, 54936) })
        {
            var path = TempFile(name, bytes);
            var box = await Load(path);
            Assert.Equal(codePage, box.EditorInfo.TextEncoding.CodePage);
            Assert.False(box.EditorInfo.IsModified);
            Assert.True(await box.Save());
            Assert.Equal(bytes, System.IO.File.ReadAllBytes(path));
        }
    }

    [AvaloniaFact]
    public async Task ChangingTheLineEndingRewritesEveryBreak()
    {
        var path = TempFile("crlf.txt", Encoding.UTF8.GetBytes("one\r\ntwo\r\nthree"));
        var box = await Load(path);
        Assert.Equal(LineEnding.CRLF, box.EditorInfo.LineEnding);

        // Changing the line ending alone marks the document modified, and saving rewrites every
        // CRLF as LF.
        box.EditorInfo.LineEnding = LineEnding.LF;
        Assert.True(box.EditorInfo.IsModified);
        Assert.True(await box.Save());
        Assert.Equal("one\ntwo\nthree", System.IO.File.ReadAllText(path));
    }

    [AvaloniaFact]
    public async Task LoadingASecondFileInAnotherEncodingKeepsThatFile()
    {
        var first = TempFile("first.txt", Encoding.UTF8.GetBytes("first"));
        var second = TempFile("second.txt", Encoding.Unicode.GetPreamble().Concat(Encoding.Unicode.GetBytes("second")).ToArray());
        var box = await Load(first);
        await box.LoadFileAsync(second);
        // Runs jobs for about 500 ms (20 × 25 ms) with no condition, letting any late work from
        // the first load finish before checking that the second file's name and text remain.
        for (int i = 0; i < 20; i++)
        {
            await Task.Delay(25);
            Dispatcher.UIThread.RunJobs();
        }

        Assert.Equal(second, box.FullFileName);
        Assert.Equal("second", box.GetTextForCheck());
    }

    [AvaloniaFact]
    public async Task DeleteLineRemovesTheLineWithOneWholeBreak()
    {
        var box = await Load(TempFile("lines.txt", Encoding.UTF8.GetBytes("one\r\ntwo\r\nthree")));
        var editor = box.GetVisualDescendants().OfType<TextEditor>().First();
        void DeleteLineAt(int line)
        {
            editor.TextArea.Caret.Line = line;
            // The shortcut is raised as a KeyDown on the editor, with the caret placed on the
            // given line.
            editor.RaiseEvent(new KeyEventArgs { RoutedEvent = InputElement.KeyDownEvent, Key = Key.K, KeyModifiers = KeyModifiers.Control | KeyModifiers.Shift });
        }

        DeleteLineAt(2);
        Assert.Equal("one\r\nthree", editor.Text);
        DeleteLineAt(2);
        Assert.Equal("one", editor.Text);
    }

    [AvaloniaFact]
    public async Task DocxOpensAsItsTextWithoutAFileName()
    {
        var path = TempFile("letter.docx", null);
        using (var doc = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
        {
            // Two paragraphs, the second split over two runs.
            doc.AddMainDocumentPart().Document = new Document(new Body(
                new Paragraph(new Run(new Text("Dear reader,"))),
                new Paragraph(new Run(new Text("the text ")), new Run(new Text("of a docx.")))));
        }
        var box = await Load(path);

        // Runs join within a paragraph, and each paragraph ends with Environment.NewLine.
        Assert.Equal("Dear reader," + Environment.NewLine + "the text of a docx." + Environment.NewLine, box.GetTextForCheck());
        // Saving the extracted text must not write over the .docx, so the name is dropped.
        Assert.True(string.IsNullOrEmpty(box.FullFileName));
    }
}
