/*
 * Hosts the explorer view. It builds a FileExplorerModel from the given or default settings and
 * hands its folder tree, file list and toolbar sub-models to the matching child controls as their
 * data contexts. It also keeps the tree column of gridMain in step with the model: it saves the
 * width the user drags to, and collapses or restores the column when ShowFolderTreeView changes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using File.Model;
using Ursa.Controls;
using System.IO;
using Avalonia.Layout;
using File.Rename;
using File.Base;
using System.ComponentModel;

namespace File.Explorer;
public partial class FileExplorer : UserControl
{
    public FileExplorerModel Model { get; set; }
    public FileExplorer(FileExplorerSetting fileExplorerSetting)
    {
        Init(fileExplorerSetting);
    }

    public FileExplorer()
    {
        Init(new FileExplorerSetting());
    }

    private void Init(FileExplorerSetting fileExplorerSetting)
    {
        // Reads the folder icon once before the view is built, so its getter runs up front.
        _ = IconHelper.FolderImage;
        Model = new FileExplorerModel(fileExplorerSetting);
        Model.PropertyChanged += Model_PropertyChanged;

        InitializeComponent();
        // The named controls exist only after InitializeComponent, so their data contexts are
        // assigned after that call.
        treeView.DataContext = Model.FolderTreeViewModel;
        fileItemsViewer.DataContext = Model.FileItemsViewerModel;
        toolBar.DataContext = Model.FileToolBarModel;
        toolBar.RefreshEvent += (s, e) =>
        {
            Model.FileItemsViewerModel.FileListViewModel.FolderRootItem.Refresh(false);
        };

        treeView.SizeChanged += FileExplorer_SizeChanged;
    }

    public void CloseExplorer()
    {
        
    }

    public void OpenFullPath(string fullPath)
    {
        Model.FileExplorerSetting.FullPath = fullPath;
    }

    private void Model_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(FileExplorerModel.ShowFolderTreeView))
        {
            UpdatePosition();
        }
    }

    private void FileExplorer_SizeChanged(object? sender, SizeChangedEventArgs e)
    {
        // A width below the minimum, such as 0 while the tree is hidden, is not stored, so
        // UpdatePosition can later restore the last real width.
        if (gridMain.ColumnDefinitions[0].Width.Value >= Model.FolderTreeViewMinWidth)
        {
            Model.FolderTreeViewWidth = gridMain.ColumnDefinitions[0].Width.Value;
        }
    }

    private void UpdatePosition()
    {
        if (Model.ShowFolderTreeView)
        {
            gridMain.ColumnDefinitions[0].Width = new GridLength(Model.FolderTreeViewWidth);
            gridMain.ColumnDefinitions[0].MinWidth = Model.FolderTreeViewMinWidth;
        }
        else
        {
            gridMain.ColumnDefinitions[0].Width = new GridLength(0);
            gridMain.ColumnDefinitions[0].MinWidth = 0;
        }
    }

    public void ActivateByTab()
    {
        fileItemsViewer.ActivateByTab();
    }
}
