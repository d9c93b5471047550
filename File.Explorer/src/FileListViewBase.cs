using Avalonia.Controls;
using Avalonia.Input;
using System.Text.RegularExpressions;
using Avalonia;
using System.ComponentModel;
using System;
using DynamicData;
using File.Base;
using File.Model;
using System.Collections;
using System.Collections.Generic;
using Avalonia.Interactivity;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using ReactiveUI;
using Avalonia.Threading;
using Avalonia.Collections;
using System.ComponentModel.Design;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Primitives.PopupPositioning;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Rendering;

namespace File.Explorer
{
    /// <summary>
    /// 預留 FileListView 及 FileTreeView 的 base
    /// </summary>
    public class FileListViewBase : Panel
    {
        protected SortByComparerI<FileFolderItem> _comparer;
        private FileSystemWatcher _fileWatcherSelf = new();
        private FileSystemWatcher _fileWatcherChildren = new();

        public FileListViewModel? Model { get; set; } = null;
        public bool ReloadNotSetFocus { get; set; } = false;

        protected bool _fullRefresh = false;

        private Canvas dragSelectionCanvas;
        private Border dragSelectionBorder;
        private Point? dragSelectionStart;
        public FileListViewBase()
            : base()
        {
            Loaded += FileListViewBase_Loaded;
            Unloaded += FileListViewBase_Unloaded;
            DataContextChanged += FileListView_DataContextChanged;
            AddKeyBinding();

            // The canvas holding the rubber-band rectangle is added as a child of the panel and
            // stays hidden until a drag moves.
            dragSelectionCanvas = new Canvas { IsVisible = false };
            dragSelectionBorder = new Border
            {
                BorderBrush = new SolidColorBrush(Colors.Blue, opacity: 0.5),
                BorderThickness = new Thickness(1),
                Background = new SolidColorBrush(Colors.LightBlue, opacity: 0.5),
                CornerRadius = new CornerRadius(1)
            };
            dragSelectionCanvas.Children.Add(dragSelectionBorder);
            this.Children.Add(dragSelectionCanvas);

            PointerPressed += FileListView_PointerPressed;
            PointerMoved += FileListView_PointerMoved;
            PointerReleased += FileListView_PointerReleased;
            _fileWatcherChildren.Created += (s, e) => OnFileChanged(new FileSystemChangeEvent(e.ChangeType, e.FullPath));
            _fileWatcherChildren.Deleted += (s, e) => OnFileChanged(new FileSystemChangeEvent(e.ChangeType, e.FullPath));
            _fileWatcherChildren.Renamed += (s, e) => OnFileChanged(new FileSystemChangeEvent(e.ChangeType, e.FullPath));
            _fileWatcherChildren.Changed += (s, e) => OnFileChanged(new FileSystemChangeEvent(e.ChangeType, e.FullPath));
            _fileWatcherSelf.Deleted += (s, e) => OnDirectoryChanged(new FileSystemChangeEvent(e.ChangeType, e.FullPath));
            _fileWatcherSelf.Renamed += (s, e) => OnDirectoryChanged(new FileSystemChangeEvent(e.ChangeType, e.FullPath));
        }
        private void FileListViewBase_Unloaded(object? sender, RoutedEventArgs e)
        {
            // The manager is set to null so HookDragDrop can create a fresh one after the control
            // is loaded again.
            this.DragDropManager?.Dispose();
            this.DragDropManager = null;
            _fileWatcherChildren.Dispose();
            _fileWatcherSelf.Dispose();
        }

        private void AddKeyBinding()
        {
            List<KeyGesture> hotkeys = new()
            {
                new KeyGesture(Key.A, KeyModifiers.Control),
                new KeyGesture(Key.Up, KeyModifiers.Shift),
                new KeyGesture(Key.Down, KeyModifiers.Shift),
                new KeyGesture(Key.Left, KeyModifiers.Shift),
                new KeyGesture(Key.Right, KeyModifiers.Shift),
                new KeyGesture(Key.Up, KeyModifiers.None),
                new KeyGesture(Key.Down, KeyModifiers.None),
                new KeyGesture(Key.Left, KeyModifiers.None),
                new KeyGesture(Key.Right, KeyModifiers.None),
                new KeyGesture(Key.Escape, KeyModifiers.None),
                new KeyGesture(Key.Enter, KeyModifiers.None),
                new KeyGesture(Key.Back, KeyModifiers.None),
                new KeyGesture(Key.Space, KeyModifiers.None),
                new KeyGesture(Key.PageDown, KeyModifiers.None),
                new KeyGesture(Key.PageUp, KeyModifiers.None),
                new KeyGesture(Key.Home, KeyModifiers.None),
                new KeyGesture(Key.End, KeyModifiers.None),
                new KeyGesture(Key.Home, KeyModifiers.Control),
                new KeyGesture(Key.End, KeyModifiers.Control),
                new KeyGesture(Key.Home, KeyModifiers.Shift),
                new KeyGesture(Key.End, KeyModifiers.Shift),
            };
            foreach (KeyGesture key in hotkeys)
            {
                KeyBinding keyBinding = new()
                {
                    Command = new HotkeyCommand(param => OnHotkey(key), param => IsHotkeyEnable(key)),
                    Gesture = key,
                };
                this.KeyBindings.Add(keyBinding);
            }
        }

