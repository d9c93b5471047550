/*
 * Carries out explorer file commands: paste, delete, copy/move, rename, new folder and quick view.
 * Copy, move and "advanced" delete go through CopyTaskListManager as tasks shown in a
 * CopyTaskWindow, while plain deletes go to the recycle bin through the shell. Paste reads the
 * clipboard with Clipboard. When it holds files, they are copied or moved into the current folder;
 * otherwise the first non-empty image, RTF, HTML or text content is written as a new file named
 * from the snippet-name setting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using File.Base;
using File.Copy;
using File.Model;
using File.Rename;
using Ursa.Controls;
using Utils;
using Vanara.PInvoke;
using Vanara.Windows.Shell;
using QuickView;


namespace File.Explorer;

public class FileOperation
{
    public static void Paste(string currentPath)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(currentPath)) return;

            var copy = false;
            // The copy flag is overwritten by the out parameter. Files are moved when the
            // clipboard's drop effect lacks the Copy bit.
            var list = Clipboard.GetFilesFromClipboard(out copy);

            if (list != null && list.Count > 0)
            {
                CopyMove(list, currentPath, !copy);
                return;
            }

            // The base name comes from the SnippetFileName template, or from an empty template
            // when no setting exists. It is computed once and reused for whichever content type is
            // saved.
            var fileName = FileUtils.GetGoodFileName(
                TemplateVariables.ProcessVariables(Setting.Instance?.SnippetFileName ?? "", ""));

            // The order is bitmap, then RTF, then HTML, then text; the first non-empty one is
            // saved and the rest are ignored. Clipboard content an application offers in several
            // formats is therefore saved in the earliest format of that order.
            var bmp = Clipboard.GetBitmapFromClipboard();
            if (bmp != null)
            {
                var fullPath = Path.Combine(currentPath, fileName + ".png");
                // Each target path passes through CopyUtils.GetNewFileName before anything is
                // written.
                fullPath = CopyUtils.GetNewFileName(fullPath);
                bmp.Save(fullPath, System.Drawing.Imaging.ImageFormat.Png);
                return;
            }

            var rtf = Clipboard.GetRtfFromClipboard();
            if (!string.IsNullOrWhiteSpace(rtf))
            {
                System.IO.File.WriteAllText(CopyUtils.GetNewFileName(Path.Combine(currentPath, fileName + ".rtf")), rtf);
                return;
            }

            var html = Clipboard.GetHtmlFromClipboard();
            if (!string.IsNullOrWhiteSpace(html))
            {
                System.IO.File.WriteAllText(CopyUtils.GetNewFileName(Path.Combine(currentPath, fileName + ".html")), html);
                return;
            }

            var text = Clipboard.GetClipboardText();
            if (!string.IsNullOrWhiteSpace(text))
            {
                System.IO.File.WriteAllText(CopyUtils.GetNewFileName(Path.Combine(currentPath, fileName + ".txt")), text);
                return;
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
    }

    
    public static async Task DeleteWithDialog(List<string> fullPaths, bool deletePermanently = false)
    {
        string message = string.Format(Properties.Resource.DeleteConfirmationMsg, fullPaths.Count);
        // The dialog receives the permanent-delete default and returns the user's final choice,
        // which is then passed to Delete.
        var result = await Dialogs.DeleteConfirmationDialog.ShowDialog(
            GlobalParam.Instance.WindowMain,
            message,
            Properties.Resource.DeleteConfirmationTitle,
            deletePermanently);

        if (result.OK)
        {
            Delete(fullPaths, result.DeletePermanently);
        }
    }
    
    // 删除文件或文件夹
    public static void Delete(List<string> fullPaths, bool advanced)
    {
        try
        {
            // When advanced is true, the delete runs as a tracked task in its own window;
            // otherwise the items go to the recycle bin. An empty list throws inside
            // DeleteFilesToRecycleBin and is logged here.
            if (advanced)
            {
                var copyTask = CopyTaskListManager.Instance.AddNewCopyTask(new FileCopyOption
                {
                    Source = fullPaths,
                    Operation = Operation.Delete,
                    RenameSetting = Setting.Instance.RenameSetting
                });
                new CopyTaskWindow { DataContext = copyTask }.Show();
            }
            else
            {
                DeleteFilesToRecycleBin(fullPaths);
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
    }   
    
    public static bool DeleteFilesToRecycleBin(List<string> fullPaths, bool showConfirmation = false)
    {
        if (fullPaths == null || fullPaths.Count == 0)
        {
            throw new ArgumentException("文件路径列表不能为空", nameof(fullPaths));
        }
        // 创建以null分隔的路径字符串（SHFileOperation需要的格式）
        string pathsString = string.Join("\0", fullPaths) + "\0\0";
        StringBuilder doubleNullTerminatedPaths = new StringBuilder(pathsString);        
        // 准备文件操作参数
        Shell32.FILEOP_FLAGS flags = Shell32.FILEOP_FLAGS.FOF_ALLOWUNDO;       
        if (!showConfirmation)
        {
            flags |= Shell32.FILEOP_FLAGS.FOF_NOCONFIRMATION; // 不显示确认对话框
        }       
        // 将字符串转换为非托管内存
        IntPtr pFrom = Marshal.StringToHGlobalAuto(pathsString);        
        try
        {
            // 设置文件操作结构
            Shell32.SHFILEOPSTRUCT operations = new Shell32.SHFILEOPSTRUCT
            {
                wFunc = Shell32.ShellFileOperation.FO_DELETE, // 删除操作
                pFrom = pFrom,                                // 要操作的文件路径
                fFlags = flags                                // 操作标志
            };
            // 执行删除操作
            int result = Shell32.SHFileOperation(ref operations);        
            // A nonzero result is logged with the path list and reported as false, not thrown.
            if (result == 0)
            {
                return true; // 成功
            }
            else
            {
                Logger.Error("删除文件失败: " + pathsString);
                return false;
            }
        }
        finally
        {
            Marshal.FreeHGlobal(pFrom);
        }
    }
    // 复制或移动文件或文件夹
    public static void CopyMove(List<string> source, string target, bool isMove)
    {
        // The task is registered first and the window is then bound to it, one window per call.
        var copyTask = CopyTaskListManager.Instance.AddNewCopyTask(new FileCopyOption
        {
            Source = source,
            Target = target,
            Operation = isMove ? Operation.Move : Operation.Copy,
            RenameSetting = Setting.Instance.RenameSetting
        });
        new CopyTaskWindow { DataContext = copyTask }.Show();
    }

    // 重命名文件或文件夹
    public static async void Rename(List<string> fullPaths)
    {
        if (fullPaths == null || fullPaths.Count == 0)
            return;

        try
        {
            // A single non-empty path opens the one-item rename window. Every other case,
            // including one empty path, goes to batch rename.
            if(fullPaths.Count == 1 && !string.IsNullOrEmpty(fullPaths[0]))
            {
               new RenameOneWindow { FullPath = fullPaths[0] }.Show();
            }
            else
            {
                //c# 批量编辑文件名称
                await BatchRenameWindow.ShowRenameDialog(null, fullPaths);
            }
        } catch (Exception ex) {
            // Since the method is async void, errors are caught here, because nothing is available
            // to await them.
            Logger.Error("Error opening rename dialog: " + ex.Message);
        }
    }
    
    public static string CreateNewFolder(string parentPath, string newFolderName)
    {
        if( string.IsNullOrEmpty(parentPath) || !Directory.Exists(parentPath))
            return null;

        try
        {
            string newFolderPath = Path.Combine(parentPath, newFolderName);
            // The name is passed through CopyUtils.GetNewFileName. The folder is created and its
            // path returned only when that path does not exist yet; otherwise, and on any error,
            // the result is null.
            newFolderPath = CopyUtils.GetNewFileName(newFolderPath);
            if (!Directory.Exists(newFolderPath))
            {
                // 创建文件夹
                Directory.CreateDirectory(newFolderPath);
                return newFolderPath;
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
        return null;
    }


    public static void QuickView(List<string> fullPaths)
    {
        if (fullPaths == null || fullPaths.Count == 0)
            return;

        try
        {
           // Only the first path is shown.
           QuickViewerManager.Instance.View(fullPaths[0]);               
        }
        catch (Exception ex)
        {
            Logger.Error("Error opening quick view dialog: " + ex.Message);
        }

    }
}
