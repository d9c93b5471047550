/*
 * Expands {Name} placeholders in a path template with values taken from a file's metadata, its
 * timestamps, system folders, generated IDs or a category derived from its extension. A
 * case-insensitive table maps each name to a resolver. ResolvePath finds each brace token and
 * sends it to the formatted form (Name|option), the default form (Name:empty=value) or a plain
 * lookup, and it leaves unknown tokens as written. The expanded string is then split into
 * segments, and characters the platform forbids are replaced with '_'. GetAvailableVariables
 * returns display text for a subset of the names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;

namespace File.Classify.Models
{
    public class VariableSystem
    {
        /// <summary>
        /// Resolvers are looked up by the token text, and the OrdinalIgnoreCase comparer makes
        /// {year} and {YEAR} resolve like {Year}. A resolver runs once for each token occurrence,
        /// so values such as GUID or RandomNumber differ between two tokens in the same path.
        /// </summary>
        private readonly Dictionary<string, Func<FileInfo, string>> _variables;

        /// <summary>
        /// FileExt drops the leading dot, so ".pdf" gives "pdf", while FileCategory works from the
        /// dotted extension. Year through DateTimeLong read CreationTime and the Modify* entries
        /// read LastWriteTime. Month, Day, Hour, Minute and Second are zero-padded to two digits
        /// with "D2". MonthName, MonthShort, DayName and DayShort follow the current culture's
        /// names, so their text changes with the culture.
        /// </summary>
        public VariableSystem()
        {
            // System folders use DoNotVerify, so a path is returned even when the folder does not
            // exist, and Downloads is built as UserProfile plus "Downloads". GUIDShort keeps the
            // first 8 of the 32 hex digits of the hyphen-less "N" form. RandomNumber draws from
            // 1000 to 9998 because the upper bound of Next is exclusive. SourceDrive falls back to
            // an empty string when GetPathRoot returns null.
            _variables = new Dictionary<string, Func<FileInfo, string>>(StringComparer.OrdinalIgnoreCase)
            {
                // 文件相关变量
                ["FileName"] = file => file.NameWithoutExtension,
                ["FileExt"] = file => file.Extension.TrimStart('.'),
                ["FileFullName"] = file => file.Name,
                ["FileSize"] = file => file.Size.ToString(),
                ["FileSizeFormatted"] = file => file.FormattedSize,
                
                // 时间变量
                ["Year"] = file => file.CreationTime.Year.ToString(),
                ["Month"] = file => file.CreationTime.Month.ToString("D2"),
                ["Day"] = file => file.CreationTime.Day.ToString("D2"),
                ["Hour"] = file => file.CreationTime.Hour.ToString("D2"),
                ["Minute"] = file => file.CreationTime.Minute.ToString("D2"),
                ["Second"] = file => file.CreationTime.Second.ToString("D2"),
                ["Date"] = file => file.CreationTime.ToString("yyyy-MM-dd"),
                ["Time"] = file => file.CreationTime.ToString("HH-mm-ss"),
                ["DateTime"] = file => file.CreationTime.ToString("yyyy-MM-dd_HH-mm-ss"),
                ["DateTimeLong"] = file => file.CreationTime.ToString("yyyy-MM-dd HH:mm:ss"),
                
                // 月日星期变量
                ["MonthName"] = file => file.CreationTime.ToString("MMMM"),
                ["MonthShort"] = file => file.CreationTime.ToString("MMM"),
                ["DayName"] = file => file.CreationTime.ToString("dddd"),
                ["DayShort"] = file => file.CreationTime.ToString("ddd"),
                
                // 修改时间变量
                ["ModifyYear"] = file => file.LastWriteTime.Year.ToString(),
                ["ModifyMonth"] = file => file.LastWriteTime.Month.ToString("D2"),
                ["ModifyDay"] = file => file.LastWriteTime.Day.ToString("D2"),
                ["ModifyDate"] = file => file.LastWriteTime.ToString("yyyy-MM-dd"),
                
                // 路径相关变量
                ["SourcePath"] = file => file.DirectoryPath,
                ["SourceDrive"] = file => Path.GetPathRoot(file.FullPath) ?? "",
                
                // 系统变量
                ["UserName"] = _ => Environment.UserName,
                ["ComputerName"] = _ => Environment.MachineName,
                ["TempPath"] = _ => Path.GetTempPath(),
                ["Desktop"] = _ => Environment.GetFolderPath(Environment.SpecialFolder.Desktop, Environment.SpecialFolderOption.DoNotVerify),
                ["Documents"] = _ => Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.DoNotVerify),
                ["Downloads"] = _ => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads"),
                ["Pictures"] = _ => Environment.GetFolderPath(Environment.SpecialFolder.MyPictures, Environment.SpecialFolderOption.DoNotVerify),
                ["Music"] = _ => Environment.GetFolderPath(Environment.SpecialFolder.MyMusic, Environment.SpecialFolderOption.DoNotVerify),
                ["Videos"] = _ => Environment.GetFolderPath(Environment.SpecialFolder.MyVideos, Environment.SpecialFolderOption.DoNotVerify),
                
                // GUID和随机数
                ["GUID"] = _ => Guid.NewGuid().ToString(),
                ["GUIDShort"] = _ => Guid.NewGuid().ToString("N")[..8],
                ["RandomNumber"] = _ => new Random().Next(1000, 9999).ToString(),
                
                // 自定义条件变量
                ["FileCategory"] = GetFileCategory,
                ["MimeType"] = file => file.ContentType
            };
        }

        /// <summary>
        /// Null or empty input returns an empty string. Only tokens with at least one character
        /// between the braces match, so a literal "{}" is kept. Example on Windows: for report.pdf,
        /// "{FileCategory}/{FileName|upper}" expands to "Documents/REPORT", and CleanPath rejoins
        /// it as "Documents\REPORT".
        /// </summary>
        public string ResolvePath(string path, FileInfo fileInfo)
        {
            if (string.IsNullOrEmpty(path))
                return string.Empty;

            // 匹配 {VariableName} 格式的变量
            const string pattern = @"\{([^}]+)\}";
            
            // '|' is tested before ':', so formats that hold a ':' (substr:, replace:) reach the
            // formatted form.
            var result = Regex.Replace(path, pattern, match =>
            {
                // This is the text inside the braces, without them. The pattern stops at the first
                // '}', so tokens cannot nest.
                var variableName = match.Groups[1].Value;
                
                // 检查是否包含格式化选项
                if (variableName.Contains('|'))
                {
                    return ResolveFormattedVariable(variableName, fileInfo);
                }
                
                // 检查是否包含默认值或条件
                if (variableName.Contains(':'))
                {
                    return ResolveConditionalVariable(variableName, fileInfo);
                }
                
                // 简单变量替换
                if (_variables.TryGetValue(variableName, out var resolver))
                {
                    return resolver(fileInfo);
                }
                
                // 如果变量不存在，返回原始文本
                return match.Value;
            });

            // 清理路径中的非法字符
            return CleanPath(result);
        }

        /// <summary>
        /// Exactly one ':' is allowed, so a default value that holds a colon makes the whole token
        /// come back unchanged in braces, as does an unknown name. Only the empty= condition is
        /// acted on, and any other condition text returns the plain value. Example:
        /// {FileExt:empty=noext} gives "noext" when FileExt resolves to empty or null, and gives
        /// "pdf" for report.pdf.
        /// </summary>
        private string ResolveConditionalVariable(string variableExpression, FileInfo fileInfo)
        {
            // 格式: VariableName:empty=DefaultValue
            var parts = variableExpression.Split(':');
            // The braces are rebuilt so the token appears in the output exactly as written.
            if (parts.Length != 2)
                return $"{{{variableExpression}}}";

            var variableName = parts[0];
            var conditionExpression = parts[1];

            if (!_variables.TryGetValue(variableName, out var resolver))
                return $"{{{variableExpression}}}";

            var value = resolver(fileInfo);

            // 如果条件表达式为简单的默认值
            if (conditionExpression.StartsWith("empty="))
            {
                // The slice skips the six characters of "empty=", so "empty=" alone yields an
                // empty default.
                var defaultValue = conditionExpression[6..]; // 移除 "empty=" 前缀
                return string.IsNullOrEmpty(value) ? defaultValue : value;
            }

            return value;
        }

        /// <summary>
        /// Exactly one '|' is allowed, otherwise the token is returned in braces. The options
        /// upper, lower and trim match only in that exact lowercase spelling, and unrecognised
        /// options return the value unformatted. The options substr: and replace: pass on the text
        /// after their 7- and 8-character prefixes. Example: {Date|replace:-,.} turns a Date of the
        /// form yyyy-MM-dd into yyyy.MM.dd.
        /// </summary>
        private string ResolveFormattedVariable(string variableExpression, FileInfo fileInfo)
        {
            // 格式: VariableName|格式选项
            var parts = variableExpression.Split('|');
            if (parts.Length != 2)
                return $"{{{variableExpression}}}";

            var variableName = parts[0];
            var format = parts[1];

            if (!_variables.TryGetValue(variableName, out var resolver))
                return $"{{{variableExpression}}}";

            var value = resolver(fileInfo);

            // 应用格式化
            return format switch
            {
                "upper" => value.ToUpper(),
                "lower" => value.ToLower(),
                "trim" => value.Trim(),
                _ when format.StartsWith("substr:") => ApplySubstring(value, format[7..]),
                _ when format.StartsWith("replace:") => ApplyReplace(value, format[8..]),
                _ => value
            };
        }

        /// <summary>
        /// A single number keeps that many leading characters, so substr:3 on "report" gives "rep"
        /// and a count beyond the length returns the whole value. Two numbers are read as
        /// start,length, with length clamped to the end: substr:2,3 gives "por" and substr:4,10
        /// gives "rt". A start at or past the end gives "". Unparseable or three-part parameters
        /// return the value unchanged.
        /// </summary>
        private string ApplySubstring(string value, string parameters)
        {
            // 格式: length 或 start,length
            var parts = parameters.Split(',');
            if (parts.Length == 1 && int.TryParse(parts[0], out var count))
            {
                return value.Length > count ? value.Substring(0, count) : value;
            }
            if (parts.Length == 2 && int.TryParse(parts[0], out var start) && int.TryParse(parts[1], out var length))
            {
                if (start >= value.Length)
                    return "";
                if (start + length > value.Length)
                    length = value.Length - start;
                return value.Substring(start, length);
            }
            return value;
        }

        /// <summary>
        /// The parameters are split on ',', so neither value can contain a comma and any parts
        /// after the second are ignored. For example, replace:a, has an empty new value and removes
        /// every "a". A parameter with no comma leaves the value unchanged. The replacement is
        /// ordinal and case-sensitive.
        /// </summary>
        private string ApplyReplace(string value, string parameters)
        {
            // 格式: oldValue,newValue
            var parts = parameters.Split(',');
            if (parts.Length >= 2)
            {
                var oldValue = parts[0];
                var newValue = parts.Length > 1 ? parts[1] : "";
                return value.Replace(oldValue, newValue);
            }
            return value;
        }

        /// <summary>
        /// The lower-cased extension, dot included, selects a fixed category name, so ".JPG" and
        /// ".jpg" both give Images. Anything not listed, including an empty extension, becomes
        /// Others.
        /// </summary>
        private static string GetFileCategory(FileInfo file)
        {
            var extension = file.Extension.ToLower();
            return extension switch
            {
                ".jpg" or ".jpeg" or ".png" or ".gif" or ".bmp" or ".tiff" or ".webp" => "Images",
                ".mp4" or ".avi" or ".mkv" or ".mov" or ".wmv" or ".flv" or ".webm" => "Videos",
                ".mp3" or ".wav" or ".flac" or ".aac" or ".ogg" or ".m4a" => "Audio",
                ".pdf" or ".doc" or ".docx" or ".txt" or ".rtf" or ".odt" => "Documents",
                ".xls" or ".xlsx" or ".csv" or ".ods" => "Spreadsheets",
                ".ppt" or ".pptx" or ".odp" => "Presentations",
                ".zip" or ".rar" or ".7z" or ".tar" or ".gz" or ".bz2" => "Archives",
                ".exe" or ".msi" or ".deb" or ".rpm" or ".dmg" => "Executables",
                ".iso" or ".img" or ".bin" => "Disk Images",
                _ => "Others"
            };
        }

        /// <summary>
        /// Splits on '/' and '\' and rejoins with the platform separator; empty segments are kept, so
        /// leading or doubled separators survive. Substituted values holding separators, such as
        /// SourcePath, become several segments.
        /// </summary>
        private static string CleanPath(string path)
        {
            // 清理路径中的非法字符
            var invalidPathChars = Path.GetInvalidPathChars();
            // The file-name set contains every path character and more. Only the last segment
            // therefore also loses characters such as ':' or '*' where the platform forbids them:
            // a DateTimeLong time "HH:mm:ss" there becomes "HH_mm_ss" on Windows, while a drive
            // prefix like "C:" in the first segment is kept.
            var invalidFileNameChars = Path.GetInvalidFileNameChars();

            // '\\' is listed explicitly because on Unix both separator fields are '/'. Backslashes
            // in a template therefore still split segments there and are rejoined as '/'.
            var parts = path.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar, '\\');
            
            for (int i = 0; i < parts.Length; i++)
            {
                var part = parts[i];
                // The segment after the final separator is treated as a file name even when the
                // template names a folder.
                if (i == parts.Length - 1) // 最后一部分是文件名
                {
                    foreach (var c in invalidFileNameChars)
                    {
                        part = part.Replace(c, '_');
                    }
                }
                else // 中间部分是目录名
                {
                    foreach (var c in invalidPathChars)
                    {
                        part = part.Replace(c, '_');
                    }
                }
                parts[i] = part;
            }

            return string.Join(Path.DirectorySeparatorChar.ToString(), parts);
        }

        /// <summary>
        /// A new dictionary of names and display descriptions is built on each call. It lists 30
        /// names. DateTimeLong, the Modify* entries, SourceDrive, TempPath, GUIDShort and MimeType
        /// still resolve in ResolvePath but are not listed here.
        /// </summary>
        public IReadOnlyDictionary<string, string> GetAvailableVariables()
        {
            return new Dictionary<string, string>
            {
                ["FileName"] = "文件名（不含扩展名）",
                ["FileExt"] = "文件扩展名",
                ["FileFullName"] = "完整文件名",
                ["FileSize"] = "文件大小（字节）",
                ["FileSizeFormatted"] = "格式化文件大小",
                ["Year"] = "年份",
                ["Month"] = "月份",
                ["Day"] = "日期",
                ["Hour"] = "小时",
                ["Minute"] = "分钟",
                ["Second"] = "秒",
                ["Date"] = "日期 (yyyy-MM-dd)",
                ["Time"] = "时间 (HH-mm-ss)",
                ["DateTime"] = "日期时间",
                ["MonthName"] = "月份名称",
                ["MonthShort"] = "月份简称",
                ["DayName"] = "星期名称",
                ["DayShort"] = "星期简称",
                ["SourcePath"] = "源路径",
                ["UserName"] = "用户名",
                ["ComputerName"] = "计算机名",
                ["Desktop"] = "桌面路径",
                ["Documents"] = "文档路径",
                ["Downloads"] = "下载路径",
                ["Pictures"] = "图片路径",
                ["Music"] = "音乐路径",
                ["Videos"] = "视频路径",
                ["GUID"] = "唯一标识符",
                ["RandomNumber"] = "随机数字",
                ["FileCategory"] = "文件类别"
            };
        }
    }
}
