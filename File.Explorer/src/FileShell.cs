/*
 * Calls the Windows shell to open files, find a program on the search path, and get the display
 * name of a file type. Type descriptions are cached per lower-cased extension, with a lock
 * guarding the dictionary.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using File.Base;
using Vanara.PInvoke;
using Vanara.Windows.Shell;
using Microsoft.Win32;
using Utils;

namespace File.Explorer;

internal static class FileShell
{
    /// <summary>
    /// Each path is opened on its own, so one failure does not stop the others. When runAs is set,
    /// only executables are started elevated.
    /// </summary>
    public static void ShellOpenFile(string[] fullPaths, bool runAs)
    {
        foreach (var fullPath in fullPaths)
            try
            {
                var info = new ProcessStartInfo(fullPath);
                // The verbs are only printed to the console; the launch below does not use them.
                foreach (var it in info.Verbs)
                    Console.WriteLine(" " + it);

                var psi = new ProcessStartInfo
                {
                    FileName = fullPath,
                    UseShellExecute = true,
                    WorkingDirectory = Path.GetDirectoryName(fullPath) ?? string.Empty
                };
                if (runAs && FileUtils.IsExecutable(fullPath)) psi.Verb = "runas";

                Process.Start(psi);
            }
            catch (Exception ex)
            {
                if (ex is Win32Exception win32Exception)
                    switch (win32Exception.NativeErrorCode)
                    {
                        // 1155 is ERROR_NO_ASSOCIATION, so the user is offered the Open With
                        // dialog. 1223 is ERROR_CANCELLED, which occurs for example when an
                        // elevation prompt is declined, and it is not logged.
                        case 1155: Shell32Interop.ShowOpenAsDialog(fullPath); break;
                        case 1223: break; // Cancel
                        default: Logger.Error(ex); break;
                    }
                else
                    Logger.Error(ex);
            }
    }

    public static string FindFileLocation(string fileName)
    {
        if (fileName == null) return null;

        // An existing path is returned as is; otherwise the Windows "where" command searches for
        // the name.
        if (System.IO.File.Exists(fileName)) return fileName;

        using (var process =
               Process.Start(new ProcessStartInfo("where", fileName)
               {
                   CreateNoWindow = true,
                   UseShellExecute = false,
                   RedirectStandardOutput = true
               }))
        {
            if (process != null)
                while (true)
                {
                    // Returns the first output line that names an existing file. Null means the
                    // output ended without a match or the process did not start.
                    var line = process.StandardOutput.ReadLine();
                    if (line == null) return null;

                    if (System.IO.File.Exists(line)) return line;
                }
        }

        return null;
    }

    private static readonly Dictionary<string, string> CachedDescriptions = new();

    public static string GetFileTypeDescription(string extension)
    {
        if (string.IsNullOrEmpty(extension)) return null;
        // Lower-casing makes ".TXT" and ".txt" share one cache entry.
        extension = extension.ToLower();

        lock (CachedDescriptions)
        {
            if (CachedDescriptions.TryGetValue(extension, out var value))
                return value;
        }

        var desp = extension;

        Shell32.SHFILEINFO fileInfo = default;
        // SHGFI_USEFILEATTRIBUTES lets the shell describe the extension without any file existing.
        var res = Shell32.SHGetFileInfo(
            extension,
            FileAttributes.Normal,
            ref fileInfo,
            System.Runtime.InteropServices.Marshal.SizeOf(fileInfo),
            Shell32.SHGFI.SHGFI_USEFILEATTRIBUTES
            | Shell32.SHGFI.SHGFI_TYPENAME
            );
        // Failures are logged and return null without being cached, so a later call asks the shell
        // again.
        if (res == IntPtr.Zero || fileInfo.szTypeName == null)
        {
            Logger.Error($"无法获取 {extension} 的描述，Res: {res}");
            return null;
        }

        desp = fileInfo.szTypeName;

        // An empty description is returned but not cached.
        if (!string.IsNullOrEmpty(desp))
            lock (CachedDescriptions)
            {
                CachedDescriptions[extension] = fileInfo.szTypeName;
            }

        return desp;
    }
}
