/*
 * Drives the explorer pane headlessly against temporary folders made by MakeFolder, where a
 * trailing slash marks a folder. Open hosts a FileExplorer in a shown window, and Root reaches the
 * FolderRootItem behind its list. Rows reads the visible DataGrid rows top to bottom, so the
 * asserted order is the order on screen. Loading happens off the test's own flow, so each step
 * polls with WaitFor before asserting.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.VisualTree;
using File.Explorer;
using File.Model;
using static Explorer.Tests.TestApp;

namespace Explorer.Tests;

public class PaneTests
{
    private static (Window, FileExplorer) Open(string path)
    {
        var explorer = new FileExplorer(new FileExplorerSetting { FullPath = path });
        // A fixed window size gives layout a real area in which to place the grid's rows.
        var window = new Window { Width = 1000, Height = 600, Content = explorer };
        window.Show();
        return (window, explorer);
    }

    private static FolderRootItem Root(FileExplorer explorer) => explorer.Model.FileItemsViewerModel.FileListViewModel.FolderRootItem;

    /// <summary>
    /// Only visible rows are read, sorted by their vertical position, which gives display order
    /// rather than collection order.
    /// </summary>
    private static List<string> Rows(Window window) =>
        window.GetVisualDescendants().OfType<DataGridRow>().Where(r => r.IsVisible)
            .OrderBy(r => r.Bounds.Y).Select(r => ((FileFolderItem)r.DataContext!).Name).ToList();

    [AvaloniaFact]
    public void PaneListsFoldersFirstThenFilesWithSizes()
    {
        var root = MakeFolder("b10.txt", "b2.txt", "sub/");
        var (window, explorer) = Open(root);
        // The test also waits for DateModifiedString, so item details are filled in before sizes
        // are read.
        Assert.True(WaitFor(() => Root(explorer).Children.Count == 3 && Root(explorer).Children.All(c => c.DateModifiedString != null)));
        Assert.True(WaitFor(() => Rows(window).Count == 3));
        // The folder comes first, and b2.txt sorts before b10.txt, which is numeric order and not
        // plain character order.
        Assert.Equal(["sub", "b2.txt", "b10.txt"], Rows(window));
        Assert.Equal(6, Root(explorer).Children.Single(c => c.Name == "b2.txt").FileSize);
        Assert.Equal("Total items: 3", explorer.Model.FileItemsViewerModel.StatusBarModel.TotalItemCountString.Trim());
        window.Close();
    }

    [AvaloniaFact]
    public void IntoFolderThenBackForwardAndParent()
    {
        var root = MakeFolder("sub/inner/");
        var sub = Path.Combine(root, "sub");
        var (window, explorer) = Open(root);
        Assert.True(WaitFor(() => Root(explorer).Children.Count == 1));
        var list = window.GetVisualDescendants().OfType<FileListViewBase>().Single();
        // DoAction on the folder item navigates into it, which updates both the listing and the
        // setting's FullPath.
        list.DoAction(Root(explorer).Children[0]);
        Assert.True(WaitFor(() => Root(explorer).Children.Count == 1 && Root(explorer).Children[0].Name == "inner"));
        Assert.Equal(sub, explorer.Model.FileExplorerSetting.FullPath);

        // The tool bar: back, history, forward, parent, refresh.
        var toolBar = window.GetLogicalDescendants().OfType<FileToolBar>().Single();
        // Toggle buttons are filtered out, leaving index 0 as back, 2 as forward and 3 as parent.
        var buttons = toolBar.GetLogicalDescendants().OfType<Button>().Where(b => b is not ToggleButton).ToList();
        // After one navigation, back is enabled and forward is not. Forward becomes enabled only
        // once back has been used.
        Assert.True(buttons[0].IsEnabled);
        Assert.False(buttons[2].IsEnabled);
        buttons[0].RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Assert.True(WaitFor(() => Root(explorer).FullPath == root));
        Assert.True(buttons[2].IsEnabled);
        buttons[2].RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Assert.True(WaitFor(() => Root(explorer).FullPath == sub));
        // Parent moves from sub up to root.
        buttons[3].RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Assert.True(WaitFor(() => Root(explorer).FullPath == root));
        window.Close();
    }

    [AvaloniaFact]
    public void ListFollowsFileCreatedOnDisk()
    {
        var root = MakeFolder("a.txt");
        var (window, explorer) = Open(root);
        Assert.True(WaitFor(() => Root(explorer).Children.Count == 1));
        // A file written straight to disk shows up with no manual refresh.
        System.IO.File.WriteAllText(Path.Combine(root, "new.txt"), "n");
        Assert.True(WaitFor(() => Root(explorer).Children.Any(c => c.Name == "new.txt")));
        window.Close();
    }

    [AvaloniaFact]
    public void SelectRulesPickFoldersFilesSameExtensionAndNames()
    {
        var root = MakeFolder("a.txt", "b.txt", "c.md", "d/");
        var (window, explorer) = Open(root);
        var model = explorer.Model.FileItemsViewerModel.FileListViewModel;
        Assert.True(WaitFor(() => Rows(window).Count == 4));
        // Picks the rule of the given type from the list that SelectFilter offers.
        SelectFilterItem Rule(SelectFilterType type) => model.SelectFilter.SelectFilterItems.First(i => i.SelectFilterType == type);

        model.SelectFilter.CurrentSelectFilterItem = Rule(SelectFilterType.Folder);
        Assert.Equal(1, model.SelectedItemCount);
        // Folder selects the single folder d, and InverseAll then flips that selection to the
        // three files.
        model.SelectFilter.CurrentSelectFilterItem = Rule(SelectFilterType.InverseAll);
        Assert.Equal(3, model.SelectedItemCount);
        // The pattern ^[ab] narrows the selection to a.txt and b.txt, and the status bar shows the
        // same count.
        model.SelectFilter.NameRegex = "^[ab]";
        Assert.Equal(2, model.SelectedItemCount);
        Assert.Equal(2, explorer.Model.FileItemsViewerModel.StatusBarModel.SelectedItemCount);
        // A malformed pattern selects nothing.
        model.SelectFilter.NameRegex = "[";
        Assert.Equal(0, model.SelectedItemCount);
        window.Close();
    }

    [AvaloniaFact]
    public void FilterKeepsMatchingNamesAndCanHideFiles()
    {
        var root = MakeFolder("a.txt", "b.txt", "bb/");
        var rootItem = new FolderRootItem(new FileExplorerSetting { FullPath = root });
        // A FolderRootItem with no window still loads. IsChildrenLoaded is awaited together with
        // the count, so a reload still in progress is not taken as the result.
        Assert.True(WaitFor(() => rootItem.IsChildrenLoaded && rootItem.Children.Count == 3));
        // ^b keeps b.txt and the folder bb. Turning ShowFiles off then leaves only bb.
        rootItem.FileFolderFilter!.NameRegex = "^b";
        Assert.True(WaitFor(() => rootItem.IsChildrenLoaded && rootItem.Children.Count == 2));
        rootItem.FileFolderFilter.ShowFiles = false;
        Assert.True(WaitFor(() => rootItem.IsChildrenLoaded && rootItem.Children.Select(c => c.Name).SequenceEqual(["bb"])));
    }

    [AvaloniaFact]
    public void TreeFolderReloadLetsOldNodesGoAndEndsWithoutSubfolders()
    {
        var root = MakeFolder("a/b/");
        var filter = new FileFolderFilter();
        // The node is expanded from the start so its children load. The filter object is kept so
        // it can be changed later.
        var item = new TreeFolderItem(new DirectoryInfo(root), null) { FileFolderFilter = filter, IsExpanded = true };
        Assert.True(WaitFor(() => item.IsChildrenLoaded && item.Children.Count == 1));
        var a = item.Children[0];
        a.IsExpanded = true;
        Assert.True(WaitFor(() => a.IsChildrenLoaded && a.Children.Count == 1));
        var b = a.Children[0];

        // A node let go by a reload no longer reloads when the shared filter changes.
        item.ReLoadChildren();
        // Children[0] != a shows that the reload built new nodes instead of reusing the old one.
        Assert.True(WaitFor(() => item.IsChildrenLoaded && item.Children.Count == 1 && item.Children[0] != a));
        filter.ShowHiddenFiles = !filter.ShowHiddenFiles;
        // WaitFor is expected to time out after 1000 ms, proving that the released node a did not
        // rebuild its children when the filter changed.
        Assert.False(WaitFor(() => a.Children.SingleOrDefault() != b, 1000));

        // A reload that finds no subfolder drops the loading placeholder.
        Directory.Delete(Path.Combine(root, "a"), true);
        item.ReLoadChildren();
        // With folder a gone, the reload ends with no children at all.
        Assert.True(WaitFor(() => item.IsChildrenLoaded && item.Children.Count == 0));
    }
}
