using Avalonia.Controls;
using IconPacks.Avalonia.PhosphorIcons;
using ReactiveUI;
using System;
using System.Collections.ObjectModel;
using System.IO;

namespace Writer.UI
{
    /// <summary>
    /// View state for the explorer: one root folder node, the selected node and the active tab used
    /// to find the current file.
    /// </summary>
    public class FileExplorerModel : ReactiveObject
    {
        private Window _parentWindow;

        public TabInfo CurrentTabInfo { get; set; }
        private string _currentPath;
        public string CurrentPath
        {
            get => _currentPath;
            set
            {
                // The tree reloads only when the path actually changes, but any non-blank
                // assignment is added to history, even a repeat.
                if (_currentPath != value)
                {
                    this.RaiseAndSetIfChanged(ref _currentPath, value);
                    // IsEnableButtons is derived from CurrentPath, so its change is raised here by
                    // hand.
                    this.RaisePropertyChanged(nameof(IsEnableButtons));
                    Refresh();
                }
                if (!string.IsNullOrWhiteSpace(value))
                {
                    WriterConfig.Instance.HistoryViewModel.AddHistoryFolder(value);
                }
            }
        }

        public bool IsEnableButtons => !string.IsNullOrWhiteSpace(CurrentPath);

        private ObservableCollection<FileItemModel> _rootItems = new();

        private FileItemModel _selectedItem;
        public FileItemModel SelectedItem
        {
            get => _selectedItem;
            set => this.RaiseAndSetIfChanged(ref _selectedItem, value);
        }

        public ObservableCollection<FileItemModel> RootItems
        {
            get => _rootItems;
            private set => this.RaiseAndSetIfChanged(ref _rootItems, value);
        }

   

        public FileExplorerModel(Window parentWindow)
        {
            _parentWindow = parentWindow;
           
        }

        /// <summary>
        /// Does nothing while CurrentPath is null or empty.
        /// </summary>
        public void Refresh()
        {
            if (!string.IsNullOrEmpty(CurrentPath))
            {
                LoadDirectory(CurrentPath);
            }
        }


        /// <summary>
        /// Does nothing when there is no active tab or it has no file name.
        /// </summary>
        public void SynsActiveFile()
        {
            var strPath = this.CurrentTabInfo?.FullFileName;
            SynsActiveFile(strPath);
        }
        public void OpenParentFolder()
        {
            if (!string.IsNullOrEmpty(CurrentPath))
            {
                // GetDirectoryName returns null at a drive root such as "C:\", so CurrentPath
                // stays unchanged there.
                var parent = Path.GetDirectoryName(CurrentPath);
                if (!string.IsNullOrWhiteSpace(parent))
                {
                    CurrentPath = parent;
                }
            }
        }

        public void SynsActiveFile(string fullFileName)
        {
            if (string.IsNullOrWhiteSpace(fullFileName)) return;
            if(string.IsNullOrWhiteSpace(CurrentPath)) return;
            // A case-insensitive prefix test against CurrentPath.
            if (!fullFileName.StartsWith(CurrentPath, StringComparison.OrdinalIgnoreCase))
            {
                // 対象ファイルが CurrentPath のサブディレクトリに属さない場合は何もしない
                return;
            }
            foreach (var dirOrFile in RootItems)
            {
                if (FindAndExpandToFile(dirOrFile, fullFileName))
                {
                    break;
                }
            }
        }


        /// <summary>
        /// ファイルツリー上で、指定ファイルを選択状態にする
        /// ルートディレクトリから downward に検索していく
        /// </summary>
        /// <param name="item"></param>
        /// <param name="targetFilePath"></param>
        /// <returns></returns>
        private bool FindAndExpandToFile(FileItemModel item, string targetFilePath)
        {
            if (!item.IsDirectory)
            {
                if (item.fullFileName.Equals(targetFilePath, StringComparison.OrdinalIgnoreCase))
                {
                    // Clearing first makes the assignment raise a change even when the item is
                    // already selected.
                    SelectedItem = null;
                    SelectedItem = item;
                    return true;
                }
                return false;
            }

            if (!item.IsChildrenLoaded && targetFilePath.StartsWith(item.fullFileName, StringComparison.OrdinalIgnoreCase))
            {
                // Children must exist before the descent below can walk them. Only folders on the
                // way to the file are loaded, two levels deep as expanding does, so a folder
                // expanded later still shows its subfolders' entries.
                item.LoadChildren(2); // 子ノードをロード
            }
            // Only folders whose path prefixes the target are expanded and searched. The first
            // matching file wins.
            if (targetFilePath.StartsWith(item.fullFileName, StringComparison.OrdinalIgnoreCase))
            {
                item.IsExpanded = true;// 対象のサブフォルダーを展開する
                foreach (var child in item.Children)
                {
                    if (FindAndExpandToFile(child, targetFilePath))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        private void LoadDirectory(string path)
        {
            // Rebuilding replaces every node, so the selection is kept by path and found again
            // afterwards.
            var saved = SelectedItem;
            RootItems.Clear();

            var dirInfo = new DirectoryInfo(path);
            var rootNode = new FileItemModel
            {
                Name = dirInfo.Name,
                fullFileName = dirInfo.FullName,
                IsDirectory = true
            };
            // Depth 2 loads the root's entries and one more level beneath its subfolders.
            rootNode.LoadChildren(2);

            RootItems.Add(rootNode);
            // The setter calls LoadChildren(2), which returns at once because the root is already
            // loaded.
            rootNode.IsExpanded = true;

            SynsActiveFile(saved?.fullFileName);
        }

    }
}