        public virtual bool IsHotkeyEnable(KeyGesture keyGesture)
        {
            // Comparing with a fresh KeyGesture depends on value equality of key and modifiers.
            // The base class only enables Enter, Backspace and Escape, so the other bound gestures
            // stay inactive unless a subclass enables them.
            if (keyGesture == new KeyGesture(Key.Enter, KeyModifiers.None) ||
                keyGesture == new KeyGesture(Key.Back, KeyModifiers.None) ||
                keyGesture == new KeyGesture(Key.Escape, KeyModifiers.None))
            {
                return true;
            }

            return false;
        }

        public virtual void OnHotkey(KeyGesture keyGesture)
        {
            if (Model is null)
            {
                return;
            }

            if (keyGesture == new KeyGesture(Key.Enter, KeyModifiers.None))
            {
                if (SelectedItems != null && SelectedItems.Count > 0)
                {
                    FileFolderItem? selectedItem = SelectedItems[0] as FileFolderItem;
                    DoAction(selectedItem);
                }
            }
            else if (keyGesture == new KeyGesture(Key.Back, KeyModifiers.None))
            {
                if (string.IsNullOrEmpty(Model.FileExplorerSetting.HighlightText))
                {
                    // Path.GetDirectoryName returns null at a drive root, so Backspace does
                    // nothing there. GoParent instead falls back to the My Computer virtual path.
                    string? strPathParent = Path.GetDirectoryName(Model.FolderRootItem.FullPath);
                    if (!string.IsNullOrWhiteSpace(strPathParent))
                    {
                        // The cleaned parent path becomes the new root. An empty or whitespace
                        // parent is ignored.
                        Model.FolderRootItem.FullPath = FolderShell.CleanPath(strPathParent);
                    }
                }
                else
                {
                    // Backspace trims one character from the type-to-highlight text before it
                    // navigates anywhere. "rep" becomes "re", and only an empty text goes up a
                    // folder.
                    Model.FileExplorerSetting.HighlightText = Model.FileExplorerSetting.HighlightText.Substring(0, Model.FileExplorerSetting.HighlightText.Length - 1);
                }
            }
            else if (keyGesture == new KeyGesture(Key.Escape, KeyModifiers.None))
            {
                Model.FileExplorerSetting.HighlightText = "";
            }
        }

        protected override void OnTextInput(TextInputEventArgs e)
        {
            if (Model is null)
            {
                return;
            }
            // Typed characters accumulate into the highlight text. Escape clears it and Backspace
            // trims it.
            Model.FileExplorerSetting.HighlightText += e.Text;
        }

