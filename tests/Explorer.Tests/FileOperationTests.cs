/*
 * Drives the explorer's file jobs through the same controls a user meets: tool bars that ShellMenu
 * builds into a context menu, the copy caret's flyout, the delete confirmation dialog, hotkeys
 * pressed on a headless window and a simulated drop. Each test makes real folders on disk, raises
 * Click on a button or menu item found by position or header, then polls the disk, the clipboard
 * or the owned windows with WaitFor, because copies, moves and deletes finish after the click
 * returns. Copy and cut store their choice for a later paste from another tool bar, so within a
 * test the copy step must run before the paste step. Dialogs open over
 * GlobalParam.Instance.WindowMain, which tests set before triggering them.
 */
using System.ComponentModel;
using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Input.Raw;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.VisualTree;
using File.Explorer;
using File.Explorer.Properties;
using File.Explorer.Shell;
using File.Model;
using static Explorer.Tests.TestApp;

namespace Explorer.Tests;

/// <summary>
/// The file jobs as the context menus run them: the menu's tool bar (copy, cut, paste, delete),
/// the copy caret's flyout (full path, checksums), New and the tree's Pin folder.
/// </summary>
public class FileOperationTests
{
    /// <summary>
    /// Wraps each path as the item type the menus take. An existing directory becomes a FolderItem
    /// and anything else becomes a FileItem, so a path that doesn't exist yet is treated as a file.
    /// </summary>
    private static List<FileFolderItem> Items(params string[] paths) =>
        paths.Select(p => Directory.Exists(p) ? (FileFolderItem)new FolderItem(p) : new FileItem(new FileInfo(p))).ToList();

    /// <summary>The tool bar of a file row's menu, or of the list background's (forParent).</summary>
    private static List<Button> ToolBar(List<FileFolderItem> items, bool forParent = false)
    {
        // The menu is never opened. ShellMenu only fills its Items, and the tool bar is read out
        // of them.
        var menu = new ContextMenu();
        // With forParent the menu is the list background's, and in these tests items then holds
        // the shown folder. Otherwise it is the menu of the selected rows.
        if (forParent) new ShellMenu().GetFolderMenuForParent(menu.Items, items);
        else new ShellMenu().GetCurrentFileFolderMenu(menu.Items, items);
        // Assumes the first entry is a MenuItem whose header is a StackPanel of buttons. Any other
        // layout throws InvalidCastException here.
        var panel = (StackPanel)((MenuItem)menu.Items[0]!).Header!;
        // Copy, its caret, cut, paste, rename, delete.
        return panel.GetLogicalDescendants().OfType<Button>().ToList();
    }

    /// <summary>
    /// Raises Click directly, so the button's handler runs without pointer input or layout.
    /// </summary>
    private static void Click(Button button) => button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    private static void ClickFlyoutItem(List<FileFolderItem> items, string header)
    {
        // Button 1 is the caret beside Copy, and its flyout holds the copy variants.
        var flyout = (MenuFlyout)ToolBar(items)[1].Flyout!;
        // Headers are compared with Resource strings, so the lookup follows the current resources.
        // First throws if no header matches.
        var item = flyout.Items.OfType<MenuItem>().First(m => m.Header as string == header);
        item.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
    }

    [AvaloniaFact]
    public void CopyThenPasteCopiesIntoTheShownFolder()
    {
        // A file at the top level plus a folder holding a nested file, so the paste must copy a
        // whole tree.
        var src = MakeFolder("a.txt", "b/c.txt");
        var dst = MakeFolder();
        // Button 0 is Copy, here on the menu for two selected items.
        Click(ToolBar(Items(Path.Combine(src, "a.txt"), Path.Combine(src, "b")))[0]);
        // Button 3 is Paste on dst's background menu. The copy runs in the background, hence the
        // 10 s poll.
        Click(ToolBar(Items(dst), forParent: true)[3]);
        Assert.True(WaitFor(() => System.IO.File.Exists(Path.Combine(dst, "a.txt")) && System.IO.File.Exists(Path.Combine(dst, "b", "c.txt")), 10000));
        // The sources are still there, which tells a copy apart from a move.
        Assert.True(System.IO.File.Exists(Path.Combine(src, "a.txt")));
        Assert.True(System.IO.File.Exists(Path.Combine(src, "b", "c.txt")));
    }

    [AvaloniaFact]
    public void CutThenPasteOnSelectedFilesMovesIntoTheirFolder()
    {
        var src = MakeFolder("a.txt");
        var dst = MakeFolder("x.txt", "y.txt");
        // Button 2 is Cut.
        Click(ToolBar(Items(Path.Combine(src, "a.txt")))[2]);
        // Pasting from the menu of selected files x.txt and y.txt targets the folder that holds
        // them, not the files.
        Click(ToolBar(Items(Path.Combine(dst, "x.txt"), Path.Combine(dst, "y.txt")))[3]);
        // The source is gone as well, which proves a move.
        Assert.True(WaitFor(() => System.IO.File.Exists(Path.Combine(dst, "a.txt")) && !System.IO.File.Exists(Path.Combine(src, "a.txt")), 10000));
    }

