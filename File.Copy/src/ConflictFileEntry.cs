using System.Text.Json.Serialization;
using File.Base;
using IconPacks.Avalonia.PhosphorIcons;
using ReactiveUI;

namespace File.Copy;

/// <summary>
/// One row in the conflict list. It wraps a FileCopyEntry and holds the chosen operation, two
/// checkboxes that always mirror that operation, and the new names the operation implies. Apply
/// writes only the operation back.
/// </summary>
public class ConflictFileEntry : ReactiveObject
{
    private FileInfo? _fileInfoTarget;

    private FileInfo? _fileInfoSource;

    private string? _targetFileSize;

    private string? _newTargetName;
    private string? _newSourceName;
    private ConflictOperationType _conflictOperationType;
    /// <summary>
    /// The initial checks are source only, the pair UpdateCheck maps to OverwriteTarget. The
    /// operation field starts at the enum default.
    /// </summary>
    private bool _isSourceChecked = true;
    private bool _isTargetChecked;
    public FileCopyEntry? FileCopyEntry { get; set; }

    public FileCopyTask? FileCopyTask { get; set; }

    public ConflictFileEntry(FileCopyEntry fileCopyEntry)
    {
        FileCopyEntry = fileCopyEntry;
    }

    [JsonIgnore]
    public string SourceFileSize => FileUtils.GetFileSizeString(FileCopyEntry?.FileSize ?? 0);

    [JsonIgnore]
    public string? TargetFileSize
    {
        get
        {
            // The first non-empty size is cached and never refreshed. While the target is missing,
            // the result stays null and the next call checks again.
            if (!string.IsNullOrEmpty(_targetFileSize)) return _targetFileSize;
            if (string.IsNullOrWhiteSpace(FileCopyEntry?.Target)) return _targetFileSize;
            if (!System.IO.File.Exists(FileCopyEntry?.Target)) return _targetFileSize;

            // This FileInfo is shared with TargetDateTime and UpdateOperationType, so size, date
            // and comparisons all use the same instance.
            _fileInfoTarget ??= new FileInfo(FileCopyEntry!.Target!);
            _targetFileSize = FileUtils.GetFileSizeString(_fileInfoTarget.Length);

            return _targetFileSize;
        }
    }


    [JsonIgnore]
    public string? SourceDateTime
    {
        get
        {
            // Returns null when there is no source path or the file does not exist. In that case
            // _fileInfoSource stays unset.
            if (string.IsNullOrEmpty(FileCopyEntry?.Source)) return null;
            if (!System.IO.File.Exists(FileCopyEntry.Source)) return null;

            if (_fileInfoSource == null)
            {
                _fileInfoSource = new FileInfo(FileCopyEntry.Source);
            }

            return _fileInfoSource.LastWriteTime.ToString();
        }
    }

    [JsonIgnore]
    public string? TargetDateTime
    {
        get
        {
            if (string.IsNullOrEmpty(FileCopyEntry?.Target)) return null;
            if (!System.IO.File.Exists(FileCopyEntry.Target)) return null;

            if (_fileInfoTarget == null)
            {
                _fileInfoTarget = new FileInfo(FileCopyEntry.Target);
            }

            return _fileInfoTarget.LastWriteTime.ToString();
        }
    }

    public string? NewTargetName
    {
        get => _newTargetName;
        set => this.RaiseAndSetIfChanged(ref _newTargetName, value);
    }

    public string? NewSourceName
    {
        get => _newSourceName;
        set => this.RaiseAndSetIfChanged(ref _newSourceName, value);
    }

    public ConflictOperationType ConflictOperationType
    {
        get => _conflictOperationType;
        set
        {
            // The icon and tip are raised here because they are computed from the field and have
            // no setter of their own.
            this.RaiseAndSetIfChanged(ref _conflictOperationType, value);
            this.RaisePropertyChanged(nameof(OperationKind));
            this.RaisePropertyChanged(nameof(OperationTip));

            // This runs even when RaiseAndSetIfChanged found the value unchanged. That lets a
            // checkbox click that maps back to the current operation still restore the checks and
            // raise their notifications.
            UpdateOperationType(value);
        }
    }

    public bool IsSourceChecked
    {
        get => _isSourceChecked;
        set
        {
            // The setter never stores the value itself. It maps the pair to an operation, and that
            // operation's setter rewrites both fields. Unchecking both gives OverwriteTarget,
            // which checks the source again.
            if (value == _isSourceChecked) return;
            UpdateCheck(value, IsTargetChecked);
        }
    }

    // 目的
    public bool IsTargetChecked
    {
        get => _isTargetChecked;
        set
        {
            if (value == _isTargetChecked) return;
            UpdateCheck(IsSourceChecked, value);
        }
    }

    [JsonIgnore]
    public string OperationTip => GetOneFileTitle(_conflictOperationType);

    [JsonIgnore]
    public PackIconPhosphorIconsKind OperationKind => GetIcon(_conflictOperationType);