        void FileListViewBase_Loaded(object? sender, RoutedEventArgs e)
        {
            FileHotkey.Instance.RegisterFileListViewHotkeys(this);
        }
        public void DoAction(FileFolderItem? selectedItem)
        {
            if (selectedItem is null || Model is null)
            {
                return;
            }

            // Local folders are opened by navigating into them. Every other item type goes to the
            // shell action.
            if (selectedItem.PathType == PathType.LocalFolder)
            {
                Model.FolderRootItem.FullPath = selectedItem.FullPath;
            }
            else
            {
                ShellMenu.DoActionForFile(selectedItem);
            }
        }
        public void Item_DoubleTapped(TappedEventArgs e, FileFolderItem? selectedItem, bool clickOnItem)
        {
            // The base CanDoubleTapped always returns false, so a subclass must allow the source
            // before a double tap does anything.
            if (Model is null || !CanDoubleTapped(e.Source as Control))
            {
                return;
            }
            // The event is marked handled before acting, so it does not bubble to a parent
            // handler.
            e.Handled = true;

            if (selectedItem is not null && clickOnItem)
            {
                DoAction(selectedItem);
            }
            else
            {
                // A double tap outside an item goes up one folder.
                GoParent();
            }
        }
        public void GoParent()
        {
            if (Model is null)
            {
                return;
            }

            string? strPathParent = Path.GetDirectoryName(Model.FolderRootItem.FullPath);
            if (string.IsNullOrWhiteSpace(strPathParent))
            {
                // At a root with no parent, navigation goes to the My Computer virtual path.
                strPathParent = SettingDefine.VirtualPathMyComputer;
            }
            if (!string.IsNullOrWhiteSpace(strPathParent) && Model is not null)
            {
                Model.FileExplorerSetting.FullPath = strPathParent;
            }
        }
        protected virtual bool CanDoubleTapped(Control? source)
        {
            return false;
        }
        void FileListView_DataContextChanged(object? sender, EventArgs e)
        {
            if (DataContext is null)
            {
                if (Model is not null)
                {
                    UnhookModel(Model);
                    Model = null;
                }
            }
            else
            {
                if (DataContext is FileListViewModel fileExplorerViewModel)
                {
                    // Re-assigning the same model returns early so its handlers are not subscribed
                    // twice.
                    if (Model == fileExplorerViewModel)
                    {
                        return;
                    }
                    if (Model is not null)
                    {
                        UnhookModel(Model);
                    }
                    Model = fileExplorerViewModel;

                    if (Model is null)
                    {
                        return;
                    }

                    if (!string.IsNullOrEmpty(Model.FileExplorerSetting.FullPath) && Directory.Exists(Model.FileExplorerSetting.FullPath))
                    {
                        // The children watcher follows the folder's contents. It is only armed
                        // when the folder exists on disk, so virtual paths leave it unset.
                        _fileWatcherChildren.Path = Model.FileExplorerSetting.FullPath;
                        _fileWatcherChildren.EnableRaisingEvents = true;

                        var strPathParent = Path.GetDirectoryName(Model.FileExplorerSetting.FullPath);
                        if (!string.IsNullOrEmpty(strPathParent))
                        {
                            // The self watcher watches the parent folder, filtered to this
                            // folder's name, so it sees the shown folder itself change.
                            _fileWatcherSelf.Path = strPathParent;
                            _fileWatcherSelf.Filter = Path.GetFileName(Model.FileExplorerSetting.FullPath) ?? "*.*";
                            _fileWatcherSelf.EnableRaisingEvents = true;
                        }
                    }

                    _comparer = new SortByComparer(Model.FileExplorerSetting.SortBy, Model.FileExplorerSetting.IsAscending);
                    Model.FolderRootItem.ChildrenLoaded += OnChildrenLoaded;
                    Model.FolderRootItem.ChildrenBeginLoad += OnChildrenBeginLoad;
                    Model.SelectFilterChanged += OnSelectFilterChanged;
                    Model.PropertyChanged += Model_PropertyChanged;
                    Model.FileExplorerSetting.PropertyChanged += Model_PropertyChanged;
                    // Any filter change sets ReloadNotSetFocus before the reload it causes.
                    Model.FileExplorerSetting.FileFolderFilter.PropertyChanging += FileFolderFilter_PropertyChanging;

                    // If the children loaded before this model was attached, the ChildrenLoaded
                    // event has already fired, so the hook is called directly.
                    if (Model?.FolderRootItem.Children.Count > 0)
                    {
                        ChildrenLoaded();
                    }
                }
            }

            // This runs on every DataContext change, including a change to null.
            ModelChanged();
        }

        protected virtual void ModelChanged()
        {
        }

        /// <summary>
        /// Takes off every handler that the DataContext change hooked onto the model.
        /// </summary>
        private void UnhookModel(FileListViewModel model)
        {
            model.PropertyChanged -= Model_PropertyChanged;
            model.FileExplorerSetting.PropertyChanged -= Model_PropertyChanged;
            model.FolderRootItem.ChildrenLoaded -= OnChildrenLoaded;
            model.FolderRootItem.ChildrenBeginLoad -= OnChildrenBeginLoad;
            model.SelectFilterChanged -= OnSelectFilterChanged;
            model.FileExplorerSetting.FileFolderFilter.PropertyChanging -= FileFolderFilter_PropertyChanging;
        }

        private void FileFolderFilter_PropertyChanging(object? sender, PropertyChangingEventArgs changingArgs)
        {
            ReloadNotSetFocus = true;
        }

        void OnChildrenLoaded(object? sender, EventArgs e)
        {
            if (Model is not null)
            {
                // The total count is updated before the ChildrenLoaded hook runs, so subclasses
                // see the new count.
                Model.TotalItemCount = Model.FolderRootItem.Children.Count;
            }
            ChildrenLoaded();

            // After a reload, the item named by HighlightFullPath is selected and scrolled to
            // again.
            SelectItemAndScroll(Model?.FolderRootItem.GetHighlightItem(Model.FileExplorerSetting.HighlightFullPath));
        }
        void OnSelectFilterChanged(object? sender, EventArgs e)
        {
            // The flag is set before the selection is re-applied.
            ReloadNotSetFocus = true;
            this.SelectItems();
        }
        void OnChildrenBeginLoad(object? sender, EventArgs e)
        {
            this.BeginLoad();
        }

