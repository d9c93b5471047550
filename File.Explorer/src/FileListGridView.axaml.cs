/*
 * Shows a folder's children as rows in an Avalonia DataGrid, as the grid form of the shared
 * file-list base view. When loading starts, the grid and empty-folder text are hidden and a
 * background poll shows a progress bar. When the children arrive, the columns are rebuilt from the
 * model's column header infos and the name column is sorted. Grid sorting, Ctrl+wheel zoom,
 * rectangle selection, checkbox selection and Home/End keys are turned into model settings or
 * selection changes. Static cell pointer handlers keep a multi-selection intact when the user
 * presses on it, so the selection can be dragged.
 */
using File.Model;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Collections;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Threading;
using Avalonia.VisualTree;
using File.Explorer.Properties;
using IconPacks.Avalonia.PhosphorIcons;
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace File.Explorer
{
    public partial class FileListGridView : FileListViewBase
    {
        /// <summary>
        /// Set only while DataGrid_Sorting writes IsAscending, so that ReSort returns early if it
        /// runs during that write instead of sorting the grid a second time.
        /// </summary>
        private bool _disableReSort;
        /// <summary>
        /// Process-wide guard so the static class handlers in Init are registered once, however
        /// many views are built.
        /// </summary>
        private static bool inited;
        /// <summary>
        /// The column info collection the current columns were built from. CreateColumn compares
        /// against it by reference to skip rebuilding when nothing changed.
        /// </summary>
        private ObservableCollection<ColumnHeaderInfo> _currentColumnHeaderInfo;
        /// <summary>
        /// Set by DataGridCell_PointerPressed when the press lands on an already selected item.
        /// DataGridCell_PointerReleased reads it and clears it.
        /// </summary>
        private bool _maybeDrag;

        public static void Init()
        {
            if (inited)
            {
                return;
            }
            inited = true;
            // The handlers are registered on the DataGridCell class with handledEventsToo set to
            // true, so they still run after the grid has handled the pointer event. Each cell
            // forwards the event to the FileListGridView it sits in, or does nothing if it has
            // none.
            DataGridCell.PointerPressedEvent.AddClassHandler<DataGridCell>((cell, e) => cell.FindAncestorOfType<FileListGridView>()?.DataGridCell_PointerPressed(cell, e),
           RoutingStrategies.Direct | RoutingStrategies.Bubble, true);
            DataGridCell.PointerReleasedEvent.AddClassHandler<DataGridCell>((cell, e) => cell.FindAncestorOfType<FileListGridView>()?.DataGridCell_PointerReleased(cell, e),
               RoutingStrategies.Direct | RoutingStrategies.Bubble, true);
        }

        public FileListGridView()
        {
            InitializeComponent();
            // The constructor calls Init, which makes the registration lazy. Only the first call
            // has any effect.
            Init();
        }

        protected override bool CanDoubleTapped(Control source)
        {
            // Double taps are rejected under the same rule as drag selection, so a double tap on a
            // header or button does not open an item.
            return CanDragSelect(source);
        }

        protected override bool CanDragSelect(Control source)
        {
            // Walks up the logical parents from the source to this view. A null source counts as
            // grid content and is allowed.
            var current = source;
            if (current is null)
            {
                return true;
            }
            while (current is not null && current != this)
            {
                var name = current.GetType().Name;
                // Matches on type names: any ancestor whose type name contains Header, Column or
                // Button blocks the gesture. Header clicks therefore sort instead of starting a
                // selection rectangle.
                if (name.Contains("Header") || name.Contains("Column") || name.Contains("Button"))
                {
                    return false;
                }

                current = current.Parent as Control;
            }

            return true;
        }


        protected override void ModelChanged()
        {
            var vm = Model;
        }

        private void DataGrid_Sorting(object sender, DataGridColumnEventArgs e)
        {
            // Only columns built by CreateColumn carry a SortByComparer. Other columns, or a
            // missing model, leave the settings untouched.
            if (e.Column.CustomSortComparer is not SortByComparer customSorter || Model is null)
            {
                return;
            }
            Model.FileExplorerSetting.SortBy = customSorter.SortBy;
            // The column's sort description is read through reflection on a non-public instance
            // method. If the method is not found, only SortBy is saved.
            var method = e.Column.GetType().GetMethod("GetSortDescription", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            if (method != null)
            {
                var sortDescription = (Avalonia.Collections.DataGridSortDescription)method.Invoke(e.Column, null);
                if (sortDescription != null)
                {
                    this._disableReSort = true;
                    // Stores the opposite of the description's current direction: a Descending or
                    // other non-Ascending direction makes IsAscending true, and Ascending makes it
                    // false.
                    Model.FileExplorerSetting.IsAscending = sortDescription.Direction != ListSortDirection.Ascending;
                    this._disableReSort = false;
                }
                else
                {
                    // With no sort description on the column, the setting falls back to ascending.
                    Model.FileExplorerSetting.IsAscending = true;
                }
            }
        }

        protected override IList SelectedItems => dataGrid.SelectedItems;

        public override void SelectAll()
        {
            this.dataGrid.SelectAll();
        }

        private void DataGrid_PointerWheelChanged(object sender, PointerWheelEventArgs e)
        {
            if (Model is null)
            {
                return;
            }
            // Only Ctrl+wheel zooms. A plain wheel is left unhandled, so the grid scrolls as
            // usual.
            if (e.KeyModifiers.HasFlag(KeyModifiers.Control))
            {
                // The new scale is the icon size after one step, divided by the default size, then
                // clamped. For example, with a current size of 32, a step of 8 and a default of
                // 32, wheeling up gives (32+8)/32 = 1.25, which is then held between MinScale and
                // MaxScale.
                double step = e.Delta.Y > 0 ? Model.FileExplorerSetting.ThumbnailSizeStep : -Model.FileExplorerSetting.ThumbnailSizeStep;
                double scale = (Model.FileExplorerSetting.CurrentIconSize + step) / Model.FileExplorerSetting.DefaultIconSize;
                if (scale < Model.FileExplorerSetting.MinScale)
                {
                    scale = Model.FileExplorerSetting.MinScale;
                }

                if (scale > Model.FileExplorerSetting.MaxScale)
                {
                    scale = Model.FileExplorerSetting.MaxScale;
                }

                Model.FileExplorerSetting.Scale = scale;
                // Marked handled so the zoom gesture does not also scroll the grid.
                e.Handled = true;
            }
        }


        protected override void BeginLoad()
        {
            // Both the grid and the empty-folder message stay hidden until ChildrenLoaded decides
            // which one to show.
            dataGrid.IsVisible = false;
            emptyFolder.IsVisible = false;
            // Runs on the thread pool, because ShowProgressWhileLoading blocks with waits between
            // its polls.
            Task.Run(ShowProgressWhileLoading);
        }

        protected override void ChildrenLoaded()
        {
            if (Model is null || dataGrid is null)
            {
                return;
            }
            // An empty result shows the message instead of the grid. The message tells a path that
            // exists neither as a file nor as a directory apart from a folder that really is
            // empty.
            if (Model.FolderRootItem.Children.Count <= 0)
            {
                emptyFolder.IsVisible = true;
                dataGrid.IsVisible = false;
                if (!System.IO.File.Exists(Model.FolderRootItem.FullPath) && !Directory.Exists(Model.FolderRootItem.FullPath))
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
                emptyFolder.IsVisible = false;
                dataGrid.IsVisible = true;
                // The grid takes focus unless the reload asked not to. The flag is reset each
                // time, so it only affects one load.
                if (!ReloadNotSetFocus)
                {
                    dataGrid.Focus();
                }

                ReloadNotSetFocus = false;
                // Returns null when the columns were not rebuilt. In that case no sort is applied
                // here.
                var firstColumn = CreateColumn(Model);
                // The sort is posted to the UI dispatcher so it runs after the newly added columns
                // are in place. The name column is sorted in the direction held by IsAscending.
                Dispatcher.UIThread.InvokeAsync(() =>
                {
                    firstColumn?.Sort(Model.FileExplorerSetting.IsAscending ? ListSortDirection.Ascending : ListSortDirection.Descending);
                });
            }
        }

        DataGridColumn CreateColumn(FileListViewModel vm)
        {
            // The model returns the column infos. When it gives back the same collection instance
            // and no full refresh is pending, the existing columns are kept and null is returned.
            var columnInfos = this.Model?.GetColumnHeaderInfos();
            if (ReferenceEquals(_currentColumnHeaderInfo, columnInfos) && !_fullRefresh)
            {
                return null;
            }
            // The full-refresh request is used up here, even when the new infos turn out to be
            // null.
            _fullRefresh = false;
            _currentColumnHeaderInfo = columnInfos;
            if (_currentColumnHeaderInfo is null)
            {
                return null;
            }
            DataGridColumn firstColumn = null;
            dataGrid.Columns.Clear();
            // These bindings use the view model as their source, not the row, so every cell
            // follows the shared font and icon size settings. Each binding object is reused for
            // all the cells built below.
            var bindingCurrentFontSize = new Avalonia.Data.Binding { Source = vm, Path = "FileExplorerSetting.CurrentFontSize" };
            var bindingIconSize = new Avalonia.Data.Binding { Source = vm, Path = "FileExplorerSetting.CurrentIconSize" };
            var bindingIconMaskSize = new Avalonia.Data.Binding { Source = vm, Path = "FileExplorerSetting.CurrentIconMaskSize" };
            var bindingIconTextSpase = new Avalonia.Data.Binding { Source = vm, Path = "FileExplorerSetting.IconTextSpace" };
            // The selection checkbox column is added first, so it becomes column 0 when it is
            // shown.
            if (vm.ShowSelectCheckBox)
            {
                // Add a column with checkbox
                var checkboxColumn = CreateCheckboxColumn();
                dataGrid.Columns.Add(checkboxColumn);
            }
            foreach (var item in _currentColumnHeaderInfo)
            {
                // The info whose binding path is DisplayText becomes the star-width name column,
                // with icon, mask and three text parts. It is the column returned for the initial
                // sort; if more than one info matched, the last one would be returned.
                if (item.BindingPath == "DisplayText")
                {
                    var dataColumn = new DataGridTemplateColumn()
                    {
                        Header = item.Text,
                        Width = new DataGridLength(1, DataGridLengthUnitType.Star),
                        CustomSortComparer = new SortByComparer(item.SortByType, true),
                        CanUserSort = true,
                    };
                    dataColumn.CellTemplate = new FuncDataTemplate<object?>((value, _) =>
                    {
                        var stackPanel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(5, 5, 0, 5) };
                        var panel = new Panel();
                        stackPanel.Children.Add(panel);
                        // This margin is read once, when the cell is built, so later changes to
                        // IconTextSpace only apply to new cells.
                        panel.Margin = new Thickness(0, 0, vm.FileExplorerSetting.IconTextSpace, 0);
                        var image = new Image();
                        // The global setting picks whether the row shows its Thumbnail or its Icon
                        // property. It is read each time a cell is created.
                        if (Setting.Instance?.FileListViewShowThumbnail ?? false)
                        {
                            image.Bind(Image.SourceProperty, new Avalonia.Data.Binding() { Path = "Thumbnail" });
                        }
                        else
                        {
                            image.Bind(Image.SourceProperty, new Avalonia.Data.Binding() { Path = "Icon" });
                        }
                        image.Bind(Image.WidthProperty, bindingIconSize);
                        image.Bind(Image.HeightProperty, bindingIconSize);
                        panel.Children.Add(image);//Icon

                        var iconMaskImage = new Image();
                        iconMaskImage.Bind(Image.SourceProperty, new Avalonia.Data.Binding() { Path = "IconMask" });
                        iconMaskImage.Bind(Image.WidthProperty, bindingIconMaskSize);
                        iconMaskImage.Bind(Image.HeightProperty, bindingIconMaskSize);
                        // The mask image is hidden whenever the row has no IconMask.
                        iconMaskImage.Bind(Image.IsVisibleProperty, new Avalonia.Data.Binding() { Path = "IconMask", Converter = Avalonia.Data.Converters.ObjectConverters.IsNotNull });
                        // The mask alignment is copied once, when the cell is built, and is not
                        // bound.
                        iconMaskImage.VerticalAlignment = vm.FileExplorerSetting.IconMaskVerticalAlignment;
                        iconMaskImage.HorizontalAlignment = vm.FileExplorerSetting.IconMaskHorizontalAlignment;
                        panel.Children.Add(iconMaskImage);

                        var displayTextPrefixBlock = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
                        displayTextPrefixBlock.Bind(TextBlock.TextProperty, new Avalonia.Data.Binding() { Path = "DisplayTextPrefix" });
                        displayTextPrefixBlock.Bind(TextBlock.FontSizeProperty, bindingCurrentFontSize);
                        // The foreground follows the theme resource through an observable, so a
                        // theme change recolours cells that already exist.
                        displayTextPrefixBlock.Bind(TextBlock.ForegroundProperty, Resources.GetResourceObservable("SemiColorText1"));
                        stackPanel.Children.Add(displayTextPrefixBlock);//Text
                        // The display text is split into prefix, centre and suffix parts. The
                        // centre part is drawn bold in the warning colour and the other two in the
                        // normal text colour.
                        var displayTextCenterBlock = new TextBlock { VerticalAlignment = VerticalAlignment.Center, FontWeight = Avalonia.Media.FontWeight.Bold };
                        displayTextCenterBlock.Bind(TextBlock.TextProperty, new Avalonia.Data.Binding() { Path = "DisplayTextCenter" });
                        displayTextCenterBlock.Bind(TextBlock.FontSizeProperty, bindingCurrentFontSize);
                        displayTextCenterBlock.Bind(TextBlock.ForegroundProperty, Resources.GetResourceObservable("SemiColorWarning"));
                        stackPanel.Children.Add(displayTextCenterBlock);//Text
                        var displayTextSuffixBlock = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
                        displayTextSuffixBlock.Bind(TextBlock.TextProperty, new Avalonia.Data.Binding() { Path = "DisplayTextSuffix" });
                        displayTextSuffixBlock.Bind(TextBlock.FontSizeProperty, bindingCurrentFontSize);
                        displayTextSuffixBlock.Bind(TextBlock.ForegroundProperty, Resources.GetResourceObservable("SemiColorText1"));
                        stackPanel.Children.Add(displayTextSuffixBlock);//Text
                        return stackPanel;
                    });
                    dataGrid.Columns.Add(dataColumn);
                    firstColumn = dataColumn;
                }
                else
                {
                    // Every other column has a fixed width and one text block bound to the info's
                    // binding path, aligned as the info specifies.
                    var dataColumn = new DataGridTemplateColumn()
                    {
                        Header = item.Text,
                        Width = new DataGridLength(item.Width),
                        CanUserSort = true,
                        IsReadOnly = true,
                        CustomSortComparer = new SortByComparer(item.SortByType, true)
                    };
                    dataColumn.CellTemplate = new FuncDataTemplate<object?>((value, _) =>
                    {
                        var stackPanel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(5, 0), VerticalAlignment = VerticalAlignment.Center };
                        var textBlock = new TextBlock { Margin = new Thickness(0), HorizontalAlignment = item.HorizontalAlignment, VerticalAlignment = VerticalAlignment.Center };
                        textBlock.Bind(TextBlock.TextProperty, new Avalonia.Data.Binding() { Path = item.BindingPath });
                        textBlock.Bind(TextBlock.FontSizeProperty, bindingCurrentFontSize);
                        textBlock.Bind(TextBlock.ForegroundProperty, Resources.GetResourceObservable("SemiColorText1"));
                        stackPanel.Children.Add(textBlock);//Text
                        return stackPanel;
                    });
                    dataGrid.Columns.Add(dataColumn);
                }
            }
            return firstColumn;
        }

        DataGridTemplateColumn CreateCheckboxColumn()
        {
            // The checkbox column cannot be sorted and is not read-only, so the row checkboxes can
            // be edited. Its header checkbox selects or clears all rows.
            return new DataGridTemplateColumn()
            {
                Header = "",  // No header for this column
                Width = new DataGridLength(50),
                CanUserSort = false, // Disable sorting for this column
                IsReadOnly = false, // The checkbox column should not be read-only
                HeaderTemplate = new FuncDataTemplate<object>((value, e) =>
                {
                    var checkBox = new Avalonia.Controls.CheckBox()
                    {
                        Margin = new Thickness(0, 0, 10, 0)
                        , HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                        VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center
                    };
                    checkBox.SetValue(ToolTip.TipProperty, Resource.SelectAll);

                    checkBox.IsCheckedChanged += (sender, d) =>
                        {
                            // An indeterminate header state triggers nothing. Only true or false
                            // select all or clear, and the tooltip is switched to describe the
                            // next action.
                            if (checkBox.IsChecked == null)
                            {
                                return;
                            }
                            if (checkBox.IsChecked!.Value)
                            {
                                checkBox.SetValue(ToolTip.TipProperty, Resource.SelectNone);
                                SelectAllByCheckbox();
                            }
                            else
                            {
                                checkBox.SetValue(ToolTip.TipProperty, Resource.SelectAll);
                                ClearSelectedByCheckbox();
                            }
                        };
                    checkBox.Loaded += (_, t) =>
                            {
                                // When loaded, the header checkbox hides the first PathIcon in the
                                // grid two levels above it, if there is one.
                                if (checkBox.Parent?.Parent is Avalonia.Controls.Grid grid)
                                {
                                    var pathIcon = grid.Children.FirstOrDefault(x => x is PathIcon) as PathIcon;
                                    if (pathIcon is not null)
                                    {
                                        pathIcon.IsVisible = false;
                                    }
                                }
                            };
                    return checkBox;
                })
                // Binding for each row's checkbox
                ,
                CellTemplate = new FuncDataTemplate<object?>((value, _) =>
                {
                    var checkBox = new Avalonia.Controls.CheckBox()
                    {
                        Margin = new Thickness(5, 0),
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center
                    };
                    // Two-way binding writes each click straight into the row's
                    // IsSelectedByCheckbox, so this selection is kept on the item rather than in
                    // the grid.
                    checkBox.Bind(CheckBox.IsCheckedProperty, new Avalonia.Data.Binding("IsSelectedByCheckbox") { Mode = BindingMode.TwoWay });
                    return checkBox;
                }),
            };
        }

        private void OnHeaderContextMenuOpenning(object sender, CancelEventArgs e)
        {
        }

        protected override void SelectItemAndScroll(FileFolderItem fileFolderItem)
        {
            if (fileFolderItem == null)
            {
                return;
            }
            // Selects the item and scrolls it into view on column 0. A null item is ignored and
            // the selection is kept.
            dataGrid.SelectedItem = fileFolderItem;
            dataGrid.ScrollIntoView(dataGrid.SelectedItem, dataGrid.Columns[0]);
        }

        protected override void SelectReact(Rect rect, KeyModifiers keyModifiers)
        {
            if (dataGrid is null || Model is null)
            {
                return;
            }
            // Only row containers present in the visual tree are tested, so rows that have no
            // container at the moment cannot be picked by the rectangle.
            var rows = dataGrid.GetVisualDescendants().OfType<DataGridRow>();
            // Without Ctrl, both the grid selection and the checkbox selection are cleared first.
            // With Ctrl, the rectangle adds to what is already selected.
            if ((keyModifiers & KeyModifiers.Control) == 0)
            {
                dataGrid.SelectedItems.Clear();
                ClearSelectedByCheckbox();
            }
            foreach (var row in rows)
            {
                if (!row.IsVisible)
                {
                    continue;
                }
                // The row's bounds are moved into this view's coordinates so they can be compared
                // with the selection rectangle. A failed translation puts the row at the origin.
                var rowScreenRect = new Rect(row.TranslatePoint(new Point(), this).GetValueOrDefault(), row.Bounds.Size);
                if (rect.Intersects(rowScreenRect))
                {
                    if (row.DataContext is not FileFolderItem fileFolderItem)
                    {
                        continue;
                    }
                    // In checkbox mode, the rectangle ticks the rows' checkboxes instead of adding
                    // them to the grid selection.
                    if (Model.SelectFilter.ShowSelectCheckBox)
                    {
                        fileFolderItem.IsSelectedByCheckbox = true;
                    }
                    else
                    {
                        if (!dataGrid.SelectedItems.Contains(fileFolderItem))
                        {
                            dataGrid.SelectedItems.Add(fileFolderItem);
                        }
                    }
                }
            }
            // Listeners are notified once, after all rows have been processed.
            SelectedItemsChanged();
        }

        protected override void ReSort()
        {
            if (Model is null || _disableReSort)
            {
                return;
            }
            // Applies the saved direction to the first column whose comparer matches the saved
            // SortBy. Nothing is sorted if no column matches.
            foreach (var column in dataGrid.Columns)
            {
                if (column.CustomSortComparer is not SortByComparer customSorter)
                {
                    continue;
                }
                if (customSorter.SortBy == Model?.FileExplorerSetting.SortBy)
                {
                    column.Sort(Model.FileExplorerSetting.IsAscending ? ListSortDirection.Ascending : ListSortDirection.Descending);
                    break;
                }
            }
        }

        private void ScrollToTop_Click(object sender, RoutedEventArgs e)
        {
            if (Model?.FolderRootItem.Children.Count > 0)
            {
                // Selecting happens at once, while the scroll is posted to the dispatcher so it
                // runs after the grid has applied the new selection.
                dataGrid.SelectedIndex = 0;
                Dispatcher.UIThread.InvokeAsync(() => dataGrid.ScrollIntoView(dataGrid.SelectedItem, dataGrid.Columns[0]));
            }
        }

        public override void SelectedItemsClear()
        {
            dataGrid.SelectedItems.Clear();
            SelectedItemsChanged();
        }

        public override void SelectedItemsChanged()
        {
            SelectionChanged();
        }

        public override bool IsHotkeyEnable(KeyGesture keyGesture)
        {
            // Claims Home and End, with or without Ctrl, for this grid. Every other gesture is
            // left to the base view.
            if (keyGesture == new KeyGesture(Key.Home, 0)
                || keyGesture == new KeyGesture(Key.End, 0)
                || keyGesture == new KeyGesture(Key.Home, KeyModifiers.Control)
                || keyGesture == new KeyGesture(Key.End, KeyModifiers.Control)
                )
            {
                return true;
            }
            return base.IsHotkeyEnable(keyGesture);
        }

        public override void OnHotkey(KeyGesture keyGesture)
        {
            if (keyGesture == new KeyGesture(Key.Home, 0) || keyGesture == new KeyGesture(Key.Home, KeyModifiers.Control))
            {
                dataGrid.SelectedIndex = 0;
                dataGrid.ScrollIntoView(dataGrid.SelectedItem, dataGrid.Columns[0]);
            }
            else if (keyGesture == new KeyGesture(Key.End, 0) || keyGesture == new KeyGesture(Key.End, KeyModifiers.Control))
            {
                // Selects the last child. Without a model the index falls back to 0.
                dataGrid.SelectedIndex = (Model?.FolderRootItem.Children.Count - 1) ?? 0;
                dataGrid.ScrollIntoView(dataGrid.SelectedItem, dataGrid.Columns[0]);
            }
            else
            {
                base.OnHotkey(keyGesture);
            }
        }
        public void DataGridCell_PointerReleased(object sender, PointerReleasedEventArgs e)
        {
            // Acts only on the release that follows a press DataGridCell_PointerPressed held back.
            // The flag is cleared before any other check, so each press is used at most once.
            if (!_maybeDrag)
            {
                return;
            }
            _maybeDrag = false;
            if (e.GetCurrentPoint(this).Properties.PointerUpdateKind != PointerUpdateKind.LeftButtonReleased)
            {
                return;
            }
            // Ctrl or Shift releases are left alone, so modifier-based selection keeps working.
            if ((e.KeyModifiers & KeyModifiers.Control) > 0 || (e.KeyModifiers & KeyModifiers.Shift) > 0)
            {
                return;
            }
            if ((sender as DataGridCell)?.DataContext is not FileFolderItem fileFolderItem)
            {
                return;
            }


            //拖拽时用
            if (dataGrid.SelectedItems.Count > 1 && dataGrid.SelectedItems.Contains(fileFolderItem))
            {
                dataGrid.SelectedItems.Clear();
                dataGrid.SelectedItems.Add(fileFolderItem);
                SelectedItemsChanged();
                e.Handled = true;
            }
        }

        public void DataGridCell_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            // Only left-button presses without Ctrl or Shift on a row item are considered.
            if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            {
                return;
            }
            if ((e.KeyModifiers & KeyModifiers.Control) > 0 || (e.KeyModifiers & KeyModifiers.Shift) > 0)
            {
                return;
            }

            if ((sender as DataGridCell)?.DataContext is not FileFolderItem fileFolderItem)
            {
                return;
            }
            // Pressing on an item that is already selected is marked handled, so the grid does not
            // collapse a multi-selection and the whole selection can still be dragged. Any needed
            // narrowing waits until the release.
            if (dataGrid.SelectedItems.Contains(fileFolderItem))
            {
                e.Handled = true;
                _maybeDrag = true;
            }
        }

        protected override Control MouseOnItems(Control source)
        {
            if (source is null)
            {
                return null;
            }
            // Returns the row under the pointer source, or null when the source is outside any
            // row.
            return source.FindAncestorOfType<DataGridRow>();
        }

        private void DataGrid_DoubleTapped(object sender, TappedEventArgs e)
        {
            // Passes the grid's selected item and whether the tap landed on a row, so the base
            // view can tell a double tap on an item from one on empty space.
            Item_DoubleTapped(e, dataGrid.SelectedItem as FileFolderItem, MouseOnItems(e.Source as Control) != null);
        }

        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Model is not null)
            {
                // Keeps the model's selected index in step with the grid before listeners are
                // notified.
                Model.SelectedItemIndex = dataGrid.SelectedIndex;
            }
            SelectedItemsChanged();
        }

        private void FileListGridView_Loaded(object sender, RoutedEventArgs e)
        {
            // Drag-and-drop handling is attached once the view is loaded.
            HookDragDrop(this);
        }

        private void ShowProgressWhileLoading()
        {
            if (Model is null)
            {
                return;
            }
            // Waits one second first, so the progress bar only appears for loads that take longer
            // than that.
            Task.Delay(1000).Wait();
            // Polls up to 100 times at 500 ms, about 50 more seconds. Each pass posts the bar's
            // visibility to the UI thread and stops as soon as the children are loaded.
            for (int i = 0; i < 100; i++)
            {
                Dispatcher.UIThread.InvokeAsync(() =>
                {
                    progressBar.IsVisible = Model?.FolderRootItem.IsChildrenLoaded == false;
                });
                if (Model?.FolderRootItem.IsChildrenLoaded ?? false)
                {
                    break;
                }
                Task.Delay(500).Wait();
            }
        }
    }
}
