/*
 * Shows a folder tree bound to a FolderTreeViewModel: each time such a data context arrives, its
 * favorites, pin and file-box sub-models go to the child views, and the tree scrolls to whichever
 * folder becomes selected. On load it registers tree hotkeys and attaches one drag-drop manager,
 * which offers the selected folder's path and starts only over a tree item; unload disposes it.
 * The context menu is rebuilt from the selected folder on every opening, and the go-parent button
 * navigates by writing the setting's FullPath.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Controls.Primitives;
using File.Model;
using File.Explorer.Properties;
using System.ComponentModel;
using System.IO;
using System.Collections.Generic;
using Avalonia.Input;
using Avalonia.VisualTree;
using File.Base;

namespace File.Explorer
{
    public partial class FolderTreeView : UserControl
    {
        private FolderTreeViewModel? Model { get; set; }

        public DragDropManager? DragDropManager { get; set; }

        public FolderTreeView()
        {
            // A sample setting pointing at a drive root gives the designer preview a model to
            // render; at run time this branch is skipped.
            if (Avalonia.Controls.Design.IsDesignMode)
            {
                var model = new File.Model.FileExplorerSetting
                {
                    FullPath = "d:\\"
                };
                Avalonia.Controls.Design.SetDataContext(this, new FolderTreeViewModel(model));
            }

            // Subscribed before InitializeComponent, so a data context applied while the markup
            // loads still reaches the child views.
            DataContextChanged += (s, e) =>
            {
                Model = DataContext as FolderTreeViewModel;
                if (Model is not null)
                {
                    favoriteView.DataContext = Model.FavoriteViewModel;
                    folderPinView.DataContext = Model.FolderPinViewModel;
                    fileBoxView.DataContext = Model.FileBoxViewModel;
                    Model.PropertyChanged += Model_PropertyChanged;
                }
            };

            InitializeComponent();

            Loaded += (s, e) =>
                {
                    FileHotkey.Instance.RegisterTreeViewHotkeys(treeView);
                    HookDragDrop(treeView);
                };

            // Clearing the field after disposal lets the null guard in HookDragDrop attach a fresh
            // manager when the control is loaded again.
            Unloaded += (s, e) =>
            {
                DragDropManager?.Dispose();
                DragDropManager = null;
            };
        }

        protected void HookDragDrop(Control control)
        {
            // Keeps a second Loaded from stacking another manager on the same control.
            if (DragDropManager != null)
            {
                return;
            }

            DragDropManager = new DragDropManager();
            DragDropManager.AttachDrapDrop(control, true);

            // Yields zero or one path: empty when nothing is selected or the selected path is
            // blank, so there is nothing to drag.
            DragDropManager.GetFileItems = (sender) =>
            {
                var list = new List<string>();
                var fullPath = Model?.SelectedTreeFolderItem?.FullPath;
                if (string.IsNullOrWhiteSpace(fullPath) == false)
                {
                    list.Add(fullPath);
                }
                return list;
            };

            DragDropManager.CanDrag += CanDrag;
        }

        bool MouseOnItems(PointerEventArgs e)
        {
            var uid = (e.Source as Control);
            if (uid is null)
            {
                return false;
            }
            // The source is often a text or icon element inside an item, so any element with a
            // TreeViewItem ancestor counts; presses on empty tree space return false.
            if (uid.FindAncestorOfType<TreeViewItem>() is not null)
            {
                return true;
            }
            return false;
        }

        public virtual bool CanDrag(object? sender, PointerEventArgs e)
        {
            if (MouseOnItems(e))
            {
                return true;
            }
            return false;
        }

        private void Model_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(FolderTreeViewModel.SelectedTreeFolderItem))
            {
                if (Model?.SelectedTreeFolderItem is not null)
                {
                    treeView.ScrollIntoView(Model.SelectedTreeFolderItem);
                }
            }
        }

        public void Hide()
        {
            IsVisible = false;
        }

        void OnTreeItemContextMenuOpenning(object? sender, CancelEventArgs e)
        {
            var menu = sender as ContextMenu;
            if (menu is null)
            {
                return;
            }
            // Clearing first stops entries from the previous opening piling up; with no selection
            // the menu stays empty.
            menu.Items.Clear();

            var item = treeView.SelectedItem as TreeFolderItem;
            if (item is null)
            {
                return;
            }

            var shellMenu = new ShellMenu
            {
                FileExplorerSetting = Model?.FileExplorerSetting
            };

            // The single selected folder is wrapped in a one-element list; chosen commands come
            // back through MenuCommandHandler.
            shellMenu.GetFolderMenuForTree(menu.Items, [item], MenuCommandHandler);
        }

        private void MenuCommandHandler(List<FileFolderItem> items, MenuCommand command)
        {
            if (Model is null)
            {
                return;
            }

            // This handler acts only on PinFolder and ignores every other command.
            if (command == MenuCommand.PinFolder)
            {
                foreach (var item in items)
                {
                    Model.FolderPinViewModel.AddPin(item.FullPath, item.Name);
                }
            }
        }

        private void GoParent_Click(object? sender, RoutedEventArgs e)
        {
            if (Model?.SelectedTreeFolderItem is null)
            {
                return;
            }
            // For "d:\\work" this gives "d:\\"; for a root such as "d:\\" GetDirectoryName returns
            // null, so the virtual computer path is used instead.
            var parentPath = Path.GetDirectoryName(Model.SelectedTreeFolderItem.FullPath);
            if (string.IsNullOrWhiteSpace(parentPath))
            {
                parentPath = SettingDefine.VirtualPathMyComputer;
            }
            // Navigation is requested by changing the setting's path, not by selecting a node in
            // the tree directly.
            Model.FileExplorerSetting.FullPath = parentPath;
        }
    }
}
