/*
 * Code-behind for a folder-only picker: the constructor sets the root item's filter to show
 * folders and hide files. It then wires the root's load events to a progress bar and an
 * empty-folder indicator. Callers set the root path through SetFullPath. Picking an entry writes
 * its path into the shared settings, and unloading cancels the root's load.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using System;

namespace File.Explorer
{
    public partial class FolderMenu : UserControl
    {
        public FolderMenuModel Model { get; set; } = new FolderMenuModel();
        public FolderMenu()
        {
            DataContext = Model;

            // The filter may be null, in which case the root keeps whatever it shows by default.
            if (Model.FolderRootItem.FileFolderFilter != null)
            {
                Model.FolderRootItem.FileFolderFilter.ShowFiles = false;
                Model.FolderRootItem.FileFolderFilter.ShowFolders = true;
            }
            InitializeComponent();

            Model.FolderRootItem.ChildrenBeginLoad += (s, e) =>
            {
                progressBar.IsVisible = true;
                progressBar.IsIndeterminate = true;
                emptyFolder.IsVisible = false;
            };

            Model.FolderRootItem.ChildrenLoaded += (s, e) =>
            {
                progressBar.IsVisible = false;
                progressBar.IsIndeterminate = false;
                // An empty result after loading shows the empty-folder indicator instead of a
                // blank list.
                if (Model.FolderRootItem.Children.Count <= 0)
                {
                    emptyFolder.IsVisible = true;
                }
                else
                {
                    emptyFolder.IsVisible = false;
                }
            };
            Unloaded += (s, e) =>
            {
                // Cancels any child load still running once the control is unloaded.
                Model.FolderRootItem.CancelLoad();
            };
        }

        public void SetFullPath(string fullPath)
        {
            Model.FolderRootItem.FullPath = fullPath;
        }
        private void ListBox_SelectionChanged(object? sender, RoutedEventArgs e)
        {
            // Ignores selections that aren't FileFolderItem, including a cleared selection, and
            // does nothing until a settings object has been assigned.
            if (lstBox.SelectedItem is not FileFolderItem folderItem || Model.FileExplorerSetting == null) return;
            Model.FileExplorerSetting.FullPath = folderItem.FullPath;
        }
    }
}
