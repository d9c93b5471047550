/*
 * Represents one file or directory in the tree and fills its Children from disk on demand, listing
 * visible subdirectories first and then visible files. Expanding a node loads two levels below it.
 * A node remembers that it was loaded, so later expansions of it do not read the disk again.
 */
using ReactiveUI;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;

namespace Writer.UI
{
    public class FileItemModel : ReactiveObject
    {
        private bool _isChildrenLoaded;
        public bool IsChildrenLoaded
        {
            get => _isChildrenLoaded;
            set => this.RaiseAndSetIfChanged(ref _isChildrenLoaded, value);
        }

        private bool _isExpanded;
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                // Children load after the change is raised, and collapsing never unloads them.
                this.RaiseAndSetIfChanged(ref _isExpanded, value);
                if (value)
                {
                    LoadChildren(2);
                }
            }
        }


        private string _name = "";
        public string Name
        {
            get => _name;
            set => this.RaiseAndSetIfChanged(ref _name, value);
        }

        private string _fullPath = "";
        public string fullFileName
        {
            get => _fullPath;
            set => this.RaiseAndSetIfChanged(ref _fullPath, value);
        }


        private bool _isDirectory;
        public bool IsDirectory
        {
            get => _isDirectory;
            set => this.RaiseAndSetIfChanged(ref _isDirectory, value);
        }

        private ObservableCollection<FileItemModel> _children = new();
        public ObservableCollection<FileItemModel> Children
        {
            get => _children;
            set => this.RaiseAndSetIfChanged(ref _children, value);
        }

        public void LoadChildren(int depth)
        {
            if (IsChildrenLoaded)
            {
                return;
            }
            // The flag is set before reading, so a load that fails is not retried on later calls.
            IsChildrenLoaded = true;
            // Only this node is marked loaded; subdirectories filled by the private overload keep
            // the flag false. Example: LoadChildren(2) on a root fills each subdirectory's own
            // contents. Expanding that subdirectory later clears and refills them, and also reads
            // one level deeper.
            LoadChildren(this, depth);
        }

        private void LoadChildren(FileItemModel item,int depth)
        {
            // Depth counts the levels still to read. At 1 a directory gets its entries but its
            // subdirectories stay empty, because the recursive call passes 0.
            if ((depth <= 0) || (item.IsDirectory == false))
            {
                return;
            }
            try
            {
                var dirInfo = new DirectoryInfo(item.fullFileName);

                // Clearing first lets a refill replace any entries read by an earlier, shallower
                // pass.
                item.Children.Clear();
                // ディレクトリ読み込み
                foreach (var sub in dirInfo.GetDirectories())
                {
                    if ((sub.Attributes & FileAttributes.Hidden) == 0)
                    {
                        var child = new FileItemModel
                        {
                            Name = sub.Name,
                            fullFileName = sub.FullName,
                            IsDirectory = true,
                        };
                        item.Children.Add(child);
                        LoadChildren(child, depth - 1);
                    }
                }
                // ファイル読み込み
                foreach (var file in dirInfo.GetFiles())
                {
                    if ((file.Attributes & FileAttributes.Hidden) == 0)
                    {
                        item.Children.Add(new FileItemModel
                        {
                            Name = file.Name,
                            fullFileName = file.FullName,
                            IsDirectory = false,
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors such as a denied or vanished directory are only traced, leaving Children
                // with whatever was added before the failure.
                Trace.TraceError(ex.ToString());
            }
        }

    }
}
