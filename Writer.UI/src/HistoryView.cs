/*
 * Keeps three most-recent-first lists of HistoryItem (folders, files and favorites) for the UI to
 * bind to, and saves them through WriterConfig.Instance.SaveToFile after each change. Adding a
 * path moves it to the front of its list instead of duplicating it, and the two history lists are
 * then trimmed to MaxHistory. Enable turns off all three Add methods, but removal, clearing and
 * toggling still work. Each HistoryItem asks the shared view model on WriterConfig.Instance
 * whether its path is a favorite, so ToggleFavorite calls UpdateFavorite on the item to refresh
 * bindings to IsFavorite.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.Json.Serialization;
using Avalonia.Collections;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.Controls;
using Libs.UI;
using ReactiveUI;

namespace Writer.UI;

public class HistoryViewModel : ReactiveObject
{
    public ObservableCollection<HistoryItem> HistoryFolders
    {
        get => _historyFolders;
        set => this.RaiseAndSetIfChanged(ref _historyFolders, value);
    }

    private ObservableCollection<HistoryItem> _historyFolders = [];

    public ObservableCollection<HistoryItem> HistoryFiles
    {
        get => _historyFiles;
        set => this.RaiseAndSetIfChanged(ref _historyFiles, value);
    }

    private ObservableCollection<HistoryItem> _historyFiles = [];

    public ObservableCollection<HistoryItem> Favorites
    {
        get => _favorites;
        set => this.RaiseAndSetIfChanged(ref _favorites, value);
    }

    private ObservableCollection<HistoryItem> _favorites = [];

    // whether enable history record
    public bool Enable { get; set; } = true;

    /// <summary>
    /// Upper bound for HistoryFolders and HistoryFiles; each add trims at most one entry, so a list
    /// longer than a newly lowered value shrinks by only one per add.
    /// </summary>
    public int MaxHistory { get; set; } = 100;

    public HistoryViewModel()
    {
    }

    /// <summary>
    /// The item may sit in either history list, so both are tried; the Remove methods do not save,
    /// so the save happens once here.
    /// </summary>
    public void RemoveHistory(HistoryItem historyItem)
    {
        RemoveHistoryFolder(historyItem);
        RemoveHistoryFile(historyItem);
        WriterConfig.Instance.SaveToFile();
    }

    public void ClearHistoryFolder()
    {
        HistoryFolders.Clear();
        WriterConfig.Instance.SaveToFile();
    }

    public void AddHistoryFolder(string path)
    {
        if (!Enable)
        {
            return;
        }

        // remove exists 
        var exists = HistoryFolders.FirstOrDefault(x => x.Path == path);
        if (exists != null)
        {
            HistoryFolders.Remove(exists);
        }

        // Trimming first makes "C:\docs\" yield "docs" rather than the empty name GetFileName
        // returns for a trailing separator.
        var name = Path.GetFileName(Path.TrimEndingDirectorySeparator(path));
        HistoryFolders.Insert(0, new HistoryItem()
        {
            Path = path,
            Name = name,
            IsFolder = true
        });

        // With MaxHistory 100 and 100 entries, a new path makes 101 and the oldest (last) entry is
        // dropped; re-adding an existing path goes 99 then 100, so nothing is dropped.
        if (HistoryFolders.Count > MaxHistory)
        {
            HistoryFolders.RemoveAt(HistoryFolders.Count - 1);
        }

        WriterConfig.Instance.SaveToFile();
    }

    public void RemoveHistoryFolder(HistoryItem historyItem)
    {
        // Matches by object reference rather than by path, so only the exact instance held in the
        // list is removed.
        var exists = HistoryFolders.FirstOrDefault(x => x == historyItem);
        if (exists != null)
        {
            HistoryFolders.Remove(exists);
        }
    }

    public void ClearHistoryFile()
    {
        HistoryFiles.Clear();
        WriterConfig.Instance.SaveToFile();
    }

    public void AddHistoryFile(string path)
    {
        if (!Enable)
        {
            return;
        }

        // remove exists 
        var exists = HistoryFiles.FirstOrDefault(x => x.Path == path);
        if (exists != null)
        {
            HistoryFiles.Remove(exists);
        }

        HistoryFiles.Insert(0, new HistoryItem()
        {
            Path = path,
            Name = Path.GetFileName(path),
            IsFolder = false
        });

        if (HistoryFiles.Count > MaxHistory)
        {
            HistoryFiles.RemoveAt(HistoryFiles.Count - 1);
        }

        WriterConfig.Instance.SaveToFile();
    }

    public void RemoveHistoryFile(HistoryItem historyItem)
    {
        var exists = HistoryFiles.FirstOrDefault(x => x == historyItem);
        if (exists != null)
        {
            HistoryFiles.Remove(exists);
        }
    }

    public void ClearFavorite()
    {
        Favorites.Clear();
        WriterConfig.Instance.SaveToFile();
    }

    public void AddFavorite(string fullFileName)
    {
        if (!Enable)
        {
            return;
        }

        // remove exists 
        var exists = Favorites.FirstOrDefault(x => x.Path == fullFileName);
        if (exists != null)
        {
            Favorites.Remove(exists);
        }

        // IsFolder is fixed when the item is added: a path that does not exist yet is stored as a
        // file. Unlike the history lists, Favorites is not trimmed to MaxHistory.
        var name = Path.GetFileName(Path.TrimEndingDirectorySeparator(fullFileName));
        Favorites.Insert(0, new HistoryItem()
        {
            Path = fullFileName,
            Name = name,
            IsFolder = Directory.Exists(fullFileName)
        });

        WriterConfig.Instance.SaveToFile();
    }

    /// <summary>
    /// Membership is tested by path, but adding inserts the passed instance itself, so the same
    /// object can sit in both a history list and Favorites.
    /// </summary>
    public void ToggleFavorite(HistoryItem item)
    {
        var exists = Favorites.FirstOrDefault(x => x.Path == item.Path);
        if (exists != null)
        {
            Favorites.Remove(exists);
        }
        else
        {
            Favorites.Insert(0, item);
        }

        item.UpdateFavorite();
        WriterConfig.Instance.SaveToFile();
    }

    public bool IsFavorite(string fullFileName)
    {
        // Null, empty or whitespace-only paths are never favorites.
        if (string.IsNullOrWhiteSpace(fullFileName))
        {
            return false;
        }
        return Favorites.FirstOrDefault(x => x.Path == fullFileName) != null;
    }
}

public class HistoryItem : ReactiveObject
{
    public string Name
    {
        get => _name;
        set => this.RaiseAndSetIfChanged(ref _name, value);
    }

    private string _name;

    public string Path
    {
        get => _path;
        set => this.RaiseAndSetIfChanged(ref _path, value);
    }
    private string _path;

    public bool IsFolder
    {
        get => _isFolder;
        set => this.RaiseAndSetIfChanged(ref _isFolder, value);
    }
    private bool _isFolder;

    /// <summary>
    /// Computed from the shared favorites list on every read, so it is kept out of JSON; only Name,
    /// Path and IsFolder are persisted.
    /// </summary>
    [JsonIgnore]
    public bool IsFavorite => WriterConfig.Instance.HistoryViewModel.IsFavorite(this.Path);

    [JsonIgnore]
    public string FavoriteToolTip => WriterConfig.Instance.HistoryViewModel.IsFavorite(this.Path)
        ? Properties.Resource.RemoveFromFavorite
        : Properties.Resource.AddToFavorite;

    /// <summary>
    /// Raises a change only for IsFavorite, and only when called.
    /// </summary>
    public void UpdateFavorite()
    {
        this.RaisePropertyChanged(nameof(IsFavorite));
    }

}