    /// <summary>
    /// None, Customize and any other value fall back to the rename icon.
    /// </summary>
    public static PackIconPhosphorIconsKind GetIcon(ConflictOperationType type)
    {
        switch (type)
        {
            case ConflictOperationType.OverwriteTarget:
            case ConflictOperationType.OverwriteOlderTarget:
            case ConflictOperationType.OverwriteSmallerTarget:
                return PackIconPhosphorIconsKind.Overwrite;
            case ConflictOperationType.RenameSource:
            case ConflictOperationType.RenameTarget:
            case ConflictOperationType.RenameSmaller:
            case ConflictOperationType.RenameBigger:
            case ConflictOperationType.RenameOlder:
            case ConflictOperationType.RenameNewer:
                return PackIconPhosphorIconsKind.RenameFile;
            case ConflictOperationType.SkipAll:
                return PackIconPhosphorIconsKind.Multiply;
        }

        return PackIconPhosphorIconsKind.RenameFile;
    }

    /// <summary>
    /// Both checked maps to RenameTarget, target only to SkipAll, and source only or neither to
    /// OverwriteTarget.
    /// </summary>
    private void UpdateCheck(bool isSourceCheck, bool isTargetCheck)
    {
        if (isSourceCheck & isTargetCheck)
        {
            ConflictOperationType = ConflictOperationType.RenameTarget;

            return;
        }

        if (!isSourceCheck & isTargetCheck)
        {
            ConflictOperationType = ConflictOperationType.SkipAll;

            return;
        }

        if (isSourceCheck && !isTargetCheck)
        {
            ConflictOperationType = ConflictOperationType.OverwriteTarget;

            return;
        }

        if (!isSourceCheck && !isTargetCheck)
        {
            ConflictOperationType = ConflictOperationType.OverwriteTarget;
        }
    }

    public void UpdateOperationType(ConflictOperationType conflictOperationType)
    {
        // These two reads also fill _fileInfoSource and _fileInfoTarget, and the comparisons below
        // depend on them. Without these reads both FileInfo fields could still be null.
        var source = SourceDateTime;
        var target = TargetDateTime;
        // The new name comes from the target path and the task's rename setting, and only the
        // file-name part is kept. It is empty when GetNewFileName returns null or when there is no
        // task.
        var newName = CopyUtils.GetNewFileName(FileCopyEntry?.Target, FileCopyTask?.Option.RenameSetting) ?? string.Empty;
        newName = Path.GetFileName(newName);
        // Lifted comparisons are false when either FileInfo is null, so a missing file takes the
        // "older" or "not bigger" branch. For example, with a source of 10 bytes and a target of
        // 20, sourceIsBigger is false and RenameSmaller renames the source.
        var sourceIsNewer = _fileInfoSource?.LastWriteTime > _fileInfoTarget?.LastWriteTime;
        var sourceIsBigger = _fileInfoSource?.Length > _fileInfoTarget?.Length;

        switch (conflictOperationType)
        {
            case ConflictOperationType.None:
                break;
            case ConflictOperationType.OverwriteTarget:
                NewSourceName = string.Empty;
                NewTargetName = string.Empty;
                _isTargetChecked = false;
                _isSourceChecked = true;
                break;
            case ConflictOperationType.OverwriteOlderTarget:
                NewSourceName = string.Empty;
                NewTargetName = string.Empty;
                if (sourceIsNewer)
                {
                    _isTargetChecked = false;
                    _isSourceChecked = true;
                }
                else
                {
                    _isTargetChecked = true;
                    _isSourceChecked = false;
                }

                break;
            case ConflictOperationType.OverwriteSmallerTarget:
                NewSourceName = string.Empty;
                NewTargetName = string.Empty;
                if (sourceIsBigger)
                {
                    _isTargetChecked = false;
                    _isSourceChecked = true;
                }
                else
                {
                    _isTargetChecked = true;
                    _isSourceChecked = false;
                }

                break;
            case ConflictOperationType.RenameSource:
                NewSourceName = newName;
                NewTargetName = string.Empty;
                _isTargetChecked = true;
                _isSourceChecked = true;
                break;
            case ConflictOperationType.RenameTarget:
                NewSourceName = string.Empty;
                NewTargetName = newName;
                _isTargetChecked = true;
                _isSourceChecked = true;
                break;
            case ConflictOperationType.RenameSmaller:
                if (sourceIsBigger)
                {
                    NewSourceName = string.Empty;
                    NewTargetName = newName;
                }
                else
                {
                    NewSourceName = newName;
                    NewTargetName = string.Empty;
                }

                _isTargetChecked = true;
                _isSourceChecked = true;
                break;
            case ConflictOperationType.RenameBigger:
                if (sourceIsBigger)
                {
                    NewSourceName = newName;
                    NewTargetName = string.Empty;
                }
                else
                {
                    NewSourceName = string.Empty;
                    NewTargetName = newName;
                }

                _isTargetChecked = true;
                _isSourceChecked = true;
                break;
            case ConflictOperationType.RenameOlder:
                if (sourceIsNewer)
                {
                    NewSourceName = string.Empty;
                    NewTargetName = newName;
                }
                else
                {
                    NewSourceName = newName;
                    NewTargetName = string.Empty;
                }

                _isTargetChecked = true;
                _isSourceChecked = true;
                break;
            case ConflictOperationType.RenameNewer:
                if (sourceIsNewer)
                {
                    NewSourceName = newName;
                    NewTargetName = string.Empty;
                }
                else
                {
                    NewSourceName = string.Empty;
                    NewTargetName = newName;
                }

                _isTargetChecked = true;
                _isSourceChecked = true;
                break;
            case ConflictOperationType.SkipAll:
                NewSourceName = string.Empty;
                NewTargetName = string.Empty;
                _isTargetChecked = true;
                _isSourceChecked = false;
                break;
        }

        // The check fields are written directly above so that UpdateCheck and this setter are not
        // re-entered. Both notifications are therefore raised here once for every case, None
        // included.
        this.RaisePropertyChanged(nameof(IsTargetChecked));
        this.RaisePropertyChanged(nameof(IsSourceChecked));
    }

