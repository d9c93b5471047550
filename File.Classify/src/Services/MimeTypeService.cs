/*
 * Two lookups feed classification. GetMimeType maps an extension through a fixed table, and
 * GetFileCategory reduces a MIME type to a category name by testing substrings in a fixed order.
 */
using System;
using System.Collections.Generic;

namespace File.Classify.Services;

/// <summary>
/// 按扩展名给出 MIME 类型，按 MIME 类型给出文件类别（类别名与变量 {FileCategory} 相同）
/// </summary>
public class MimeTypeService
{
    /// <summary>
    /// The comparer ignores case, so ".JPG" and ".jpg" both give "image/jpeg".
    /// </summary>
    private static readonly Dictionary<string, string> MimeTypes = new(StringComparer.OrdinalIgnoreCase)
    {
        [".jpg"] = "image/jpeg", [".jpeg"] = "image/jpeg", [".png"] = "image/png", [".gif"] = "image/gif",
        [".bmp"] = "image/bmp", [".tiff"] = "image/tiff", [".webp"] = "image/webp",
        [".mp4"] = "video/mp4", [".avi"] = "video/x-msvideo", [".mkv"] = "video/x-matroska",
        [".mov"] = "video/quicktime", [".wmv"] = "video/x-ms-wmv", [".webm"] = "video/webm",
        [".mp3"] = "audio/mpeg", [".wav"] = "audio/wav", [".flac"] = "audio/flac", [".aac"] = "audio/aac",
        [".ogg"] = "audio/ogg", [".m4a"] = "audio/mp4",
        [".pdf"] = "application/pdf", [".txt"] = "text/plain", [".rtf"] = "application/rtf",
        [".doc"] = "application/msword",
        [".docx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
        [".odt"] = "application/vnd.oasis.opendocument.text",
        [".xls"] = "application/vnd.ms-excel",
        [".xlsx"] = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
        [".csv"] = "text/csv", [".ods"] = "application/vnd.oasis.opendocument.spreadsheet",
        [".ppt"] = "application/vnd.ms-powerpoint",
        [".pptx"] = "application/vnd.openxmlformats-officedocument.presentationml.presentation",
        [".odp"] = "application/vnd.oasis.opendocument.presentation",
        [".zip"] = "application/zip", [".rar"] = "application/vnd.rar", [".7z"] = "application/x-7z-compressed",
        [".tar"] = "application/x-tar", [".gz"] = "application/gzip", [".bz2"] = "application/x-bzip2"
    };

    /// <summary>
    /// 扩展名带点；未知的扩展名为 application/octet-stream
    /// </summary>
    public string GetMimeType(string extension)
    {
        // A null extension is looked up as the empty string, which is not in the table, so it also
        // gives application/octet-stream.
        return MimeTypes.TryGetValue(extension ?? string.Empty, out var mimeType) ? mimeType : "application/octet-stream";
    }

    /// <summary>
    /// Order matters, because the first test that holds decides the category.
    /// </summary>
    public string GetFileCategory(string mimeType)
    {
        var type = mimeType ?? string.Empty;
        if (type.StartsWith("image/")) return "Images";
        if (type.StartsWith("video/")) return "Videos";
        if (type.StartsWith("audio/")) return "Audio";
        // This check comes before Documents, because "text/csv" would otherwise match the "text/"
        // prefix and count as a document.
        if (type.Contains("spreadsheet") || type.Contains("excel") || type == "text/csv") return "Spreadsheets";
        if (type.Contains("presentation") || type.Contains("powerpoint")) return "Presentations";
        // "word" matches both "application/msword" and the wordprocessingml type of .docx.
        if (type.StartsWith("text/") || type.Contains("pdf") || type.Contains("word") || type.Contains("rtf") ||
            type.Contains("opendocument.text")) return "Documents";
        // "zip" also catches "application/gzip", so .gz files land in Archives.
        if (type.Contains("zip") || type.Contains("rar") || type.Contains("7z") || type.Contains("tar") ||
            type.Contains("bzip")) return "Archives";
        // Anything unmatched ends here, including application/octet-stream, the type given to
        // unknown extensions.
        return "Others";
    }
}
