using System.ComponentModel;
using File.Model;
using ReactiveUI;

namespace File.Explorer;

/// <summary>
/// The model of one explorer pane: the folder tree, the tool bar and the file list, all on one
/// FileExplorerSetting. The tree's visibility follows the tool bar's toggle, and its width is
/// kept while it is hidden.
/// </summary>
public class FileExplorerModel : ReactiveObject
{
    private bool _showFolderTreeView = true;

    public FileExplorerSetting FileExplorerSetting { get; }
    public FolderTreeViewModel FolderTreeViewModel { get; }
    public FileItemsViewerModel FileItemsViewerModel { get; }
    public FileToolBarModel FileToolBarModel { get; }

    public bool ShowFolderTreeView
    {
        get => _showFolderTreeView;
        set => this.RaiseAndSetIfChanged(ref _showFolderTreeView, value);
    }

    public double FolderTreeViewWidth { get; set; } = 250;
    public double FolderTreeViewMinWidth { get; set; } = 150;

    public FileExplorerModel(FileExplorerSetting fileExplorerSetting)
    {
        FileExplorerSetting = fileExplorerSetting;
        FolderTreeViewModel = new FolderTreeViewModel(fileExplorerSetting);
        FileItemsViewerModel = new FileItemsViewerModel(fileExplorerSetting);
        FileToolBarModel = new FileToolBarModel(fileExplorerSetting);
        ShowFolderTreeView = FileToolBarModel.ShowFolderTreeView;
        FileToolBarModel.PropertyChanged += FileToolBarModel_PropertyChanged;
    }

    private void FileToolBarModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(FileToolBarModel.ShowFolderTreeView))
        {
            ShowFolderTreeView = FileToolBarModel.ShowFolderTreeView;
        }
    }
}
