/*
 * Browser-style navigation history: an ordered list of visited folders with a cursor,
 * CurrentIndex, that is -1 while the list is empty. Add and SetCurrent move the cursor or insert
 * after it, and GetBack and GetForward step it by one. The JsonIgnore'd properties are all
 * computed from the list and the cursor, so the CurrentIndex setter raises a change notification
 * for each of them.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Text.Json.Serialization;
using File.Model;
using ReactiveUI;

namespace File.Explorer;

/// <summary>
/// One visited folder; Name is the last path segment and may be empty, in which case FullPath is
/// shown instead.
/// </summary>
public class HistoryItem:ReactiveObject
{
    private string _fullPath;
    private string _name;
    public string FullPath
    {
        get => _fullPath;
        set => this.RaiseAndSetIfChanged(ref _fullPath, value);
    }

    public string Name
    {
        get => _name;
        set => this.RaiseAndSetIfChanged(ref _name, value);
    }
}
public class History:ReactiveObject
{
    /// <summary>
    /// -1 means there is no current entry.
    /// </summary>
    private int _currentIndex = -1;

    public ObservableCollection<HistoryItem> HistoryItems { get; set; } = new();

    /// <summary>
    /// Index 可能会小于0
    /// </summary>
    public int CurrentIndex
    {
        get => _currentIndex;
        set
        {
            this.RaiseAndSetIfChanged(ref _currentIndex, value);
            this.RaisePropertyChanged(nameof(IsBackEnable));
            this.RaisePropertyChanged(nameof(IsForwardEnable));
            this.RaisePropertyChanged(nameof(BackHistoryName));
            this.RaisePropertyChanged(nameof(ForwardHistoryName));
            this.RaisePropertyChanged(nameof(HasHistory));
            this.RaisePropertyChanged(nameof(CurrentPath));
        }
    }

    [JsonIgnore] public bool IsBackEnable => _currentIndex > 0;

    [JsonIgnore] public string? BackHistoryName
    {
        get
        {
            if (_currentIndex > 0)
            {
                var item = HistoryItems[_currentIndex - 1];
                if (!string.IsNullOrWhiteSpace(item.Name))
                    return item.Name;
                return item.FullPath;
            }

            return null;
        }
    }

    [JsonIgnore] public string? CurrentPath
    {
        get
        {
            if(_currentIndex >= 0 && _currentIndex < HistoryItems.Count)
                return HistoryItems[_currentIndex].FullPath;
            return null;
        }
    }

    /// <summary>
    /// True only with at least two entries, since a single entry leaves nothing to go back or
    /// forward to.
    /// </summary>
    [JsonIgnore] public bool HasHistory => HistoryItems.Count > 1;

    /// <summary>
    /// Also true at -1 when the list is non-empty, so forward then points at the first entry.
    /// </summary>
    [JsonIgnore] public bool IsForwardEnable => _currentIndex < HistoryItems.Count - 1;

    [JsonIgnore] public string? ForwardHistoryName
    {
        get
        {
            if (_currentIndex < HistoryItems.Count - 1)
            {
                var item = HistoryItems[_currentIndex + 1];
                if (!string.IsNullOrWhiteSpace(item.Name))
                    return item.Name;
                return item.FullPath;
            }

            return null;
        }
    }

    /// <summary>
    /// 切换到某一个目录
    /// </summary>
    /// <param name="fullPath"></param>
    public void SetCurrent(string fullPath)
    {
        // Paths are matched exactly and case-sensitively; an unknown path leaves the cursor where
        // it is.
        if (string.IsNullOrWhiteSpace(fullPath))
            return;
        for (var i = 0; i < HistoryItems.Count; i++)
        {
            var text = HistoryItems[i];
            if (text.FullPath == fullPath)
            {
                CurrentIndex = i;
                return;
            }
        }
        // 不存在的路径不加入历史记录
    }

    /// <summary>
    /// 添加一个历史记录，已存在则切换到该项，否则插入到当前项之后
    /// </summary>
    /// <param name="fullPath"></param>
    public void Add(string fullPath)
    {
        if (string.IsNullOrWhiteSpace(fullPath)) return;
        // 访问当前节点，不用更新历史记录
        if (_currentIndex < HistoryItems.Count - 1 && _currentIndex >= 0 && fullPath == HistoryItems[_currentIndex].FullPath)
            return;

        // 如果存在记录就直接切换到该项
        for (var i = 0; i < HistoryItems.Count; i++)
        {
            var text = HistoryItems[i];
            if (text.FullPath == fullPath)
            {
                CurrentIndex= i;
                return;
            }
        }

        // 检查数量，如果大于允许的最大数量则丢弃
        HistoryItems.Insert(CurrentIndex+1,new HistoryItem{FullPath =fullPath, Name = Path.GetFileName(fullPath)});
        CurrentIndex = CurrentIndex+1;
        // With no Setting instance, comparing against the null limit is false, so the list grows
        // without bound. Otherwise the oldest entry is removed and the cursor shifted back so it
        // stays on the new item.
        if (HistoryItems.Count > Setting.Instance?.MaxHistoryCount)
        {
            HistoryItems.RemoveAt(0);
            CurrentIndex =CurrentIndex-1;
        }
    }

    public HistoryItem? GetBack()
    {
        // At either end null is returned and the cursor does not move.
        var index = CurrentIndex - 1;
        if (index < 0 || index >= HistoryItems.Count)
            return null;
        CurrentIndex = index;
        var item = HistoryItems[index];
        return item;
    }

    public HistoryItem? GetForward()
    {
        var index = CurrentIndex + 1;
        if (index < 0 || index >= HistoryItems.Count)
            return null;
        CurrentIndex = index;
        var item = HistoryItems[index];
        return item;
    }
}
