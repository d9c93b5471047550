/*
 * Shows file conflicts and lets the user choose how each one is resolved. Two context flyouts are
 * rebuilt every time they open. The bulk flyout passes the chosen operation to Model.SetAll. The
 * per-row flyout sets the operation on the single ConflictFileEntry under it. OK runs Model.Apply
 * and then raises OKEvent, while Cancel only raises CancelEvent.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using File.Copy.Properties;
using System;

namespace File.Copy;

public partial class ConflictView : UserControl
{
    /// <summary>
    /// Both events are raised with this view as sender and EventArgs.Empty, and have no handler
    /// until a caller assigns one.
    /// </summary>
    public EventHandler? OKEvent;
    public EventHandler? CancelEvent;

    public ConflictViewModel? Model { get; set; }

    public ConflictView()
    {
        Model = new();
        // DataContext is assigned only here, so replacing Model later does not change what the
        // markup binds to.
        DataContext = this.Model;
        InitializeComponent();
    }

    private void MenuFlyoutAll_Opening(object sender, EventArgs e)
    {
        if ((sender is not MenuFlyout menu))
            return;

        // Clearing first stops a second opening from appending a duplicate set of items.
        menu.Items.Clear();

        AddForFiles(ConflictOperationType.OverwriteTarget, menu);
        AddForFiles(ConflictOperationType.OverwriteOlderTarget, menu);
        AddForFiles(ConflictOperationType.OverwriteSmallerTarget, menu);

        menu.Items.Add(new Separator());

        AddForFiles(ConflictOperationType.RenameSource, menu);
        AddForFiles(ConflictOperationType.RenameTarget, menu);
        AddForFiles(ConflictOperationType.RenameSmaller, menu);
        AddForFiles(ConflictOperationType.RenameBigger, menu);
        AddForFiles(ConflictOperationType.RenameOlder, menu);
        AddForFiles(ConflictOperationType.RenameNewer, menu);

        menu.Items.Add(new Separator());

        AddForFiles(ConflictOperationType.SkipAll, menu);

        menu.Items.Add(new Separator());

        var item = new MenuItem
        {
            Header = Resource.RenameSetting,
            Icon = new IconPacks.Avalonia.PhosphorIcons.PackIconPhosphorIcons { Kind = IconPacks.Avalonia.PhosphorIcons.PackIconPhosphorIconsKind.Gear }
        };

        // The settings window opens as a modal dialog over the owning window when one is found in
        // the logical tree, and otherwise as a free-standing window.
        item.Click += (x, y) =>
        {
            var window = new SettingWindow();
            var parentWindow = this.GetLogicalParent<Window>();
            if (parentWindow is not null)
                window.ShowDialog(parentWindow);
            else
                window.Show();
        };

        menu.Items.Add(item);
    }

    private void AddForFiles(ConflictOperationType conflictOperation, MenuFlyout menuFlyout)
    {
        var item = new MenuItem
        {
            Header = ConflictFileEntry.GetFilesTitle(conflictOperation),
        };

        // The operation is captured per item, and the click does nothing while Model is null.
        item.Click += (sender, e) => this.Model?.SetAll(conflictOperation);

        item.Icon = new IconPacks.Avalonia.PhosphorIcons.PackIconPhosphorIcons
        {
            Kind = ConflictFileEntry.GetIcon(conflictOperation)
        };

        menuFlyout.Items.Add(item);
    }

    private void MenuFlyout_Opening(object sender, EventArgs e)
    {
        // If the flyout's target is not bound to a ConflictFileEntry, the menu is left untouched
        // rather than cleared.
        if ((sender is not MenuFlyout menu) || menu?.Target?.DataContext is not ConflictFileEntry fileEntry)
            return;

        menu.Items.Clear();

        AddOneFile(ConflictOperationType.OverwriteTarget, fileEntry, menu);
        AddOneFile(ConflictOperationType.OverwriteOlderTarget, fileEntry, menu);
        AddOneFile(ConflictOperationType.OverwriteSmallerTarget, fileEntry, menu);

        menu.Items.Add(new Separator());

        AddOneFile(ConflictOperationType.RenameSource, fileEntry, menu);
        AddOneFile(ConflictOperationType.RenameTarget, fileEntry, menu);
        AddOneFile(ConflictOperationType.RenameSmaller, fileEntry, menu);
        AddOneFile(ConflictOperationType.RenameBigger, fileEntry, menu);
        AddOneFile(ConflictOperationType.RenameOlder, fileEntry, menu);
        AddOneFile(ConflictOperationType.RenameNewer, fileEntry, menu);

        menu.Items.Add(new Separator());

        AddOneFile(ConflictOperationType.SkipAll, fileEntry, menu);
    }

    private void AddOneFile(ConflictOperationType conflictOperation, ConflictFileEntry conflictFileEntry, MenuFlyout menuFlyout)
    {
        var item = new MenuItem
        {
            Header = ConflictFileEntry.GetOneFileTitle(conflictOperation),
            IsChecked = conflictOperation == conflictFileEntry.ConflictOperationType,
            ToggleType = MenuItemToggleType.Radio
        };

        // Only this entry changes; other rows keep their operation.
        item.Click += (sender, e) => conflictFileEntry.ConflictOperationType = conflictOperation;

        item.Icon = new IconPacks.Avalonia.PhosphorIcons.PackIconPhosphorIcons
        {
            Kind = ConflictFileEntry.GetIcon(conflictOperation)
        };

        menuFlyout.Items.Add(item);
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        // Cancel skips Model.Apply, so choices made in the flyouts are not applied.
        CancelEvent?.Invoke(this, EventArgs.Empty);
    }

    private void OK_Click(object sender, RoutedEventArgs e)
    {
        // Apply runs before OKEvent is raised, so handlers see the applied choices.
        this.Model?.Apply();
        OKEvent?.Invoke(this, EventArgs.Empty);
    }
}
