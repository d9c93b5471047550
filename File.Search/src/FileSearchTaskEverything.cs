using Utils;

using File.Explorer;

namespace File.Search
{
    /// <summary>
    /// 使用Everything搜索
    /// </summary>
    public class FileSearchTaskEverything : FileSearchTaskBase
    {
        private static readonly object EverythingQueryLock = new object();

        public FileSearchTaskEverything(FileSearchModel model) : base(model)
        {
        }

        /// <summary>
        /// UpdateModel runs first so the extension lists match the options. The blank check is
        /// repeated because this task can be used without the manager.
        /// </summary>
        public override async Task<List<FileFolderItem>> SearchAsync(CancellationToken cancellationToken = default)
        {
            this.UpdateModel();

            if (string.IsNullOrWhiteSpace(this.FileSearchModel?.SearchTextInPath))
            {
                return new List<FileFolderItem>();
            }

            return await this.SearchUsingEverythingAsync(cancellationToken);
        }

        private async Task<List<FileFolderItem>> SearchUsingEverythingAsync(CancellationToken cancellationToken)
        {
            if (this.FileSearchModel == null)
            {
                return new List<FileFolderItem>();
            }

            // Runs on a worker thread because the query blocks. The token only prevents the start
            // here; once running, the loop below checks it.
            return await Task.Run(() =>
            {
                try
                {
                    // These are static settings shared by all callers, so they are all assigned
                    // right before Query, under one lock with it and the reading of the results.
                    lock (EverythingQueryLock)
                    {
                        EverythingInterop.Search = this.BuildEverythingQuery();
                        EverythingInterop.IsMatchCase = this.FileSearchModel.MatchCase;
                        EverythingInterop.IsMatchWholeWord = this.FileSearchModel.MatchWholeWord;
                        EverythingInterop.UseRegex = this.FileSearchModel.UseRegex;

                        // A failed query throws; the outer catch logs it and rethrows it to the
                        // caller.
                        if (!EverythingInterop.Query(true))
                        {
                            throw new Exception("Everything 搜索失败");
                        }

                        uint count = EverythingInterop.GetNumFileResults();
                        List<FileFolderItem> result = new List<FileFolderItem>();

                        // Cancellation stops the loop and returns the matches gathered so far, without
                        // throwing.
                        for (uint i = 0; i < count && !cancellationToken.IsCancellationRequested; i++)
                        {
                            try
                            {
                                string fullPath = EverythingInterop.GetResultFullPathName(i);
                                // Indexed entries that are no longer on disk are skipped. Files are
                                // tested first, so a path that exists as a file is never added as a
                                // folder.
                                if (System.IO.File.Exists(fullPath) || Directory.Exists(fullPath))
                                {
                                    FileFolderItem? item = null;
                                    if (System.IO.File.Exists(fullPath))
                                    {
                                        if (this.FileSearchModel.IncludeFiles)
                                        {
                                            item = new FileItem(new FileInfo(fullPath));
                                        }
                                    }
                                    else if (Directory.Exists(fullPath))
                                    {
                                        if (this.FileSearchModel.IncludeFolders)
                                        {
                                            item = new FolderItem(fullPath);
                                        }
                                    }
                                    if (item != null)
                                    {
                                        // Raised on the worker thread, before the item is added to the
                                        // list.
                                        MatchFileEvent?.Invoke(this, new SearchResultEventArgs(item));
                                        result.Add(item);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure on one result is logged and skipped, so the rest are still
                                // read.
                                Logger.Error(ex);
                            }
                        }

                        return result;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    throw;
                }
            }, cancellationToken);
        }

        /// <summary>
        /// For example, path C:\Docs, name report, extensions "txt;.md" and minimum size 10 give
        /// "\"C:\Docs\" report (ext:txt | ext:md) size:&gt;10".
        /// </summary>
        private string BuildEverythingQuery()
        {
            if (this.FileSearchModel == null)
            {
                return "";
            }

            string query = this.FileSearchModel.SearchTextInPath;

            if (!string.IsNullOrEmpty(this.FileSearchModel!.SearchPath))
            {
                // The path is quoted so that a path with spaces stays a single term.
                query = $"\"{this.FileSearchModel.SearchPath}\" {query}";
            }

            if (!string.IsNullOrEmpty(this.FileSearchModel.FileExtensions))
            {
                // UpdateModel has split the entries into included and excluded extensions.
                var extensions = this.ExtensionInclude;

                if (extensions.Any())
                {
                    var extQuery = string.Join(" | ", extensions.Select(ext => $"ext:{ext.TrimStart('.')}"));
                    query = $"{query} ({extQuery})";
                }

                // An excluded extension is a NOT term of its own, so "txt;!log" gives
                // "(ext:txt) !ext:log".
                foreach (var ext in this.ExtensionExclude)
                    query += $" !ext:{ext}";
            }

            if (this.FileSearchModel.MinFileSize.HasValue)
            {
                query += $" size:>{this.FileSearchModel.MinFileSize}";
            }
            if (this.FileSearchModel.MaxFileSize.HasValue)
            {
                query += $" size:<{this.FileSearchModel.MaxFileSize}";
            }

            if (this.FileSearchModel.DateFrom.HasValue)
            {
                // Only the day is written, so the time part of a range is dropped; "1h" widens to
                // whole days.
                query += $" dm:{this.FileSearchModel.DateFrom.Value:yyyy-MM-dd}..";
            }
            if (this.FileSearchModel.DateTo.HasValue)
            {
                query += $" dm:..{this.FileSearchModel.DateTo.Value:yyyy-MM-dd}";
            }

            return query;
        }
    }
}
