/*
 * Helpers for paths and file names. They classify paths by file-system attributes or by extension,
 * convert and format byte sizes, and check or repair names against reserved device names and
 * forbidden characters. GetFileName and GetFileNameWithoutExtension fall back on GetGoodFileName
 * when the framework yields an empty name.
 */
using File.Model;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace File.Base
{
    public static class FileUtils
    {
        /// <summary>
        /// Returns false for a directory or device entry, and also for any failure reading
        /// attributes, such as a missing path.
        /// </summary>
        public static bool IsFile(string filePath)
        {
            try
            {
                var attr = System.IO.File.GetAttributes(filePath);

                // 检查是否是目录和驱动器
                if ((attr & FileAttributes.Directory) != FileAttributes.Directory &&
                    (attr & FileAttributes.Device) != FileAttributes.Device)
                {
                    return true;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// 目录或驱动器
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static bool IsFolder(this string filePath)
        {
            // Errors are swallowed here as well, so a missing path reads as not a folder.
            try
            {
                var attr = System.IO.File.GetAttributes(filePath);

                // 检查是否是目录
                if ((attr & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    return true;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Units step by 1024, so 3 with MB gives 3 * 1024 * 1024 = 3145728; an unknown unit leaves
        /// the value as bytes.
        /// </summary>
        public static long ConvertToBytes(long size, FileSizeUnit unit)
        {
            switch (unit)
            {
                case FileSizeUnit.Byte:
                    return size;

                case FileSizeUnit.KB:
                    return size * 1024;

                case FileSizeUnit.MB:
                    return size * 1024 * 1024;

                case FileSizeUnit.GB:
                    return size * 1024 * 1024 * 1024;

                case FileSizeUnit.TB:
                    return size * 1024 * 1024 * 1024 * 1024;

                default:
                    return size;
            }
        }

        /// <summary>
        /// 获取一个文件或目录的字节大小的描述
        /// </summary>
        /// <param name="sizeInBytes"></param>
        /// <returns></returns>
        public static string GetFileSizeString(long sizeInBytes)
        {
            string GetSize(long bytes)
            {
                if (bytes < 0)
                {
                    return string.Empty;
                }
                else if (bytes == 0)
                {
                    return "0 " + SizeSuffixes[0];
                }
                else if (bytes == 1)
                {
                    return "1 " + SizeSuffixes[0];
                }
                // The integer part of the base-1024 logarithm picks the suffix, and the shift
                // divides by 1024 to that power. For example, 1536 bytes gives index 1 and 1.5,
                // shown as "1.50 KB".
                int suffixIndex = (int)Math.Log(bytes, 1024);
                double newSize = (double)bytes / (1L << (suffixIndex * 10));
                // Values that would print as 1000 or more move up one unit. For example, 1047552
                // bytes (1023 KB) becomes 0.999 MB and prints as "1.00 MB".
                if (Math.Round(newSize, 1) >= 1000)
                {
                    suffixIndex += 1;
                    newSize /= 1024;
                }

                // Plain bytes print without decimals and larger units with two, using the current
                // culture's number format.
                return suffixIndex == 0 ? $"{newSize:n0} {SizeSuffixes[suffixIndex]}" : $"{newSize:n2} {SizeSuffixes[suffixIndex]}";
            }

            return GetSize(sizeInBytes);
        }

        /// <summary>
        /// An entry's index in this array equals the power of 1024 computed in GetSize.
        /// </summary>
        private static readonly string[] SizeSuffixes = { "B", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };

        /// <summary>
        /// Decided by the extension alone, compared in lower case; the file need not exist.
        /// </summary>
        public static bool IsExecutable(string filePath)
        {
            string extension = Path.GetExtension(filePath).ToLower();
            switch (extension)
            {
                case ".exe":
                case ".com":
                case ".cmd":
                case ".bat":
                case ".scr":
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsLink(this string filePath)
        {
            var extension = Path.GetExtension(filePath).ToLower();
            return extension == ".lnk" || extension == ".url";
        }

        private static readonly HashSet<string> BadFileNames = new HashSet<string>
        {
            "con", "prn", "aux", "nul",
            "com1", "com2", "com3", "com4", "com5", "com6", "com7", "com8", "com9",
            "lpt1", "lpt2", "lpt3", "lpt4", "lpt5", "lpt6", "lpt7", "lpt8", "lpt9"
        };

        /// <summary>
        /// Returns true when the name is unusable and sets msg to the identifier of the rule that
        /// failed. The checks run in order on the trimmed name, so the first failure wins, and msg
        /// is null only on success. Reserved names are compared case-insensitively against the
        /// whole trimmed name, extension included.
        /// </summary>
        public static bool IsBadFileName(string fileName, out string msg)
        {
            // 检查文件名是否为null或空白
            if (fileName == null)
            {
                msg = "ProhibitedFileNameErrorNotEmpty";
                return true;
            }
            fileName = fileName.Trim();
            if (fileName == string.Empty)
            {
                msg = "ProhibitedFileNameErrorNotEmpty";
                return true;
            }

            // 检查文件名后缀是否为点
            if (fileName[fileName.Length - 1] == '.')
            {
                msg = "ProhibitedFileNameErrorEndWithDot";
                return true;
            }

            // 检查文件名是否为特殊名称
            if (BadFileNames.Contains(fileName.ToLower()))
            {
                msg = "ProhibitedFileNameErrorSpecialName";
                return true;
            }

            // 检查文件名是否包含非法字符
            if (fileName.Any(c => c == '"' || c == '*' || c == '/' || c == ':' || c == '<' || c == '>' || c == '?' || c == '\\' || c == '|'))
            {
                msg = "ProhibitedFileNameErrorSpecialChar";
                return true;
            }

            msg = null;

            return false;
        }

        /// <summary>
        /// 包力换非法字符成下划线
        /// “，*，/，：，？，\，|，“，<，>
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string GetGoodFileName(this string fileName)
        {
            // Backslash and colon are removed, while the other forbidden characters become
            // underscores. For example, "C:\a*b" becomes "Ca_b".
            fileName = fileName
                .Replace("\\", "")
                .Replace(":", "")
                .Replace('/', '_')
                .Replace('*', '_')
                .Replace('?', '_')
                .Replace('"', '_')
                .Replace('<', '_')
                .Replace('>', '_')
                .Replace('|', '_');

            return fileName;
        }

        public static string GetFileNameWithoutExtension(string fullPath)
        {
            string fileName = fullPath;
            // A single trailing separator is cut first, so a folder path yields its last folder
            // name instead of an empty string.
            if (fileName.EndsWith(System.IO.Path.DirectorySeparatorChar))
            {
                fileName = fileName.Substring(0, fullPath.Length - 1);
            }
            fileName = Path.GetFileNameWithoutExtension(fileName);

            // An empty result, as for a drive root like C:\ on Windows, falls back to the whole
            // path with forbidden characters cleaned, which gives "C".
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = FileUtils.GetGoodFileName(fullPath);
            }

            return fileName;
        }

        public static string GetFileName(string fullPath)
        {
            string fileName = fullPath;
            if (fileName.EndsWith(System.IO.Path.DirectorySeparatorChar))
            {
                fileName = fileName.Substring(0, fullPath.Length - 1);
            }
            fileName = Path.GetFileName(fileName);

            // Uses the same fallback as GetFileNameWithoutExtension, so a root path returns a
            // cleaned form of itself.
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = FileUtils.GetGoodFileName(fullPath);
            }

            return fileName;
        }
    }
}
