using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using File.Model;
using System;
using System.Collections.Generic;
using File.Base;
using Avalonia.Controls.Primitives;
using File.Explorer.Properties;
using Avalonia.VisualTree;
using System.ComponentModel;
using Avalonia.Controls.Shapes;

namespace File.Explorer;

public partial class FavoriteView : UserControl
{
    protected DragDropManager? DragDropManager { get; set; }
    public FavoriteViewModel? Model { get; set; }
    private FavoriteItem? favoriteItemDragging;
    public FavoriteView()
    {
        if (Avalonia.Controls.Design.IsDesignMode)
        {
            Avalonia.Controls.Design.SetDataContext(this, new FavoriteViewModel(new FileExplorerSetting
            {
                FullPath = "C:\\",
            }));
        }
        DataContextChanged += FavoriteView_DataContextChanged;
        InitializeComponent();
        Unloaded += (s, e) =>
        {
            DragDropManager?.Dispose();
            DragDropManager = null;
        };
        // The owner window is only reachable once the view is in a window, so it is set here and
        // also in DataContextChanged, whichever comes last.
        AttachedToVisualTree += (s, e) =>
        {
            if (Model != null)
            {
                if (this.GetVisualRoot() is Window w)
                {
                    Model.SetOwnerWindow(w);
                }
            }
        };
    }
    private void FavoriteView_DataContextChanged(object? sender, EventArgs e)
    {
        Model=DataContext as FavoriteViewModel;
        if (Model != null)
        {
            Model.PropertyChanged += Model_PropertyChanged;
            if (this.GetVisualRoot() is Window w)
            {
                Model.SetOwnerWindow(w);
            }
        }
    }

    private void Model_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "SelectedItem")
        {
            ShowFavorite(Model?.SelectedItem?.FullPath);
        }
    }

    private void ShowFavorite(string? fullPath)
    {
        if (string.IsNullOrEmpty(fullPath))return;
        if (Model==null)return;
        if (FileUtils.IsFile(fullPath))
        {
            // A file favourite opens its folder and highlights the file, e.g. "C:\a\b.txt" opens
            // "C:\a" with "C:\a\b.txt" highlighted.
            Model.FileExplorerSetting.FullPath = System.IO.Path.GetDirectoryName(fullPath);
            Model.FileExplorerSetting.HighlightFullPath = fullPath;
            return;
        }
        Model.FileExplorerSetting.FullPath = fullPath;
    }
    private void FavoriteItem_DoubleTapped(object? sender, TappedEventArgs e)
    {
        //双击选择目录
        if (sender is Control { DataContext: FavoriteItem item } && Model!=null)
        {
            Model.FileExplorerSetting.FullPath = item.FullPath;
        }
       
    }

    private void FavoriteTreeView_Loaded(object? sender, RoutedEventArgs e)
    {
        if (sender is not TreeView grid) return;
        // The drag manager is created when none exists; Unloaded disposes and clears it, so the
        // next Loaded creates a new one.
        if (DragDropManager == null)
        {
            DragDropManager = new DragDropManager();
            DragDropManager.AttachDrapDrop(grid,true);
            DragDropManager.GetFileItems = s =>
            {
                var result = new List<string>();
                if (s is not TreeView view)return result;
                if(view.SelectedItem==null)return result;
                var item = (view.SelectedItem) as FavoriteItem;
                if (item != null)
                {
                    result.Add(item.FullPath ?? "C:\\TT");
                }
                return result;
            };
            DragDropManager.CanDrag = (s, e) =>
            {
                // Remember the entry under the pointer when a drag starts, so the drop can tell a
                // move from an outside drop.
                favoriteItemDragging = (e.Source as Control)?.DataContext as FavoriteItem;
                return true;
            };
            // Forgotten when the drag ends, also after a drop in another program, so a later drop
            // from outside adds its files instead of moving that entry.
            DragDropManager.DragEnded = () => favoriteItemDragging = null;
            DragDropManager.BeforeDrop = (s,e) =>
            {
                //拖拽排序
                OnDropEvent(sender, e);
                return false;
            };
        }

    }
    private void OnDropEvent(object? sender,DragEventArgs e)
    {
        bool isDraggingDrop=false;
        if (favoriteItemDragging!=null)
        {
            var source = e.Source as StyledElement;
            // Walk up at most 100 parents from the drop source. Only a drop landing inside this
            // tree counts as moving an entry; anything else is treated as files from outside.
            for (int i = 0; i < 100; i++)
            {
                if (source==null)break;
                if (treeViewFavorite==source)
                {
                    isDraggingDrop=true;
                    break;
                }
                source=source?.Parent;
            }
        }

        //找到对应的文件夹
        var itemDest = (e.Source as Control)?.DataContext as FavoriteItem;
        if (itemDest == null)
        {
            // A drop on empty space goes into the root group.
            itemDest=Model?.FavoriteRootItem;
        }
        if (itemDest==null)return;
        // Clear the drag-over border on the target.
        itemDest.IsDragOver=false;
        if (isDraggingDrop && favoriteItemDragging!=null)
        {
            //从旧的移动
            if (favoriteItemDragging == itemDest || ContainsItem(favoriteItemDragging, itemDest))
            {
               return;
            }
            // Detach from the old parent first so the entry sits in only one Children list.
            Model?.RemoveItemFromParent(favoriteItemDragging);
            itemDest.Children.Add(favoriteItemDragging);
            Model?.SaveSetting();
            itemDest.IsExpanded=true;
            favoriteItemDragging = null;
            return;
        }
        //从外面拖拽进来的项目
        var items = e.DataTransfer.TryGetFiles();
        if (items == null || items.Length == 0) return;
        foreach (var item in items)
        {
            var path = FolderShell.CleanPath(item.Path.LocalPath);
            itemDest.Children.Add(new FavoriteItem(item.Name,path));
            Model?.SaveSetting();
            itemDest.IsExpanded = true;
        }
    }

    private static bool ContainsItem(FavoriteItem parent, FavoriteItem target)
    {
        foreach (var child in parent.Children)
        {
            if (child == target || ContainsItem(child, target)) return true;
        }
        return false;
    }
}
