/*
 * Holds the search criteria, search state and result counters that a search view binds to, and
 * raises ReactiveUI change notifications from each setter through RaiseAndSetIfChanged. The search
 * tasks read the criteria when a search runs. FileSearchTaskBase parses FileExtensions, and
 * FileSearchTaskEverything turns the text, path, extension, size and date fields into one query
 * string. IsSearching also drives SearchButtonText, and ClearResults empties the shown result tree
 * and resets the counters. Properties marked JsonIgnore are skipped by System.Text.Json, while the
 * criteria, IsSearching, SearchButtonText and the read-only IsEverythingAvailable are written.
 */
using Utils;

using System.Text.Json.Serialization;

using File.Base;
using File.Explorer;
using File.Model;

using IconPacks.Avalonia.PhosphorIcons;

using ReactiveUI;

using Ursa.Controls;

namespace File.Search;

public class FileSearchModel : ReactiveObject
{
    #region 搜索条件

    /// <summary>
    /// FileSearchManager uses the Everything task only when this is SearchType.Everything and the
    /// interop is available; any other value runs the local task.
    /// </summary>
    private SearchType _searchType = SearchType.FileNameSearch;
    public SearchType SearchType
    {
        get => this._searchType;
        set => this.RaiseAndSetIfChanged(ref this._searchType, value);
    }

    /// <summary>
    /// Starts with the idle label and is switched by the IsSearching setter between the search and
    /// stop labels.
    /// </summary>
    private string _searchButtonText = Search.Properties.Resource.FileSearch_Search;
    public string SearchButtonText
    {
        get => this._searchButtonText;
        set => this.RaiseAndSetIfChanged(ref this._searchButtonText, value);
    }

    /// <summary>
    /// FileSearchManager and FileSearchTaskEverything both return an empty list without searching
    /// while this is null, empty or whitespace.
    /// </summary>
    private string _searchTextInPath = "";
    /// <summary>
    /// 搜索名称
    /// </summary>
    public string SearchTextInPath
    {
        get => this._searchTextInPath;
        set => this.RaiseAndSetIfChanged(ref this._searchTextInPath, value);
    }

    private string _searchTextInContent = "";
    /// <summary>
    /// 搜索关键字
    /// </summary>
    public string SearchTextInContent
    {
        get => this._searchTextInContent;
        set => this.RaiseAndSetIfChanged(ref this._searchTextInContent, value);
    }

    /// <summary>
    /// Set to the process working directory by the constructor. When not empty, the Everything
    /// query puts it in double quotes ahead of the search text.
    /// </summary>
    private string _searchPath = "";
    /// <summary>
    /// 搜索目录
    /// </summary>
    public string SearchPath
    {
        get => this._searchPath;
        set => this.RaiseAndSetIfChanged(ref this._searchPath, value);
    }

    private bool _matchCase;
    /// <summary>
    /// 匹配大小写
    /// </summary>
    public bool MatchCase
    {
        get => this._matchCase;
        set => this.RaiseAndSetIfChanged(ref this._matchCase, value);
    }

    private bool _matchWholeWord;
    /// <summary>
    /// 匹配整个单词
    /// </summary>
    public bool MatchWholeWord
    {
        get => this._matchWholeWord;
        set => this.RaiseAndSetIfChanged(ref this._matchWholeWord, value);
    }

    private bool _useRegex = false;
    /// <summary>
    /// 使用正则表达式
    /// </summary>
    public bool UseRegex
    {
        get => this._useRegex;
        set => this.RaiseAndSetIfChanged(ref this._useRegex, value);
    }

    private bool _searchInSubfolders = true;
    /// <summary>
    /// 搜索子目录
    /// </summary>
    public bool SearchInSubfolders
    {
        get => this._searchInSubfolders;
        set => this.RaiseAndSetIfChanged(ref this._searchInSubfolders, value);
    }

    /// <summary>
    /// A leading ! or ！ marks an entry as excluded. Both ASCII and full-width semicolons separate
    /// entries, so "txt；!log" yields one include and one exclude.
    /// </summary>
    private string _fileExtensions = "";
    /// <summary>
    /// 文件扩展名（多个扩展名用;分隔）
    /// </summary>
    public string FileExtensions
    {
        get => this._fileExtensions;
        set => this.RaiseAndSetIfChanged(ref this._fileExtensions, value);
    }

    /// <summary>
    /// BuildEverythingQuery writes this number into a size:&gt; term exactly as stored; null adds
    /// no size term.
    /// </summary>
    private long? _minFileSize = null;
    /// <summary>
    /// 最小文件大小 
    /// </summary>
    public long? MinFileSize
    {
        get => this._minFileSize;
        set => this.RaiseAndSetIfChanged(ref this._minFileSize, value);
    }

    private FileSizeUnit _minFileSizeUnit = FileSizeUnit.KB;
    /// <summary>
    /// 最小文件大小单位 
    /// </summary>
    public FileSizeUnit MinFileSizeUnit
    {
        get => this._minFileSizeUnit;
        set => this.RaiseAndSetIfChanged(ref this._minFileSizeUnit, value);
    }

    private long? _maxFileSize = null;
    /// <summary>
    /// 最大文件大小
    /// </summary>
    public long? MaxFileSize
    {
        get => this._maxFileSize;
        set => this.RaiseAndSetIfChanged(ref this._maxFileSize, value);
    }

    private FileSizeUnit _maxFileSizeUnit = FileSizeUnit.KB;
    /// <summary>
    /// 最大文件大小单位
    /// </summary>
    public FileSizeUnit MaxFileSizeUnit
    {
        get => this._maxFileSizeUnit;
        set => this.RaiseAndSetIfChanged(ref this._maxFileSizeUnit, value);
    }

