using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text.Json.Serialization;
using File.Base;
using File.Copy.Properties;
using ReactiveUI;
using Semi.Avalonia;
using Utils;

namespace File.Copy;

public class FileCopyTask
{
    public CancellationTokenSource CancellationToken { get; set; } = new();
    private HashSet<string> _fileNameSet = [];
    private ConcurrentQueue<FileCopyEntry> _queue = [];
    [JsonIgnore] public FileCopyEntry? CurrentFileCopyEntry { get; set; }

    public FileCopyEntry RootEntry { get; } = new()
    {
        IsFolder = true,
        Source = "Root",
        Target = "Root"
    };

    public SynchronizedCollection<FileCopyEntry> WaitUserActionFiles { get; } = [];
    public FileCopyOption Option { get; set; } = new();
    public bool IsStoped { get; set; }
    public bool IsUserStop { get; set; }
    public bool IsUserPause { get; set; }

    /// <summary>
    /// Cancellation alone counts as an error, so a stopped task never reports success.
    /// </summary>
    [JsonIgnore] public bool HasError => _fileCountWithError > 0 || CancellationToken.IsCancellationRequested;
    [JsonIgnore] public bool WaitUserAction => WaitUserActionFiles.Count > 0;

    /// <summary>
    /// Done only when stopped without errors, pause or user stop.
    /// </summary>
    public bool IsEverythingDone => IsStoped && !HasError && !IsUserPause && !IsUserStop;

    public long FileTotalCount { get; set; }
    public long FileTotalSize { get; set; }

    public long FileSizeCopied
    {
        get => _fileSizeCopied;
        set => _fileSizeCopied = value;
    }

    public long FileCountCopied
    {
        get => _fileCountCopied;
        set => _fileCountCopied = value;
    }

    public long FileCountWithError
    {
        get => _fileCountWithError;
        set => _fileCountWithError = value;
    }

    public DateTime StartDateTime { get; set; } = DateTime.Now;
    public DateTime EndDateTime { get; set; } = DateTime.Now;
    public EventHandler? CopyTaskStatusChanged;
    public EventHandler? BuildPathDone;

    private long _fileSizeCopied = 0;
    private long _fileCountCopied = 0;
    private long _fileCountWithError;
    public long BytesPerSecond = 0;
    private bool _building;

    public void Stop()
    {
        IsUserStop = true;
        // IsUserStop is set before cancelling, so code woken by the cancellation sees the stop as
        // user-initiated.
        CancellationToken.Cancel();
    }

    public void Pause()
    {
        IsUserPause = true;
    }

    public void Resume()
    {
        IsUserPause = false;
    }

    /// <summary>
    /// A cancelled CancellationTokenSource cannot be reset, so a new one is created for the next
    /// run.
    /// </summary>
    public void Clear()
    {
        RootEntry.Children.Clear();
        WaitUserActionFiles.Clear();
        _queue.Clear();
        _fileNameSet.Clear();
        FileTotalCount = 0;
        FileCountCopied = 0;
        FileSizeCopied = 0;
        FileCountWithError = 0;
        FileTotalSize = 0;
        IsUserStop = false;
        IsStoped = false;
        IsUserPause = false;
        CancellationToken = new CancellationTokenSource();
        StartDateTime = DateTime.Now;
        EndDateTime = DateTime.Now;
    }

    public void UpdateConflictAll()
    {
        UpdateConflict(WaitUserActionFiles.ToList());
    }

    public void UpdateConflict(List<FileCopyEntry> fileCopyEntries)
    {
        if (fileCopyEntries == null || fileCopyEntries.Count == 0) return;

        foreach (var fileCopyEntry in fileCopyEntries)
        {
            // An entry with no choice of its own keeps waiting unless a global choice other than
            // Customize is set.
            if (fileCopyEntry.ConflictOperation == null &&
                (Option.ConflictOperationForAll == null ||
                 Option.ConflictOperationForAll == ConflictOperationType.Customize))
                continue;

            // The status is reset to Waiting so the worker runs the entry again. It is dequeued by
            // workers that are still polling.
            fileCopyEntry.Status = FileCopyStatus.Waiting;
            _queue.Enqueue(fileCopyEntry);
            WaitUserActionFiles.Remove(fileCopyEntry);
        }
    }

