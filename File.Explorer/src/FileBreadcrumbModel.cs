using System.Collections.ObjectModel;
using File.Model;
using ReactiveUI;
using System.Text.Json.Serialization;

namespace File.Explorer
{
    public class BreadcrumbItem : ReactiveObject
    {
        private string _name = string.Empty;
        private string _fullPath = "";
        private bool _isSelected;
        private bool _subButtonSelected;
        public string Name
        {
            get => _name;
            set => this.RaiseAndSetIfChanged(ref _name, value);
        }
        public string FullPath
        {
            get => _fullPath;
            set => this.RaiseAndSetIfChanged(ref _fullPath, value);
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => this.RaiseAndSetIfChanged(ref _isSelected, value);
        }

        public bool SubButtonSelected
        {
            get => _subButtonSelected;
            set => this.RaiseAndSetIfChanged(ref _subButtonSelected, value);
        }
    }
    public class FileBreadcrumbModel : ReactiveObject
    {
        /// <summary>
        /// Kept out of JSON.
        /// </summary>
        [JsonIgnore]
        public FileExplorerSetting FileExplorerSetting { get; }
        public ObservableCollection<BreadcrumbItem> Breadcrumbs
        { 
            get => _breadcrumbs; 
            set => this.RaiseAndSetIfChanged(ref _breadcrumbs, value);
        }
        public string FullPath 
        { 
            get => _fullPath; 
            set
            {
                // Returning here keeps a repeated value from leaving edit mode and rebuilding the
                // trail.
                if (value == _fullPath) return ;
                this.RaiseAndSetIfChanged(ref _fullPath, value);
                IsEditorModel = false;
                // Runs after the field is set because SplitPath reads _fullPath.
                SplitPath();
            }
        }

        void SplitPath()
        {
            // Cleared in place so bound views keep the same collection; a blank path leaves the
            // trail empty.
            Breadcrumbs.Clear();

            if (string.IsNullOrWhiteSpace(_fullPath))
                return;

            // The virtual "this computer" path, matched in any case, is a single item and is never
            // split.
            if (_fullPath.Equals(SettingDefine.VirtualPathMyComputer, StringComparison.OrdinalIgnoreCase))
            {
                Breadcrumbs.Add(new BreadcrumbItem { Name = GetRealName(_fullPath), FullPath = _fullPath });
                return;
            }

            string[] pathParts = _fullPath.Split(Path.DirectorySeparatorChar, StringSplitOptions.RemoveEmptyEntries);
            // A rooted Unix path starts with the root "/" as its own segment.
            if (_fullPath.StartsWith('/')) pathParts = ["/", .. pathParts];

            for (int i = 0; i < pathParts.Length; i++)
            {
                // Each item's FullPath joins the segments up to and including it, so "a\b\c" gives
                // a, a\b and a\b\c, and a click opens that ancestor. A drive segment such as "C:"
                // gets its separator first, or "C:" and "Users" would join to the relative "C:Users".
                Breadcrumbs.Add(new BreadcrumbItem { Name = GetRealName(pathParts[i]), FullPath = FolderShell.CleanPath(Path.Combine([FolderShell.CleanPath(pathParts[0])!, .. pathParts.Skip(1).Take(i)])) });
            }
        }

        public bool IsEditorModel
        {
            get => _isEditorModel;
            set => this.RaiseAndSetIfChanged(ref _isEditorModel, value);
        }

        private string GetRealName(string folderName)
        {
            if (folderName.Equals(SettingDefine.VirtualPathMyComputer, StringComparison.OrdinalIgnoreCase))
                return Properties.Resource.MyComputer;

            return folderName;
        }

        private string _fullPath = "";
        private ObservableCollection<BreadcrumbItem> _breadcrumbs = [];
        private bool _isEditorModel;

        public FileBreadcrumbModel(FileExplorerSetting fileExplorerSetting)
        {
            FileExplorerSetting = fileExplorerSetting;
        }
    }
}
