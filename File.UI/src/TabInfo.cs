/*
 * Holds one tab's header, path, selection and pin state, and ties the tab to either an explorer or
 * a plain control. Assigning FileExplorer copies the title and path from its root folder item and
 * subscribes to that item's changes, so Header and FullPath follow navigation. IsSelected controls
 * which explorer or control is visible, and Close hides both and shuts the explorer down.
 */
using File.Explorer;
using File.Model;
using ReactiveUI;
using System.Text.Json.Serialization;
using Avalonia.Controls;

namespace File.UI
{
    public class TabInfo:DragableItem
    {
        FileExplorer _fileExplorer;
        [JsonIgnore]
        public FileExplorer FileExplorer
        {
            get
            {
                return _fileExplorer;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _fileExplorer, value);
                // A null explorer, or one without a root folder item, sets both Header and
                // FullPath to null.
                this.Header = this.FileExplorer?.Model?.FileItemsViewerModel.FileListViewModel?.FolderRootItem?.Title;
                this.FullPath = this.FileExplorer?.Model?.FileItemsViewerModel.FileListViewModel?.FolderRootItem?.FullPath;
                if (_fileExplorer != null)
                {
                    if (_fileExplorer.Model?.FileItemsViewerModel.FileListViewModel?.FolderRootItem != null)
                    {
                        // The handler is added each time a non-null explorer is assigned. It reads
                        // through this.FileExplorer rather than the sender, so it copies the
                        // values of whichever explorer is current.
                        _fileExplorer.Model.FileItemsViewerModel.FileListViewModel.FolderRootItem.PropertyChanged += (s, e) =>
                        {
                            if (e.PropertyName == nameof(FolderRootItem.Title))
                            {
                                this.Header = this.FileExplorer?.Model?.FileItemsViewerModel.FileListViewModel?.FolderRootItem?.Title;
                            }
                            else if (e.PropertyName == nameof(FolderRootItem.FullPath))
                            {
                                this.FullPath = this.FileExplorer?.Model?.FileItemsViewerModel.FileListViewModel?.FolderRootItem?.FullPath;
                            }
                        };
                    }
                }
            }
        }
        UserControl _tabControl;
        [JsonIgnore]
        public UserControl TabControl
        {
            get
            {
                return _tabControl;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _tabControl, value);
            }
        }
        string _header;
        public string Header
        {
            get
            {
                return _header;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _header, value);
            }
        }
        string _fullPath;
        public string FullPath
        {
            get
            {
                return _fullPath;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _fullPath, value);
            }
        }
        /// <summary>
        /// Only true counts as selected; null behaves like false for visibility.
        /// </summary>
        bool? _isSelected=false;
        public bool? IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _isSelected, value);
                // These side effects run even when the value does not change, because
                // RaiseAndSetIfChanged suppresses only the notification. ActivateByTab is called
                // only when the explorer ends up visible.
                if (this.FileExplorer != null)
                {
                    this.FileExplorer.IsVisible = value == true;
                    if (this.FileExplorer.IsVisible == true)
                    {
                        this.FileExplorer?.ActivateByTab();
                    }
                }
                if (this.TabControl != null)
                {
                    this.TabControl.IsVisible = value == true;
                }
            }
        }
        bool _isPlannedText = true;
        /// <summary>
        /// 设置标签项文本是否为等宽字体
        /// </summary>
        public bool IsPlannedText
        {
            get
            {
                return this._isPlannedText;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _isPlannedText, value);
            }
        }
        /// <summary>
        /// This is a plain flag; moving the tab between the pinned and unpinned lists is done by
        /// FileExplorerTabModel.
        /// </summary>
        bool _isPinned;
        public bool IsPinned
        {
            get
            {
                return _isPinned;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _isPinned, value);
            }
        }
        public void Close()
        {

            if (this.FileExplorer != null)
            {
                // The explorer is hidden before CloseExplorer is called, so a closed tab never
                // stays on screen.
                this.FileExplorer.IsVisible=false;
                this.FileExplorer.CloseExplorer();
            }
            if (this.TabControl != null)
            {
                this.TabControl.IsVisible = false;
            }
        }
        /// <summary>
        /// This returns the path copied from the explorer's root folder item, which can be null.
        /// </summary>
        public override string GetFullPath()
        {
            return this.FullPath;
        }
    }
}