    //The state of a task that has not yet gone through the WaitPause function.
    public void WaitPause()
    {
        // This blocks the worker thread, polling every 100 ms, until the task is resumed, stopped,
        // cancelled or marked stopped.
        if (!IsUserPause) return;
        while (!CancellationToken.IsCancellationRequested && IsUserPause && !IsUserStop && !IsStoped)
            Thread.Sleep(100);
    }

    public async Task BeginCopy(FileCopyOption fileCopyOption)
    {
        StartDateTime = DateTime.Now;
        Option = fileCopyOption;

        if (Option.Source == null || Option.Source.Count == 0)
            throw new ArgumentException(Resource.NoSource);

        if (string.IsNullOrWhiteSpace(Option.Target) && Option.Operation != Operation.Delete)
            throw new ArgumentException(Resource.NoTarget);

        //Build path
        _building = true;
        IsStoped = false;
        // ExecuteCopy is started without awaiting, so workers drain the queue while the list below
        // is still being built. _building is set just before so a worker that finds the queue
        // empty keeps polling instead of exiting.
        ExecuteCopy();

        // Entries kept from an earlier run stay under RootEntry. Their sources go into
        // _fileNameSet so AddFile skips those paths when the task is started again without Clear.
        if (RootEntry.Children.Count > 0)
        {
            foreach (var child in RootEntry.Children)
            {
                if (string.IsNullOrWhiteSpace(child.Source))
                    continue;

                _fileNameSet.Add(child.Source);
            }
        }

        await Task.Run(() =>
        {
            try
            {
                foreach (var selected in Option.Source)
                {
                    // For example, "C:\data\a" with target "D:\out" gives "D:\out\a".
                    var selectedTarget = Path.Combine(Option.Target, Path.GetFileName(selected));
                    // A missing selection becomes an Error entry, counted in FileCountWithError but
                    // never queued.
                    if (!Directory.Exists(selected) && !System.IO.File.Exists(selected))
                    {
                        var fileCopyEntry = new FileCopyEntry()
                        {
                            Id = RootEntry.Children.Count,
                            Source = selected,
                            Target = selectedTarget,
                            ErrorMessage = string.Format(Resource.NotExists, selected),
                            Status = FileCopyStatus.Error
                        };
                        AddFileCopyEntry(RootEntry, fileCopyEntry);
                        continue;
                    }

                    if (selected.IsFolder())
                        BuildFolder(selected, selectedTarget);
                    else
                        AddFile(selected, selectedTarget, RootEntry);
                }

                BuildPathDone?.Invoke(this, EventArgs.Empty);
            }
            finally
            {
                // BuildPathDone fires while _building is still true, so workers cannot finish
                // before listeners have run. A failure while building ends it too, so the workers
                // can stop.
                _building = false;
            }
        });
    }

    private void BuildFolder(string parentPath, string targetPath)
    {
        var parent = new FileCopyEntry()
        {
            Id = RootEntry.Children.Count,
            Source = parentPath,
            Target = targetPath,
            IsFolder = true
        };
        AddFileCopyEntry(RootEntry, parent);

        // On Windows, a move within the same volume root only needs the folder entry itself. Its
        // contents are not listed, so FileTotalCount and FileTotalSize leave them out.
        if (OperatingSystem.IsWindows() &&
            Option.Operation == Operation.Move &&
            Path.GetPathRoot(parentPath) == Path.GetPathRoot(Option.Target))
            //it just need move directory, auto count size.
            return;

        var parentDirPath = Path.GetDirectoryName(parentPath) ?? "";

        ProcessDirectory(parentPath, parentDirPath, parent);
    }

