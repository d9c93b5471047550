/*
 * Carries one FileCopyEntry through the configured delete, copy or move and records the result on
 * the entry. Execute reports the start to the owning FileCopyTask and calls ExecuteFile. It turns
 * exceptions and cancellation into a final Status, stores the elapsed time, then reports full
 * progress and the end. ExecuteFile acts only on Waiting entries, settles an existing target
 * through TreadTargetExist, then picks DoDelete, DoCopy or DoMove; DoMove can reuse DoCopy and
 * DoDelete, and DoCopy streams files through FastCopyFile. Status is the state each step sets and
 * Execute reads afterwards.
 */
using File.Base;
using File.Copy.Properties;
using System.Diagnostics;
using Utils;

namespace File.Copy
{
    public class FileCopyHandler
    {
        private readonly CancellationToken _cancellationToken;
        private readonly FileCopyEntry _fileCopyEntry;
        private readonly FileCopyTask _fileCopyTask;

        public FileCopyHandler(
            FileCopyEntry fileCopyEntry,
            FileCopyTask fileCopyTask,
            CancellationToken cancellationToken
        )
        {
            _cancellationToken = cancellationToken;
            _fileCopyEntry = fileCopyEntry;
            _fileCopyTask = fileCopyTask;
        }

        /// <summary>
        /// Any exception from the work is caught, so the progress-100 and end calls are reached
        /// after success, error and abort alike.
        /// </summary>
        public async Task Execute()
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                _fileCopyTask.FileCopyBegin(this);
                await ExecuteFile();
                // If this handler's token was cancelled but nothing threw, the entry becomes
                // UserAbort whatever status the step left behind.
                if (_cancellationToken.IsCancellationRequested)
                {
                    _fileCopyEntry.Status = FileCopyStatus.UserAbort;
                }
            }
            catch (OperationCanceledException)
            {
                // An Error that is already recorded is kept, so a later cancellation does not hide
                // a failure.
                if (_fileCopyEntry.Status != FileCopyStatus.Error)
                {
                    _fileCopyEntry.Status = FileCopyStatus.UserAbort;
                }
            }
            catch (Exception ex)
            {
                _fileCopyEntry.Status = FileCopyStatus.Error;
                _fileCopyEntry.ErrorMessage = ex.Message;
                Logger.Error(ex);
            }