        /// <summary>
        /// Both the model and FileExplorerSetting are routed here, so property names from either
        /// object arrive. They are matched as plain strings.
        /// </summary>
        void Model_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (Model is null || _comparer is null)
            {
                return;
            }

            if (e.PropertyName == "IsAscending")
            {
                // The comparer is updated in place, and then the children are sorted again.
                _comparer.IsAscending = Model.FileExplorerSetting.IsAscending;
                ReSort();
            }
            else if (e.PropertyName == "HighlightFullPath")
            {
                this.SelectItemAndScroll(Model?.FolderRootItem.GetHighlightItem(Model.FileExplorerSetting.HighlightFullPath));
            }
            else if (e.PropertyName == "FullPath")
            {
                // When the new path does not exist, the watchers keep their previous path.
                if (!string.IsNullOrWhiteSpace(Model.FileExplorerSetting.FullPath) && Directory.Exists(Model.FileExplorerSetting.FullPath))
                {
                    _fileWatcherChildren.Path = Model.FileExplorerSetting.FullPath;
                    _fileWatcherChildren.EnableRaisingEvents = true;

                    var strPathParent = Path.GetDirectoryName(Model.FileExplorerSetting.FullPath);
                    if (!string.IsNullOrEmpty(strPathParent))
                    {
                        _fileWatcherSelf.Path = strPathParent;
                        _fileWatcherSelf.Filter = Path.GetFileName(Model.FileExplorerSetting.FullPath) ?? "*.*";
                        _fileWatcherSelf.EnableRaisingEvents = true;
                    }
                }
            }
            else if (e.PropertyName == "SortBy")
            {
                _comparer.SortBy = Model.FileExplorerSetting.SortBy;
                ReSort();
            }
            else if (e.PropertyName == "CurrentIconSize")
            {
                this.Model.UpdateIconSize();
                IconSizeChanged();
            }
            else if (e.PropertyName == "ShowSelectCheckBox")
            {
                // The flag is set before the refresh so subclasses can tell it apart from an
                // ordinary reload.
                _fullRefresh = true;
                this.Model.FolderRootItem.Refresh(false);
            }
            else if (e.PropertyName == "SearchTextFirstItem")
            {
                // A null first search result leaves the selection unchanged.
                if (this.Model.SearchTextFirstItem is not null)
                {
                    this.SelectItemAndScroll(this.Model.SearchTextFirstItem);
                }
            }
        }

        protected void ClearSelectedByCheckbox()
        {
            Model?.FolderRootItem.ClearSelectedItems();
            SelectedItemsChanged();
        }
        protected virtual void SelectAllByCheckbox()
        {
            Model?.FolderRootItem.SelectAll();
            SelectedItemsChanged();
        }

        public virtual void SelectedItemsChanged()
        {
        }

        protected virtual void IconSizeChanged()
        {
            Model?.FolderRootItem.Refresh(false);
        }
        protected virtual void ReSort()
        {
            if (Model is null)
            {
                return;
            }
            if (Model.FolderRootItem.Children.Count <= 0)
            {
                return;
            }

            // Clearing and re-adding the sorted list makes the ObservableCollection notify
            // bindings of the new order. An empty list returns early.
            ObservableCollection<FileFolderItem> children = Model.FolderRootItem.Children;
            List<FileFolderItem> sorted = children.OrderBy(x => x, _comparer).ToList();
            children.Clear();
            children.AddRange(sorted);
        }
        protected virtual void ChildrenLoaded() { }
        protected virtual void BeginLoad() { }

        protected virtual IList? SelectedItems => null;
        protected virtual void SelectReact(Rect rect, KeyModifiers keyModifiers)
        {
        }
        protected virtual void SelectItemAndScroll(FileFolderItem? fileFolderItem)
        {
        }
        public virtual void SelectAll()
        {
        }
        /// <summary>
        /// ShowSelectCheckBox decides what selection means: each item's IsSelectedByCheckbox flag,
        /// or the control's SelectedItems.
        /// </summary>
        protected void SelectItems()
        {
            if (Model?.SelectFilter.ShowSelectCheckBox ?? false)
            {
                this.SelectItemByCheckbox();
            }
            else
            {
                // Without checkboxes, the filter acts on the control's own selection.
                this.SelectItemBySelection();
            }
        }