    private void ProcessDirectory(string currentDir, string parentDirPath, FileCopyEntry parentEntry)
    {
        if (CancellationToken.IsCancellationRequested)
        {
            Logger.Error("void ProcessDirectory CancellationToken.IsCancellationRequested");
            return;
        }

        // Calculate relative path from source root
        var relativePath = currentDir.Substring(parentDirPath.Length);
        if (relativePath.StartsWith(Path.DirectorySeparatorChar))
            relativePath = relativePath.Substring(1);

        var currentTargetPath = Path.Combine(Option.Target, relativePath);

        // Get all subdirectories
        string[] subDirs = [];
        // A failure in either listing skips the whole directory, including any subdirectories
        // already listed.
        try
        {
            subDirs = Directory.GetDirectories(currentDir);
        }
        catch (Exception ex)
        {
            HandleDirectoryError(currentDir, currentTargetPath, ex, parentEntry);
            return;
        }

        // Get all files in current directory
        string[] files = [];
        try
        {
            files = Directory.GetFiles(currentDir);
        }
        catch (Exception ex)
        {
            HandleDirectoryError(currentDir, currentTargetPath, ex, parentEntry);
            return; // Skip directories we can't access
        }

        // Process all subdirectories recursively
        foreach (var subDir in subDirs)
        {
            if (CancellationToken.IsCancellationRequested)
            {
                Logger.Error("var subSubDir in subDirs CancellationToken.IsCancellationRequested");
                return;
            }

            var child = new FileCopyEntry
            {
                Id = parentEntry.Children.Count,
                Source = subDir,
                Target = Path.Combine(currentTargetPath, Path.GetFileName(subDir)),
                IsFolder = true
            };
            AddFileCopyEntry(parentEntry, child);
            ProcessDirectory(subDir, parentDirPath, child);
        }

        // Process all files in current directory
        foreach (var filePath in files)
        {
            if (CancellationToken.IsCancellationRequested)
            {
                Logger.Error("var filePath in files CancellationToken.IsCancellationRequested");
                return;
            }

            AddFile(filePath, Path.Combine(currentTargetPath, Path.GetFileName(filePath)), parentEntry);
        }
    }

    private void HandleDirectoryError(string dirPath, string targetPath, Exception e, FileCopyEntry parentEntry)
    {
        // Log error; AddFileCopyEntry counts the Error entry.
        var folderCopyEntry = new FileCopyEntry
        {
            Id = parentEntry.Children.Count,
            IsFolder = true,
            Source = dirPath,
            Target = targetPath,
            ErrorMessage = e.Message,
            Status = FileCopyStatus.Error
        };
        AddFileCopyEntry(parentEntry, folderCopyEntry);

        Logger.Error(e);
    }

    /// <summary>
    /// Returns false when the path is already known. If FileInfo fails, the size stays 0 and the
    /// entry is still queued.
    /// </summary>
    private bool AddFile(string filePath, string targetFilePath, FileCopyEntry parentEntry)
    {
        if (_fileNameSet.Count > 0 && _fileNameSet.Contains(filePath))
            return false;

        long fileSize = 0;
        try
        {
            var fileInfo = new FileInfo(filePath);
            fileSize = fileInfo.Length;
        }
        catch (Exception e)
        {
            Logger.Error(e);
        }

        var fileEntry = new FileCopyEntry
        {
            Id = parentEntry.Children.Count,
            Source = filePath,
            Target = targetFilePath,
            FileSize = fileSize
        };
        AddFileCopyEntry(parentEntry, fileEntry);
        return true;
    }

    /// <summary>
    /// Only entries with status None are queued, as Waiting. Error entries are counted but never
    /// run. Folders never add to the file totals. A delete has no target.
    /// </summary>
    private void AddFileCopyEntry(FileCopyEntry parentEntry, FileCopyEntry fileCopyEntry)
    {
        if (Option.Operation == Operation.Delete)
            fileCopyEntry.Target = "";
        parentEntry.Children.Add(fileCopyEntry);
        if (fileCopyEntry.Status == FileCopyStatus.None)
        {
            fileCopyEntry.Status = FileCopyStatus.Waiting;
            _queue.Enqueue(fileCopyEntry);
        }

        if (fileCopyEntry.Status == FileCopyStatus.Error)
            Interlocked.Increment(ref _fileCountWithError);

        if (!string.IsNullOrWhiteSpace(fileCopyEntry.Source))
            _fileNameSet.Add(fileCopyEntry.Source);

        if (!fileCopyEntry.IsFolder)
        {
            FileTotalCount++;
            FileTotalSize += fileCopyEntry.FileSize;
        }
    }

    //Start copy file
    protected async Task ExecuteCopy()
    {
        await Task.Run((async () =>
        {
            try
            {
                // A MaxThreads of zero or less still starts one worker.
                var maxThreads = Math.Max(1, Option.MaxThreads);
                var tasks = new List<Task>();

                // Create worker threads
                for (var i = 0; i < maxThreads; i++)
                {
                    var task = Task.Run(async () =>
                    {
                        await CopyThread();
                    }, CancellationToken.Token);
                    tasks.Add(task);
                }

                // Wait for all worker threads to complete
                await Task.WhenAll(tasks);
            }
            finally
            {
                // The finally block runs even when a worker throws. IsStoped is set only after
                // source cleanup, so IsEverythingDone cannot turn true while source folders are
                // still being deleted.
                TreatSourceRoot();
                IsStoped = true;
                EndDateTime = DateTime.Now;
                CopyTaskStatusChanged?.Invoke(this, EventArgs.Empty);
            }
        }));
    }

