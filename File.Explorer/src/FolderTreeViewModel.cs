/*
 * Holds the folder tree, its selection, display options and the pin, favorite and file-box view
 * models. It keeps the selected node in step with FileExplorerSetting.FullPath in both directions.
 * Setting SelectedTreeFolderItem writes its path into the setting and publishes the item to
 * FileHotkey as a tree selection. A FullPath change, or construction, calls SynsActiveFile, which
 * searches the tree on a background task, loading and expanding nodes on the way, and selects the
 * match on the UI thread. Each new search cancels the previous one, and a path equal to the
 * current selection is not searched at all.
 */
using Avalonia.Media;
using File.Base;
using File.Model;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;
using Utils;

namespace File.Explorer;

public class FolderTreeViewModel : ReactiveObject
{
    /// <summary>
    /// The collapse methods treat the root's children as a level whose own children are the nodes
    /// to collapse, so the root's direct children are never collapsed.
    /// </summary>
    public RootTreeFolderItem TreeFolderRoot { get; set; } = new();
    [JsonIgnore]
    public FileExplorerSetting FileExplorerSetting { get; }
    public FolderPinViewModel FolderPinViewModel { get; set; }
    public FavoriteViewModel FavoriteViewModel { get; set; }
    public FileBoxViewModel FileBoxViewModel { get; set; }
    /// <summary>
    /// FindAndExpandToFile clears this field directly before assigning the property, so the change
    /// is raised even when the same node is found again.
    /// </summary>
    private TreeFolderItem? _selectedTreeFolderItem;
    /// <summary>
    /// Token source of the latest search; each SynsActiveFile call that starts a search cancels it
    /// and replaces it.
    /// </summary>
    private CancellationTokenSource? _syncCts;


    [JsonIgnore]
    public TreeFolderItem? SelectedTreeFolderItem
    {
        get => _selectedTreeFolderItem;
        // The old item is deselected before the field changes, then the path goes to the setting,
        // which can re-enter SynsActiveFile through FileExplorerSetting_PropertyChanged. Only a
        // non-null item is pushed to FileHotkey, so clearing the selection leaves FileHotkey's
        // last selection in place.
        set
        {
            if (_selectedTreeFolderItem != null)
            {
                _selectedTreeFolderItem.IsSelected = false;
            }
            this.RaiseAndSetIfChanged(ref _selectedTreeFolderItem, value);
            FileExplorerSetting.FullPath = SelectedTreeFolderItem?.FullPath!;
            if (_selectedTreeFolderItem != null)
            {
                _selectedTreeFolderItem.IsSelected = true;
                FileHotkey.Instance.SelectedFileFolderItems = new List<FileFolderItem>() { _selectedTreeFolderItem };
                FileHotkey.Instance.ShellMenuType = ShellMenuType.MenuForTree;
                FileHotkey.Instance.FileExplorerSetting = FileExplorerSetting;
            }
        }
    }
    private int _iconSize = 20;
    public int IconSize
    {
        get => _iconSize;
        set => this.RaiseAndSetIfChanged(ref _iconSize, value);
    }
    private int _fontSize = 14;
    public int FontSize
    {
        get => _fontSize;
        set => this.RaiseAndSetIfChanged(ref _fontSize, value);
    }

    /// <summary>
    /// Null when nothing is selected. Used as the already-there check in SynsActiveFile and as the
    /// ancestor test in IsCurrentParent.
    /// </summary>
    [JsonIgnore]
    public string? CurrentPath
    {
        get { return SelectedTreeFolderItem?.FullPath; }
    }
    private bool _isFileBoxVisible = false;

    public bool IsFileBoxVisible
    {
        get => _isFileBoxVisible;
        set => this.RaiseAndSetIfChanged(ref _isFileBoxVisible, value);
    }
    private FolderTreeViewType _folderTreeViewType = FolderTreeViewType.FolderTreeView;

    public FolderTreeViewType FolderTreeViewType 
    {
        get => _folderTreeViewType;
        set
        {
            if (_folderTreeViewType == value)
            {
                return;
            }
            this.RaiseAndSetIfChanged(ref _folderTreeViewType, value);
        }
    }

    private bool isParentFolderEnable = true;
    public bool IsParentFolderEnable
    {
        get => isParentFolderEnable;
        set
        {
            if (value == isParentFolderEnable)
            {
                return;
            }
            this.RaiseAndSetIfChanged(ref isParentFolderEnable, value);
        }
    }
    private bool _isParentFolderVisible = true;

    public bool IsParentFolderVisible
    {
        get => _isParentFolderVisible;
        set => this.RaiseAndSetIfChanged(ref _isParentFolderVisible, value);
    }
    /// <summary>
    /// The PropertyChanged handler is attached after the initial SynsActiveFile call, so
    /// construction starts exactly one search.
    /// </summary>
    public FolderTreeViewModel(FileExplorerSetting fileExplorerSetting)
    {
        FileExplorerSetting = fileExplorerSetting;
        FolderPinViewModel = new FolderPinViewModel(fileExplorerSetting);
        FavoriteViewModel = new FavoriteViewModel(fileExplorerSetting);
        FileBoxViewModel = new FileBoxViewModel(fileExplorerSetting);
        SynsActiveFile(fileExplorerSetting.FullPath);
        fileExplorerSetting.PropertyChanged += FileExplorerSetting_PropertyChanged;
    }

