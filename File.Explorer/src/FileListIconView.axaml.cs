/*
 * Shows a folder's children as a grid of ThumbnailView items and keeps its own selection list. It
 * handles clicks with Ctrl and Shift, rubber-band selection, Ctrl+wheel zoom and keyboard
 * navigation. Every selection change goes through _SelectedItemsAdd, _SelectedItemsRemove or
 * _SelectedItemsClear, which keep each item's IsSelected flag in step with _selectedItems.
 * SelectedItemsChanged then publishes the index of _lastSelectedItem to the Model and raises
 * SelectionChanged. BeginLoad hides the content and polls in the background for the children to
 * finish loading, and ChildrenLoaded then shows either the grid or an empty-folder message.
 * Up/Down navigation reads the on-screen positions of realized elements in itemsRepeater, so it
 * only works across items that currently have a control.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Avalonia.Input.Platform;
using Avalonia.Platform.Storage;
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using File.Explorer.Properties;

namespace File.Explorer;

public partial class FileListIconView : FileListViewBase
{
    /// <summary>
    /// Selected items in the order they were added. Its first element is the anchor for Shift-click
    /// ranges, and each member has IsSelected set to true by the add helper.
    /// </summary>
    private readonly ObservableCollection<FileFolderItem> _selectedItems;
    /// <summary>
    /// Focus item whose index is written to Model.SelectedItemIndex; keyboard navigation starts
    /// from it. _SelectedItemsClear does not reset it, so it can still point at an item that is no
    /// longer selected.
    /// </summary>
    private FileFolderItem _lastSelectedItem;
    /// <summary>
    /// The one context menu opened from an item; any previous menu is closed before a new one is
    /// built.
    /// </summary>
    private ContextMenu _contextMenuItem;

    public FileListIconView()
    {
        InitializeComponent();

        _selectedItems = [];
        // A double tap on empty space passes a null item and false. A tap on an item is handled in
        // OnItemDoubleTapped, which passes the item and true.
        DoubleTapped += (sender, e) => Item_DoubleTapped(e, null, false);
        Loaded += (s, e) => HookDragDrop(this);
    }

    #region TapEvent

    private void OnItemDoubleTapped(object sender, TappedEventArgs e)
    {
        if (sender is ThumbnailView thumbnailView)
        {
            if (thumbnailView.DataContext is FileFolderItem item)
            {
                Item_DoubleTapped(e, item, true);
                // Marking the event handled keeps this view-level DoubleTapped handler from also
                // running for the same tap.
                e.Handled = true;
            }
        }
    }

    private void OnItemPointerPressed(object sender, PointerPressedEventArgs e)
    {
        // Press only marks the event handled; the selection is decided on release, in
        // OnItemPointerReleased.
        e.Handled = true;
    }

    private void OnItemPointerReleased(object sender, PointerReleasedEventArgs e)
    {
        if (sender is not ThumbnailView thumbnailView)
        {
            return;
        }

        if (thumbnailView.DataContext is not FileFolderItem item)
        {
            return;
        }


        // A right-button release never changes the selection here. It replaces any open menu, and
        // the new menu opens only if GetCurrentFileFolderMenu reports that it filled it.
        if (e.Properties.PointerUpdateKind == PointerUpdateKind.RightButtonReleased)
        {
            if (_contextMenuItem != null)
            {
                _contextMenuItem.Close();
            }

            _contextMenuItem = new ContextMenu();
            if (GetCurrentFileFolderMenu(_contextMenuItem))
            {
                _contextMenuItem.Open(thumbnailView);
            }

            e.Handled = true;
            return;
        }

        bool ctrlPress = e.KeyModifiers.HasFlag(KeyModifiers.Control);
        bool shiftPress = e.KeyModifiers.HasFlag(KeyModifiers.Shift);

        // Shift ranges are anchored on the first item in _selectedItems, not on _lastSelectedItem.
        // For example, with item 3 selected, Shift-clicking item 7 clears the selection and adds
        // items 3 to 7.
        FileFolderItem first = _selectedItems.FirstOrDefault();
        if (shiftPress && first != null && Model?.FolderRootItem.Children != null)
        {
            int index1 = Model.FolderRootItem.Children.IndexOf(first);
            int index2 = Model.FolderRootItem.Children.IndexOf(item);
            // _lastSelectedItem is updated before the index check, so it changes even when an
            // index is -1 and no range is added.
            _lastSelectedItem = item;

            if (index1 >= 0 && index2 >= 0)
            {
                // With Ctrl+Shift, the range is added to the existing selection instead of
                // replacing it.
                if (!ctrlPress)
                {
                    _SelectedItemsClear();
                }

                int startIndex = Math.Min(index1, index2);
                int endIndex = Math.Max(index1, index2);
                for (int i = startIndex; i <= endIndex; i++)
                {
                    FileFolderItem itemTmp = Model.FolderRootItem.Children[i];
                    _SelectedItemsAdd(itemTmp);
                }
            }
        }
        else if (ctrlPress)
        {
            // Ctrl toggles the item. Removing it leaves _lastSelectedItem unchanged; adding it
            // makes it the focus item.
            if (_selectedItems.Contains(item))
            {
                _SelectedItemsRemove(item);
            }
            else
            {
                _SelectedItemsAdd(item);
                _lastSelectedItem = item;
            }
        }
        else
        {
            // The selection is kept only when the right button is still held and the item is
            // already selected. In every other case the clicked item becomes the sole selection.
            if (!e.Properties.IsRightButtonPressed || !_selectedItems.Contains(item))
            {
                _SelectedItemsClear();

                _SelectedItemsAdd(item);
                _lastSelectedItem = item;
            }
        }

        // Called on every branch, even when nothing changed, such as a Shift-click whose anchor is
        // no longer among the children.
        SelectedItemsChanged();
        e.Handled = true;
    }

    #endregion

    #region Select

    /// <summary>
    /// This view allows double-tap and drag-select from any source control.
    /// </summary>
    protected override bool CanDoubleTapped(Control source)
    {
        return true;
    }

    protected override bool CanDragSelect(Control source)
    {
        return true;
    }

    /// <summary>
    /// Hands the base class the live collection itself, so it always sees the current selection.
    /// </summary>
    protected override System.Collections.IList SelectedItems => _selectedItems;

    /// <summary>
    /// Does not notify listeners, which SelectAll does. It leaves _lastSelectedItem on the last
    /// child.
    /// </summary>
    private void _SelectAll()
    {
        if (Model?.FolderRootItem.Children != null)
        {
            _SelectedItemsClear();
            foreach (FileFolderItem item in Model.FolderRootItem.Children)
            {
                _SelectedItemsAdd(item);
                _lastSelectedItem = item;
            }
        }
    }

    /// <summary>
    /// Flags are reset before the list is emptied so no item keeps IsSelected true after it leaves
    /// the selection. Checkbox selection is not touched.
    /// </summary>
    private void _SelectedItemsClear()
    {
        foreach (FileFolderItem item in _selectedItems)
        {
            item.IsSelected = false;
        }

        _selectedItems.Clear();
    }

    /// <summary>
    /// IsSelected is set to false even when the item is not in the list; a null item is ignored.
    /// </summary>
    private void _SelectedItemsRemove(FileFolderItem item)
    {
        if (item == null)
        {
            return;
        }

        item.IsSelected = false;
        if (_selectedItems.Contains(item))
        {
            _selectedItems.Remove(item);
        }
    }
    /// <summary>
    /// Adding an item that is already selected only sets its flag again, so the list never holds
    /// duplicates.
    /// </summary>
    private void _SelectedItemsAdd(FileFolderItem item)
    {
        if (item == null)
        {
            return;
        }

        item.IsSelected = true;
        if (!_selectedItems.Contains(item))
        {
            _selectedItems.Add(item);
        }
    }

    public override void SelectAll()
    {
        _SelectAll();
        SelectedItemsChanged();
    }

    public override void SelectedItemsClear()
    {
        _SelectedItemsClear();
        SelectedItemsChanged();
    }

    /// <summary>
    /// When _lastSelectedItem is no longer among the children, IndexOf gives -1 and that is
    /// written. When it is null, the Model's index is left unchanged.
    /// </summary>
    public override void SelectedItemsChanged()
    {
        if (_lastSelectedItem != null && Model != null)
        {
            Model.SelectedItemIndex = Model.FolderRootItem.Children.IndexOf(_lastSelectedItem);
        }

        SelectionChanged();
    }

    #endregion

    /// <summary>
    /// Ctrl+wheel zoom. Only the sign of Delta.Y matters, and a zero delta counts as shrinking.
    /// </summary>
    private void listBox_PointerWheelChanged(object? sender, PointerWheelEventArgs e)
    {
        if (Model == null)
        {
            return;
        }

        if (e.KeyModifiers.HasFlag(KeyModifiers.Control))
        {
            double add = e.Delta.Y > 0 ? Model.FileExplorerSetting.ThumbnailSizeStep : -Model.FileExplorerSetting.ThumbnailSizeStep;

            // The new scale is the stepped icon size divided by the default size, clamped to
            // [MinScale, MaxScale]. For example, with a current size of 96, a step of 16 and a
            // default of 64, wheeling up gives (96+16)/64 = 1.75.
            double value = (Model.FileExplorerSetting.CurrentIconSize + add) / Model.FileExplorerSetting.DefaultThumbnailSize;
            if (value < Model.FileExplorerSetting.MinScale)
                value = Model.FileExplorerSetting.MinScale;

            if (value > Model.FileExplorerSetting.MaxScale)
                value = Model.FileExplorerSetting.MaxScale;

            Model.FileExplorerSetting.Scale = value;

            e.Handled = true;
        }
    }

    /// <summary>
    /// Hides both the grid and the empty message until ChildrenLoaded decides which one to show.
    /// </summary>
    protected override void BeginLoad()
    {
        scrollViewer.IsVisible = false;
        emptyFolder.IsVisible = false;
        // After a one-second wait, the background task polls every 500 ms for at most 100 rounds,
        // so a load that ends within the first second never shows the bar. The flag is read on the
        // pool thread, but the bar is changed only through the UI dispatcher.
        Task.Run(() =>
        {
            Task.Delay(1000).Wait();
            for (int i = 0; i < 100; i++)
            {
                Dispatcher.UIThread.InvokeAsync(() =>
                {
                    // With a null Model this evaluates to false, so the bar stays hidden. The loop
                    // below then runs all 100 rounds, because its test also gives false.
                    progressBar.IsVisible = (Model?.FolderRootItem.IsChildrenLoaded == false);
                });

                if (Model?.FolderRootItem.IsChildrenLoaded ?? false)
                {
                    break;
                }
                else
                {
                    Task.Delay(500).Wait();
                }
            }
        });
    }

    /// <summary>
    /// Only a non-empty folder shows the scroll viewer, re-sorts, publishes the selection and takes
    /// focus.
    /// </summary>
    protected override void ChildrenLoaded()
    {
        if (Model == null || itemsRepeater == null)
        {
            return;
        }

        if (Model.FolderRootItem.Children.Count <= 0)
        {
            emptyFolder.IsVisible = true;
            // Tells a path that no longer exists apart from a folder that exists but is empty.
            if (!System.IO.File.Exists(Model.FolderRootItem.FullPath) && !System.IO.Directory.Exists(Model.FolderRootItem.FullPath))
            {
                emptyFolder.Text = Resource.FolderNotExist2;
            }
            else
            {
                emptyFolder.Text = Resource.EmptyFolder;
            }
        }
        else
        {
            scrollViewer.IsVisible = true;
            ReSort();
            SelectedItemsChanged();
            if (!ReloadNotSetFocus)
            {
                itemsRepeater.Focus();
            }

            // The flag suppresses focus for one load only, and it is reset only on this non-empty
            // path.
            ReloadNotSetFocus = false;
        }
    }

    /// <summary>
    /// Makes the item the sole selection and focus item without notifying; callers follow with
    /// SelectedItemsChanged.
    /// </summary>
    protected void SelectItem(FileFolderItem? fileFolderItem)
    {
        if (fileFolderItem == null)
        {
            return;
        }

        _SelectedItemsClear();
        _SelectedItemsAdd(fileFolderItem);
        _lastSelectedItem = fileFolderItem;
    }

    /// <summary>
    /// The index is captured now, and 100 ms later the element at that index is brought into view
    /// on the UI thread. If that element has no realized control by then, nothing happens.
    /// </summary>
    private void ScrollIntoView(FileFolderItem item)
    {
        if (Model?.FolderRootItem.Children != null)
        {
            var index = Model.FolderRootItem.Children.IndexOf(item);
            if (index >= 0)
            {
                _ = Task.Delay(100).ContinueWith(_ =>
                {
                    Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        var control = itemsRepeater.TryGetElement(index);
                        if (control == null)
                        {
                            return;
                        }

                        control.BringIntoView();
                    });
                });
            }
        }
    }

    /// <summary>
    /// The rectangle is in this control's coordinates, so each realized item is translated into the
    /// same space before testing. Without Ctrl, both the normal and the checkbox selection start
    /// empty.
    /// </summary>
    protected override void SelectReact(Rect rect, KeyModifiers keyModifiers)
    {
        if (itemsRepeater == null || Model == null)
        {
            return;
        }

        if ((keyModifiers & KeyModifiers.Control) == 0)
        {
            _SelectedItemsClear();
            ClearSelectedByCheckbox();
        }

        foreach (Visual v in itemsRepeater.Children)
        {
            if (v.DataContext is FileFolderItem item)
            {
                // TranslatePoint returns null when the two visuals share no common tree; such
                // items are skipped.
                var p = v.TranslatePoint(new Point(0, 0), this);
                if (p != null)
                {
                    Rect rectIcon = new Rect(p.Value, v.Bounds.Size);
                    if (rect.Intersects(rectIcon))
                    {
                        // In checkbox mode only the checkbox flag is set, and _lastSelectedItem
                        // does not move.
                        if (Model.SelectFilter.ShowSelectCheckBox)
                        {
                            item.IsSelectedByCheckbox = true;
                        }
                        else
                        {
                            _SelectedItemsAdd(item);
                            _lastSelectedItem = item;
                        }
                    }
                }
            }
        }

        SelectedItemsChanged();
    }

    #region Hotkey

    /// <summary>
    /// Selects the first child and scrolls to it.
    /// </summary>
    private void ScrollToTop_Click(object? sender, RoutedEventArgs e)
    {
        if (Model?.FolderRootItem.Children.Count > 0)
        {
            FileFolderItem item = Model.FolderRootItem.Children[0];
            SelectItemAndScroll(item);
        }
    }

    public override bool IsHotkeyEnable(KeyGesture keyGesture)
    {
        // Space is left to the Quick view hotkey, as in the Details view.
        return keyGesture != new KeyGesture(Key.Space, KeyModifiers.None);
    }

    /// <summary>
    /// With no children, every gesture goes to the base handler. Otherwise item is the focus item
    /// at the time the key was pressed.
    /// </summary>
    public override void OnHotkey(KeyGesture keyGesture)
    {
        if (Model?.FolderRootItem.Children == null || Model?.FolderRootItem.Children.Count <= 0)
        {
            base.OnHotkey(keyGesture);
            return;
        }

        FileFolderItem? item = _lastSelectedItem;
        if (keyGesture == new KeyGesture(Key.A, KeyModifiers.Control))
        {
            SelectAll();
        }
        else if (keyGesture == new KeyGesture(Key.Home, KeyModifiers.None)
            || keyGesture == new KeyGesture(Key.Home, KeyModifiers.Control)
            || keyGesture == new KeyGesture(Key.Home, KeyModifiers.Shift)
            || keyGesture == new KeyGesture(Key.End, KeyModifiers.None)
            || keyGesture == new KeyGesture(Key.End, KeyModifiers.Control)
            || keyGesture == new KeyGesture(Key.End, KeyModifiers.Shift))
        {
            // Home with any of the three modifiers targets the first child, and End targets the
            // last. Nothing happens when there is no focus item.
            FileFolderItem? first;
            if (keyGesture == new KeyGesture(Key.Home, KeyModifiers.None)
                || keyGesture == new KeyGesture(Key.Home, KeyModifiers.Control)
                || keyGesture == new KeyGesture(Key.Home, KeyModifiers.Shift))
            {
                first = Model?.FolderRootItem.Children[0];
            }
            else
            {
                first = Model?.FolderRootItem.Children.LastOrDefault();
            }

            if (first != null && item != null)
            {
                // Shift adds the range from the focus item to the target without clearing. For
                // example, with focus on 4 of 10 items, Shift+End adds items 4 to 9 and moves
                // focus to 9. Without Shift, the target becomes the sole selection.
                if (keyGesture.KeyModifiers == KeyModifiers.Shift)
                {
                    int firstIndex = Model.FolderRootItem.Children.IndexOf(item);
                    int currentIndex = Model.FolderRootItem.Children.IndexOf(first);
                    for (int i = Math.Min(firstIndex, currentIndex); i <= Math.Max(firstIndex, currentIndex); i++)
                    {
                        FileFolderItem itemTmp = Model.FolderRootItem.Children[i];
                        _SelectedItemsAdd(itemTmp);
                    }

                    _lastSelectedItem = first;
                    SelectedItemsChanged();
                    ScrollIntoView(first);
                }
                else
                {
                    SelectItemAndScroll(first);
                }
            }
        }
        else if (keyGesture == new KeyGesture(Key.Left, KeyModifiers.None)
            || keyGesture == new KeyGesture(Key.Right, KeyModifiers.None)
            || keyGesture == new KeyGesture(Key.Left, KeyModifiers.Shift)
            || keyGesture == new KeyGesture(Key.Right, KeyModifiers.Shift))
        {
            // Left and Right move one index. With no focus item, Left picks the last child and
            // Right the first.
            FileFolderItem? current = null;
            if (item == null)
            {
                if (keyGesture.Key == Key.Left)
                    current = Model?.FolderRootItem.Children.LastOrDefault();
                else if (keyGesture.Key == Key.Right)
                    current = Model?.FolderRootItem.Children.FirstOrDefault();
            }
            else
            {
                int index = Model.FolderRootItem.Children.IndexOf(item);
                if (keyGesture.Key == Key.Left)
                    index--;
                else if (keyGesture.Key == Key.Right)
                    index++;

                // Indexes are clamped to the list, so Left on item 0 stays on item 0.
                if (index < 0)
                    index = 0;

                if (index >= Model.FolderRootItem.Children.Count)
                    index = Model.FolderRootItem.Children.Count - 1;

                current = Model.FolderRootItem.Children[index];
            }

            if (current != null)
            {
                if (keyGesture.KeyModifiers == KeyModifiers.Shift)
                {
                    // Shift onto an item that is already selected removes the previous focus item,
                    // shrinking the selection. For example, with 2 and 3 selected and focus on 3,
                    // Shift+Left removes 3 and moves focus to 2.
                    if (_selectedItems.Contains(current))
                    {
                        _SelectedItemsRemove(item);
                    }
                    else
                    {
                        _SelectedItemsAdd(current);
                    }

                    _lastSelectedItem = current;
                    SelectedItemsChanged();
                    ScrollIntoView(current);
                }
                else
                {
                    SelectItemAndScroll(current);
                }
            }
            else
            {
                base.OnHotkey(keyGesture);
            }
        }
        else if (keyGesture == new KeyGesture(Key.Up, KeyModifiers.None)
            || keyGesture == new KeyGesture(Key.Down, KeyModifiers.None)
            || keyGesture == new KeyGesture(Key.Up, KeyModifiers.Shift)
            || keyGesture == new KeyGesture(Key.Down, KeyModifiers.Shift))
        {
            FileFolderItem? current = null;
            if (item == null)
            {
                if (keyGesture.Key == Key.Down)
                    current = Model?.FolderRootItem.Children.LastOrDefault();
                else if (keyGesture.Key == Key.Up)
                    current = Model?.FolderRootItem.Children.FirstOrDefault();
            }
            else
            {
                // Up and Down look for the item in the same column of the neighbouring row.
                current = GetFileFolderItem(item, keyGesture.Key);
            }

            // Without a focus item or a vertical neighbour, the gesture goes to the base handler.
            if (current != null && item != null)
            {
                if (keyGesture.KeyModifiers == KeyModifiers.Shift)
                {
                    int oldIndex = Model.FolderRootItem.Children.IndexOf(item);
                    int newIndex = Model.FolderRootItem.Children.IndexOf(current);

                    // isSelected records whether the target was already selected. For example,
                    // with focus on 5 in rows of four, Shift+Down adds 6 to 9. A later Shift+Up
                    // back to the selected item 5 removes 6 to 9 and keeps 5.
                    bool isSelected = _selectedItems.Contains(current);
                    for (int i = Math.Min(oldIndex, newIndex); i <= Math.Max(oldIndex, newIndex); i++)
                    {
                        FileFolderItem itemTmp = Model.FolderRootItem.Children[i];
                        if (_selectedItems.Contains(itemTmp))
                        {
                            if (i != newIndex && isSelected)
                            {
                                _SelectedItemsRemove(itemTmp);
                            }
                        }
                        else
                        {
                            _SelectedItemsAdd(itemTmp);
                        }
                    }

                    _lastSelectedItem = current;
                    SelectedItemsChanged();
                    ScrollIntoView(current);
                }
                else
                {
                    SelectItemAndScroll(current);
                }
            }
            else
            {
                base.OnHotkey(keyGesture);
            }
        }
        else
        {
            base.OnHotkey(keyGesture);
        }
    }

    /// <summary>
    /// Walks up to 99 items before or after the current one and returns the first whose horizontal
    /// centre lies within 10 px of the current item's, which is the same column in the next row. It
    /// returns null at the list edge, at the first item without a realized control, or when the
    /// current item has none.
    /// </summary>
    private FileFolderItem? GetFileFolderItem(FileFolderItem fileFolderItem, Key key)
    {
        int index = Model.FolderRootItem.Children.IndexOf(fileFolderItem);
        Control? control = itemsRepeater.TryGetElement(index);
        if (control == null)
        {
            return null;
        }

        if (key == Key.Up)
        {
            for (int i = 1; i < 100; i++)
            {
                if (index - i < 0)
                {
                    break;
                }

                Control? control1 = itemsRepeater.TryGetElement(index - i);
                if (control1 == null)
                {
                    break;
                }

                if (Math.Abs(control1.Bounds.Center.X - control.Bounds.Center.X) < 10)
                {
                    return Model.FolderRootItem.Children[index - i];
                }
            }
        }
        else if (key == Key.Down)
        {
            for (int i = 1; i < 100; i++)
            {
                if (index + i >= Model.FolderRootItem.Children.Count)
                {
                    break;
                }

                Control? control1 = itemsRepeater.TryGetElement(index + i);
                if (control1 == null)
                {
                    break;
                }

                if (Math.Abs(control1.Bounds.Center.X - control.Bounds.Center.X) < 10)
                {
                    return Model.FolderRootItem.Children[index + i];
                }
            }
        }

        return null;
    }


    /// <summary>
    /// Makes the item the sole selection, notifies listeners, then scrolls to it; a null item is
    /// ignored.
    /// </summary>
    protected override void SelectItemAndScroll(FileFolderItem fileFolderItem)
    {
        if (fileFolderItem == null)
        {
            return;
        }

        SelectItem(fileFolderItem);
        SelectedItemsChanged();
        ScrollIntoView(fileFolderItem);
    }

    #endregion

    /// <summary>
    /// Returns the ThumbnailView that contains the source control, or null when the pointer is not
    /// over an item.
    /// </summary>
    protected override Control? MouseOnItems(Control source)
    {
        if (source == null)
        {
            return null;
        }

        return source.FindAncestorOfType<ThumbnailView>();
    }
}
