/*
 * Searches a local folder tree for files and folders whose names match the model's search text and
 * that pass its type, attribute, extension, size and date filters. SearchAsync checks the search
 * text, then SearchUsingLocalFileSystemAsync runs a .NET FileSystemEnumerator on a thread-pool
 * thread. The nested enumerator calls back into the outer ShouldIncludeEntry for each entry it
 * sees, which applies the filters and ends with MatchName and CheckNormalMatch. Each match is
 * added to the returned list and also raised at once through MatchFileEvent, so listeners see
 * results while the walk is still running.
 */
namespace File.Search
{
    using File.Base;
    using File.Explorer;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Enumeration;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;

    public class FileSearchTaskLocal(FileSearchModel model) : FileSearchTaskBase(model)
    {
        public override async Task<List<FileFolderItem>> SearchAsync(CancellationToken cancellationToken = default)
        {
            // The model is refreshed before the search text is read, so the empty-text check below
            // sees current values.
            UpdateModel();

            // Null, empty or whitespace-only search text returns an empty list without touching
            // the disk, so CheckNormalMatch never runs with blank text from this path.
            if (string.IsNullOrWhiteSpace(FileSearchModel?.SearchTextInPath))
            {
                return [];
            }

            return await SearchUsingLocalFileSystemAsync(cancellationToken);
        }

        private async Task<List<FileFolderItem>> SearchUsingLocalFileSystemAsync(CancellationToken cancellationToken)
        {
            // A missing folder or a null model (Directory.Exists(null) is false) gives an empty
            // list instead of an exception from the enumerator constructor.
            if (!Directory.Exists(FileSearchModel?.SearchPath))
            {
                return [];
            }

            // The enumeration blocks, so it runs on the thread pool; the token passed here only
            // stops a task that has not started yet, and the loop below handles stops once it is
            // running.
            return await Task.Run(() =>
            {
                var results = new List<FileFolderItem>();

                try
                {
                    // By default EnumerationOptions skips Hidden and System entries, and a skipped
                    // folder is not walked into either. Clearing those bits lets such entries
                    // through, and IgnoreInaccessible skips unreadable folders instead of
                    // throwing.
                    var options = new EnumerationOptions
                    {
                        RecurseSubdirectories = FileSearchModel.SearchInSubfolders,
                        IgnoreInaccessible = true
                    };
                    if (FileSearchModel.IncludeHiddenFiles)
                    {
                        options.AttributesToSkip &= ~FileAttributes.Hidden;
                    }
                    if (FileSearchModel.IncludeSystemFiles)
                    {
                        options.AttributesToSkip &= ~FileAttributes.System;
                    }

                    foreach (var item in new SearchFileSystemEnumerator(FileSearchModel.SearchPath, this, options, cancellationToken))
                    {
                        // After a stop, the enumerator lets one more entry through. That entry is
                        // never added because the loop breaks here first.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            break;
                        }
                        if (item != null)
                        {
                            results.Add(item);
                            // This is raised on the thread-pool thread, so handlers that touch UI
                            // must marshal themselves.
                            MatchFileEvent?.Invoke(this, new SearchResultEventArgs(item));
                        }
                    }

                    return results;
                }
                catch (Exception ex)
                {
                    // Any failure, including one in an event handler, is logged, and the matches
                    // found so far are still returned.
                    Utils.Logger.Error(ex);
                    return results;
                }
            }, cancellationToken);
        }

        /// <summary>
        /// GetEnumerator returns the instance itself, so each instance can be walked only once;
        /// foreach disposes it, which closes the directory handles.
        /// </summary>
        private class SearchFileSystemEnumerator : FileSystemEnumerator<FileFolderItem>, IEnumerable<FileFolderItem>
        {
            private readonly FileSearchTaskLocal _searchTask;
            private readonly CancellationToken _cancellationToken;

            public SearchFileSystemEnumerator(string directory, FileSearchTaskLocal searchTask, EnumerationOptions options, CancellationToken cancellationToken)
                : base(directory, options)
            {
                _searchTask = searchTask;
                _cancellationToken = cancellationToken;
            }

            protected override FileFolderItem TransformEntry(ref FileSystemEntry entry)
            {
                if (entry.IsDirectory)
                {
                    // A folder becomes a FolderItem from its full path, and anything else becomes
                    // a FileItem built from a new FileInfo. Only entries that passed
                    // ShouldIncludeEntry reach this point.
                    return new FolderItem(entry.ToFullPath());
                }
                return new FileItem(new FileInfo(entry.ToFullPath()));
            }

            protected override bool ShouldIncludeEntry(ref FileSystemEntry entry)
            {
                // The count covers folders as well as files, and every entry that is examined,
                // matched or not. Entries dropped earlier by AttributesToSkip are not counted.
                _searchTask.SearchedFilesCount++;
                // A stop lets the next entry out, so the walk ends even while nothing matches.
                return _cancellationToken.IsCancellationRequested || _searchTask.ShouldIncludeEntry(entry);
            }

