namespace File.Explorer;

using System.Collections.ObjectModel;
using Utils;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Model;
using File.Base;
using File.Explorer.Properties;
using ReactiveUI;

/// <summary>
/// Represents the root item of a folder in the file explorer.
/// Manages the loading, navigation, and filtering of folder contents.
/// </summary>
public class FolderRootItem : ReactiveObject
{
    public EventHandler? ChildrenLoaded { get; set; }
    public EventHandler? ChildrenBeginLoad { get; set; }

    public FileExplorerSetting FileExplorerSetting { get; }
    
    /// <summary>
    /// Each load cancels the previous source and creates a new one. A running load holds its own
    /// token, so it stops once superseded.
    /// </summary>
    private CancellationTokenSource _cancelToken = new CancellationTokenSource();

    public string? _fullPath;

    /// <summary>
    /// Gets or sets the full path of the root folder.
    /// Changing the path refreshes the folder contents.
    /// </summary>
    public string? FullPath
    {
        get => _fullPath;
        set
        {
            if (value == _fullPath)
                return;
            
            // The field is set before Refresh because LoadChildren reads FullPath.
            _fullPath = value;
            Refresh(true);
        }
    }
    
    /// <summary>
    /// Refreshes the folder contents by resetting the loaded state and triggering a reload.
    /// </summary>
    /// <param name="force">If true, forces a complete refresh even if the folder is already loaded.</param>
    public void Refresh(bool force = false)
    {
        // Clearing the flag is what makes LoadChildren reload instead of returning early.
        IsChildrenLoaded = false;
        this.RaisePropertyChanged(nameof(FullPath));
        this.RaisePropertyChanged(nameof(Title));
        LoadChildren();
    }

    /// <summary>
    /// Gets the title of the folder (the folder name without the full path).
    /// </summary>
    public string Title
    {
        get
        {
            // "/data/docs" gives "docs". A drive root such as "C:\" has no file name, so the full
            // path is shown. Null or empty falls back to HomeName.
            var title = Path.GetFileName(FullPath);
            if (!string.IsNullOrEmpty(title))
            {
                return title;
            }

            if (!string.IsNullOrEmpty(FullPath))
            {
                return FullPath;
            }
            
            return Resource.HomeName;
        }
    }

    private FileFolderFilter? _fileFolderFilter;

    /// <summary>
    /// Gets or sets the filter applied to folder contents.
    /// Changing the filter automatically refreshes the folder view.
    /// </summary>
    public FileFolderFilter? FileFolderFilter
    {
        get => _fileFolderFilter;
        set
        {
            // Reference comparison: assigning the same filter object does nothing.
            if (value == _fileFolderFilter)
                return;

            this.RaiseAndSetIfChanged(ref _fileFolderFilter, value);
            Refresh(false);
            
            // Edits to the filter's own properties also reload the list.
            if (_fileFolderFilter != null)
            {
                _fileFolderFilter.PropertyChanged += (s, e) =>
                {
                    Refresh(false);
                };
            }
        }
    }

    private ObservableCollection<FileFolderItem> _children = new();

    /// <summary>
    /// Gets or sets the collection of child items (files and folders) in this root folder.
    /// </summary>
    public ObservableCollection<FileFolderItem> Children
    {
        get => _children;
        set => this.RaiseAndSetIfChanged(ref _children, value);
    }
    
    /// <summary>
    /// Initializes a new instance of the FolderRootItem class with default settings.
    /// </summary>
    public FolderRootItem()
    {
        FileExplorerSetting = new Model.FileExplorerSetting();
       
        FileFolderFilter = FileExplorerSetting.FileFolderFilter;
    }

    public FolderRootItem(FileExplorerSetting fileListViewSetting)
    {
        FileExplorerSetting = fileListViewSetting;
        FileFolderFilter = fileListViewSetting.FileFolderFilter;
        FullPath = fileListViewSetting.FullPath;
    }
    
    /// <summary>
    /// Finds a child item in this root folder that matches the specified highlighted path.
    /// </summary>
    /// <param name="highlightFullPath">The full path to search for.</param>
    /// <returns>The matching child item, or null if not found.</returns>
    public FileFolderItem? GetHighlightItem(string highlightFullPath)
    {
        if (Children == null || Children.Count == 0 || string.IsNullOrWhiteSpace(highlightFullPath) || string.IsNullOrWhiteSpace(FullPath))
            return null;
        
        // Get relative path hierarchy
        var relativeItems = highlightFullPath.Replace(FullPath, "").Split(Path.DirectorySeparatorChar, StringSplitOptions.RemoveEmptyEntries);
        if (relativeItems.Length == 0)
            return null;
        
        foreach (var item in Children)
        {
            if (item.Name == relativeItems[0])
                return item;
        }
        
        return null;
    }
    
    /// <summary>
    /// Cancels any ongoing folder loading operation.
    /// </summary>
    public void CancelLoad()
    {
        // Stops enumeration or UI population in progress. The continuation still marks the load
        // complete and raises ChildrenLoaded.
        _cancelToken?.Cancel();
    }