    [AvaloniaFact]
    public void PasteOfCopiedPathTextWritesASnippetFile()
    {
        var src = MakeFolder("a.txt");
        var dst = MakeFolder();
        var file = Path.Combine(src, "a.txt");
        // Copy full path leaves text rather than files to paste. Pasting that text into a folder
        // writes it out as a new file.
        ClickFlyoutItem(Items(file), Resource.CopyFullPath);
        Click(ToolBar(Items(dst), forParent: true)[3]);
        // Read right after the click with no polling, so this paste must complete synchronously.
        // Single also requires exactly one file.
        var written = Directory.GetFiles(dst).Single();
        Assert.StartsWith("snippet-", Path.GetFileName(written));
        Assert.EndsWith(".txt", written);
        Assert.Equal(file, System.IO.File.ReadAllText(written));
    }

    [AvaloniaFact]
    public void ChecksumOfAFileGoesToTheClipboard()
    {
        var src = MakeFolder("a.txt");
        var file = Path.Combine(src, "a.txt");
        // Overwrites the content so that the digest is taken over the three bytes "abc".
        System.IO.File.WriteAllText(file, "abc");
        // The header is built from the CopyChecksum format with the algorithm name MD5.
        ClickFlyoutItem(Items(file), string.Format(Resource.CopyChecksum, "MD5"));
        // The expected text is the lowercase hex digest of that content.
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", File.Explorer.Clipboard.GetClipboardText());
    }

    /// <summary>Shows the confirmation over a main window and presses its Delete button.</summary>
    private static void DeleteConfirmed(Action delete)
    {
        // The dialog is owned by GlobalParam.Instance.WindowMain. That window must be shown and
        // set before delete runs.
        var main = new Window();
        main.Show();
        GlobalParam.Instance.WindowMain = main;
        delete();
        // The confirmation shows up as the main window's only owned window.
        Assert.True(WaitFor(() => main.OwnedWindows.Count == 1));
        // Takes the dialog's last button to be Delete.
        main.OwnedWindows[0].GetLogicalDescendants().OfType<Button>().Last().RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        // The dialog closing means the choice was accepted.
        Assert.True(WaitFor(() => main.OwnedWindows.Count == 0));
    }

    [AvaloniaFact]
    public void DeleteGoesToTheTrashAndShiftDeleteRemovesForGood()
    {
        // Points XDG_DATA_HOME at a fresh temporary folder, so trashed files land in its
        // Trash/files subfolder as the freedesktop trash layout puts them. The variable stays set
        // for the rest of the process.
        var trash = Directory.CreateTempSubdirectory("explorer-trash").FullName;
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", trash);
        var src = MakeFolder("a.txt", "b.txt");
        // Button 5 is Delete. A plain delete goes to the trash.
        DeleteConfirmed(() => Click(ToolBar(Items(Path.Combine(src, "a.txt")))[5]));
        Assert.True(WaitFor(() => System.IO.File.Exists(Path.Combine(trash, "Trash", "files", "a.txt"))));
        Assert.False(System.IO.File.Exists(Path.Combine(src, "a.txt")));

        // Shift+Del, as its hotkey calls it: the dialog comes with "permanently" chosen.
        DeleteConfirmed(() => FileOperation.DeleteWithDialog([Path.Combine(src, "b.txt")], true));
        // Permanent removal: the file is gone from the source…
        Assert.True(WaitFor(() => !System.IO.File.Exists(Path.Combine(src, "b.txt")), 10000));
        // …and never reached the trash folder.
        Assert.False(System.IO.File.Exists(Path.Combine(trash, "Trash", "files", "b.txt")));
    }

    [AvaloniaFact]
    public void NewFolderAndTemplateTakeANewNameWhenTaken()
    {
        var dst = MakeFolder();
        // CreateNewFolder returns the path it made. The first call takes the plain name.
        var first = FileOperation.CreateNewFolder(dst, Resource.NewFolderName);
        // The same name again yields a different free name. Only its existence and difference are
        // checked, not its form.
        var second = FileOperation.CreateNewFolder(dst, Resource.NewFolderName);
        Assert.Equal(Path.Combine(dst, Resource.NewFolderName), first);
        Assert.True(Directory.Exists(second));
        Assert.NotEqual(first, second);

        // A template folder with one file inside, so the template must be copied with its
        // contents.
        var templates = MakeFolder("Project/readme.txt");
        var template = new NewFileTemplate { Name = "Project", FullPath = Path.Combine(templates, "Project"), IsFolder = true };
        var made = NewFile.Instance.CreateNewFile(template, dst);
        // A second copy of the same template must land under another name.
        var again = NewFile.Instance.CreateNewFile(template, dst);
        Assert.True(System.IO.File.Exists(Path.Combine(made, "readme.txt")));
        Assert.True(System.IO.File.Exists(Path.Combine(again, "readme.txt")));
        Assert.NotEqual(made, again);
    }

