/*
 * Expands target path templates for one JPG file. Both slash kinds become path separators,
 * variables take pipe filters such as lower, replace and substr, an ":empty=" default fills a
 * missing value, and an unknown variable stays literal.
 */
using File.Classify.Models;
using File.Classify.Services;
using FileInfo = File.Classify.Models.FileInfo;

namespace Classify.Tests;

public class VariableSystemTests
{
    [Fact]
    public void TargetPathIsFilledFromTheFile()
    {
        var file = new FileInfo
        {
            Name = "my photo.JPG", NameWithoutExtension = "my photo", Extension = ".JPG", Size = 3 * 1024 * 1024,
            CreationTime = new DateTime(2024, 3, 5), FullPath = "/data/in/my photo.JPG", DirectoryPath = "/data/in"
        };
        var variables = new VariableSystem();

        Assert.Equal(Path.Combine("/out", "2024", "03", "Images", "jpg", "my_photo", "3 MB"),
            variables.ResolvePath(@"/out\{Year}/{Month}\{FileCategory}\{FileExt|lower}\{FileName|replace: ,_}\{FileSizeFormatted}", file));
        Assert.Equal(Path.Combine("/out", "none", "{Unknown}"), variables.ResolvePath("/out/{FileExt:empty=none}/{Unknown}", new FileInfo()));
        // A relative template resolves under the file's DirectoryPath; "substr:2" keeps "my".
        Assert.Equal(Path.Combine("/data/in", "sorted", "my"),
            new ClassificationEngine().ResolveTargetPath(@"sorted\{FileName|substr:2}", file));
    }
}
