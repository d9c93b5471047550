/*
 * Holds the state behind one file list: selection counts, search highlighting, the select filter,
 * the view type and the column sets. It is built around a shared FileExplorerSetting. The
 * constructor subscribes to that setting, to its select filter and to a new FolderRootItem. Path
 * changes then flow between the setting and the root item, highlight changes reach each child
 * item, and filter edits are forwarded through SelectFilterChanged. GetColumnHeaderInfos chooses
 * between two column lists built once in the constructor.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text.Json.Serialization;
using Avalonia.Layout;
using File.Explorer.Properties;
using File.Model;
using ReactiveUI;

namespace File.Explorer;

public class FileListViewModel : ReactiveObject
{
    private long _selectedByteCount;
    private int _selectedItemCount;
    private int _selectedItemIndex = -1;
    private int _totalItemCount;
    private FileFolderItem? _searchTextFirstItem;
    private SelectFilter _selectFilter = new SelectFilter();
    private bool _showSelectCheckBox;
    private FileListViewType _fileListViewType;

    [JsonIgnore] public FileExplorerSetting FileExplorerSetting { get; }

    [JsonIgnore]
    public EventHandler? SelectFilterChanged { get; set; }

    /// <summary>
    /// These lists are private and reached only through GetColumnHeaderInfos, which returns the
    /// same instances on every call.
    /// </summary>
    private ObservableCollection<ColumnHeaderInfo> ColumnHeaderInfos { get; set; } = new();
    /// <summary>
    /// Holds the same columns as ColumnHeaderInfos plus a parent-path column bound to RelativePath
    /// in second place.
    /// </summary>
    private ObservableCollection<ColumnHeaderInfo> RelativeColumnHeaderInfos { get; set; } = new();

    public FolderRootItem FolderRootItem { get; }

    /// <summary>
    /// The selection and count figures below are runtime-only and are left out of JSON
    /// serialization.
    /// </summary>
    [JsonIgnore]
    public long SelectedByteCount
    {
        get => _selectedByteCount;
        set => this.RaiseAndSetIfChanged(ref _selectedByteCount, value);
    }

    [JsonIgnore]
    public int SelectedItemCount
    {
        get => _selectedItemCount;
        set => this.RaiseAndSetIfChanged(ref _selectedItemCount, value);
    }

    [JsonIgnore]
    public int SelectedItemIndex
    {
        get => _selectedItemIndex;
        set => this.RaiseAndSetIfChanged(ref _selectedItemIndex, value);
    }

    [JsonIgnore]
    public int TotalItemCount
    {
        get => _totalItemCount;
        set => this.RaiseAndSetIfChanged(ref _totalItemCount, value);
    }

    /// <summary>
    /// 搜索文本匹配的第一个项
    /// </summary>
    public FileFolderItem? SearchTextFirstItem
    {
        get => _searchTextFirstItem;
        set => this.RaiseAndSetIfChanged(ref _searchTextFirstItem, value);
    }


    public SelectFilter SelectFilter
    {
        get => _selectFilter;
        set
        {
            // Assigning the same instance returns early, so no handler is detached and
            // SelectFilterChanged is not raised.
            if (_selectFilter == value)
                return;

            // The handler moves from the old filter to the new one, so edits to a replaced filter
            // stop raising SelectFilterChanged.
            _selectFilter.PropertyChanged -= SelectFilter_PropertyChanged;
            this.RaiseAndSetIfChanged(ref _selectFilter, value);
            _selectFilter.PropertyChanged += SelectFilter_PropertyChanged;
            SelectFilterChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public bool ShowSelectCheckBox
    {
        get => _showSelectCheckBox;
        set => this.RaiseAndSetIfChanged(ref _showSelectCheckBox, value);
    }

    [JsonIgnore]
    public FileListViewType FileListViewType
    {
        get => _fileListViewType;
        set => this.RaiseAndSetIfChanged(ref _fileListViewType, value);
    }


    public FileListViewModel(FileExplorerSetting fileExplorerSetting)
    {
        FileExplorerSetting = fileExplorerSetting;
        FileExplorerSetting.PropertyChanged += FileExplorerSetting_PropertyChanged;

        // This assigns the field directly, bypassing the setter, so SelectFilterChanged is not
        // raised during construction.
        _selectFilter = fileExplorerSetting.SelectFilter;
        SelectFilter.PropertyChanged += SelectFilter_PropertyChanged;

        ShowSelectCheckBox = fileExplorerSetting.SelectFilter.ShowSelectCheckBox;


        // The root item receives the same setting, and FolderRootItem_PropertyChanged copies its
        // FullPath changes back into that setting.
        FolderRootItem = new FolderRootItem(FileExplorerSetting);
        FolderRootItem.PropertyChanged += FolderRootItem_PropertyChanged;

        RelativeColumnHeaderInfos.Add(new ColumnHeaderInfo()
        {
            Text = Resource.Header_Name,
            BindingPath = "DisplayText",
            Width = 120,
            SortByType = SortByType.Name,
        });

        RelativeColumnHeaderInfos.Add(new ColumnHeaderInfo()
        {
            Text = Resource.Header_ParentFullFileName,
            BindingPath = "RelativePath",
            Width = 120,
            SortByType = SortByType.ParentFullFileName,
        });

        RelativeColumnHeaderInfos.Add(new ColumnHeaderInfo()
        {
            Text = Resource.Header_Type,
            BindingPath = "TypeDescription",
            Width = 120,
            SortByType = SortByType.Type,
        });

        RelativeColumnHeaderInfos.Add(new ColumnHeaderInfo()
        {
            Text = Resource.Header_DateModified,
            BindingPath = "DateModifiedString",
            Width = 220,
            SortByType = SortByType.DateModified,
        });

        RelativeColumnHeaderInfos.Add(new ColumnHeaderInfo()
        {
            Text = Resource.Header_Size,
            BindingPath = "FileSizeString",
            Width = 120,
            HorizontalAlignment = HorizontalAlignment.Right,
            SortByType = SortByType.Size,
        });

        ColumnHeaderInfos.Add(new ColumnHeaderInfo()
        {
            Text = Resource.Header_Name,
            BindingPath = "DisplayText",
            Width = 120,
            SortByType = SortByType.Name,
        });
        ColumnHeaderInfos.Add(new ColumnHeaderInfo()
        {
            Text = Resource.Header_Type,
            BindingPath = "TypeDescription",
            Width = 120,
            SortByType = SortByType.Type,
        });

        ColumnHeaderInfos.Add(new ColumnHeaderInfo()
        {
            Text = Resource.Header_DateModified,
            BindingPath = "DateModifiedString",
            Width = 220,
            SortByType = SortByType.DateModified,
        });

        ColumnHeaderInfos.Add(new ColumnHeaderInfo()
        {
            Text = Resource.Header_Size,
            BindingPath = "FileSizeString",
            Width = 120,
            HorizontalAlignment = HorizontalAlignment.Right,
            SortByType = SortByType.Size,
        });
    }

    /// <summary>
    /// This handler copies a new root path into the setting, and
    /// FileExplorerSetting_PropertyChanged does the reverse.
    /// </summary>
    private void FolderRootItem_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(FolderRootItem.FullPath))
        {
            FileExplorerSetting.FullPath = FolderRootItem.FullPath;
        }
    }

    private void FileExplorerSetting_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(FileExplorerSetting.FullPath))
        {
            FolderRootItem.FullPath = FileExplorerSetting.FullPath;
        }
        else if (e.PropertyName == nameof(FileExplorerSetting.HighlightText))
        {
            UpdateHighlightText();
        }
    }

    /// <summary>
    /// Clearing first means a highlight that no item matches leaves SearchTextFirstItem null.
    /// Example: if children A, B and C are updated and only B and C have a non-empty
    /// DisplayTextCenter, B is chosen.
    /// </summary>
    private void UpdateHighlightText()
    {
        SearchTextFirstItem = null;

        for (var ii = 0; ii < FolderRootItem.Children.Count; ii++)
        {
            var fileFolderItem = FolderRootItem.Children[ii];
            fileFolderItem.HighlightText = FileExplorerSetting.HighlightText;

            if (SearchTextFirstItem == null && !string.IsNullOrEmpty(fileFolderItem.DisplayTextCenter))
                SearchTextFirstItem = fileFolderItem;
        }
    }


    /// <summary>
    /// Any property change on the filter raises SelectFilterChanged, not only ShowSelectCheckBox;
    /// that flag is then copied from the setting's filter.
    /// </summary>
    private void SelectFilter_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        SelectFilterChanged?.Invoke(this, EventArgs.Empty);
        if (e.PropertyName == nameof(SelectFilter.ShowSelectCheckBox))
        {
            ShowSelectCheckBox = FileExplorerSetting.SelectFilter.ShowSelectCheckBox;
        }
    }

    public ObservableCollection<ColumnHeaderInfo> GetColumnHeaderInfos()
    {
        // Example: a plain folder view with recursion off gets the four columns, while
        // SearchResultView or recursion on gets five, including the parent path. A null
        // FileFolderFilter counts as not recursive.
        if (FileListViewType == FileListViewType.SearchResultView ||
            (FolderRootItem?.FileFolderFilter?.RecurseSubdirectories ?? false))
        {
            return RelativeColumnHeaderInfos;
        }

        return ColumnHeaderInfos;
    }

    /// <summary>
    /// Applies the setting's current icon size to each item currently in the root's Children.
    /// </summary>
    public void UpdateIconSize()
    {
        foreach (var fileFolderItem in FolderRootItem.Children)
        {
            fileFolderItem.IconSize = FileExplorerSetting.CurrentIconSize;
        }
    }
}