        /// <summary>
        /// A malformed pattern, such as "[", matches no name instead of throwing.
        /// </summary>
        private static bool IsNameMatch(string name, string pattern)
        {
            try
            {
                return Regex.IsMatch(name, pattern, RegexOptions.IgnoreCase);
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        protected void SelectItemByCheckbox()
        {
            // The base SelectedItems is null, so without a subclass override the filter selection
            // does nothing.
            if (Model?.SelectFilter is null || SelectedItems is null)
            {
                return;
            }

            // A name pattern overrides the chosen filter item. It is matched case-insensitively
            // against Name, and an invalid pattern matches nothing.
            if (!string.IsNullOrEmpty(Model.SelectFilter.NameRegex))
            {
                if (!Model.SelectFilter.SelectAppend)
                {
                    ClearSelectedByCheckbox();
                }

                foreach (var child in Model.FolderRootItem.Children)
                {
                    if (IsNameMatch(child.Name, Model.SelectFilter.NameRegex!))
                    {
                        child.IsSelectedByCheckbox = true;
                    }
                }
            }
            else if (Model.SelectFilter.CurrentSelectFilterItem is not null)
            {
                if (!Model.SelectFilter.SelectAppend)
                {
                    // InverseAll and SameExtension read the current selection, so clearing it
                    // first would leave them nothing to invert or match.
                    if (Model.SelectFilter.CurrentSelectFilterItem.SelectFilterType != SelectFilterType.InverseAll && Model.SelectFilter.CurrentSelectFilterItem.SelectFilterType != SelectFilterType.SameExtension)
                    {
                        ClearSelectedByCheckbox();
                    }
                }
                if (Model.SelectFilter.CurrentSelectFilterItem.SelectFilterType == SelectFilterType.Folder)
                {
                    foreach (var child in Model.FolderRootItem.Children)
                    {
                        if (child.PathType == PathType.LocalFolder)
                        {
                            child.IsSelectedByCheckbox = true;
                        }
                    }
                }
                else if (Model.SelectFilter.CurrentSelectFilterItem.SelectFilterType == SelectFilterType.File)
                {
                    foreach (var child in Model.FolderRootItem.Children)
                    {
                        if (child.PathType != PathType.LocalFolder)
                        {
                            child.IsSelectedByCheckbox = true;
                        }
                    }
                }
                else if (Model.SelectFilter.CurrentSelectFilterItem.SelectFilterType == SelectFilterType.SameExtension)
                {
                    HashSet<string> extensionSet = new HashSet<string>();
                    foreach (var item in this.GetSelectedFileFolderItems())
                    {
                        string? extension = Path.GetExtension(item.FullPath)?.ToLower();
                        if (!string.IsNullOrWhiteSpace(extension))
                        {
                            extensionSet.Add(extension);
                        }
                    }

                    // With no usable extension in the selection, this returns before
                    // SelectedItemsChanged, so nothing is raised.
                    if (extensionSet.Count <= 0)
                    {
                        return;
                    }

                    foreach (var child in Model.FolderRootItem.Children)
                    {
                        string? extension = Path.GetExtension(child.FullPath)?.ToLower();
                        if (!string.IsNullOrWhiteSpace(extension) && child.PathType != PathType.LocalFolder && extensionSet.Contains(extension))
                        {
                            child.IsSelectedByCheckbox = true;
                        }
                    }
                }
                else if (Model.SelectFilter.CurrentSelectFilterItem.SelectFilterType == SelectFilterType.SelectAll)
                {
                    SelectAllByCheckbox();
                }
                else if (Model.SelectFilter.CurrentSelectFilterItem.SelectFilterType == SelectFilterType.None)
                {
                    ClearSelectedByCheckbox();
                }
                else if (Model.SelectFilter.CurrentSelectFilterItem.SelectFilterType == SelectFilterType.InverseAll)
                {
                    foreach (var child in Model.FolderRootItem.Children)
                    {
                        // Inverting flips each child's checkbox. It clears nothing first and adds
                        // nothing beyond the current children.
                        child.IsSelectedByCheckbox = !child.IsSelectedByCheckbox;
                    }
                }
            }

            this.SelectedItemsChanged();
        }

        protected void SelectItemBySelection()
        {
            if (Model?.SelectFilter is null || SelectedItems is null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(Model.SelectFilter.NameRegex))
            {
                if (!Model.SelectFilter.SelectAppend)
                {
                    SelectedItemsClear();
                }

                foreach (var child in Model.FolderRootItem.Children)
                {
                    if (IsNameMatch(child.Name, Model.SelectFilter.NameRegex!))
                    {
                        SelectedItems.Add(child);
                    }
                }
            }
            else if (Model.SelectFilter.CurrentSelectFilterItem is not null)
            {
                if (!Model.SelectFilter.SelectAppend)
                {
                    // InverseAll and SameExtension work from the existing selection, so it must
                    // not be cleared first.
                    if (Model.SelectFilter.CurrentSelectFilterItem.SelectFilterType != SelectFilterType.InverseAll && Model.SelectFilter.CurrentSelectFilterItem.SelectFilterType != SelectFilterType.SameExtension)
                    {
                        SelectedItemsClear();
                    }
                }
                if (Model.SelectFilter.CurrentSelectFilterItem.SelectFilterType == SelectFilterType.Folder)
                {
                    foreach (var child in Model.FolderRootItem.Children)
                    {
                        if (child.PathType == PathType.LocalFolder)
                        {
                            SelectedItems.Add(child);
                        }
                    }
                }
                else if (Model.SelectFilter.CurrentSelectFilterItem.SelectFilterType == SelectFilterType.File)
                {
                    foreach (var child in Model.FolderRootItem.Children)
                    {
                        if (child.PathType != PathType.LocalFolder)
                        {
                            SelectedItems.Add(child);
                        }
                    }
                }
                else if (Model.SelectFilter.CurrentSelectFilterItem.SelectFilterType == SelectFilterType.SameExtension)
                {
                    HashSet<string> extensionSet = new HashSet<string>();
                    foreach (FileFolderItem fileFolderItem in SelectedItems)
                    {
                        string? extension = Path.GetExtension(fileFolderItem.FullPath)?.ToLower();
                        if (!string.IsNullOrWhiteSpace(extension))
                        {
                            extensionSet.Add(extension);
                        }
                    }

                    if (extensionSet.Count <= 0)
                    {
                        return;
                    }

                    foreach (var child in Model.FolderRootItem.Children)
                    {
                        string? extension = Path.GetExtension(child.FullPath)?.ToLower();
                        // Folders are never added by extension, even when their name contains a
                        // dot.
                        if (!string.IsNullOrWhiteSpace(extension) && child.PathType != PathType.LocalFolder && extensionSet.Contains(extension))
                        {
                            SelectedItems.Add(child);
                        }
                    }
                }
                else if (Model.SelectFilter.CurrentSelectFilterItem.SelectFilterType == SelectFilterType.SelectAll)
                {
                    SelectAll();
                }
                else if (Model.SelectFilter.CurrentSelectFilterItem.SelectFilterType == SelectFilterType.None)
                {
                    SelectedItemsClear();
                }
                else if (Model.SelectFilter.CurrentSelectFilterItem.SelectFilterType == SelectFilterType.InverseAll)
                {
                    // Each child's membership in SelectedItems is toggled. Items that are not in
                    // Children are left untouched.
                    foreach (var child in Model.FolderRootItem.Children)
                    {
                        if (!SelectedItems.Contains(child))
                        {
                            SelectedItems.Add(child);
                        }
                        else
                        {
                            SelectedItems.Remove(child);
                        }
                    }
                }
            }

            this.SelectedItemsChanged();
        }

        public void OnParentMenuOpenning(object? sender, CancelEventArgs e)
        {
            // The background menu for the folder only opens when nothing is selected. With a
            // selection, the item menu applies instead.
            if (this.SelectedItems?.Count > 0)
            {
                e.Cancel = true;
                return;
            }

            var parentMenu = sender as ContextMenu;
            if (parentMenu is null || string.IsNullOrEmpty(Model?.FolderRootItem.FullPath))
            {
                e.Cancel = true;
                return;
            }
            if (!GetFolderMenuForParent(parentMenu))
            {
                e.Cancel = true;
            }
        }

        protected bool GetFolderMenuForParent(ContextMenu contextMenu)
        {
            if (contextMenu is null || string.IsNullOrEmpty(Model?.FolderRootItem.FullPath))
            {
                return false;
            }

            // The menu is rebuilt each time it opens, with the current folder as the only target.
            // A false result cancels the opening.
            contextMenu.Items.Clear();
            var selectedItems = new List<FileFolderItem> { new FolderItem(Model.FolderRootItem.FullPath) };
            var shellMenu = new ShellMenu
            {
                FileExplorerSetting = Model?.FileExplorerSetting,
            };
            return shellMenu.GetFolderMenuForParent(contextMenu.Items, selectedItems, null);
        }

        public void OnFileFolderItemContextMenuOpenning(object? sender, CancelEventArgs e)
        {
            var parentMenu = sender as ContextMenu;
            if (parentMenu is null || string.IsNullOrEmpty(Model?.FolderRootItem.FullPath))
            {
                e.Cancel = true;
                return;
            }

            if (!GetCurrentFileFolderMenu(parentMenu))
            {
                e.Cancel = true;
            }
        }

        protected List<FileFolderItem> GetSelectedFileFolderItems()
        {
            List<FileFolderItem> res = new List<FileFolderItem>();
            // In checkbox mode the result follows the order of Children. Otherwise it follows
            // SelectedItems and skips any element that is not a FileFolderItem.
            if (Model?.SelectFilter.ShowSelectCheckBox ?? false)
            {
                foreach (FileFolderItem fileFolderItem in Model.FolderRootItem.Children)
                {
                    if (fileFolderItem.IsSelectedByCheckbox)
                    {
                        res.Add(fileFolderItem);
                    }
                }
            }
            else
            {
                if (SelectedItems == null || SelectedItems.Count == 0)
                {
                    return res;
                }

                foreach (var selectedItem in SelectedItems)
                {
                    if (selectedItem is FileFolderItem fileFolderItem)
                    {
                        res.Add(fileFolderItem);
                    }
                }
            }

            return res;
        }

        protected bool GetCurrentFileFolderMenu(ContextMenu contextMenu)
        {
            // SelectedItems must be non-empty even in checkbox mode. After that, the targets come
            // from GetSelectedFileFolderItems, which in that mode reads the checkboxes.
            if (contextMenu is null || this.SelectedItems is null || this.SelectedItems.Count == 0)
            {
                return false;
            }

            contextMenu.Items.Clear();
            List<FileFolderItem> selectedItems = this.GetSelectedFileFolderItems();
            if (selectedItems.Count == 0)
            {
                return false;
            }

            var shellMenu = new ShellMenu
            {
                FileExplorerSetting = Model?.FileExplorerSetting,
            };
            return shellMenu.GetCurrentFileFolderMenu(contextMenu.Items, selectedItems, null);
        }

        public virtual void SelectedItemsClear()
        {
        }

        public void UpdateSelectedItems(List<FileFolderItem>? selectedItems)
        {
            if (selectedItems == null)
            {
                selectedItems = this.GetSelectedFileFolderItems();
            }

            // The selection is published to the shared FileHotkey instance. A null argument means
            // it is recomputed from the current selection.
            FileHotkey.Instance.FileExplorerSetting = this.Model?.FileExplorerSetting;
            if (selectedItems is not null && selectedItems.Count > 0)
            {
                FileHotkey.Instance.SelectedFileFolderItems = selectedItems;
                FileHotkey.Instance.ShellMenuType = ShellMenuType.MenuForCurrent;
            }
            else
            {
                // With nothing selected, the current real folder becomes the target of the parent
                // menu. For a virtual or missing path, SelectedFileFolderItems and ShellMenuType
                // are not set by this call.
                if (!File.Base.FolderUtils.IsVirtualPath(this.Model?.FolderRootItem.FullPath))
                {
                    if (!string.IsNullOrEmpty(this.Model?.FolderRootItem.FullPath) && Directory.Exists(this.Model.FolderRootItem.FullPath))
                    {
                        var newSelectedItems = new List<FileFolderItem> { new FolderItem(this.Model.FolderRootItem.FullPath) };
                        FileHotkey.Instance.SelectedFileFolderItems = newSelectedItems;
                        FileHotkey.Instance.ShellMenuType = ShellMenuType.MenuForParent;
                    }
                }
            }
        }
        protected void SelectionChanged()
        {
            var selectedItems = this.GetSelectedFileFolderItems();
            this.UpdateSelectedItems(selectedItems);

            if (this.Model is not null && selectedItems is not null)
            {
                // The count always reflects the list just published to FileHotkey.
                this.Model.SelectedItemCount = selectedItems.Count;

                long totalSize = 0;
                foreach (FileFolderItem? item in selectedItems)
                {
                    if (item is not null)
                    {
                        totalSize += item.FileSize;
                        // Any folder in the selection makes the byte total 0, because a folder's
                        // size is not summed here. Files at 100 and 250 bytes give 350; add one
                        // folder and the total is 0.
                        if (item.PathType == PathType.LocalFolder)
                        {
                            totalSize = 0;
                            break;
                        }
                    }
                }
                this.Model.SelectedByteCount = totalSize;
            }
        }
        protected DragDropManager? DragDropManager { get; set; }
        private void InitializeDragSelection()
        {
            dragSelectionCanvas = new Canvas { IsVisible = false };
            dragSelectionBorder = new Border
            {
                BorderBrush = new SolidColorBrush(Colors.Blue, opacity: 0.5),
                BorderThickness = new Thickness(1),
                Background = new SolidColorBrush(Colors.LightBlue, opacity: 0.5),
                CornerRadius = new CornerRadius(1)
            };
            dragSelectionCanvas.Children.Add(dragSelectionBorder);
            this.Children.Add(dragSelectionCanvas);
        }

        void FileListView_PointerReleased(object? sender, PointerReleasedEventArgs e)
        {
            if (dragSelectionStart != null)
            {
                if (dragSelectionBorder != null && dragSelectionCanvas.IsVisible)
                {
                    // The same 10-unit threshold as in PointerMoved, so a small drag never
                    // selects.
                    if (dragSelectionBorder.Width > 10 && dragSelectionBorder.Height > 10)
                    {
                        var dragSelectionRect = new Rect(Canvas.GetLeft(dragSelectionBorder), Canvas.GetTop(dragSelectionBorder),
                            dragSelectionBorder.Width, dragSelectionBorder.Height);

                        this.SelectReact(dragSelectionRect, e.KeyModifiers);
                    }
                }
            }
            // This runs on every release, even when no rectangle was drawn, so the next press
            // starts from a clean state.
            dragSelectionStart = null;
            dragSelectionCanvas.IsVisible = false;
        }

        void FileListView_PointerMoved(object? sender, PointerEventArgs e)
        {
            if (dragSelectionBorder == null || dragSelectionStart == null)
                return;

            if (dragSelectionStart.HasValue)
            {
                var properties = e.GetCurrentPoint(this).Properties;
                if (properties.IsLeftButtonPressed)
                {
                    var endPosition = e.GetPosition(this);

                    dragSelectionCanvas.IsVisible = true;
                    // Min and Abs keep the rectangle's size positive when dragging up or left. A
                    // start at (50,80) and a pointer at (20,30) give left 20, top 30, width 30 and
                    // height 50.
                    var x = Math.Min(dragSelectionStart.Value.X, endPosition.X);
                    var y = Math.Min(dragSelectionStart.Value.Y, endPosition.Y);
                    var width = Math.Abs(endPosition.X - dragSelectionStart.Value.X);
                    var height = Math.Abs(endPosition.Y - dragSelectionStart.Value.Y);

                    Canvas.SetLeft(dragSelectionBorder, x);
                    Canvas.SetTop(dragSelectionBorder, y);
                    dragSelectionBorder.Width = width;
                    dragSelectionBorder.Height = height;

                    // A rectangle of 10 or less in either direction counts as a click and leaves
                    // the selection alone. Holding Control keeps the existing selection so the
                    // rectangle adds to it.
                    if (dragSelectionBorder.Width > 10 && dragSelectionBorder.Height > 10 && !e.KeyModifiers.HasFlag(KeyModifiers.Control))
                    {
                        SelectedItemsClear();
                    }
                }
            }
        }

        void FileListView_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            // Any press clears the selection first. A drag start is only recorded for the left
            // button where the subclass allows it, and the base CanDragSelect always refuses.
            this.SelectedItemsClear();
            if (e.Properties.IsLeftButtonPressed && CanDragSelect(e.Source as Control))
            {
                var position = e.GetPosition(this);
                dragSelectionStart = position;
            }
        }

        protected virtual Control? MouseOnItems(Control? source)
        {
            return null;
        }

        protected virtual Control? MouseOnParent(Control? source)
        {
            return null;
        }

        protected virtual bool CanDragSelect(Control? source)
        {
            return false;
        }
        protected void HookDragDrop(Control control)
        {
            // The manager is created only once per load. Unloaded disposes it and sets it to null
            // so it can be hooked again.
            if (this.DragDropManager is not null)
            {
                return;
            }

            this.DragDropManager = new DragDropManager();
            this.DragDropManager.AttachDrapDrop(control, true);
            this.DragDropManager.CanDrag += this.CanDrag;
            // Dragged paths always come from the control's SelectedItems. Blank paths are skipped.
            this.DragDropManager.GetFileItems = (s) =>
            {
                List<string> res = new List<string>();
                if (this.SelectedItems != null && this.SelectedItems.Count > 0)
                {
                    foreach (var selectedItem in this.SelectedItems)
                    {
                        string? fullPath = (selectedItem as FileFolderItem)?.FullPath;
                        if (!string.IsNullOrWhiteSpace(fullPath))
                        {
                            res.Add(fullPath);
                        }
                    }
                }
                return res;
            };
            this.DragDropManager.GetDropFullPath += (sender, e) =>
            {
                // The drop target folder is taken from the DataContext of the control under the
                // drop. Any other DataContext gives null.
                var model = (e.Source as Control)?.DataContext as FileListViewModel;
                if (model is not null)
                {
                    return model.FolderRootItem?.FullPath;
                }
                return null;
            };
        }

        /// <summary>
        /// 覆寫DragDropManager 的 CanDrag
        /// </summary>
        public virtual bool CanDrag(object? sender, PointerEventArgs e)
        {
            // Dragging only starts over an item. The base MouseOnItems returns null, so the base
            // class never drags.
            if (this.MouseOnItems(e.Source as Control) is not null)
            {
                return true;
            }
            return false;
        }

        protected void Item_grid_DoubleTapped(object? sender, TappedEventArgs e)
        {
            this.Item_DoubleTapped(e, null, false);
        }
        void OnFileChanged(FileSystemChangeEvent arg)
        {
            // Refresh changes bound collections, so it is marshalled to the UI thread. Invoke
            // blocks the caller until the refresh finishes.
            Avalonia.Threading.Dispatcher.UIThread.Invoke(() =>
            {
                Model?.FolderRootItem.Refresh(false);
            });
        }
        void OnDirectoryChanged(FileSystemChangeEvent arg)
        {
            Avalonia.Threading.Dispatcher.UIThread.Invoke(() =>
            {
                Model?.FolderRootItem.Refresh(false);
            });
        }
    }
}
