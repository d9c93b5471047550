/*
 * Checks model classes with no pane around them: breadcrumb splitting, SortByComparer for each
 * column kind, History navigation, pin and favorite persistence, and the drive list. Where data
 * fills in after construction, such as dates, type descriptions and drives, the test runs as an
 * AvaloniaFact and polls with WaitFor.
 */
using Avalonia.Headless.XUnit;
using File.Explorer;
using File.Model;
using Utils;
using static Explorer.Tests.TestApp;

namespace Explorer.Tests;

public class ModelTests
{
    [Fact]
    public void BreadcrumbOfUnixPathStartsAtRoot()
    {
        // Setting FullPath rebuilds Breadcrumbs. "/" comes first, and each crumb's path extends
        // the previous one.
        var model = new FileBreadcrumbModel(new FileExplorerSetting()) { FullPath = "/tmp/a/b" };
        Assert.Equal(["/", "tmp", "a", "b"], model.Breadcrumbs.Select(b => b.Name));
        Assert.Equal(["/", "/tmp", "/tmp/a", "/tmp/a/b"], model.Breadcrumbs.Select(b => b.FullPath));
    }

    [AvaloniaFact]
    public void SortByComparerOrdersEachColumnKind()
    {
        // Two files, a folder z, and x.txt one level down in deep.
        var root = MakeFolder("f10.txt", "f9.bin", "z/", "deep/x.txt");
        // f9.bin gets 100 bytes, making it the largest.
        System.IO.File.WriteAllText(Path.Combine(root, "f9.bin"), new string('x', 100));
        // Backdating f10.txt to 2020 makes it the oldest file.
        System.IO.File.SetLastWriteTime(Path.Combine(root, "f10.txt"), new DateTime(2020, 1, 1));
        var items = new[] { "f10.txt", "f9.bin", "deep/x.txt" }.Select(n => (FileFolderItem)new FileItem(new FileInfo(Path.Combine(root, n))) { RootPath = root })
            .Append(new FolderItem(Path.Combine(root, "z"))).ToList();
        // Sorting reads these values, which arrive after construction.
        Assert.True(WaitFor(() => items.All(i => i.DateModifiedString != null && i.TypeDescription != null)));

        List<string> Sorted(SortByType by, bool ascending = true) => items.OrderBy(i => i, new SortByComparer(by, ascending)).Select(i => i.Name).ToList();
        // Folders lead, and numbers in names sort by value, so f9 comes before f10.
        Assert.Equal(["z", "f9.bin", "f10.txt", "x.txt"], Sorted(SortByType.Name));
        // Descending reverses the whole list, putting the folder last.
        Assert.Equal(["x.txt", "f10.txt", "f9.bin", "z"], Sorted(SortByType.Name, false));
        // The folder comes first, and f9.bin with its 100 bytes comes last.
        Assert.Equal(["z", "f10.txt", "x.txt", "f9.bin"], Sorted(SortByType.Size));
        Assert.Equal("z", Sorted(SortByType.DateModified)[0]);
        // After the folder, the 2020 file precedes the files just written.
        Assert.Equal("f10.txt", Sorted(SortByType.DateModified)[1]);
        // x.txt, the only item under deep, sorts last by parent path.
        Assert.Equal("x.txt", Sorted(SortByType.ParentFullFileName)[3]);
        var byType = items.Where(i => i is FileItem).OrderBy(i => i, new SortByComparer(SortByType.Type, true)).Select(i => i.TypeDescription).ToList();
        // The type order must equal an ordinal sort of the descriptions.
        Assert.Equal(byType.OrderBy(t => t, StringComparer.Ordinal), byType);
    }

    [Fact]
    public void HistoryBackForwardAndCurrent()
    {
        var history = new History();
        history.Add("/a");
        history.Add("/b");
        history.Add("/c");
        // After three adds, going back from /c gives /b and makes forward available.
        Assert.Equal("/b", history.GetBack()!.FullPath);
        Assert.True(history.IsForwardEnable);
        var raised = new List<string>();
        history.PropertyChanged += (s, e) => raised.Add(e.PropertyName!);
        // Jumping to /a raises CurrentPath. Since /a is the first entry, back is disabled.
        history.SetCurrent("/a");
        Assert.Equal("/a", history.CurrentPath);
        Assert.Contains(nameof(History.CurrentPath), raised);
        Assert.False(history.IsBackEnable);
    }

    [AvaloniaFact]
    public void PinsAndFavoritesAddRemoveAndSave()
    {
        var pins = new FolderPinViewModel(new FileExplorerSetting());
        // Arguments are the path, then the shown name.
        pins.AddPin("/tmp", "tmp");
        Assert.True(pins.IsFolderPinVisible);
        Assert.Equal(["/tmp"], pins.GetPinnedPaths());
        // Removing the last pin hides the pin area.
        pins.RemovePinCommand(pins.PinFolderItems[0]);
        Assert.False(pins.IsFolderPinVisible);

        var favorites = new FavoriteViewModel(new FileExplorerSetting());
        // An item with an empty path serves as a group.
        var group = new FavoriteItem("Work", "");
        favorites.FavoriteRootItem.Children.Add(group);
        group.Children.Add(new FavoriteItem("Docs", "/tmp/docs"));
        group.Children.Add(new FavoriteItem("Old", "/tmp/old"));
        // Removes Old from the group before saving.
        favorites.RemoveItemFromParent(group.Children[1]);
        favorites.SaveSetting();
        // Reads the saved settings back under the same company, product and setting names.
        var saved = SettingBase.GetSettingInstance<FavoriteSetting>(SettingDefine.CompanyName, SettingDefine.ProductName, nameof(FavoriteSetting));
        var savedGroup = saved.FavoriteRootItem.Children.Single(c => c.Name == "Work");
        Assert.Equal(["Docs"], savedGroup.Children.Select(c => c.Name));
    }

    [AvaloniaFact]
    public void MyComputerListsRealDrivesOnly()
    {
        var model = new MyComputerViewModel();
        // Drives load in the background.
        Assert.True(WaitFor(() => model.Drives.Count > 0));
        Assert.Contains(model.Drives, d => d.FullPath == "/");
        // The pseudo file systems /proc and /sys, and anything under /sys, are excluded.
        Assert.DoesNotContain(model.Drives, d => d.FullPath is "/proc" or "/sys" || d.FullPath.StartsWith("/sys/"));
        Assert.All(model.Drives, d => Assert.Contains($"({d.FullPath})", d.DisplayText));
        // A root item at the virtual My Computer path must list the same drives as its children.
        var root = new FolderRootItem(new FileExplorerSetting { FullPath = SettingDefine.VirtualPathMyComputer });
        Assert.True(WaitFor(() => root.IsChildrenLoaded && root.Children.Count > 0));
        Assert.Equal(model.Drives.Select(d => d.FullPath).Order(), root.Children.Select(c => c.FullPath).Order());
    }
}
