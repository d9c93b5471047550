/*
 * Enumerates the entries of a directory as FileFolderItem objects using the framework's
 * FileSystemEnumerator. The filter is applied in two places. Hidden, system and recursion settings
 * become EnumerationOptions for the base class. Type, date and name rules are checked per entry in
 * ShouldIncludeEntry before TransformEntry creates a FolderItem or a FileItem. The enumerator is
 * its own enumerable and serves a single pass.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Enumeration;
using System.Text.RegularExpressions;
using File.Model;
using Utils;

namespace File.Explorer;

internal class FileFolderItemEnumerator :
    FileSystemEnumerator<FileFolderItem>,
    IEnumerable<FileFolderItem>
{
    protected FileFolderFilter FileFolderFilter { get; set; }

    public FileFolderItemEnumerator(string directory, FileFolderFilter fileFolderFilter)
        : base(directory, GetEnumerationOptions(fileFolderFilter))
    {
        FileFolderFilter = fileFolderFilter;
    }

    private static EnumerationOptions GetEnumerationOptions(FileFolderFilter fileFolderFilter)
    {
        var enumerationOptions = new EnumerationOptions();
        // EnumerationOptions skips Hidden and System by default, so XOR clears a flag that is
        // already set. A null filter keeps both skipped and does not recurse.
        if (fileFolderFilter?.ShowHiddenFiles == true) enumerationOptions.AttributesToSkip ^= FileAttributes.Hidden;

        if (fileFolderFilter?.ShowSystemFiles == true) enumerationOptions.AttributesToSkip ^= FileAttributes.System;

        if (fileFolderFilter?.RecurseSubdirectories == true)
        {
            enumerationOptions.RecurseSubdirectories = true;
        }
        else
        {
            enumerationOptions.RecurseSubdirectories = false;
        }

        return enumerationOptions;
    }

    protected override bool ShouldIncludeEntry(ref FileSystemEntry entry)
    {
        // With no filter, every entry the options allow is included.
        if (FileFolderFilter == null) return true;

        if (!FileFolderFilter.ShowFiles && !entry.IsDirectory) return false;

        if (!FileFolderFilter.ShowFolders && entry.IsDirectory) return false;

        if (FileFolderFilter.BeginDateTime != null || FileFolderFilter.EndDateTime != null)
        {
            // The FileSystemInfo is built only when a date bound is set. Both bounds are inclusive
            // and are compared against the local last-write time.
            var dateTime = entry.ToFileSystemInfo().LastWriteTime;
            if (FileFolderFilter.BeginDateTime != null && dateTime < FileFolderFilter.BeginDateTime)
                return false;

            if (FileFolderFilter.EndDateTime != null && dateTime > FileFolderFilter.EndDateTime)
                return false;
        }

        // The pattern is tested against the bare name, without the path, and matches anywhere in
        // it. An invalid pattern throws during enumeration.
        if (!string.IsNullOrEmpty(FileFolderFilter.NameRegex)
            && !Regex.IsMatch(entry.FileName, FileFolderFilter.NameRegex, RegexOptions.IgnoreCase))
            return false;

        return true;
    }

    protected override FileFolderItem TransformEntry(ref FileSystemEntry entry)
    {
        if (entry.IsDirectory) return new FolderItem(entry.ToFullPath());

        return new FileItem(new FileInfo(entry.ToFullPath()));
    }

    public IEnumerator<FileFolderItem> GetEnumerator()
    {
        // Returns this same instance rather than a fresh one, so it is meant for one foreach.
        return this;
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return this;
    }
}
