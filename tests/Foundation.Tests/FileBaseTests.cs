/*
 * Checks the file helpers: template variables expanded against a file name, free names for copies,
 * checksums of a file, and size text. Each disk check uses a new Guid-named folder under the
 * system temp folder.
 */
using System.Globalization;
using File.Base;
using File.Model;

namespace Foundation.Tests;

public class FileBaseTests
{
    private static string NewTempFolder()
    {
        var folder = Path.Combine(Path.GetTempPath(), "FoundationTests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    [Fact]
    public void TemplateVariablesExpandEachKind()
    {
        // Spaces inside the braces are accepted. For "report.txt" the three variables give
        // "report", ".txt" (with its dot) and the full name.
        Assert.Equal("report|.txt|report.txt",
            TemplateVariables.ProcessVariables("{{文件名_不含扩展名}}|{{文件扩展名_包含点}}|{{ 完整文件名_含扩展名 }}", "report.txt"));
        // A name that starts with a dot is kept whole by the variable for the name without
        // extension.
        Assert.Equal(".gitignore", TemplateVariables.ProcessVariables("{{文件名_不含扩展名}}", ".gitignore"));

        var date = TemplateVariables.ProcessVariables("{{当前日期}}", "");
        // The date uses Setting.Instance.DateFormat, made fit for a file name by GetGoodFileName.
        Assert.Equal(DateTime.Now.ToString(Setting.Instance.DateFormat).GetGoodFileName(), date);
        Assert.Matches(@"^\d{4}-\d{2}$", TemplateVariables.ProcessVariables("{{当前年份}}-{{当前月份_两位数}}", ""));
        Assert.True(Guid.TryParse(TemplateVariables.ProcessVariables("{{全局唯一标识符}}", ""), out _));
        Assert.Matches("^[0-9a-f]{8}$", TemplateVariables.ProcessVariables("{{短全局唯一标识符_8位}}", ""));

        // An unknown variable is left in the text, with the spaces inside its braces dropped.
        Assert.Equal("a-{{unknown}}", TemplateVariables.ProcessVariables("a-{{ unknown }}", "x.txt"));

        // The default snippet name must expand to a usable file name: no braces left and no ":".
        var snippet = TemplateVariables.ProcessVariables(new Setting().SnippetFileName, "");
        Assert.StartsWith("snippet-", snippet);
        Assert.DoesNotContain("{{", snippet);
        Assert.DoesNotContain(":", snippet);
    }

    [Fact]
    public void GetNewFileNameGivesAFreeNameWhenTheNameIsTaken()
    {
        var folder = NewTempFolder();
        var target = Path.Combine(folder, "a.txt");
        System.IO.File.WriteAllText(target, "");
        System.IO.File.WriteAllText(Path.Combine(folder, "a (1).txt"), "");

        var sequential = new RenameSetting { RenameType = RenameType.Sequential };
        // "a.txt" and "a (1).txt" both exist, so the sequential name is "a (2).txt". A name that
        // is free comes back unchanged.
        Assert.Equal(Path.Combine(folder, "a (2).txt"), CopyUtils.GetNewFileName(target, sequential));
        Assert.Equal(Path.Combine(folder, "b.txt"), CopyUtils.GetNewFileName(Path.Combine(folder, "b.txt"), sequential));

        var append = new RenameSetting { RenameType = RenameType.AppendCustomString };
        Assert.Equal(Path.Combine(folder, "a(new).txt"), CopyUtils.GetNewFileName(target, append));
    }

    [Fact]
    public void FileChecksumMatchesKnownDigests()
    {
        var file = Path.Combine(NewTempFolder(), "abc.txt");
        System.IO.File.WriteAllText(file, "abc");

        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", FileChecksum.CalculateHash(file, HashAlgorithmType.MD5));
        Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", FileChecksum.CalculateHash(file, HashAlgorithmType.SHA256));
        Assert.Equal("c2412435", FileChecksum.CalculateHash(file, HashAlgorithmType.CRC32));
        // A missing file gives an empty string.
        Assert.Equal("", FileChecksum.CalculateHash(file + ".missing", HashAlgorithmType.MD5));
    }

    [Fact]
    public void FileSizeTextPicksTheUnit()
    {
        // The invariant culture makes "." the decimal point in the expected texts.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        var converter = FileSizeConverter.Instance;

        Assert.Equal("0 B", converter.Convert(0L, typeof(string), null, CultureInfo.InvariantCulture));
        Assert.Equal("0 B", converter.Convert(5, typeof(string), null, CultureInfo.InvariantCulture));
        // 1536 / 1024 = 1.5, shown as "1.50 KB". 1,024,000 / 1,048,576 ≈ 0.977, shown as "0.98
        // MB".
        Assert.Equal("1.50 KB", converter.Convert(1536L, typeof(string), null, CultureInfo.InvariantCulture));
        Assert.Equal("0.98 MB", FileUtils.GetFileSizeString(1_024_000));
        Assert.Equal("", FileUtils.GetFileSizeString(-1));
        // A negative size gives empty text. 3 MB is 3 × 1024 × 1024 = 3,145,728 bytes.
        Assert.Equal(3L * 1024 * 1024, FileUtils.ConvertToBytes(3, FileSizeUnit.MB));
    }
}