    [AvaloniaFact]
    public void PinFolderFromTheTreeMenuAddsAPin()
    {
        // The root holds one subfolder, so the tree has something to select.
        var root = MakeFolder("sub/");
        var explorer = new FileExplorer(new FileExplorerSetting { FullPath = root });
        var window = new Window { Width = 1000, Height = 600, Content = explorer };
        window.Show();
        var tree = window.GetVisualDescendants().OfType<FolderTreeView>().Single();
        var treeView = tree.GetVisualDescendants().OfType<TreeView>().First();
        // The tree loads in the background and selects a folder once it is loaded.
        Assert.True(WaitFor(() => treeView.SelectedItem is TreeFolderItem));
        var selected = ((TreeFolderItem)treeView.SelectedItem!).FullPath;

        var menu = new ContextMenu();
        // The handler is private, so reflection calls it as if the menu were opening, with the
        // menu as sender. GetMethod returns null if the name stops matching, and the ! then leads
        // to a NullReferenceException.
        typeof(FolderTreeView).GetMethod("OnTreeItemContextMenuOpenning", BindingFlags.NonPublic | BindingFlags.Instance)!
            .Invoke(tree, [menu, new CancelEventArgs()]);
        // The Pin folder entry is added by that handler.
        menu.Items.OfType<MenuItem>().First(m => m.Header as string == Resource.PinFolder)
            .RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
        // The pins hold exactly the folder the tree had selected.
        Assert.Equal([selected], explorer.Model.FileExplorerSetting.PinFolderItems.Select(p => p.FullPath));
        window.Close();
    }

    /// <summary>
    /// Sets WindowMain before Show, so dialogs and task windows opened from this pane have an
    /// owner. Also returns the list's root item, whose Children follow whichever folder is shown.
    /// </summary>
    private static (Window, FileExplorer, FolderRootItem) OpenPane(string path)
    {
        var explorer = new FileExplorer(new FileExplorerSetting { FullPath = path });
        var window = new Window { Width = 1000, Height = 600, Content = explorer };
        GlobalParam.Instance.WindowMain = window;
        window.Show();
        return (window, explorer, explorer.Model.FileItemsViewerModel.FileListViewModel.FolderRootItem);
    }

    [AvaloniaFact]
    public void HotkeysCopyPasteNewFolderAndDeleteInThePane()
    {
        var root = MakeFolder("src/a.txt", "src/b.txt", "dst/x.txt");
        var (window, explorer, folder) = OpenPane(Path.Combine(root, "src"));
        File.Explorer.Main.Init2(window);
        // Both source files must be listed before a row can be selected.
        Assert.True(WaitFor(() => folder.Children.Count == 2));
        var grid = window.GetVisualDescendants().OfType<DataGrid>().First();
        // Row 0 is selected and the grid focused so Ctrl+C acts on that row. The later check
        // expects a.txt, so it must sort first.
        grid.SelectedIndex = 0;
        grid.Focus();
        window.KeyPressQwerty(PhysicalKey.C, RawInputModifiers.Control);

        // Navigating by changing the setting's path reloads the same FolderRootItem with the new
        // folder's children.
        explorer.Model.FileExplorerSetting.FullPath = Path.Combine(root, "dst");
        Assert.True(WaitFor(() => folder.FullPath == Path.Combine(root, "dst") && folder.Children.Count == 1));
        // A click beside the rows: nothing selected, the keys act on the folder shown.
        var blank = window.GetVisualDescendants().OfType<DataGrid>().First().TranslatePoint(new Point(300, 300), window)!.Value;
        // The point lies inside the grid, away from the rows.
        window.MouseDown(blank, MouseButton.Left);
        window.MouseUp(blank, MouseButton.Left);
        // Ctrl+V with nothing selected pastes into dst.
        window.KeyPressQwerty(PhysicalKey.V, RawInputModifiers.Control);
        Assert.True(WaitFor(() => System.IO.File.Exists(Path.Combine(root, "dst", "a.txt")), 10000));
        // The copy task's window took the focus: back to the list.
        window.Activate();
        window.MouseDown(blank, MouseButton.Left);
        window.MouseUp(blank, MouseButton.Left);
        // Ctrl+Shift+N creates a new folder. It is checked at once, so creation is synchronous.
        window.KeyPressQwerty(PhysicalKey.N, RawInputModifiers.Control | RawInputModifiers.Shift);
        Assert.True(Directory.Exists(Path.Combine(root, "dst", Resource.NewFolderName)));

        // Three entries: x.txt, the pasted a.txt and the new folder.
        Assert.True(WaitFor(() => folder.Children.Count == 3));
        grid = window.GetVisualDescendants().OfType<DataGrid>().First();
        // Selects by item rather than by index, since row order is not fixed here.
        grid.SelectedItem = folder.Children.First(c => c.Name == "x.txt");
        grid.Focus();
        // Delete without Shift must ask first. The test stops at checking the dialog's type.
        window.KeyPressQwerty(PhysicalKey.Delete, RawInputModifiers.None);
        Assert.True(WaitFor(() => window.OwnedWindows.Count == 1));
        Assert.IsType<File.Explorer.Dialogs.DeleteConfirmationDialog>(window.OwnedWindows[0]);
        window.Close();
    }

