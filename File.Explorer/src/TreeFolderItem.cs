using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Media;
using Avalonia.Threading;
using File.Base;
using File.Explorer.Properties;
using File.Model;
using ReactiveUI;
using Utils;

namespace File.Explorer;

public class TreeFolderItem : FolderItem
{
    private bool _isExpanded;
    private bool _isInited = false;

    private FileSystemWatcher? _fileWatcher;
    protected CancellationTokenSource? _cancelToken;

    protected SynchronizedCollection<TreeFolderItem> _actualChildren = new();

    public TreeFolderItem(string fullPath, string name, TreeFolderItem? parent) : base(fullPath, name)
    {
        // Any item named like the loading placeholder starts out loaded with no children, so
        // expanding it never enumerates a folder.
        if (name == Resource.FolderLoading)
        {
            InitializeChildren();
            Children.Clear();
            IsChildrenLoaded = true;
        }

        Parent = parent;
    }

    public TreeFolderItem(DirectoryInfo directoryInfo, TreeFolderItem? parent) : base(directoryInfo)
    {
        Parent = parent;
        InitializeChildren();
    }

    public TreeFolderItem(DriveInfo driveInfo) : base(driveInfo.Name, driveInfo.GetFriendlyName())
    {
        Parent = null;
        PathType = PathType.DiskDrive;
        InitializeChildren();
    }

    /// <summary>
    /// One shared instance is put into every node's Children while that node loads.
    /// </summary>
    public static TreeFolderItem LoadingItem { get; } = new(string.Empty, Resource.FolderLoading, null);

    public TreeFolderItem? Parent { get; }

    [JsonIgnore]
    public override bool IsExpanded
    {
        get => _isExpanded;
        set
        {
            // Side effects run only on a real change, so repeated sets do not reload children or
            // re-enable the watcher.
            if (_isExpanded != value)
            {
                this.RaiseAndSetIfChanged(ref _isExpanded, value);
                this.RaisePropertyChanged(nameof(IconCurrent));
                if (value)
                {
                    LoadChildren();
                    InitFileWatcher();
                    if (_fileWatcher != null) _fileWatcher.EnableRaisingEvents = true;
                }
                else
                {
                    // Collapsing drops only the raw list; Children and IsChildrenLoaded stay, so
                    // expanding again shows the old items without a reload.
                    if (_actualChildren != null)
                        _actualChildren.Clear();
                }
            }
        }
    }

    public FileFolderFilter FileFolderFilter
    {
        get => _fileFolderFilter;
        set
        {
            if (value == _fileFolderFilter) return;
            // The handler on the previous filter goes, so the filter no longer holds this node.
            if (_fileFolderFilter != null) _fileFolderFilter.PropertyChanged -= OnFilterPropertyChanged;
            this.RaiseAndSetIfChanged(ref _fileFolderFilter, value);
            // The shared placeholder is skipped so it never subscribes to a filter or reloads.
            if (Name != Resource.FolderLoading && _fileFolderFilter != null)
            {
                if (IsChildrenLoaded && _fileFolderFilter.IsFilterEnabled())
                    ReLoadChildren();

                // A handler is added for each filter assigned here; any property change on that
                // filter reloads this node once it is loaded and has a path.
                _fileFolderFilter.PropertyChanged += OnFilterPropertyChanged;
            }
        }
    }