    private async Task CopyThread()
    {
        // Worker function for each thread
        while (!CancellationToken.IsCancellationRequested)
        {
            FileCopyEntry? fce = null;

            // Try to get a file from the queue
            if (!_queue.TryDequeue(out fce))
            {
                // Queue is empty, check if we're building paths or waiting for user action
                // If not building, not waiting for user action and nothing was requeued meanwhile,
                // then we're done
                if (!_building && !WaitUserAction && _queue.IsEmpty)
                    break;

                // Wait a bit before checking again
                await Task.Delay(10, CancellationToken.Token);
                continue;
            }

            // Completed entries are skipped so work already done is not repeated when an entry is
            // queued again.
            if (fce == null || fce.Status == FileCopyStatus.Completed)
                continue;

            try
            {
                // Wait if paused
                WaitPause();
                // All workers share this property, so it holds the entry most recently picked up
                // by any of them.
                CurrentFileCopyEntry = fce;

                var fileCopyHandler = new FileCopyHandler(fce, this, CancellationToken.Token);
                await fileCopyHandler.Execute();

                // Check the result
                if (fce.Status == FileCopyStatus.Error)
                {
                    // Several workers update the counters at once, hence Interlocked.
                    Interlocked.Increment(ref _fileCountWithError);
                    continue;
                }

                if (fce.Status == FileCopyStatus.WaitUserAction)
                {
                    WaitUserActionFiles.Add(fce);
                    continue;
                }

                if (fce.Status == FileCopyStatus.Completed && !fce.IsFolder)
                {
                    Interlocked.Increment(ref _fileCountCopied);
                    Interlocked.Add(ref _fileSizeCopied, fce.FileSize);
                }
            }
            catch (OperationCanceledException)
            {
                // An Error status set before cancellation is kept; otherwise the entry is marked
                // as aborted by the user.
                if (fce.Status != FileCopyStatus.Error)
                    fce.Status = FileCopyStatus.UserAbort;
            }
            catch (Exception ex)
            {
                if (fce.Status != FileCopyStatus.Error)
                {
                    fce.Status = FileCopyStatus.Error;
                    fce.ErrorMessage = ex.Message;
                    Interlocked.Increment(ref _fileCountWithError);
                }

                Logger.Error(ex);
            }
        }
    }

    //把Source給清除
    private void TreatSourceRoot()
    {
        // After any error, source folders are left in place, because a recursive delete would
        // remove files that were never processed.
        if (Option.Operation == Operation.Delete && FileCountWithError > 0)
        {
            Logger.Error(Resource.DeleteWithError);
            return;
        }

        if (Option.Operation == Operation.Move && FileCountWithError > 0)
        {
            //Move中若有檔案發生錯誤,因為GC會把檔案handle繼續自己釋放
            //會因為handle不為零造成檔案無法刪除
            Logger.Error(Resource.CopyWithError);
            return;
        }

        // Only sources that are folders are removed here, recursively, and not after a stop, which
        // leaves files that were never processed.
        if ((Option.Operation == Operation.Delete || Option.Operation == Operation.Move) && !IsUserStop)
            foreach (var path in Option.Source)
                if (Directory.Exists(path))
                {
                    try
                    {
                        Directory.Delete(path, true);
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e);
                    }
                }
    }

    public void FileCopyBegin(FileCopyHandler fileCopyHandler)
    {
    }

    public void FileCopyProgress(FileCopyHandler fileCopyHandler, int progress)
    {
    }

    public void FileCopyEnd(FileCopyHandler fileCopyHandler)
    {
    }
}

public class ConflictSummaryModel : ReactiveUI.ReactiveObject
{
    private string _title = string.Empty;
    private int _fileCount;

    public string Title
    {
        get => _title;
        set => this.RaiseAndSetIfChanged(ref _title, value);
    }

    public int FileCount
    {
        get => _fileCount;
        set
        {
            this.RaiseAndSetIfChanged(ref _fileCount, value);
            // Title is rebuilt on every set, even when the count is unchanged.
            Title = string.Format(Resource.ConflictTitle, value);
        }
    }

    public ConflictOperationType ConflictOperationType { get; set; } = ConflictOperationType.SkipAll;
}
