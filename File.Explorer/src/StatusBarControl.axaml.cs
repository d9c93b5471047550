/*
 * Status bar code-behind that rounds the bottom corners to fit the window and fills a sort menu on
 * demand. The model is cached from DataContext, and both the Loaded handler and the menu read and
 * write its FileExplorerSetting. Corner shape is set at load and then follows the window's state,
 * while the menu is rebuilt from the current setting each time it opens.
 */
using Avalonia.Controls;
using Avalonia.LogicalTree;
using File.Model;
using System;
using System.Linq;

namespace File.Explorer;

public partial class StatusBarControl : UserControl
{
    /// <summary>
    /// Null until a DataContext of type StatusBarModel arrives; any other DataContext resets it to
    /// null.
    /// </summary>
    StatusBarModel? Model;
    public StatusBarControl()
    {
        this.DataContextChanged += (sender, e) =>
        {
            Model = DataContext as StatusBarModel;
        };
        this.Loaded += StatusBarControl_Loaded;
        InitializeComponent();
    }

    private void StatusBarControl_Loaded(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Corner setup runs only if the model is already set when the control loads.
        if (Model is null)
        {
            return;
        }
        if (Avalonia.Controls.TopLevel.GetTopLevel(this) is Avalonia.Controls.Window window && window != null)
        {

            // Chosen once at load: full-window mode rounds both bottom corners, otherwise only the
            // bottom-left one, so later changes to IsInFullWindow are not picked up here.
            var cornerRadius = Model.FileExplorerSetting.IsInFullWindow ? new Avalonia.CornerRadius(0, 0, 10, 10) : new Avalonia.CornerRadius(0, 0, 10, 0);
            var isMaxWindow = window.WindowState == Avalonia.Controls.WindowState.Maximized || window.WindowState == Avalonia.Controls.WindowState.FullScreen;
            borderMain.CornerRadius = isMaxWindow ? new Avalonia.CornerRadius(0) : cornerRadius;

            // Keeps the corners square while maximized or full screen and restores the radius
            // chosen at load otherwise.
            window.PropertyChanged += (d, s) =>
            {
                if (s.Property == Window.WindowStateProperty)
                {
                    var iskMaxWindow = window.WindowState == Avalonia.Controls.WindowState.Maximized || window.WindowState == Avalonia.Controls.WindowState.FullScreen;
                    borderMain.CornerRadius = iskMaxWindow ? new Avalonia.CornerRadius(0) : cornerRadius;
                }
            };
        }
    }

    void SortTypeMenu_Opening(object? sender, EventArgs e)
    {
        if (sender is not MenuFlyout flyout)
        {
            return;
        }
        // Clearing first lets each opening rebuild the items, so the checked marks match the
        // setting at that moment.
        flyout.Items.Clear();
        // Items appear in the enum's value order, each value once (some have two names).
        foreach (SortByType sortBy in System.Enum.GetValues(typeof(SortByType)).Cast<SortByType>().Distinct())
        {
            var item = new MenuItem
            {
                Header = Properties.Resource.ResourceManager.GetString(sortBy.ToString()) ?? sortBy.ToString(),
                Tag = sortBy,
                ToggleType = MenuItemToggleType.Radio,
                IsChecked = Model?.FileExplorerSetting.SortBy == sortBy
            };
            item.Click += (_, _) =>
            {
                if (Model is not null)
                {
                    // Clicking only updates the setting; the radio marks refresh on the next
                    // opening.
                    Model.FileExplorerSetting.SortBy = sortBy;
                }
            };
            flyout.Items.Add(item);
        }
        flyout.Items.Add(new Separator());
        var groupByItem = new MenuItem
        {
            Header = Properties.Resource.GroupBy,
        };
        foreach (GroupByType groupBy in System.Enum.GetValues(typeof(GroupByType)))
        {
            var item = new MenuItem
            {
                Header = Properties.Resource.ResourceManager.GetString(groupBy.ToString()) ?? groupBy.ToString(),
                Tag = groupBy,
                ToggleType = MenuItemToggleType.Radio,
                IsChecked = Model?.FileExplorerSetting.GroupBy == groupBy
            };
            item.Click += (_, _) =>
            {
                if (Model is not null)
                {
                    Model.FileExplorerSetting.GroupBy = groupBy;
                }
            };
            groupByItem.Items.Add(item);
        }

        var asc = new MenuItem
        {
            Header = Properties.Resource.Ascending,
            IsChecked = Model?.FileExplorerSetting.IsAscending ?? false,
            ToggleType = MenuItemToggleType.Radio
        };
        asc.Click += (_, _) =>
        {
            if (Model is not null)
            {
                Model.FileExplorerSetting.IsAscending = true;
            }
        };
        flyout.Items.Add(asc);

        var desc = new MenuItem
        {
            Header = Properties.Resource.Descending,
            IsChecked = Model?.FileExplorerSetting.IsAscending != true,
            ToggleType = MenuItemToggleType.Radio
        };
        desc.Click += (_, _) =>
        {
            if (Model is not null)
            {
                Model.FileExplorerSetting.IsAscending = false;
            }
        };
        flyout.Items.Add(desc);
    }
}
