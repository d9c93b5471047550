using ReactiveUI;

namespace TextControl;

/// <summary>
/// State of one text box beside its document: the bookmarks by line and the watch on its file.
/// </summary>
public class TextBoxModel : ReactiveObject
{
    public Dictionary<int, BookMark> Bookmarks { get; } = new();

    private FileSystemWatcher _fileWatcher;

    private DateTime? _fileChangedTime;

    /// <summary>
    /// When the watched file was last changed on disk by anyone; null until it is.
    /// </summary>
    public DateTime? FileChangedTime
    {
        get => _fileChangedTime;
        set => this.RaiseAndSetIfChanged(ref _fileChangedTime, value);
    }

    /// <summary>
    /// Watches the given file from now on, in place of the one watched before.
    /// </summary>
    public void InitializeFileWatcher(string fullFileName)
    {
        _fileWatcher?.Dispose();
        _fileWatcher = null;
        var folder = Path.GetDirectoryName(fullFileName);
        if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
        {
            return;
        }
        _fileWatcher = new FileSystemWatcher(folder, Path.GetFileName(fullFileName))
        {
            NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.Size,
        };
        _fileWatcher.Changed += (s, e) => FileChangedTime = DateTime.Now;
        _fileWatcher.EnableRaisingEvents = true;
    }
}
