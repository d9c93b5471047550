/*
 * Hosts explorer, search and copy-task tabs split across a pinned and an unpinned tab strip,
 * keeping each tab's content control as a child of explorerControl while FileExplorerTabModel
 * holds the tab list and selection. Tabs are created from saved settings, typed paths, dropped
 * files or search requests; each path adds the control, registers a TabInfo with the model and
 * posts the selection to the UI dispatcher. Selection flows both ways: strip events call
 * Model.SelectTab, and a model SelectedTabItem change is pushed back to the strip matching the
 * tab's pinned flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Avalonia.VisualTree;
using File.Base;
using File.Copy;
using File.Explorer;
using File.Model;
using File.Search;
using File.UI.Properties;
using Tabalonia;
using Tabalonia.Controls;
using Tabalonia.Controls.Extensions;
using Ursa.Controls;
using MenuItem = Avalonia.Controls.MenuItem;
using MessageBox = Ursa.Controls.MessageBox;

namespace File.UI;

public partial class FileExplorerTab : UserControl
{
    /// <summary>
    /// The constructor gives the model a back-reference to this control through
    /// Model.FileExplorerTab.
    /// </summary>
    public FileExplorerTabModel Model { get; set; } = new();

    /// <summary>
    /// Null until the first Loaded event; both managers are disposed on Unloaded and rebuilt on the
    /// next Loaded.
    /// </summary>
    protected DragDropManager? DragDropManagerPinned { get; set; }
    protected DragDropManager? DragDropManagerUnpinned { get; set; }

    public FileExplorerTab()
    {
        // Mirrors the model's selection into the pinned or unpinned strip; see
        // Model_PropertyChanged.
        Model.PropertyChanged += Model_PropertyChanged;
        Model.FileExplorerTab = this;
        InitializeComponent();
        Unloaded += (s, e) =>
        {
            DragDropManagerPinned?.Dispose();
            DragDropManagerUnpinned?.Dispose();
        };
        Loaded += FileExplorerTab_Loaded;
    }

    /// <summary>
    /// Загрузка настроек вкладок проводника
    /// </summary>
    public void LoadSettings()
    {
        // Either list may be null. Pinned tabs are created before unpinned ones, and each created
        // tab posts its own selection, so the last selection posted belongs to the last valid
        // unpinned setting, or to the last valid pinned one if none is unpinned.
        if (Model.PinnedFileExplorerSettings != null)
        {
            foreach (FileExplorerSetting fileExplorerSetting in Model.PinnedFileExplorerSettings)
            {
                CreateNewTabFromSetting(fileExplorerSetting, true);
            }
        }

        if (Model.UnPinnedFileExplorerSettings != null)
            foreach (var fileExplorerSetting in Model.UnPinnedFileExplorerSettings)
            {
                CreateNewTabFromSetting(fileExplorerSetting);
            }
    }

    private void FileExplorerTab_Loaded(object? sender, RoutedEventArgs e)
    {
        DragDropManagerPinned = CreateDragDropManager(pinnedTabControl);
        DragDropManagerUnpinned = CreateDragDropManager(unpinnedTabControl);
    }

    /// <summary>
    /// Внутренния функция для запуска Drag and Drop через проводник
    /// </summary>
    /// <param name="tabsControls">Вкладки</param>
    private DragDropManager CreateDragDropManager(TabsControl tabsControls)
    {
        // The strip only accepts drops. GetFileItems returns nothing and CanDrag is always false,
        // so no drag starts from here.
        DragDropManager dragDropManager = new DragDropManager();
        dragDropManager.AttachDrapDrop(tabsControls, true);
        dragDropManager.GetFileItems = (s) => [];
        dragDropManager.CanDrag = (s, e) => false;
        // Drops whose source control has a DragableItem data context return true. Any other drop
        // is opened here by OnDrop and returns false.
        dragDropManager.BeforeDrop = (s, e) =>
        {
            if ((e.Source as Control)?.DataContext is DragableItem)
            {
                return true;
            }

            OnDrop(s, e);
            return false;
        };
        return dragDropManager;
    }

    private void Model_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only SelectedTabItem changes are handled. A null selection counts as unpinned through
        // the ?? false.
        if (e.PropertyName == nameof(Model.SelectedTabItem))
        {
            if (Model.SelectedTabItem?.IsPinned ?? false)
                pinnedTabControl.SelectedItem = Model.SelectedTabItem;
            else
                unpinnedTabControl.SelectedItem = Model.SelectedTabItem;
        }
    }

    public TabInfo NewItemFactory()
    {
        // A null path opens the My Computer virtual location through CreateNewExplorer.
        return CreateNewExplorer(null)!;
    }

    public TabInfo? CreateCopyTasksTab()
    {
        // At most one copy-task tab is created; a later request just reselects the existing one.
        if (Model.CopyTaskTab != null)
        {
            Dispatcher.UIThread.InvokeAsync(() => { Model.SelectTab(Model.CopyTaskTab); });

            return Model.CopyTaskTab;
        }

        Model.CopyTaskTab = new TabInfo();
        if (new CopyViewFull() is { } copyView)
        {
            explorerControl.Children.Add(copyView);
            Model.CopyTaskTab.TabControl = copyView;
            Model.CopyTaskTab.Header = Resource.CopyView;
            Model.AddTab(Model.CopyTaskTab);
            Dispatcher.UIThread.InvokeAsync(() => { Model.SelectTab(Model.CopyTaskTab); });
            return Model.CopyTaskTab;
        }

        return null;
    }

    public TabInfo? CreateSearchTab(string? fullPath, string? searchText)
    {
        // If the current tab is a search tab, it is reused: the search text is replaced and
        // restarted. The search path changes only when fullPath is non-empty, so a null path keeps
        // the previous one.
        if (Model.SelectedTabItem?.FullPath?.Equals(SettingDefine.VirtualPathSearch) ?? false)
        {
            // Логика для поиска
            if (Model.SelectedTabItem.TabControl is not FileSearch searchControl)
                return null;
            if (searchControl.Model != null)
            {
                searchControl.Model.SearchTextInPath = searchText ?? "";
                if (!string.IsNullOrEmpty(fullPath))
                    searchControl.Model.SearchPath = fullPath;
            }

            searchControl.BeginSearch();
            return Model.SelectedTabItem;
        }

        // Otherwise an empty path falls back to the current tab's path, and the result must be an
        // existing directory or no tab is made.
        if (string.IsNullOrWhiteSpace(fullPath) && Model.SelectedTabItem != null)
            fullPath = Model.SelectedTabItem.FullPath;

        if (string.IsNullOrWhiteSpace(fullPath) || !Directory.Exists(fullPath))
            return null;

        var newTab = new TabInfo();
        var fileSearch = new FileSearch();
        if (fileSearch != null)
        {
            
            if (fileSearch.Model != null)
            {
                fileSearch.Model.SearchTextInPath = searchText ?? "";
                fileSearch.Model.SearchPath = fullPath;
            }

            explorerControl.Children.Add(fileSearch);
            fileSearch.BeginSearch();
            newTab.TabControl = fileSearch;
            newTab.Header = Resource.Search;
            // This marker path is what the check at the top of this method uses to recognise a
            // search tab.
            newTab.FullPath = SettingDefine.VirtualPathSearch;
            Model.AddTab(newTab);
            Dispatcher.UIThread.InvokeAsync(() => { Model.SelectTab(newTab); });
            return newTab;
        }


        return null;
    }

    public TabInfo? CreateNewTabFromSetting(FileExplorerSetting fileExplorerSetting, bool isPinned = false)
    {
        // Rejects a null setting, a blank path, or a path that is neither an existing directory
        // nor a virtual path.
        if (fileExplorerSetting == null || string.IsNullOrWhiteSpace(fileExplorerSetting.FullPath) ||
            (!Directory.Exists(fileExplorerSetting.FullPath) && !fileExplorerSetting.FullPath.IsVirtualPath()))
            return null;
        // Wires the setting's callbacks so the explorer can open further tabs, ask which paths are
        // open and read the current tab's path through this control and its model.
        fileExplorerSetting.CreateNewExplorer = _CreateNewExplorer;
        fileExplorerSetting.GetOpendPath = (includeCurrentTab, includeCurrentTabPinned) => Model.GetOpendPath(includeCurrentTab,includeCurrentTabPinned);
        fileExplorerSetting.GetCurrentTabPath = () => Model.SelectedTabItem?.FullPath;
        
        var newTab = new TabInfo();
        var fileExplorer = new FileExplorer(fileExplorerSetting);
        if (fileExplorer != null)
        {
            explorerControl.Children.Add(fileExplorer);
            newTab.FileExplorer = fileExplorer;
            // isPinned decides which strip the new tab joins.
            Model.AddTab(newTab, isPinned);
            Dispatcher.UIThread.InvokeAsync(() => { Model.SelectTab(newTab); });
            return newTab;
        }


        return null;
    }

    public bool IsPathOpened(string fullPath)
    {
        return Model.GetTabInfoByPath(fullPath) != null;
    }

    private void _CreateNewExplorer(string? fullPath, string? highlightFullPath = null, bool forceCreate = true)
    {
        CreateNewExplorer(fullPath, highlightFullPath, forceCreate);
    }

    public void CreateDefaultExplorer()
    {
        if (Model.Tabs.Count == 0)
            CreateNewExplorer(null);
    }

    public TabInfo? CreateNewExplorer(string? fullPath, string? highlightFullPath = null, bool forceCreate = true)
    {
        try
        {
            // A non-empty path must exist. An empty path is allowed and becomes My Computer. The
            // error box is not awaited, so null returns at once.
            if (!string.IsNullOrWhiteSpace(fullPath) && !Directory.Exists(fullPath))
            {
                MessageBox.ShowAsync(Resource.FolderNotExist, Resource.Error, icon: MessageBoxIcon.Error);
                return null;
            }

            // With forceCreate false, an already-open tab for the path is selected at once and
            // returned instead of opening a duplicate.
            if (!forceCreate)
            {
                var tabInfo = Model.GetTabInfoByPath(fullPath);
                if (tabInfo != null)
                {
                    Model.SelectTab(tabInfo);
                    return tabInfo;
                }
            }

            // An empty path means My Computer, which the setting reads back on Windows only.
            var fileExplorerSetting = new FileExplorerSetting()
            {
                FullPath = string.IsNullOrWhiteSpace(fullPath) ? SettingDefine.VirtualPathMyComputer : fullPath,
                HighlightFullPath = highlightFullPath,
            };
            return CreateNewTabFromSetting(fileExplorerSetting);
        }
        catch (Exception e)
        {
            // Any exception during creation is shown to the user and the method returns null.
            MessageBox.ShowAsync(e.Message, Resource.Error, icon: MessageBoxIcon.Error);
        }

        return null;
    }

    public void RemoveFileExplorerControl(FileExplorer fileExplorer)
    {
        // Only detaches the control from the host panel; the model's tab list is not touched here.
        explorerControl.Children.Remove(fileExplorer);
    }

    private FileExplorer? GetCurrentTextBox()
    {
        if (Model.SelectedTabItem == null)
            return null;
        return Model.SelectedTabItem?.FileExplorer;
    }


    private void EditorTabControl_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Keeps a single selection across both strips: selecting in one clears the other.
        if (unpinnedTabControl != null && pinnedTabControl != null && e.AddedItems.Count > 0)
        {
            if (sender == pinnedTabControl)
                unpinnedTabControl.RemoveAllSelection();
            else
                pinnedTabControl.RemoveAllSelection();
        }

        // Only the first added item is forwarded; a non-TabInfo item is passed as null.
        if (e.AddedItems.Count > 0) 
            Model.SelectTab(e.AddedItems[0] as TabInfo);
    }

    private void TabItem_PointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        // Only a middle-button release closes a tab.
        if (e.GetCurrentPoint(sender as Visual).Properties.PointerUpdateKind !=
            PointerUpdateKind.MiddleButtonReleased) return;
        if (e.Source is Control control)
        {
            Control? parentControl = control;
            // The click can land on a nested element, so the visual tree is walked up to the
            // enclosing DragTabItem.
            while (parentControl != null && parentControl is not DragTabItem)
            {
                parentControl = parentControl.GetVisualParent<Control>();
            }

            if (parentControl != null)
            {
                var dragTabItem = parentControl as DragTabItem;
                if (dragTabItem != null)
                {
                    if (dragTabItem.DataContext is TabInfo tabInfo)
                    {
                        Model.CloseTab(tabInfo);
                    }
                }
            }
        }
    }

    private void OnDrop(object? sender, DragEventArgs e)
    {
        // Non-file drops are ignored.
        if (!e.DataTransfer.Contains(DataFormat.File))
            return;

           IStorageItem[]? files = e.DataTransfer.TryGetFiles();

        if (files == null || files.Length == 0)
            return;

        // At most ten items are opened, each in its own tab; dropping 15 files opens 10 tabs.
        for (int i = 0; i < Math.Min(10,files.Length); i++)
        {
            var localpath = files[i].TryGetLocalPath();
            if (!string.IsNullOrEmpty(localpath))
            {
                string? pathSelect = null;
                // For a dropped file, its folder is opened with the file highlighted, e.g.
                // C:\a\b.txt opens C:\a with b.txt highlighted.
                if (!localpath.IsFolder())
                {
                    pathSelect = localpath;
                    localpath = System.IO.Path.GetDirectoryName(localpath);
                }
                // forceCreate stays at its default true, so a folder that is already open gets
                // another tab.
                CreateNewExplorer(localpath,pathSelect);
            }
        }
    }
}
