/*
 * Reads a file's size, dates, attributes and names from the file system into the model FileInfo,
 * with the MIME type looked up from its extension.
 */
using System.IO;
using FileInfo = File.Classify.Models.FileInfo;

namespace File.Classify.Services;

/// <summary>
/// 从磁盘上的文件读出 FileInfo
/// </summary>
public class FileInfoService
{
    private readonly MimeTypeService _mimeTypeService = new();

    public FileInfo CreateFileInfo(string filePath)
    {
        // The alias gives FileInfo the model's meaning, so the framework type has to be named in
        // full. Length throws FileNotFoundException for a missing file. Extension keeps its dot,
        // and is empty for a name without one.
        var info = new System.IO.FileInfo(filePath);
        return new FileInfo
        {
            Name = info.Name,
            NameWithoutExtension = Path.GetFileNameWithoutExtension(info.Name),
            Extension = info.Extension,
            Size = info.Length,
            CreationTime = info.CreationTime,
            LastWriteTime = info.LastWriteTime,
            DirectoryPath = info.DirectoryName ?? string.Empty,
            FullPath = info.FullName,
            Attributes = info.Attributes,
            ContentType = _mimeTypeService.GetMimeType(info.Extension)
        };
    }
}
