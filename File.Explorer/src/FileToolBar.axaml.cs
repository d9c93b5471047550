/*
 * Turns toolbar clicks (back, forward, history menu, refresh, parent folder) into path changes on
 * the bound model's FileExplorerSetting.FullPath. The model is picked up whenever DataContext
 * changes, and the breadcrumb is handed its own sub-model at the same time. Back and forward first
 * step History, then apply the returned entry's path. The history menu is rebuilt each time it
 * opens, and refresh only raises RefreshEvent for a subscriber to handle.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using File.Model;

namespace File.Explorer;

public partial class FileToolBar : UserControl
{
    private FileToolBarModel? Model { get; set; }

    public FileToolBar()
    {
        // Subscribed before InitializeComponent so that a DataContext assigned during
        // initialization is still picked up.
        DataContextChanged += FileToolBar_DataContextChanged;
        InitializeComponent();
    }

    private void FileToolBar_DataContextChanged(object? sender, EventArgs e)
    {
        // A DataContext of any other type leaves Model null, which the navigation handlers treat
        // as a no-op.
        Model = DataContext as FileToolBarModel;
        fileBreadcrumb.DataContext = Model?.FileBreadcrumbModel;
    }

    private void GoBack_Click(object? sender, RoutedEventArgs e)
    {
        var history = Model?.History.GetBack();
        if (history == null || Model == null)
            return;
        Model.FileExplorerSetting.FullPath = history.FullPath;
    }

    private void GoForward_Click(object? sender, RoutedEventArgs e)
    {
        var history = Model?.History.GetForward();
        if (history == null || Model == null)
            return;
        Model.FileExplorerSetting.FullPath = history.FullPath;
    }
    private void HistoryMenu_Opening(object? sender, EventArgs e)
    {
        if (sender is not MenuFlyout menu || Model == null)
            return;

        menu.Items.Clear();
        // Walks HistoryItems from last to first, so the menu shows them in reverse of stored
        // order.
        for (int i = Model.History.HistoryItems.Count - 1; i >= 0; i--)
        {
            var item = Model.History.HistoryItems[i];

            var menuItem = new MenuItem
            {
                Header = item.FullPath,
                IsChecked = item.FullPath == Model.History.CurrentPath,
                ToggleType = MenuItemToggleType.Radio,

            };

            // The lambda captures this iteration's item, so each entry navigates to its own path
            // and marks it current in History.
            menuItem.Click += (s, e) =>
            {
                Model.FileExplorerSetting.FullPath = item.FullPath;
                Model.History.SetCurrent(item.FullPath);
            };

            menu.Items.Add(menuItem);
        }
    }

    public EventHandler? RefreshEvent { get; set; }

    private void Refresh_Click(object? sender, RoutedEventArgs e) => RefreshEvent?.Invoke(this, EventArgs.Empty);

    private void GoParent_Click(object? sender, RoutedEventArgs e)
    {
        // GetDirectoryName returns null for a root such as C:\ or a null path, which falls back to
        // the virtual computer location.
        var parent = System.IO.Path.GetDirectoryName(Model?.FullPath);
        if (string.IsNullOrWhiteSpace(parent))
            parent = SettingDefine.VirtualPathMyComputer;
        if (!string.IsNullOrWhiteSpace(parent))
        {
            if (Model != null)
                Model.FileExplorerSetting.FullPath = parent;
        }
    }
}
