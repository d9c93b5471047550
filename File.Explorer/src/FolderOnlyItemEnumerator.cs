using System.Collections.Generic;
using System.IO;
using System.IO.Enumeration;
using File.Model;

namespace File.Explorer;

/// <summary>
/// The tree's twin of FileFolderItemEnumerator: streams only the folders directly under a
/// directory, as tree nodes under the given parent. Hidden and system folders follow the filter.
/// Linked folders are left out: each new node looks one level down for subfolders, and a link
/// back up (such as /proc/self/root) would make that walk endless.
/// </summary>
internal class FolderOnlyItemEnumerator :
    FileSystemEnumerator<TreeFolderItem>,
    IEnumerable<TreeFolderItem>
{
    private readonly TreeFolderItem? _parent;

    public FolderOnlyItemEnumerator(string directory, TreeFolderItem? parent, FileFolderFilter? fileFolderFilter)
        : base(directory, GetEnumerationOptions(fileFolderFilter))
    {
        _parent = parent;
    }

    private static EnumerationOptions GetEnumerationOptions(FileFolderFilter? fileFolderFilter)
    {
        var enumerationOptions = new EnumerationOptions();
        enumerationOptions.AttributesToSkip |= FileAttributes.ReparsePoint;
        if (fileFolderFilter?.ShowHiddenFiles == true) enumerationOptions.AttributesToSkip &= ~FileAttributes.Hidden;
        if (fileFolderFilter?.ShowSystemFiles == true) enumerationOptions.AttributesToSkip &= ~FileAttributes.System;
        return enumerationOptions;
    }

    protected override bool ShouldIncludeEntry(ref FileSystemEntry entry) => entry.IsDirectory;

    protected override TreeFolderItem TransformEntry(ref FileSystemEntry entry)
    {
        return new TreeFolderItem(new DirectoryInfo(entry.ToFullPath()), _parent);
    }

    public IEnumerator<TreeFolderItem> GetEnumerator() => this;

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => this;
}
