/*
 * Builds copy target names and copies whole folder trees. GetNewFileName splits a path into
 * folder, base name and extension and rebuilds it according to the rename mode, using the global
 * setting when none is passed. CopyDirectory walks a source tree depth-first, copying each
 * folder's files before descending into its subfolders.
 */
using File.Model;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text.Json;

namespace File.Base;

public static class CopyUtils
{
    /// <summary>
    /// Empty or whitespace input comes back unchanged, with null becoming "". Only the Sequential
    /// mode checks the disk; the other modes can return a name that already exists.
    /// </summary>
    public static string GetNewFileName(this string target, RenameSetting renameSetting = null)
    {
        if (string.IsNullOrWhiteSpace(target))
        {
            return target ?? "";
        }

        if (renameSetting == null)
        {
            renameSetting = Setting.Instance.RenameSetting ?? new RenameSetting();
        }

        string directory = Path.GetDirectoryName(target) ?? string.Empty;
        string fileNameWithoutExt = Path.GetFileNameWithoutExtension(target);
        string extension = Path.GetExtension(target);

        switch (renameSetting.RenameType)
        {
            case RenameType.Sequential:

                // The loop tests the unchanged name first, then "name (1)", "name (2)" and so on.
                // For an existing C:\a\b.txt with no b (1).txt, the result is C:\a\b (1).txt.
                // Files and folders both count as taken.
                int sequentialStart = 1;
                string sequentialStart2 = fileNameWithoutExt;
                string newTarget2 = "";

                do
                {
                    newTarget2 = Path.Combine(directory, sequentialStart2 + extension);
                    sequentialStart2 = $"{fileNameWithoutExt} ({sequentialStart})";
                    sequentialStart++;
                } while (System.IO.File.Exists(newTarget2) || Directory.Exists(newTarget2));

                return newTarget2;

            case RenameType.DateModified:

                var fileInfo = new FileInfo(target);
                // The timestamp is appended straight after the base name with no separator, so the
                // format string decides what sits between them.
                string dateModified = fileInfo.LastWriteTime.ToString(renameSetting.TimeFormat);
                string newFileNameWithoutExtension = $"{fileNameWithoutExt}{dateModified}";
                return Path.Combine(directory, $"{newFileNameWithoutExtension}{extension}");

            case RenameType.CurrentDateTime:

                string dateTime = DateTime.Now.ToString(renameSetting.TimeFormat);
                string newFileNameWithoutExtension2 = $"{fileNameWithoutExt}{dateTime}";
                return Path.Combine(directory, $"{newFileNameWithoutExtension2}{extension}");

            case RenameType.AppendCustomString:

                if (!string.IsNullOrEmpty(renameSetting.AppendString))
                {
                    string newFileNameWithoutExtension3 = $"{fileNameWithoutExt}{renameSetting.AppendString}";
                    return Path.Combine(directory, $"{newFileNameWithoutExtension3}{extension}");
                }

                // An empty append string leaves the target unchanged.
                return target;

            default:
                return target;
        }
    }

    /// <summary>
    /// A missing source throws before anything is created. With overwrite false, the first file
    /// already present at the destination makes File.Copy throw, which ends the copy partway.
    /// </summary>
    public static void CopyDirectory(string sourceDirPath, string destDirPath, bool overwrite = false)
    {
        if (!Directory.Exists(sourceDirPath))
        {
            throw new DirectoryNotFoundException("源目录不存在: " + sourceDirPath);
        }

        // 如果目标目录不存在，则创建
        if (!Directory.Exists(destDirPath))
        {
            Directory.CreateDirectory(destDirPath);
        }

        // 复制文件
        foreach (string filePath in Directory.EnumerateFiles(sourceDirPath))
        {
            string fileName = Path.GetFileName(filePath);
            string destFilePath = Path.Combine(destDirPath, fileName);
            System.IO.File.Copy(filePath, destFilePath, overwrite);
        }

        // 递归复制子目录
        foreach (string dirPath in Directory.EnumerateDirectories(sourceDirPath))
        {
            string dirName = Path.GetFileName(dirPath);
            string destDirPathInner = Path.Combine(destDirPath, dirName);
            CopyDirectory(dirPath, destDirPathInner, overwrite);
        }
    }
}