            /// <summary>
            /// Linked folders are not walked into: a link back up (a/up -> ..) would make the walk endless.
            /// </summary>
            protected override bool ShouldRecurseIntoEntry(ref FileSystemEntry entry)
            {
                // This is independent of ShouldIncludeEntry, so a folder whose name does not match
                // is still searched inside.
                return !entry.Attributes.HasFlag(FileAttributes.ReparsePoint);
            }

            public IEnumerator<FileFolderItem> GetEnumerator()
            {
                return this;
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return this;
            }
        }

        /// <summary>
        /// Cheap checks on type and attributes come first, and the name match, which may run a
        /// regex, comes last. Any false result rejects the entry.
        /// </summary>
        private bool ShouldIncludeEntry(FileSystemEntry entry)
        {
            if (FileSearchModel == null) { return false; }
            if (!FileSearchModel.IncludeFolders && entry.IsDirectory)
            {
                return false;
            }
            if (!FileSearchModel.IncludeFiles && !entry.IsDirectory)
            {
                return false;
            }
            if (FileSearchModel?.IncludeHiddenFiles != true && entry.Attributes.HasFlag(FileAttributes.Hidden))
            {
                return false;
            }
            if (FileSearchModel?.IncludeSystemFiles != true && entry.Attributes.HasFlag(FileAttributes.System))
            {
                return false;
            }
            // ============ Filter file extensions ============
            if (!string.IsNullOrEmpty(FileSearchModel?.FileExtensions))
            {
                // "Report.TXT" yields "txt". A name with no dot yields an empty string, so it
                // skips both extension lists, and this applies to most folders too.
                var recordExtension = Path.GetExtension(entry.FileName.ToString())?.TrimStart('.')?.ToLower();

                if (!string.IsNullOrEmpty(recordExtension))
                {
                    if (ExtensionInclude.Any() && !ExtensionInclude.Contains(recordExtension))
                    {
                        return false;
                    }

                    if (ExtensionExclude.Any() && ExtensionExclude.Contains(recordExtension))
                    {
                        return false;
                    }
                }
            }
            // ============ Filter file extensions ============

            var minSize = FileSearchModel.MinFileSize != null ? FileUtils.ConvertToBytes(FileSearchModel.MinFileSize!.Value, FileSearchModel.MinFileSizeUnit) : 0;
            // With no maximum set, maxSize stays null and no upper limit applies. A minimum of
            // null likewise applies no lower limit.
            var maxSize = FileSearchModel.MaxFileSize is null ? null : (long?)FileUtils.ConvertToBytes(FileSearchModel.MaxFileSize!.Value, FileSearchModel.MaxFileSizeUnit);

            if (FileSearchModel.MinFileSize != null && entry.Length < minSize)
            {
                return false;
            }
            if (maxSize != null && entry.Length > maxSize)
            {
                return false;
            }
            if (FileSearchModel.DateFrom.HasValue)
            {
                // Both date bounds are inclusive: a write time equal to DateFrom or DateTo passes.
                if (entry.LastWriteTimeUtc.ToLocalTime() < FileSearchModel.DateFrom.Value)
                {
                    return false;
                }
            }

            if (FileSearchModel.DateTo.HasValue)
            {
                if (entry.LastWriteTimeUtc.ToLocalTime() > FileSearchModel.DateTo.Value)
                {
                    return false;
                }
            }
            
            // Only the entry's own name is matched, not its folder path.
            return MatchName(entry.FileName.ToString());
        }

        private bool MatchName(string fileName)
        {
            if (FileSearchModel == null) { return false; }
            // A regex is not anchored, so the pattern "log" matches "catalog.txt".
            if (FileSearchModel.UseRegex)
            {
                try
                {
                    RegexOptions options = FileSearchModel.MatchCase ? RegexOptions.None : RegexOptions.IgnoreCase;
                    if (!Regex.IsMatch(fileName, FileSearchModel.SearchTextInPath, options))
                    {
                        return false;
                    }
                }
                catch
                {
                    // An invalid pattern such as "a[" throws, and the text is then matched as
                    // plain text instead.
                    if (!CheckNormalMatch(fileName)) return false;
                }
            }
            else
            {
                if (!CheckNormalMatch(fileName)) return false;
            }

            return true;
        }

