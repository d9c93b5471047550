/*
 * Shows pinned folders in a list box, keeps Model in step with DataContext and links the list to
 * drag-and-drop and to the shared explorer setting. On each load without a current manager, it
 * attaches a DragDropManager to the list box and gives it the selected folder's path. On unload it
 * disposes that manager. Releasing the pointer on an item copies the selected folder's path into
 * the setting.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using DynamicData;
using File.Model;
using System.Collections.Generic;

namespace File.Explorer
{
    /// <summary>
    /// 文件夹固定
    /// </summary>
    public partial class FolderPinView : UserControl
    {
        public FolderPinViewModel Model { get; set; }
        protected DragDropManager DragDropManager { get; set; }
        public FolderPinView()
        {
            if (Avalonia.Controls.Design.IsDesignMode)
            {
                Avalonia.Controls.Design.SetDataContext(this, new FolderPinViewModel(new FileExplorerSetting()
                {
                    FullPath = "d:\\",
                }));
            }
            DataContextChanged += (s, e) =>
            {
                // The as cast yields null when DataContext is not a FolderPinViewModel, which is
                // why the pointer handler checks Model for null.
                Model = DataContext as FolderPinViewModel;
            };

            InitializeComponent();
            Unloaded += (s, e) =>
            {
                DragDropManager?.Dispose();
                // Clearing the reference lets the next Loaded create and attach a fresh manager.
                DragDropManager = null;
            };
            Loaded += FolderPinView_Loaded;
        }
        private void FolderPinView_Loaded(object sender, RoutedEventArgs e)
        {

            // Loaded can fire more than once, so the manager is created and attached to lstBox
            // only when none is currently attached.
            if (DragDropManager == null)
            {
                DragDropManager = new DragDropManager();
                DragDropManager.AttachDrapDrop(lstBox, true);
                DragDropManager.GetFileItems = (s) =>
                {
                    // Yields an empty list unless the sender is a ListBox whose selected item is a
                    // PinFolderItem with a non-blank path, so at most one path is returned.
                    List<string> items = new List<string>();
                    //获取选中的文件列表
                    if (s is not ListBox lst) return items;
                    if (lst.SelectedItem == null)
                    {
                        return items;
                    }
                    else
                    {
                        if (lst.SelectedItem is PinFolderItem item && !string.IsNullOrWhiteSpace(item.FullPath))
                        {
                            items.Add(item.FullPath);
                        }
                        return items;
                    }
                };
            }
        }
        private void ListItem_PointerReleased(object? sender, PointerReleasedEventArgs e)
        {
            if (Model?.SelectedItem != null)
            {
                Model.FileExplorerSetting.FullPath = Model?.SelectedItem.FullPath;
            }
        }
    }
}
