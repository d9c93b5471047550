/*
 * Lists the computer's drives in a control that creates and binds its own view model. Double
 * left-clicking a drive card writes that drive's path into the shared explorer setting, and
 * opening the context menu rebuilds its items for the selected drive through ShellMenu.
 */
using System.ComponentModel;
using Avalonia.Controls;
using Avalonia.Interactivity;
using IconPacks.Avalonia.PhosphorIcons;
using Ursa.Controls;

namespace File.Explorer;
public partial class MyComputerView : UserControl
{
    public MyComputerViewModel Model { get; }

    public MyComputerView()
    {
        Model = new MyComputerViewModel();
        DataContext = Model;

        InitializeComponent();
    }

    private void DriveCard_PointerPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
    {
        // Only a double click acts; single clicks stay unhandled.
        if (e.ClickCount == 2)
        {
            if (e.Properties.IsLeftButtonPressed && Model.FileExplorerSetting != null)
            {
                if (sender is Control control)
                {
                    if (control.DataContext is DiskDriveItem diskDrive)
                    {
                        Model.FileExplorerSetting.FullPath = diskDrive.FullPath;
                        e.Handled = true;
                    }
                }
            }
        }
    }

    protected void OnFileFolderItemContextMenuOpenning(object? sender, CancelEventArgs e)
    {
        if (sender is not ContextMenu control)
        {
            e.Cancel = true;
            return;
        }
        // Clearing first keeps items from an earlier opening out of the menu.
        control.Items.Clear();
        // The menu follows the list's selected drive rather than the clicked control, and without
        // a selection the menu is cancelled.
        var diskDrive = lstDrives.SelectedItem is DiskDriveItem clickedDrive ? FileFolderItem.CreateFromDriveInfo(new(clickedDrive.FullPath)) : null;
        if (diskDrive is null)
        {
            e.Cancel = true;
            return;
        }
        var menu = new ShellMenu
        {
            FileExplorerSetting = Model?.FileExplorerSetting,
        };
        menu.GetCurrentFileFolderMenu(control.Items, [diskDrive]);
    }
}