        /// <summary>
        /// Applies the same filters as ShouldIncludeEntry to a FileInfo. Unlike that method, a file
        /// with no extension is checked against the lists as an empty string, so a non-empty
        /// include list rejects it.
        /// </summary>
        private bool ShouldIncludeFile(FileInfo fileInfo)
        {
            if (FileSearchModel == null) { return false; }
            if (FileSearchModel?.IncludeHiddenFiles != true && fileInfo.Attributes.HasFlag(FileAttributes.Hidden))
            {
                return false;
            }
            if (FileSearchModel?.IncludeSystemFiles != true && fileInfo.Attributes.HasFlag(FileAttributes.System))
            {
                return false;
            }
            // ============ Filter file extensions ============
            if (!string.IsNullOrEmpty(FileSearchModel?.FileExtensions))
            {
                // FileInfo.Extension includes the dot, so ".TXT" becomes "txt".
                var recordExtension = fileInfo.Extension.TrimStart('.').ToLower();

                if (ExtensionInclude.Any() && !ExtensionInclude.Contains(recordExtension))
                {
                    return false;
                }
                if (ExtensionExclude.Any() && ExtensionExclude.Contains(recordExtension))
                {
                    return false;
                }
            }
            // ============ Filter file extensions ============

            var minSize = FileSearchModel.MinFileSize != null ? FileUtils.ConvertToBytes(FileSearchModel.MinFileSize!.Value, FileSearchModel.MinFileSizeUnit) : 0;
            var maxSize = FileSearchModel.MaxFileSize is null ? null : (long?)FileUtils.ConvertToBytes(FileSearchModel.MaxFileSize!.Value, FileSearchModel.MaxFileSizeUnit);

            if (FileSearchModel.MinFileSize != null && fileInfo.Length < minSize)
            {
                return false;
            }
            if (maxSize != null && fileInfo.Length > maxSize)
            {
                return false;
            }
            if (FileSearchModel.DateFrom.HasValue)
            {
                if (fileInfo.LastWriteTime < FileSearchModel.DateFrom.Value)
                {
                    return false;
                }
            }

            if (FileSearchModel.DateTo.HasValue)
            {
                if (fileInfo.LastWriteTime > FileSearchModel.DateTo.Value)
                {
                    return false;
                }
            }

            if (FileSearchModel.UseRegex)
            {
                try
                {
                    RegexOptions options = FileSearchModel.MatchCase ? RegexOptions.None : RegexOptions.IgnoreCase;
                    if (!Regex.IsMatch(fileInfo.Name, FileSearchModel.SearchTextInPath, options))
                    {
                        return false;
                    }
                }
                catch
                {
                    if (!CheckNormalMatch(fileInfo.Name)) return false;
                }
            }
            else
            {
                if (!CheckNormalMatch(fileInfo.Name)) return false;
            }

            return true;
        }

        /// <summary>
        /// Applies the filters that make sense for a folder: attributes, dates and name. Extension
        /// and size are not checked.
        /// </summary>
        private bool ShouldIncludeDirectory(DirectoryInfo dirInfo)
        {
            if (FileSearchModel == null) { return false; }
            if (!FileSearchModel.IncludeHiddenFiles && dirInfo.Attributes.HasFlag(FileAttributes.Hidden))
            {
                return false;
            }
            if (!FileSearchModel.IncludeSystemFiles && dirInfo.Attributes.HasFlag(FileAttributes.System))
            {
                return false;
            }
            if (FileSearchModel.DateFrom.HasValue)
            {
                if (dirInfo.LastWriteTime < FileSearchModel.DateFrom.Value)
                {
                    return false;
                }
            }

            if (FileSearchModel.DateTo.HasValue)
            {
                if (dirInfo.LastWriteTime > FileSearchModel.DateTo.Value)
                {
                    return false;
                }
            }

            if (FileSearchModel.UseRegex)
            {
                try
                {
                    RegexOptions options = FileSearchModel.MatchCase ? RegexOptions.None : RegexOptions.IgnoreCase;
                    if (!Regex.IsMatch(dirInfo.Name, FileSearchModel.SearchTextInPath, options))
                    {
                        return false;
                    }
                }
                catch
                {
                    if (!CheckNormalMatch(dirInfo.Name)) return false;
                }
            }
            else
            {
                if (!CheckNormalMatch(dirInfo.Name)) return false;
            }

            return true;
        }

        private bool CheckNormalMatch(string fileName)
        {
            if (FileSearchModel == null) { return false; }
            var searchText = FileSearchModel.SearchTextInPath;
            var comparison = FileSearchModel.MatchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            if (FileSearchModel.MatchWholeWord)
            {
                // Words are split on spaces only. For the search text "report", the name "my
                // report" matches, but "my report.txt" does not, because its second word is
                // "report.txt".
                return string.Equals(fileName, searchText, comparison) || fileName.Split(' ', StringSplitOptions.RemoveEmptyEntries).Any(word => string.Equals(word, searchText, comparison));
            }
            // Without whole-word mode this is a substring test, so "rep" matches "My Report.txt"
            // when case is ignored.
            return fileName.Contains(searchText, comparison);
        }
    }
}
