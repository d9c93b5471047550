using Avalonia.Controls;
using Avalonia.Headless.XUnit;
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
        var window = new Window { Width = 1000, Height = 600, Content = explorer };
        window.Show();
        return (window, explorer);
    }

    [AvaloniaFact]
    public void PaneListsFilesAndFoldersWithSizes()
    {
        var root = MakeFolder("b10.txt", "b2.txt", "sub/");
        var (window, explorer) = Open(root);
        var list = explorer.Model.FileItemsViewerModel.FileListViewModel;
        Assert.True(WaitFor(() => list.FolderRootItem.Children.Count == 3 && list.FolderRootItem.Children.All(c => c.DateModifiedString != null)));
        var grid = window.GetVisualDescendants().OfType<DataGrid>().Single();
        Assert.True(WaitFor(() => grid.GetVisualDescendants().OfType<DataGridRow>().Count() == 3));
        var shown = grid.GetVisualDescendants().OfType<DataGridRow>().OrderBy(r => r.Bounds.Y).Select(r => ((FileFolderItem)r.DataContext!).Name).ToList();
        Assert.Equal(["sub", "b2.txt", "b10.txt"], shown);
        Assert.Equal(6, list.FolderRootItem.Children.Single(c => c.Name == "b2.txt").FileSize);
        Assert.Equal(3, explorer.Model.FileItemsViewerModel.StatusBarModel.TotalItemCount);
        window.Close();
    }
}
