using System.ComponentModel;
using File.Model;
using ReactiveUI;

namespace File.Explorer;

/// <summary>
/// The file list and its status bar on one FileExplorerSetting; the list's counts are handed on
/// to the status bar.
/// </summary>
public class FileItemsViewerModel : ReactiveObject
{
    public FileExplorerSetting FileExplorerSetting { get; }
    public FileListViewModel FileListViewModel { get; }
    public StatusBarModel StatusBarModel { get; }

    public FileItemsViewerModel(FileExplorerSetting fileExplorerSetting)
    {
        FileExplorerSetting = fileExplorerSetting;
        FileListViewModel = new FileListViewModel(fileExplorerSetting);
        StatusBarModel = new StatusBarModel(fileExplorerSetting);
        FileListViewModel.PropertyChanged += FileListViewModel_PropertyChanged;
    }

    private void FileListViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(FileListViewModel.TotalItemCount):
                StatusBarModel.TotalItemCount = FileListViewModel.TotalItemCount;
                break;
            case nameof(FileListViewModel.SelectedItemCount):
                StatusBarModel.SelectedItemCount = FileListViewModel.SelectedItemCount;
                break;
            case nameof(FileListViewModel.SelectedItemIndex):
                StatusBarModel.SelectedItemIndex = FileListViewModel.SelectedItemIndex;
                break;
            case nameof(FileListViewModel.SelectedByteCount):
                StatusBarModel.SelectedByteCount = FileListViewModel.SelectedByteCount;
                break;
        }
    }
}