    private void FileExplorerSetting_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(File.Model.FileExplorerSetting.FullPath))
        {
            SynsActiveFile(FileExplorerSetting.FullPath);
        }
    }

    /// <summary>
    /// Collapses every node under each root child, except those whose path is the current selection
    /// or one of its ancestors.
    /// </summary>
    public void CollapseOther()
    {
        foreach (var type in TreeFolderRoot.Children)
        {
            foreach (var item in type.Children)
            {
                CollapseItem(item, true);
            }
        }
    }

    public void CollapseAll()
    {
        foreach (var type in TreeFolderRoot.Children)
        {
            foreach (var item in type.Children)
            {
                CollapseItem(item);
            }
        }
    }

    private void CollapseItem(TreeFolderItem item, bool skipCurrent = false)
    {
        if (!skipCurrent || !IsCurrentParent(item))
        {
            item.IsExpanded = false;
        }
        foreach (var child in item.Children)
        {
            CollapseItem(child, skipCurrent);
        }
    }

    /// <summary>
    /// A case-sensitive prefix test with a trailing separator added on both sides, so a folder is
    /// not mistaken for a sibling with a longer name. For example, current /home/a/b becomes
    /// /home/a/b/ and item /home/a becomes /home/a/, which matches, while item /home/ab/ does not.
    /// The item itself counts as a parent.
    /// </summary>
    private bool IsCurrentParent(TreeFolderItem item)
    {
        if (string.IsNullOrEmpty(CurrentPath))
        {
            return false;
        }
        string currentPath = CurrentPath;
        if (!currentPath.EndsWith(System.IO.Path.DirectorySeparatorChar))
        {
            currentPath += System.IO.Path.DirectorySeparatorChar;
        }
        string itemPath = item.FullPath;
        if (!itemPath.EndsWith(System.IO.Path.DirectorySeparatorChar))
        {
            itemPath += System.IO.Path.DirectorySeparatorChar;
        }
        return currentPath.StartsWith(itemPath);
    }

    public void AddDrive()
    {

    }

    /// <summary>
    /// The path is saved before clearing the selection, because clearing also empties CurrentPath.
    /// The empty CurrentPath then keeps SynsActiveFile's equal-path check from skipping the search
    /// after the root reloads.
    /// </summary>
    public void Refresh()
    {
        string currentPath = CurrentPath;
        SelectedTreeFolderItem = null;
        TreeFolderRoot.Refresh();
        if (!string.IsNullOrEmpty(currentPath))
        {
            SynsActiveFile(currentPath);
        }
    }

    /// <summary>
    /// A blank path returns without changing anything. IsParentFolderEnable is updated even when
    /// the path equals the current selection.
    /// </summary>
    public void SynsActiveFile(string fullFileName)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(fullFileName))
            {
                return;
            }
            if (FolderUtils.IsVirtualPath(fullFileName))
            {
                IsParentFolderEnable = false;
            }
            else
            {
                IsParentFolderEnable = true;
            }
            // A path equal to the current selection, ignoring case, needs no search. This also
            // ends the round trip started when the setter writes FullPath.
            if (!string.IsNullOrEmpty(CurrentPath) 
                && fullFileName.Equals(CurrentPath, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            // The closure captures the local cts rather than the field, so this search keeps its
            // own token after a newer call replaces _syncCts.
            _syncCts?.Cancel();
            CancellationTokenSource cts = new CancellationTokenSource();
            _syncCts = cts;
            // The search runs off the UI thread. Cancellation is swallowed, other exceptions are
            // logged, and the outer try covers only the code that starts the task.
            Task.Run(async () =>
            {
                try
                {
                    // This source is cancelled when a newer search starts, so only the latest
                    // search selects.
                    if (!TreeFolderRoot.IsChildrenLoaded)
                    {
                        await TreeFolderRoot.LoadChildrenAsync(cts.Token);
                    }

                    // Start search from the children of the root
                    foreach (var child in TreeFolderRoot.Children)
                    {
                        if (await FindAndExpandToFile(child, fullFileName, cts.Token))
                        {
                            break; // Stop searching once the file is found and expanded
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            });
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
    }

    /// <summary>
    /// Depth-first search. A node whose path matches per FolderUtils.IsPathSame is selected and
    /// ends the search. A node whose path is not a case-insensitive prefix of the target is pruned,
    /// unless it lies under the virtual path header. Nodes with a blank path are always descended.
    /// For target /home/a/b, the nodes /home and /home/a are loaded and expanded, while a sibling
    /// like /opt is skipped without loading.
    /// </summary>
    private async Task<bool> FindAndExpandToFile(TreeFolderItem item, string targetFilePath, CancellationToken token)
    {
        if (!string.IsNullOrWhiteSpace(item.FullPath))
        {
            if (FolderUtils.IsPathSame(item.FullPath, targetFilePath))
            {
                // The cancellation check on the UI thread drops a match from a search that a newer
                // one has replaced. True is returned at once, without waiting for the UI update.
                Dispatcher.UIThread.InvokeAsync(() =>
                {
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }
                    if (_selectedTreeFolderItem != null)
                    {
                        _selectedTreeFolderItem.IsSelected = false;
                    }
                    _selectedTreeFolderItem = null;
                    SelectedTreeFolderItem = item;
                });
                return true;
            }

            if (!targetFilePath.StartsWith(item.FullPath, StringComparison.OrdinalIgnoreCase)
                && !item.FullPath.StartsWith(SettingDefine.VirtualPathHeader, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
        }
        if (!item.IsChildrenLoaded)
        {
            await item.LoadChildrenAsync(token);
        }
        // Nodes are expanded before their children are searched, so a branch entered through the
        // prefix test stays expanded even if the target is not found in it.
        item.IsExpanded = true;

        foreach (var child in item.Children)
        {
            if (await FindAndExpandToFile(child, targetFilePath, token))
            {
                return true; // Found in this subtree
            }
        }

        return false; // Not found in this branch
    }
}
