/*
 * Toolbar view model that keeps its current path in step with a shared settings object: the
 * constructor copies the setting's path, then listens for later changes to it. Each distinct new
 * path is pushed to the breadcrumb model and recorded in the history. It also prompts a re-read of
 * whether the parent-folder action is enabled.
 */
using File.Model;
using ReactiveUI;
using System.Text.Json.Serialization;

namespace File.Explorer
{
    public class FileToolBarModel : ReactiveObject
    {
        [JsonIgnore]
        public FileExplorerSetting FileExplorerSetting { get; }
        private bool _showFolderTreeView = true;

        [JsonIgnore]
        public bool ShowFolderTreeView
        {
            get { return _showFolderTreeView; }
            set
            {
                this.RaiseAndSetIfChanged(ref _showFolderTreeView, value);
            }
        }
        private string _fullPath = "";
        [JsonIgnore]
        public string FullPath
        {
            get { return _fullPath; }
            set
            {
                // The early return keeps an unchanged path from being added to History again;
                // RaiseAndSetIfChanged alone would not stop the lines after it.
                if (value == _fullPath) return;
                this.RaiseAndSetIfChanged(ref _fullPath, value);
                FileBreadcrumbModel.FullPath = value;
                // IsParentFolderEnable is derived from FullPath, so listeners must be told to
                // re-read it.
                this.RaisePropertyChanged(nameof(IsParentFolderEnable));
                History.Add(value);
            }
        }

        public History History { get; set; } = new History();
        public bool IsParentFolderEnable => File.Base.FolderUtils.IsVirtualPath(FullPath) == false;

        public FileBreadcrumbModel FileBreadcrumbModel { get; set; }
        public FileToolBarModel(FileExplorerSetting fileExplorerSetting)
        {
            // The breadcrumb model must exist before FullPath is assigned below, because the
            // setter writes into it.
            FileBreadcrumbModel = new FileBreadcrumbModel(fileExplorerSetting);
            FileExplorerSetting = fileExplorerSetting;

            // The setter runs here so the starting path reaches the breadcrumb and History; if the
            // setting's path is "" the early return skips that.
            FullPath = fileExplorerSetting.FullPath;
            FileExplorerSetting.PropertyChanged += FileExplorerSetting_PropertyChanged;
        }

        private void FileExplorerSetting_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(FileExplorerSetting.FullPath))
            {
                FullPath = FileExplorerSetting.FullPath;
            }
        }
    }
}