            // The Deleting, Copying and Moving statuses mean the step ran without error. Waiting,
            // WaitUserAction, Completed, Error and UserAbort are kept as they are, so an entry
            // waiting on a conflict choice stays in that state.
            if (
                _fileCopyEntry.Status == FileCopyStatus.Deleting
                || _fileCopyEntry.Status == FileCopyStatus.Copying
                || _fileCopyEntry.Status == FileCopyStatus.Moving
            )
            {
                _fileCopyEntry.Status = FileCopyStatus.Completed;
            }
            stopwatch.Stop();
            _fileCopyEntry.CopyDuration = stopwatch.Elapsed;
            _fileCopyTask.FileCopyProgress(this, 100);
            _fileCopyTask.FileCopyEnd(this);
        }

        private async Task<bool> ExecuteFile()
        {
            // Only Waiting entries are processed; any other status returns without touching the
            // disk.
            if (_fileCopyEntry.Status != FileCopyStatus.Waiting)
            {
                return false;
            }
            // File.Exists is false for directories, so folder targets never reach conflict
            // handling; an existing file target goes ahead only when TreadTargetExist returns
            // true.
            if (
                !string.IsNullOrWhiteSpace(_fileCopyEntry.Target)
                && System.IO.File.Exists(_fileCopyEntry.Target)
                && !TreadTargetExist()
            )
            {
                return false;
            }

            // An Operation other than these three does nothing and leaves the status at Waiting.
            if (_fileCopyTask.Option.Operation == Operation.Delete)
            {
                return DoDelete();
            }
            else if (_fileCopyTask.Option.Operation == Operation.Copy)
            {
                return await DoCopy();
            }
            else if (_fileCopyTask.Option.Operation == Operation.Move)
            {
                return await DoMove();
            }
            return false;
        }

        /// <summary>
        /// Returns true to proceed, possibly with a changed Target, and false to skip this run; it
        /// sets WaitUserAction or Completed where the skip needs a status.
        /// </summary>
        private bool TreadTargetExist()
        {
            if (
                string.IsNullOrWhiteSpace(_fileCopyEntry.Target)
                || string.IsNullOrWhiteSpace(_fileCopyEntry.Source)
            )
            {
                return false;
            }
            // The comparison ignores case, so C:\A.txt matches c:\a.txt. For Copy and Move, a
            // target equal to the source gets a fresh name from RenameSetting and goes ahead
            // without checking the conflict settings; Delete falls through to them.
            if (
                _fileCopyEntry.Source.Equals(
                    _fileCopyEntry.Target,
                    StringComparison.OrdinalIgnoreCase
                )
            )
            {
                if (
                    _fileCopyTask.Option.Operation == Operation.Copy
                    || _fileCopyTask.Option.Operation == Operation.Move
                )
                {
                    _fileCopyEntry.Target = _fileCopyEntry.Target.GetNewFileName(
                        _fileCopyTask.Option.RenameSetting
                    );
                    return true;
                }
            }
            // The entry's own choice wins unless it is null or Customize, and then
            // ConflictOperationForAll applies; if that is also null or Customize, the entry waits
            // for the user. Example: entry null with task-wide SkipAll gives SkipAll, and entry
            // OverwriteTarget with task-wide SkipAll gives OverwriteTarget.
            if (
                _fileCopyEntry.ConflictOperation == null
                || _fileCopyEntry.ConflictOperation == ConflictOperationType.Customize
            )
            {
                if (
                    _fileCopyTask.Option.ConflictOperationForAll == null
                    || _fileCopyTask.Option.ConflictOperationForAll
                        == ConflictOperationType.Customize
                )
                {
                    _fileCopyEntry.Status = FileCopyStatus.WaitUserAction;
                    return false;
                }
            }
            var conflictOperation =
                _fileCopyEntry.ConflictOperation == null
                || _fileCopyEntry.ConflictOperation == ConflictOperationType.Customize
                    ? _fileCopyTask.Option.ConflictOperationForAll
                    : _fileCopyEntry.ConflictOperation;
            if (conflictOperation == null)
            {
                _fileCopyEntry.Status = FileCopyStatus.WaitUserAction;
                return false;
            }
            var sourceFileInfo = new FileInfo(_fileCopyEntry.Source);
            var targetFileInfo = new FileInfo(_fileCopyEntry.Target);
            if (conflictOperation == ConflictOperationType.OverwriteTarget)
            {
                System.IO.File.Delete(_fileCopyEntry.Target);
            }
            else if (conflictOperation == ConflictOperationType.OverwriteOlderTarget)
            {
                // A skip is recorded as Completed, so Execute keeps that status and nothing is
                // copied; a target whose write time equals the source's is also skipped.
                if (targetFileInfo.LastWriteTime < sourceFileInfo.LastWriteTime)
                {
                    System.IO.File.Delete(_fileCopyEntry.Target);
                }
                else
                {
                    _fileCopyEntry.Status = FileCopyStatus.Completed;
                    return false;
                }
            }
            else if (conflictOperation == ConflictOperationType.OverwriteSmallerTarget)
            {
                // Equal lengths count as not smaller, so the existing target is kept and the entry
                // is marked Completed.
                if (targetFileInfo.Length < sourceFileInfo.Length)
                {
                    System.IO.File.Delete(_fileCopyEntry.Target);
                }
                else
                {
                    _fileCopyEntry.Status = FileCopyStatus.Completed;
                    return false;
                }
            }
            else if (conflictOperation == ConflictOperationType.RenameSource)
            {
                // The existing file stays untouched, and the incoming file is written under a new
                // name taken from RenameSetting.
                _fileCopyEntry.Target = _fileCopyEntry.Target.GetNewFileName(
                    _fileCopyTask.Option.RenameSetting
                );
            }
            else if (conflictOperation == ConflictOperationType.RenameTarget)
            {
                // The existing file is moved aside to the new name, which frees the original path
                // for the incoming file.
                var newPath = _fileCopyEntry.Target.GetNewFileName(
                    _fileCopyTask.Option.RenameSetting
                );
                System.IO.File.Move(_fileCopyEntry.Target, newPath);
            }
            else if (conflictOperation == ConflictOperationType.RenameSmaller)
            {
                // Each rename-by-comparison case moves the target aside when it matches the rule,
                // and otherwise writes the incoming file under a new name. Example: a 10-byte
                // target with a 20-byte source moves the target; 20 bytes against 20 bytes renames
                // the source.
                if (targetFileInfo.Length < sourceFileInfo.Length)
                {
                    var newPath = _fileCopyEntry.Target.GetNewFileName(
                        _fileCopyTask.Option.RenameSetting
                    );
                    System.IO.File.Move(_fileCopyEntry.Target, newPath);
                }
                else
                {
                    _fileCopyEntry.Target = _fileCopyEntry.Target.GetNewFileName(
                        _fileCopyTask.Option.RenameSetting
                    );
                }
            }
            else if (conflictOperation == ConflictOperationType.RenameBigger)
            {
                if (targetFileInfo.Length > sourceFileInfo.Length)
                {
                    var newPath = _fileCopyEntry.Target.GetNewFileName(
                        _fileCopyTask.Option.RenameSetting
                    );
                    System.IO.File.Move(_fileCopyEntry.Target, newPath);
                }
                else
                {
                    _fileCopyEntry.Target = _fileCopyEntry.Target.GetNewFileName(
                        _fileCopyTask.Option.RenameSetting
                    );
                }
            }
            else if (conflictOperation == ConflictOperationType.RenameOlder)
            {
                // The times compared are local write times; equal times rename the incoming file,
                // as ties do in every comparison case.
                if (targetFileInfo.LastWriteTime < sourceFileInfo.LastWriteTime)
                {
                    var newPath = _fileCopyEntry.Target.GetNewFileName(
                        _fileCopyTask.Option.RenameSetting
                    );
                    System.IO.File.Move(_fileCopyEntry.Target, newPath);
                }
                else
                {
                    _fileCopyEntry.Target = _fileCopyEntry.Target.GetNewFileName(
                        _fileCopyTask.Option.RenameSetting
                    );
                }
            }
            else if (conflictOperation == ConflictOperationType.RenameNewer)
            {
                if (targetFileInfo.LastWriteTime > sourceFileInfo.LastWriteTime)
                {
                    var newPath = _fileCopyEntry.Target.GetNewFileName(
                        _fileCopyTask.Option.RenameSetting
                    );
                    System.IO.File.Move(_fileCopyEntry.Target, newPath);
                }
                else
                {
                    _fileCopyEntry.Target = _fileCopyEntry.Target.GetNewFileName(
                        _fileCopyTask.Option.RenameSetting
                    );
                }
            }
            else if (conflictOperation == ConflictOperationType.SkipAll)
            {
                // SkipAll marks the entry done without copying; a value that matches no branch
                // falls through to return true, and the work then runs on the original path.
                _fileCopyEntry.Status = FileCopyStatus.Completed;
                return false;
            }
            return true;
        }

        private async Task<bool> DoMove()
        {
            // A move onto the same path throws, and Execute records that as Error with the
            // formatted message; a null Source skips this check.
            if (
                _fileCopyEntry.Source?.Equals(
                    _fileCopyEntry.Target,
                    StringComparison.OrdinalIgnoreCase
                ) ?? false
            )
            {
                throw new Exception(
                    string.Format(Resource.SameFile, _fileCopyEntry.Source)
                );
            }
            // On Windows, when both paths have the same root string, the file system renames the
            // item instead of copying it. The roots are compared by ordinal, so C:\ and c:\ take
            // the copy-and-delete branch, as do other systems and different roots.
            if (
                OperatingSystem.IsWindows()
                && (
                    Path.GetPathRoot(_fileCopyEntry.Source)
                    == Path.GetPathRoot(_fileCopyEntry.Target)
                )
            )
            {
                if (
                    string.IsNullOrWhiteSpace(_fileCopyEntry.Target)
                    || string.IsNullOrWhiteSpace(_fileCopyEntry.Source)
                )
                {
                    throw new Exception(
                        string.Format(Resource.TargetError, _fileCopyEntry.Target ?? "")
                    );
                }
                _fileCopyEntry.Status = FileCopyStatus.Moving;
                // This branch returns false while the status is Moving, and Execute then turns it
                // into Completed.
                if (_fileCopyEntry.IsFolder)
                    Directory.Move(_fileCopyEntry.Source, _fileCopyEntry.Target);
                else
                    System.IO.File.Move(_fileCopyEntry.Source, _fileCopyEntry.Target);
            }
            else
            {
                // DoCopy returns true only for a finished file copy or a skipped empty folder, so
                // only those delete the source; a folder whose directory was created returns false
                // and its source stays.
                if (await DoCopy())
                {
                    return DoDelete();
                }
            }
            return false;
        }

        private async Task<bool> DoCopy()
        {
            _fileCopyEntry.Status = FileCopyStatus.Copying;
            if (string.IsNullOrWhiteSpace(_fileCopyEntry.Target))
            {
                throw new Exception(
                    string.Format(Resource.TargetError, _fileCopyEntry.Source)
                );
            }
            // For a folder, only the target directory is created here and false is returned; with
            // CopyEmptyDirectories off, a folder with no Children is skipped and reported as true.
            if (_fileCopyEntry.IsFolder)
            {
                if (
                    !_fileCopyTask.Option.CopyEmptyDirectories
                    && _fileCopyEntry.Children.Count == 0
                )
                {
                    return true;
                }
                if (!Directory.Exists(_fileCopyEntry.Target))
                {
                    Directory.CreateDirectory(_fileCopyEntry.Target);
                }
            }
            else
            {
                return await FastCopyFile();
            }
            return false;
        }

        private async Task<bool> FastCopyFile()
        {
            if (
                string.IsNullOrEmpty(_fileCopyEntry.Target)
                || string.IsNullOrWhiteSpace(_fileCopyEntry.Source)
            )
            {
                throw new Exception(
                    string.Format(Resource.TargetError, _fileCopyEntry.Target)
                );
            }

            // The buffer size also sets the read buffer and both FileStream buffers.
            int bufferSize = _fileCopyTask.Option.BufferSize;
            if (bufferSize <= 0)
            {
                bufferSize = 128 * 1024; // 默认128K缓冲区提高大文件性能
            }

            // Missing parent directories are created so the target stream can be opened.
            var directoryName = Path.GetDirectoryName(_fileCopyEntry.Target);
            if (!string.IsNullOrEmpty(directoryName) && !Directory.Exists(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }
            var targetFileName = _fileCopyEntry.Target;
            double second = 0;
            var stopwatch = Stopwatch.StartNew();
            long bytesReadTotal = 0;
            // OpenOrCreate followed by SetLength(0) empties an existing target, so no bytes from a
            // longer old file are left at the end.
            using (
                var writer = new FileStream(
                    targetFileName,
                    FileMode.OpenOrCreate,
                    FileAccess.Write,
                    FileShare.ReadWrite,
                    bufferSize,
                    FileOptions.RandomAccess | FileOptions.Asynchronous
                )
            )
            using (
                var reader = new FileStream(
                    _fileCopyEntry.Source,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.ReadWrite,
                    bufferSize,
                    FileOptions.RandomAccess | FileOptions.Asynchronous
                )
            )
            {
                writer.SetLength(0);
                var buffer = new byte[bufferSize];
                while (true)
                {
                    // When the task's token is cancelled, ReadAsync or WriteAsync can throw
                    // OperationCanceledException, and Execute turns that into UserAbort.
                    int bytesRead = await reader.ReadAsync(
                        buffer,
                        0,
                        bufferSize,
                        _fileCopyTask.CancellationToken.Token
                    );
                    // WaitPause runs between each read and its write; a cancellation seen after it
                    // returns leaves the target holding only the bytes written so far.
                    _fileCopyTask.WaitPause();
                    if (_fileCopyTask.CancellationToken.IsCancellationRequested)
                    {
                        return false;
                    }
                    // A zero-byte read marks the end of the file, so an empty source gives an
                    // empty target.
                    if (bytesRead <= 0)
                    {
                        break;
                    }

                    await writer.WriteAsync(
                        buffer,
                        0,
                        bytesRead,
                        _fileCopyTask.CancellationToken.Token
                    );
                    // Integer division truncates the elapsed time and one is added, so the divisor
                    // is at least one second and never zero. Example: at 2500 ms, (2501 / 1000) +
                    // 1 = 3 seconds, so 6 MB copied reports 2 MB per second.
                    second = (stopwatch.ElapsedMilliseconds + 1) / 1000 + 1;
                    bytesReadTotal += bytesRead;
                    // Interlocked.Exchange writes the 64-bit rate as one atomic step, so a reader
                    // on another thread never sees half an update.
                    Interlocked.Exchange(
                        ref _fileCopyTask.BytesPerSecond,
                        (long)(bytesReadTotal / second)
                    );
                }
            }
            // File times are copied after both streams are disposed, so the last writes cannot
            // overwrite the restored write time; a failure here is only logged, and the copy still
            // counts as a success.
            if (_fileCopyTask.Option.IsSyncFileTime)
            {
                try
                {
                    var sourceFile = new FileInfo(_fileCopyEntry.Source);
                    System.IO.File.SetCreationTime(targetFileName, sourceFile.CreationTime);
                    System.IO.File.SetLastWriteTime(targetFileName, sourceFile.LastWriteTime);
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }
            }
            return true;
        }

        private bool DoDelete()
        {
            // Only an existing file is removed; File.Exists is false for a folder path, so nothing
            // is deleted there, and the method returns true either way.
            _fileCopyEntry.Status = FileCopyStatus.Deleting;
            if (System.IO.File.Exists(_fileCopyEntry.Source))
            {
                System.IO.File.Delete(_fileCopyEntry.Source);
            }
            return true;
        }
    }
}