    /// <summary>
    /// Clears the selection state of all child items.
    /// </summary>
    public void ClearSelectedItems()
    {
        foreach (var item in Children)
        {
            item.IsSelectedByCheckbox = false;
        }
    }

    /// <summary>
    /// Selects all child items.
    /// </summary>
    public void SelectAll()
    {
        foreach (var item in Children)
        {
            item.IsSelectedByCheckbox = true;
        }
    }

    /// <summary>
    /// Gets or sets whether the folder contents have been loaded.
    /// </summary>
    public bool IsChildrenLoaded { get; set; }
    
    /// <summary>
    /// Loads the child items (files and folders) in the current folder.
    /// Handles both real and virtual paths, and applies filtering.
    /// </summary>
    private void LoadChildren()
    {
        try
        {
            // Loaded children are reused until Refresh clears the flag.
            if (IsChildrenLoaded)
                return;

            // An empty path, or a missing one that is not virtual, finishes with no new children.
            // ChildrenLoaded is still raised so listeners stop waiting.
            if (string.IsNullOrWhiteSpace(FullPath)
                || (!Directory.Exists(FullPath) && !FolderUtils.IsVirtualPath(FullPath)))
            {
                IsChildrenLoaded = true;
                ChildrenLoaded?.Invoke(this, EventArgs.Empty);
                return;
            }
            
            // The search virtual path returns without touching Children and raises neither event.
            if (FullPath.Equals(SettingDefine.VirtualPathSearch, StringComparison.OrdinalIgnoreCase))
            {
                IsChildrenLoaded = true;
                return;
            }
            
            IsChildrenLoaded = false;
            
            ChildrenBeginLoad?.Invoke(this, EventArgs.Empty);

            // Captured so the continuation can tell if FullPath changed during the load and drop
            // stale results.
            var currentFullPath = _fullPath;
            _cancelToken.Cancel();
            _cancelToken = new CancellationTokenSource();
            
            Children.Clear();
            
            // Written by the worker task and read on the UI thread in the continuation.
            var actualChildren = new SynchronizedCollection<FileFolderItem>();
            var currentCancelToken = _cancelToken.Token;
            if (string.IsNullOrWhiteSpace(currentFullPath)
                || (!System.IO.File.Exists(currentFullPath)
                && !Directory.Exists(currentFullPath)
                && !FolderUtils.IsVirtualPath(FullPath)))
            {
                IsChildrenLoaded = true;
                ChildrenLoaded?.Invoke(this, EventArgs.Empty);
                return;
            }
           
            Task.Run(() =>
            {
                try
                {
                    // The drive list is filtered only by the name regex, case-insensitively; other
                    // filter settings do not apply to drives.
                    if (currentFullPath.Equals(SettingDefine.VirtualPathMyComputer, StringComparison.OrdinalIgnoreCase))
                    {
                        // Drives
                        var myDrives = DriveInfo.GetDrives().Where(d => OperatingSystem.IsWindows() || d.DriveType != DriveType.Ram);
                        foreach (var systemDrive in myDrives)
                        {
                            var fileFolderItem = FileFolderItem.CreateFromDriveInfo(systemDrive);
                            if (fileFolderItem != null)
                            {
                                if (_fileFolderFilter == null || string.IsNullOrEmpty(_fileFolderFilter.NameRegex)
                                    || Regex.IsMatch(fileFolderItem.Name, _fileFolderFilter.NameRegex, RegexOptions.IgnoreCase))
                                {
                                    actualChildren.Add(fileFolderItem);
                                }
                            }
                        }
                    }
                    else if (!FolderUtils.IsVirtualPath(currentFullPath))
                    {
                        // Subitems
                        foreach (var item in new FileFolderItemEnumerator(currentFullPath, FileFolderFilter))
                        {
                            if (currentCancelToken.IsCancellationRequested)
                                return; // Cancel task
                            
                            // Lets each child compute RelativePath against this folder.
                            item.RootPath = currentFullPath;
                            actualChildren.Add(item);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }
            }).ContinueWith(t =>
            {
                // ContinueWith runs whether the task completed or faulted. Invoke blocks the
                // worker until the UI thread has added the items.
                Avalonia.Threading.Dispatcher.UIThread.Invoke(() =>
                {
                    try
                    {
                        // Results for a path that is no longer current are discarded, but the load
                        // is still reported complete.
                        if (currentFullPath == _fullPath)
                        {
                            foreach (var item in actualChildren)
                            {
                                if (currentCancelToken.IsCancellationRequested)
                                    break;
                                
                                // Size and highlight are applied before adding, so the first
                                // binding already sees the final icon and the highlight split.
                                item.IconSize = FileExplorerSetting.CurrentIconSize;
                                item.HighlightText = FileExplorerSetting.HighlightText;
                                Children.Add(item);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e);
                    }

                    IsChildrenLoaded = true;
                    ChildrenLoaded?.Invoke(this, EventArgs.Empty);
                });
            });
        }
        catch (Exception e)
        {
            // A failure before the worker starts still reports completion so listeners stop
            // waiting.
            IsChildrenLoaded = true;
            ChildrenLoaded?.Invoke(this, EventArgs.Empty);
            Logger.Error(e);
        }
    }
}