    /// <summary>
    /// Only the operation is copied. NewSourceName and NewTargetName stay on this entry.
    /// </summary>
    public void Apply()
    {
        if (FileCopyEntry != null)
        {
            FileCopyEntry.ConflictOperation = ConflictOperationType;
        }
    }

    /// <summary>
    /// Wording for a single file. None, Customize and unknown values give an empty string.
    /// </summary>
    public static string GetOneFileTitle(ConflictOperationType conflictOperationType)
    {
        switch (conflictOperationType)
        {
            case ConflictOperationType.OverwriteTarget:
                return Properties.Resource.Overwrite + Properties.Resource.TargetFile;
            case ConflictOperationType.OverwriteOlderTarget:
                return Properties.Resource.Overwrite + Properties.Resource.OverwriteOlderTarget +
                       Properties.Resource.TargetFile;
            case ConflictOperationType.OverwriteSmallerTarget:
                return Properties.Resource.Overwrite + Properties.Resource.OverwriteSmallerTarget +
                       Properties.Resource.TargetFile;
            case ConflictOperationType.RenameSource:
                return Properties.Resource.Rename + Properties.Resource.RenameSource + Properties.Resource.RenameFile;
            case ConflictOperationType.RenameTarget:
                return Properties.Resource.Rename + Properties.Resource.RenameTarget + Properties.Resource.RenameFile;
            case ConflictOperationType.RenameSmaller:
                return Properties.Resource.Rename + Properties.Resource.RenameSmaller + Properties.Resource.RenameFile;
            case ConflictOperationType.RenameBigger:
                return Properties.Resource.Rename + Properties.Resource.RenameBigger + Properties.Resource.RenameFile;
            case ConflictOperationType.RenameOlder:
                return Properties.Resource.Rename + Properties.Resource.RenameOlder + Properties.Resource.RenameFile;
            case ConflictOperationType.RenameNewer:
                return Properties.Resource.Rename + Properties.Resource.RenameNewer + Properties.Resource.RenameFile;
            case ConflictOperationType.SkipAll: return Properties.Resource.SkipOne;
        }

        return "";
    }

    /// <summary>
    /// Plural wording for applying one choice to all files. Unlike GetOneFileTitle, this also
    /// covers Customize.
    /// </summary>
    public static string GetFilesTitle(ConflictOperationType conflictOperationType)
    {
        switch (conflictOperationType)
        {
            case ConflictOperationType.OverwriteTarget:
                return Properties.Resource.OverwriteAll + Properties.Resource.TargetFiles;
            case ConflictOperationType.OverwriteOlderTarget:
                return Properties.Resource.OverwriteAll + Properties.Resource.OverwriteOlderTarget +
                       Properties.Resource.TargetFiles;
            case ConflictOperationType.OverwriteSmallerTarget:
                return Properties.Resource.OverwriteAll + Properties.Resource.OverwriteSmallerTarget +
                       Properties.Resource.TargetFiles;
            case ConflictOperationType.RenameSource:
                return Properties.Resource.RenameAll + Properties.Resource.RenameSource + Properties.Resource.RenameFiles;
            case ConflictOperationType.RenameTarget:
                return Properties.Resource.RenameAll + Properties.Resource.RenameTarget + Properties.Resource.RenameFiles;
            case ConflictOperationType.RenameSmaller:
                return Properties.Resource.RenameAll + Properties.Resource.RenameSmaller + Properties.Resource.RenameFiles;
            case ConflictOperationType.RenameBigger:
                return Properties.Resource.RenameAll + Properties.Resource.RenameBigger + Properties.Resource.RenameFiles;
            case ConflictOperationType.RenameOlder:
                return Properties.Resource.RenameAll + Properties.Resource.RenameOlder + Properties.Resource.RenameFiles;
            case ConflictOperationType.RenameNewer:
                return Properties.Resource.RenameAll + Properties.Resource.RenameNewer + Properties.Resource.RenameFiles;
            case ConflictOperationType.SkipAll: return Properties.Resource.SkipAll;
            case ConflictOperationType.Customize: return Properties.Resource.Customize;
        }

        return "";
    }
}
