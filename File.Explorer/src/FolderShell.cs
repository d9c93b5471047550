/*
 * Helpers for a file explorer: normalizing a folder path, creating a uniquely named folder under
 * the temp directory, testing whether a folder is empty, and starting a drag-and-drop of selected
 * paths. The methods share no state; DragFile resolves each path through the window's storage
 * provider before handing the items to Avalonia's drag-drop.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Platform.Storage;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Utils;
using File.Base;
using System;

namespace File.Explorer;

internal static class FolderShell
{
    public static string? CleanPath(string? path)
    {
        if (path == null) return null;

        // Length > 1 keeps a lone separator intact; a drive root such as "C:\" is trimmed to "C:"
        // here and regains its separator in the next step.
        if (path.Length > 1 && path.EndsWith(Path.DirectorySeparatorChar))
        {
            // 删除末尾的\
            path = path[..^1];
        }
        if (path.EndsWith(':'))
        {
            // 如果是盘符，加上\
            path = $"{path}{Path.DirectorySeparatorChar}";
        }

        return path;
    }

    public static string GetRandomFolderInTemp(string folderName)
    {
        string storeFolder = Path.GetTempPath();
        string folderPath;
        do
        {
            // The suffix is the first six characters of a new GUID, e.g. name_3f9a1c, and the loop
            // retries while a directory with that name exists.
            folderPath = Path.Combine(storeFolder, $"{folderName}_{Guid.NewGuid().ToString()[..6]}");
        } while (Directory.Exists(folderPath));

        _ = Directory.CreateDirectory(folderPath);
        return folderPath;
    }

    public static bool IsEmptyFolder(string path)
    {
        if (!Directory.Exists(path)) return true;
        // A link to an existing directory counts as non-empty without being enumerated.
        if (path.IsLink() && Directory.Exists(path))
            return false;
        // If enumeration throws, control falls through to false, so an unreadable folder is
        // reported as non-empty.
        try
        {
            return !Directory.Exists(path) || !new FileFolderItemEnumerator(path, null).Any();
        }
        catch (Exception)
        {
        }
        return false;
    }

    public static async Task<bool> DragFile(Control window, PointerEventArgs e, List<string> selectedFiles, DragDropEffects effects = DragDropEffects.Copy)
    {
        DataTransfer dataObject = new();
        List<IStorageItem> files = [];

        var storage = TopLevel.GetTopLevel(window)?.StorageProvider;
        if (storage == null)
        {
            Logger.Error($"TopLevel.GetTopLevel(this)?.StorageProvider Error");
            return false;
        }
        // Paths that are neither an existing folder nor an existing file, or that the provider
        // cannot resolve, are skipped.
        foreach (var f in selectedFiles)
        {
            if (Directory.Exists(f))
            {
                if (await storage.TryGetFolderFromPathAsync(f) is { } dir)
                {
                    files.Add(dir);
                }
            }
            else if (System.IO.File.Exists(f))
            {
                if (await storage.TryGetFileFromPathAsync(f) is { } file)
                {
                    files.Add(file);
                }
            }
        }

        foreach (var it in files)
        {
            DataTransferItem dataObj = new();
            dataObj.SetFile(it);
            dataObject.Add(dataObj);
        }

        await DragDrop.DoDragDropAsync(e, dataObject, effects);

        // Returns true even when no items were resolved; false comes only from a missing storage
        // provider.
        return true;
    }
}
