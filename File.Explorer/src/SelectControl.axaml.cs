/*
 * Presents a filter's items as a selectable menu and writes the user's choice back into that
 * filter. The constructor gives the control a fresh SelectFilter before InitMenu reads its items
 * into NavMenuItemInfos. Picking an entry sets the filter's current item, clears its name pattern
 * and closes the surrounding popup, while Apply copies the typed text into NameRegex.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using File.Base;
using File.Model;
using System.Collections.ObjectModel;

namespace File.Explorer;

public partial class SelectControl : UserControl
{
    public static readonly StyledProperty<SelectFilter> SelectFilterProperty =
        AvaloniaProperty.Register<SelectControl, SelectFilter>(nameof(SelectFilter), new SelectFilter());

    public SelectFilter SelectFilter
    {
        get => GetValue(SelectFilterProperty);
        set => SetValue(SelectFilterProperty, value);
    }

    public ObservableCollection<NavMenuItemInfo> NavMenuItemInfos { get; set; } = new();

    public SelectControl()
    {
        InitializeComponent();
        Loaded += SelectControl_Loaded;
        // Must run before InitMenu, which reads this filter's items.
        SetCurrentValue(SelectFilterProperty, new SelectFilter());
        InitMenu();
    }

    private void SelectControl_Loaded(object? sender, RoutedEventArgs e)
    {
        // Setting this to null raises SelectionChanged, but the handler ignores a null selection.
        navMenu.SelectedItem = null;
    }

    private void InitMenu()
    {
        NavMenuItemInfos.Clear();
        if (SelectFilter == null)
        {
            return;
        }

        // These framing separators carry a null SelectFilterItem, so selecting one would set
        // CurrentSelectFilterItem to null.
        NavMenuItemInfos.Add(new NavMenuItemInfo { Header = null, IsSeparator = true, SelectFilterItem = null });

        foreach (var filterItem in SelectFilter.SelectFilterItems)
        {
            NavMenuItemInfos.Add(new NavMenuItemInfo
            {
                Header = filterItem.Name == "-" ? null : filterItem.Name,
                IsSeparator = filterItem.Name == "-",
                SelectFilterItem = filterItem
            }
            );
        }

        NavMenuItemInfos.Add(new NavMenuItemInfo { Header = null, IsSeparator = true, SelectFilterItem = null });
    }

    private void NavMenu_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (navMenu.SelectedItem is not NavMenuItemInfo selectedItem)
        {
            return;
        }

        // Cleared so a name pattern from an earlier Apply does not carry over to the newly chosen
        // item.
        SelectFilter.NameRegex = string.Empty;
        SelectFilter.CurrentSelectFilterItem = selectedItem.SelectFilterItem;
        CloseContextMenu(sender);
    }

    private static void CloseContextMenu(object? sender)
    {
        var contextMenu = (sender as Control)?.Parent;
        // If the sender has no Popup ancestor in the logical tree, nothing is closed.
        contextMenu = contextMenu?.FindLogicalAncestorOfType<Avalonia.Controls.Primitives.Popup>();
        if (contextMenu == null) return;
        (contextMenu as Avalonia.Controls.Primitives.Popup)?.Close();
    }

    private void Apply_Click(object? sender, RoutedEventArgs e)
    {
        SelectFilter.NameRegex = selectByName.Text;
    }
}
