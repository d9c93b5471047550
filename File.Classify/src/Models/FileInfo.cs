using System;
using System.IO;

namespace File.Classify.Models;

/// <summary>
/// 文件信息：规则匹配和路径变量所读的文件数据
/// </summary>
public class FileInfo
{
    /// <summary>
    /// 完整文件名（含扩展名）
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// 文件名（不含扩展名）
    /// </summary>
    public string NameWithoutExtension { get; set; } = string.Empty;

    /// <summary>
    /// 扩展名，带点，例如 ".pdf"
    /// </summary>
    public string Extension { get; set; } = string.Empty;

    /// <summary>
    /// 文件大小（字节）
    /// </summary>
    public long Size { get; set; }

    public DateTime CreationTime { get; set; }

    public DateTime LastWriteTime { get; set; }

    /// <summary>
    /// 所在文件夹
    /// </summary>
    public string DirectoryPath { get; set; } = string.Empty;

    /// <summary>
    /// MIME 类型
    /// </summary>
    public string ContentType { get; set; } = string.Empty;

    public string FullPath { get; set; } = string.Empty;

    public FileAttributes Attributes { get; set; }

    /// <summary>
    /// 格式化大小，例如 2097152 为 "2 MB"
    /// </summary>
    public string FormattedSize
    {
        get
        {
            string[] sizes = { "B", "KB", "MB", "GB", "TB" };
            double len = Size;
            int order = 0;
            while (len >= 1024 && order < sizes.Length - 1)
            {
                order++;
                len /= 1024;
            }
            return $"{len:0.##} {sizes[order]}";
        }
    }
}