    private void OnFilterPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs args)
    {
        if (IsChildrenLoaded && !string.IsNullOrEmpty(FullPath))
            ReLoadChildren();
    }

    public bool EnableFileWatcher
    {
        get => _enableFileWatcher;
        set
        {
            this.RaiseAndSetIfChanged(ref _enableFileWatcher, value);
            if (value)
            {
                InitFileWatcher();
                if (_fileWatcher != null)
                    _fileWatcher.EnableRaisingEvents = true;
            }
        }
    }


    public override IImage? IconCurrent
    {
        get
        {
            if (IsExpanded || IsSelected)
                if (IconOpened != null)
                    return IconOpened;
            return Icon;
        }
    }

    public void Dispose()
    {
        try
        {
            _fileWatcher?.Dispose();
        }
        catch (Exception)
        {
        }
    }

    protected override void LoadAttributes()
    {
        base.LoadAttributes();
        HasSubFolder = Directory.Exists(FullPath) &&
                       new FolderOnlyItemEnumerator(FullPath, null, null).Any();
        // A folder without subfolders is marked loaded and loses its placeholder, so the tree
        // shows no expander for it.
        if (HasSubFolder == false)
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                IsChildrenLoaded = true;
                Children.Clear(); // 没有子目录就移除占位符
            });
    }

    public void ReLoadChildren()
    {
        // Clearing the flag is what lets LoadChildren run again instead of returning early.
        IsChildrenLoaded = false;
        LoadChildren();
    }

    protected void ClearChildren()
    {
        // Children let go here drop their filter, and so their handlers on the shared filter.
        foreach (var child in Children)
            child.FileFolderFilter = null!;
        Children.Clear();
        Children.Add(LoadingItem);
        _actualChildren.Clear();
    }

    protected void InitializeChildren()
    {
        ClearChildren();
        // Subscribed only once per instance, because InitializeChildren runs again on every
        // refresh and drive reload.
        if (!_isInited)
        {
            PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(FileFolderFilter))
                    // 触发Children Loading 时不过滤
                    foreach (var child in Children)
                        child.FileFolderFilter = FileFolderFilter;
            };
            _isInited = true;
        }
    }

    private void InitFileWatcher()
    {
        // One watcher per node, and none for virtual paths such as My Computer. The watcher is
        // enabled by the callers, not here.
        if (_fileWatcher != null || !EnableFileWatcher || FolderUtils.IsVirtualPath(FullPath))
            // 初始化过了不重复初始化
            return;
        _fileWatcher = new FileSystemWatcher();
        FileSystemEventHandler onChanged = (_, arg) =>
        {
            if (arg.ChangeType == WatcherChangeTypes.Changed)
                // 修改了文件或目录属性，改名，不处理
                return;
            // Only entries directly inside this folder trigger a reload; the path compare ignores
            // case.
            if (System.IO.Path.GetDirectoryName(arg.FullPath)?.Equals(FullPath,StringComparison.OrdinalIgnoreCase)??false)
                Dispatcher.UIThread.Post(ReLoadChildren);
        };
        _fileWatcher.Changed += onChanged;
        _fileWatcher.Created += onChanged;
        _fileWatcher.Deleted += onChanged;
        _fileWatcher.Renamed += (s, arg) => onChanged(s, arg);
        _fileWatcher.Path = FullPath;
        _fileWatcher.Filter = "*.*";
        // The tree lists folders only, so only changes of folder names are watched.
        _fileWatcher.NotifyFilter = NotifyFilters.DirectoryName;
    }

    private ObservableCollection<TreeFolderItem> _children = new();
    private FileFolderFilter _fileFolderFilter;

    public ObservableCollection<TreeFolderItem> Children
    {
        get => _children;
        set => this.RaiseAndSetIfChanged(ref _children, value);
    }

    public bool IsChildrenLoaded { get; set; }
    private bool _enableFileWatcher = true;

    public virtual void LoadChildren()
    {
        if (IsChildrenLoaded)
            return;
        // Cancelling stops an older enumeration before it can add to the list that ClearChildren
        // empties.
        _cancelToken?.Cancel();
        _cancelToken = new CancellationTokenSource();
        ClearChildren();

        var token = _cancelToken.Token;
        // Not awaited: the caller returns at once while the placeholder is shown.
        LoadChildrenAsync(token);
    }

    public virtual async Task LoadChildrenAsync(CancellationToken token)
    {
        if (string.IsNullOrWhiteSpace(FullPath) || !Directory.Exists(FullPath))
        {
            // Marked loaded so later calls return early instead of retrying an empty or missing
            // path.
            IsChildrenLoaded = true;
            return;
        }

        await Task.Run(() =>
        {
            if (_actualChildren == null)
                return;
            try
            {
                // 收集实际子项
                foreach (var child in new FolderOnlyItemEnumerator(FullPath, this, FileFolderFilter))
                {
                    if (token.IsCancellationRequested)
                        return;
                    if (child != null) _actualChildren.Add(child);
                }

                // An empty result also replaces the placeholder and marks the node loaded, so a
                // reload that finds no subfolder does not show loading for ever.
                var lst = SortActualChildren();
                if (lst != null)
                {
                    // Invoke blocks this worker until the UI thread has swapped the sorted
                    // items into Children.
                    Dispatcher.UIThread.Invoke(() =>
                    {
                        try
                        {
                            Children.Clear();
                            foreach (var i in lst)
                                if (i != null && !string.IsNullOrEmpty(i.FullPath))
                                {
                                    Children.Add(i);
                                    i.FileFolderFilter = FileFolderFilter;
                                }

                            IsChildrenLoaded = true;
                        }
                        catch (Exception e)
                        {
                            Logger.Error(e);
                        }
                    });
                }
                if (_fileWatcher != null)
                    _fileWatcher.EnableRaisingEvents = IsExpanded;
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }, token);
    }

    private List<TreeFolderItem>? SortActualChildren()
    {
        if (_actualChildren == null)
            return new List<TreeFolderItem>();
        if (_actualChildren.Count == 0)
            return new List<TreeFolderItem>();
        var asc = new SortByComparerI<TreeFolderItem>(SortByType.Name, true);
        // Sorting a copy leaves the synchronized collection untouched. Order is natural by name,
        // with local folders before other path types.
        var lst = _actualChildren.ToList();
        lst.Sort(asc);
        return lst;
    }
}
