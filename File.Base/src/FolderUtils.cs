/*
 * Opens folders in an external window and normalizes or compares paths. Both opening methods build
 * the same explorer-style argument string and launch a process on the thread pool, logging any
 * failure instead of rethrowing it. The remaining helpers are plain string or DirectoryInfo
 * checks.
 */
using File.Model;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Utils;

namespace File.Base
{
    public static class FolderUtils
    {
        /// <summary>
        /// Returns at once and launches later on a background task, so the caller never learns
        /// whether it worked. The running executable is started again with /e and the folder, plus
        /// /select of the file when given a file, plus /NewWindow when asked.
        /// </summary>
        public static void OpenFolder(string filePath, bool newWindow = false)
        {
            Task.Run(() =>
            {
                try
                {
                    // 用本程序打开目录
                    string program = Process.GetCurrentProcess().MainModule?.FileName ?? "TonFile.exe";
                    // For a file, its parent folder is opened. IsFolder also returns false for
                    // missing paths, so those are treated like files.
                    string arguments = "/e,\"" + (FileUtils.IsFolder(filePath) ? filePath : Path.GetDirectoryName(filePath)) + "\"";
                    if (!FileUtils.IsFolder(filePath))
                    {
                        arguments += " /select,\"" + filePath + "\"";
                    }
                    if (newWindow)
                    {
                        arguments += " /NewWindow";
                    }

                    Process.Start(program, arguments);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            });
        }

        public static void OpenFolderExplorer(string filePath)
        {
            Task.Run(() =>
            {
                try
                {
                    // 在资源管理器中打开目录
                    string program = "explorer.exe";
                    string arguments = "/e,\"" + (FileUtils.IsFolder(filePath) ? filePath : Path.GetDirectoryName(filePath)) + "\"";
                    if (!FileUtils.IsFolder(filePath))
                    {
                        arguments += " /select,\"" + filePath + "\"";
                    }

                    Process.Start(program, arguments);

                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            });
        }

        public static string GetRealPath(string folderPath)
        {
            folderPath = folderPath.Replace("file:///", "");

            return System.IO.Path.GetFullPath(Environment.ExpandEnvironmentVariables(folderPath));
        }

        /// <summary>
        /// 是否是驱动器
        /// </summary>
        /// <param name="fullPath"></param>
        /// <returns></returns>
        public static bool IsDriver(string fullPath)
        {
            if (string.IsNullOrEmpty(fullPath))
            {
                return false;
            }

            try
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(fullPath);
                // 如果父目录为null，则表示当前目录是驱动器
                return directoryInfo.Parent == null;
            }
            catch
            {
                // 返回false，表示无法确定是否为驱动器
                return false;
            }
        }

        public static bool IsVirtualPath(this string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return false;
            }

            return path.StartsWith(SettingDefine.VirtualPathHeader, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsPathSame(string path1, string path2)
        {
            // Trailing separators are trimmed and case is ignored, so C:\Data\ and c:\data compare
            // equal; no other normalization is done.
            string rPath1 = path1.TrimEnd(System.IO.Path.DirectorySeparatorChar);
            string rPath2 = path2.TrimEnd(System.IO.Path.DirectorySeparatorChar);

            return rPath1.Equals(rPath2, StringComparison.OrdinalIgnoreCase);
        }
    }
}
