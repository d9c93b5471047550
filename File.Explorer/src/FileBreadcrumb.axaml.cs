/*
 * Code-behind for a breadcrumb bar that switches between a trail of path-segment buttons and a
 * text box for typing a path. Navigation works by writing a new path into the model's
 * FileExplorerSetting.FullPath, from a segment click or an entered path. Right-clicks and the
 * bar's own menu fill their items through ShellMenu, and the sub-button opens a FolderMenu flyout
 * that shares the same setting object. The cached Model is refreshed on every DataContext change,
 * and handlers do nothing while it is null.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Styling;
using File.Base;
using File.Model;
using System;
using System.IO;
using Vanara.Windows.Shell;

namespace File.Explorer;

public partial class FileBreadcrumb : UserControl
{
    /// <summary>
    /// Cached cast of DataContext; it is null whenever the context is not a FileBreadcrumbModel.
    /// </summary>
    private FileBreadcrumbModel? Model { get; set; }

    public FileBreadcrumb()
    {
        // In the designer, a model with an empty path is supplied so the previewer has something
        // to bind.
        if (Avalonia.Controls.Design.IsDesignMode)
        {
            DataContext = new FileBreadcrumbModel(new File.Model.FileExplorerSetting() { FullPath = "" });
        }

        DataContextChanged += FileBreadcrumb_DataContextChanged;

        // textBox only exists after InitializeComponent, so the KeyDown hookup must follow it.
        InitializeComponent();
        textBox.KeyDown += TextBox_KeyDown;
    }

    private void FileBreadcrumb_DataContextChanged(object? sender, EventArgs e)
    {
        Model = this.DataContext as FileBreadcrumbModel;
    }

    private void NameButton_PointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        var dataContext = (sender as Button)?.DataContext;

        var breadcrumbItem = dataContext as BreadcrumbItem;
        if (breadcrumbItem == null || Model == null) return;

        var props = e.GetCurrentPoint(sender as Control).Properties;
        // Only a right-button release opens the segment menu; left clicks go through
        // NameButton_Click instead.
        if (props.PointerUpdateKind == PointerUpdateKind.RightButtonReleased)
        {
            NameButtonRightClick(sender as Button, breadcrumbItem);
        }
    }

    private void NameButtonRightClick(Button? sender, BreadcrumbItem breadcrumbItem)
    {
        if (breadcrumbItem == null || string.IsNullOrEmpty(breadcrumbItem.FullPath)) return;

        var menu = new ContextMenu();
        var item = new FolderItem(breadcrumbItem.FullPath);
        var shellMenu = new ShellMenu() { FileExplorerSetting = Model?.FileExplorerSetting };
        shellMenu.GetBreadcrumbButtonMenu(menu.Items, [item], null);
        // The segment stays highlighted while its menu is open, and the Closing handler clears the
        // highlight.
        breadcrumbItem.IsSelected = true;
        menu.Closing += (s, e) =>
        {
            breadcrumbItem.IsSelected = false;
        };
        menu.Placement = PlacementMode.Bottom;
        menu.Open(sender);
    }

    private void NameButton_Click(object? sender, RoutedEventArgs e)
    {
        var dataContext = (sender as Button)?.DataContext;

        var breadcrumbItem = dataContext as BreadcrumbItem;
        if (breadcrumbItem == null || Model == null) return;

        // The segment's path is passed through CleanPath before it becomes the new location.
        var fullPath = FolderShell.CleanPath(breadcrumbItem?.FullPath);
        Model.FileExplorerSetting.FullPath = fullPath;
    }

    private void SubButton_Click(object? sender, RoutedEventArgs e)
    {
        var dataContext = (sender as Button)?.DataContext;

        var breadcrumbItem = dataContext as BreadcrumbItem;
        if (breadcrumbItem == null || Model == null) return;

        SubButtonLeftClick(sender as Button, breadcrumbItem);
    }

    private void SubButtonLeftClick(Button? sender, BreadcrumbItem breadcrumbItem)
    {
        if (breadcrumbItem == null || string.IsNullOrEmpty(breadcrumbItem.FullPath) || Model == null) return;

        var flyout = new Flyout();
        var folderMenu = new FolderMenu();
        folderMenu.Model.FileExplorerSetting = Model.FileExplorerSetting;
        // The flyout hosts a FolderMenu pointed at this segment's path and given the same
        // FileExplorerSetting object as this bar.
        folderMenu.SetFullPath(breadcrumbItem.FullPath);
        flyout.Content = folderMenu;
        flyout.Placement = PlacementMode.Bottom;
        flyout.ShowMode = FlyoutShowMode.Standard;
        flyout.ShowAt(sender);
    }

    private void Panel_PointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        if (Model != null)
        {
            // Entering edit mode fills the box with the current path and selects it, so typing
            // replaces the whole path.
            Model.IsEditorModel = true;
            textBox.Text = Model.FullPath;
            textBox.Focus();
            textBox.SelectAll();
        }
    }

    private void TextBox_LostFocus(object? sender, RoutedEventArgs e)
    {
        if (Model != null)
        {
            // Focus moving into the text box's own flyout or context menu keeps edit mode on, so
            // those menus stay usable.
            if (textBox.ContextFlyout?.IsOpen == true) return;

            if (textBox.ContextMenu?.IsOpen == true) return;

            Model.IsEditorModel = false;
        }
    }

    private void TextBox_KeyDown(object? sender, KeyEventArgs e)
    {
        if (Model == null) return;

        if (e.Key == Key.Enter)
        {
            e.Handled = true;

            var path = textBox.Text ?? "";

            if (!string.IsNullOrEmpty(path))
            {
                // Virtual paths are applied exactly as typed. Other text goes through GetRealPath
                // and is applied only if that directory exists, so a mistyped folder leaves the
                // location unchanged. Edit mode ends in every case.
                if (FolderUtils.IsVirtualPath(path))
                {
                    Model.FileExplorerSetting.FullPath = path;
                }
                else
                {
                    path = FolderUtils.GetRealPath(textBox.Text ?? "");

                    if (Directory.Exists(path))
                    {
                        Model.FileExplorerSetting.FullPath = path;
                    }
                }
            }
            Model.IsEditorModel = false;
        }
        else if (e.Key == Key.Escape)
        {
            // Escape leaves edit mode without navigating and drops whatever was typed.
            e.Handled = true;

            Model.IsEditorModel = false;
        }
    }

    private void BreadcrumbMenu_Opening(object? sender, EventArgs e)
    {
        if (sender is not MenuFlyout breadcrumbMenu || string.IsNullOrEmpty(Model?.FullPath)) return;

        // The menu is emptied and rebuilt on each opening, so its items always match the current
        // path.
        breadcrumbMenu.Items.Clear();

        var item = new FolderItem(Model.FullPath);
        var shellMenu = new ShellMenu { FileExplorerSetting = Model?.FileExplorerSetting };

        shellMenu.GetBreadcrumbMenu(breadcrumbMenu.Items, [item], null);
    }
}
