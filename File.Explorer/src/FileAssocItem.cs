/*
 * Builds context-menu entries for the programs the shell associates with a file extension, and
 * runs the chosen one on a file. FileAssocMenuItem wraps one shell handler with its display name
 * and icon. FileAssocItem caches the list of those wrappers per extension so that the shell is
 * queried once per extension string.
 */
using System;
using System.Collections.Generic;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Vanara.Windows.Shell;
using Utils;
using Vanara.PInvoke;
using Avalonia.Controls.Shapes;
namespace File.Explorer;

public class FileAssocMenuItem
{
    public string Header { get; set; }
    public IImage Icon { get; set; }
    public ShellAssociation.ShellAssociationHandler shellAssociationHandler;

    /// <summary>
    /// Any failure while reading the name or icon is logged, and the item is still built. Icon
    /// stays null when no icon could be resolved.
    /// </summary>
    public FileAssocMenuItem(ShellAssociation.ShellAssociationHandler shellAssociationHandler)
    {
        this.shellAssociationHandler = shellAssociationHandler;

        try
        {
            Header = shellAssociationHandler.UIName;
            IconLocation iconLocation = shellAssociationHandler.IconLocation;
            if (!string.IsNullOrEmpty(iconLocation?.RawValue))
            {
                if (!string.IsNullOrEmpty(iconLocation?.ModuleFileName))
                {
                    // 检查 Icon.ModuleFileName 是否包含 ms-resource
                    string moduleFileName = iconLocation.ModuleFileName;
                    // A plain module path is loaded as a file icon. A value containing
                    // "ms-resource" points into an installed app package instead.
                    if (!moduleFileName.Contains("ms-resource"))
                    {
                        Icon = IconHelper.GetFileIcon(iconLocation.ModuleFileName, false);
                    }
                    else 
                    {
                        int index = moduleFileName.IndexOf('?');
                        // The package name is the text between the first character and the first
                        // '?'. If there is no '?', Substring throws and the error is logged.
                        string packageFullName = AppxPackage.GetFullPathByPackageName(moduleFileName.Substring(1, index - 1));
                        if (packageFullName == null) return;
                        index = moduleFileName.IndexOf("/Files", index, StringComparison.Ordinal);
                        // Starts 7 characters past "/Files", which skips that 6-character marker
                        // and the separator after it, and drops the final character.
                        var subPath = moduleFileName[(index + 7)..^1];
                        // Asks for the package image that best matches size 30; a null result
                        // leaves the item without an icon.
                        var imgPath = AppxPackage.FindMinimumQualifiedImagePath(packageFullName, subPath, 30);
                        if (imgPath == null) return;
                        Icon = new Bitmap(imgPath);
                    }
                }
            }
        } 
        catch(Exception ex) 
        {
            Logger.Error(ex);
        }
    }

    public void Run(string fullPath) 
    {
        var item = ShellItem.Open(fullPath);
        // The handler is invoked with a single shell item.
        shellAssociationHandler.Invoke(new[] { item });
    }
}

public class FileAssocItem {
    private const int SingleFileAssocMaxItemCount = 5;

    /// <summary>
    /// Shared across threads, so every access is done under a lock on the dictionary itself. Keys
    /// are compared case-sensitively as given.
    /// </summary>
    private static readonly Dictionary<string, List<FileAssocMenuItem>> FileAssocLists = new();

    public static List<FileAssocMenuItem> GetAssocList(string extension)
    {
        List<FileAssocMenuItem> list;
        lock (FileAssocLists) 
        {
            if (FileAssocLists.TryGetValue(extension, out list)) 
                return list;
        }

        // The shell query runs outside the lock, so two threads may build the same list at once.
        var assocList = ShellAssociation.FromFileExtension(extension);

        list = [];
        foreach (var assocItem in assocList.Handlers)
        {
            list.Add(new FileAssocMenuItem(assocItem));
        }

        lock (FileAssocLists)
        {
            // When another thread stored a list first, its list wins and this one is discarded, so
            // all callers get the same cached instance. Changing the returned list changes the
            // cache.
            if (!FileAssocLists.TryAdd(extension, list))
                list = FileAssocLists[extension];
        }

        return list;
    }
}