    [AvaloniaFact]
    public void SpaceInTheIconViewOpensTheImageViewer()
    {
        var root = MakeFolder();
        // Writes the bytes decoded from the base64 literal as a.png.
        System.IO.File.WriteAllBytes(Path.Combine(root, "a.png"), Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg=="));
        var (window, explorer, folder) = OpenPane(root);
        File.Explorer.Main.Init2(window);
        // Switching to icon view replaces the grid with ThumbnailView items, which appear after
        // the view is built.
        explorer.Model.FileExplorerSetting.FileViewType = FileViewType.Icons;
        Assert.True(WaitFor(() => window.GetVisualDescendants().OfType<ThumbnailView>().Any()));
        var opened = new List<Window>();
        // Class handler: it records every window opened from any source, so the check below
        // filters by type.
        Window.WindowOpenedEvent.AddClassHandler<Window>((w, e) => opened.Add(w));

        var item = window.GetVisualDescendants().OfType<ThumbnailView>().Single();
        // Clicking the thumbnail's centre selects it before Space is pressed.
        var point = item.TranslatePoint(new Point(item.Bounds.Width / 2, item.Bounds.Height / 2), window)!.Value;
        window.MouseDown(point, MouseButton.Left);
        window.MouseUp(point, MouseButton.Left);
        window.KeyPressQwerty(PhysicalKey.Space, RawInputModifiers.None);
        Assert.True(WaitFor(() => opened.OfType<ImageViewer.WindowImageViewer>().Any()));
        // Closes all recorded windows, the viewer included.
        opened.ForEach(w => w.Close());
        window.Close();
    }

    [AvaloniaFact]
    public void DropOnTheListOffersCopyMoveShortcutAndCopies()
    {
        var dst = MakeFolder("x.txt");
        var file = Path.Combine(MakeFolder("drop.txt"), "drop.txt");
        var (window, _, folder) = OpenPane(dst);
        Assert.True(WaitFor(() => folder.Children.Count == 1));
        var opened = new List<ContextMenu>();
        // Records every ContextMenu that opens.
        MenuBase.OpenedEvent.AddClassHandler<ContextMenu>((m, e) => opened.Add(m));

        var data = new DataObject();
        // The data carries the storage item for drop.txt. Result blocks until the lookup returns.
        data.Set(DataFormats.Files, new[] { window.StorageProvider.TryGetFileFromPathAsync(new Uri(file)).Result! });
        // Dropping on the list's empty area targets the shown folder.
        var point = window.GetVisualDescendants().OfType<DataGrid>().First().TranslatePoint(new Point(300, 300), window)!.Value;
        // The drag enters and then drops, allowing copy and move with no modifier keys, which
        // makes the pane ask with a menu.
        window.DragDrop(point, RawDragEventType.DragEnter, data, DragDropEffects.Copy | DragDropEffects.Move, RawInputModifiers.None);
        window.DragDrop(point, RawDragEventType.Drop, data, DragDropEffects.Copy | DragDropEffects.Move, RawInputModifiers.None);
        Assert.True(WaitFor(() => opened.Count == 1));
        var items = opened[0].Items.OfType<MenuItem>().ToList();
        // Four choices, in this order.
        Assert.Equal([Resource.DragDrop_Copy, Resource.DragDrop_Move, Resource.DragDrop_CreateShortcut, Resource.DragDrop_Cancel], items.Select(m => m.Header));
        // Picks Copy.
        items[0].RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
        Assert.True(WaitFor(() => System.IO.File.Exists(Path.Combine(dst, "drop.txt")), 10000));
        // The dropped file stays in place.
        Assert.True(System.IO.File.Exists(file));
        window.Close();
    }
}