    /// <summary>
    /// The Everything query keeps only the yyyy-MM-dd part, so the time of day set here, for
    /// example by SetDateRange, does not narrow the match.
    /// </summary>
    private DateTime? _dateFrom = null;
    /// <summary>
    /// 修改日期开始
    /// </summary>
    public DateTime? DateFrom
    {
        get => this._dateFrom;
        set => this.RaiseAndSetIfChanged(ref this._dateFrom, value);
    }

    private DateTime? _dateTo = null;
    /// <summary>
    /// 修改日期结束
    /// </summary>
    public DateTime? DateTo
    {
        get => this._dateTo;
        set => this.RaiseAndSetIfChanged(ref this._dateTo, value);
    }

    private bool _includeFiles = true;
    /// <summary>
    /// 包含文件
    /// </summary>
    public bool IncludeFiles
    {
        get => this._includeFiles;
        set => this.RaiseAndSetIfChanged(ref this._includeFiles, value);
    }

    private bool _includeFolders = true;
    /// <summary>
    /// 包含文件夹
    /// </summary>
    public bool IncludeFolders
    {
        get => this._includeFolders;
        set => this.RaiseAndSetIfChanged(ref this._includeFolders, value);
    }

    private bool _includeHiddenFiles;
    /// <summary>
    /// 包含隐藏文件
    /// </summary>
    public bool IncludeHiddenFiles
    {
        get => this._includeHiddenFiles;
        set => this.RaiseAndSetIfChanged(ref this._includeHiddenFiles, value);
    }

    private bool _includeSystemFiles;
    /// <summary>
    /// 包含系统文件
    /// </summary>
    public bool IncludeSystemFiles
    {
        get => this._includeSystemFiles;
        set => this.RaiseAndSetIfChanged(ref this._includeSystemFiles, value);
    }

    #endregion

    #region 搜索结果
    private bool _isSearching;
    /// <summary>
    /// 是否正在搜索
    /// </summary>
    public bool IsSearching
    {
        get => this._isSearching;
        // The change notification is raised first, then the button text is switched, so
        // SearchButtonText always follows the latest value, including when the value is set again
        // unchanged.
        set
        {
            this.RaiseAndSetIfChanged(ref this._isSearching, value);
            // 更新按钮文本
            if (this._isSearching)
            {
                this.SearchButtonText = Search.Properties.Resource.FileSearch_Stop;
            }
            else
            {
                this.SearchButtonText = Search.Properties.Resource.FileSearch_Search;
            }
        }
    }

    private int _totalResults;
    /// <summary>
    /// 总结果数
    /// </summary>
    [JsonIgnore]
    public int TotalResults
    {
        get => this._totalResults;
        set => this.RaiseAndSetIfChanged(ref this._totalResults, value);
    }

    private bool _hasResults;
    /// <summary>
    /// 是否有搜索结果
    /// </summary>
    [JsonIgnore]
    public bool HasResults
    {
        get => this._hasResults;
        set => this.RaiseAndSetIfChanged(ref this._hasResults, value);
    }

    private FileItemsViewerModel? _fileItemsViewerModel;
    /// <summary>
    /// 文件搜索项视图模型
    /// </summary>
    [JsonIgnore]
    public FileItemsViewerModel? FileItemsViewerModel
    {
        get => this._fileItemsViewerModel;
        set => this.RaiseAndSetIfChanged(ref this._fileItemsViewerModel, value);
    }

    #endregion

    #region 搜索状态

    /// <summary>
    /// Read from static interop state on every get and never raises a change notification, so a
    /// bound view sees a new value only when it reads the property again.
    /// </summary>
    public bool IsEverythingAvailable
    {
        get => EverythingInterop.IsAvailable;
    }

    #endregion
    /// <summary>
    /// LoadWrightDll runs here, before anything reads IsEverythingAvailable or any search is built
    /// from this model.
    /// </summary>
    public FileSearchModel()
    {
        EverythingInterop.LoadWrightDll();
        this.SearchPath = Environment.CurrentDirectory;
    }

    /// <summary>
    /// When FileItemsViewerModel is null nothing is cleared from a view, but HasResults and
    /// TotalResults are still reset.
    /// </summary>
    public void ClearResults()
    {
        FileItemsViewerModel?.FileListViewModel.FolderRootItem.Children.Clear();

        this.HasResults = false;
        this.TotalResults = 0;
    }

    /// <summary>
    /// Maps a preset key to a window that ends at the current local time. For example, "1w" sets
    /// DateFrom to seven days before now and DateTo to now. AddMonths and AddYears clamp to the
    /// last valid day of the target month. A null argument, an empty string, or a key not in the
    /// switch leaves both dates unchanged.
    /// </summary>
    public void SetDateRange(object range)
    {
        if(string.IsNullOrEmpty(range?.ToString()))
        {
            return;
        }

        var now = DateTime.Now;
        switch (range?.ToString())
        {
            case "1h":
                this.DateFrom = now.AddHours(-1);
                this.DateTo = now;
                break;
            case "1d":
                this.DateFrom = now.AddDays(-1);
                this.DateTo = now;
                break;
            case "1w":
                this.DateFrom = now.AddDays(-7);
                this.DateTo = now;
                break;
            case "1m":
                this.DateFrom = now.AddMonths(-1);
                this.DateTo = now;
                break;
            case "1y":
                this.DateFrom = now.AddYears(-1);
                this.DateTo = now;
                break;
        }
    }
}
