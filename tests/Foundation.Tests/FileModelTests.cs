/*
 * Checks that Setting and FavoriteSetting survive a round trip. Changes go to an instance for a
 * fresh Guid product name, and a second instance for the same names must read them back.
 */
using File.Model;
using Utils;

namespace Foundation.Tests;

public class FileModelTests
{
    [Fact]
    public void SettingSavesNestedChangesAndReadsThemBack()
    {
        var product = "Test" + Guid.NewGuid().ToString("N");
        // No Save is called here: the enum, the added tab and the nested ImageSetting change are
        // all expected back in the second instance.
        var first = SettingBase.GetSettingInstance<Setting>("FoundationTests", product, nameof(Setting));
        first.SplitWindowType = SplitWindowType.LeftRight;
        first.PinnedFileExplorerSettings2.Add(new FileExplorerSetting { FullPath = "/tmp/pinned", SortBy = SortByType.Modified });
        first.ImageSetting.Scale = 2.5;

        var second = SettingBase.GetSettingInstance<Setting>("FoundationTests", product, nameof(Setting));
        Assert.Equal(SplitWindowType.Vertical, second.SplitWindowType);
        Assert.Equal(2.5, second.ImageSetting.Scale);
        var tab = Assert.Single(second.PinnedFileExplorerSettings2);
        Assert.Equal("/tmp/pinned", tab.FullPath);
        Assert.Equal(SortByType.DateModified, tab.SortBy);
        // The loaded tab's select filter has its item list: the first item is named "Select All"
        // and the fourth has no filter type.
        Assert.Equal("Select All", tab.SelectFilter.SelectFilterItems[0].Name);
        Assert.Null(tab.SelectFilter.SelectFilterItems[3].SelectFilterType);
    }

    [Fact]
    public void FavoriteSettingSavesItsTreeAndReadsItBack()
    {
        var product = "Test" + Guid.NewGuid().ToString("N");
        var first = SettingBase.GetSettingInstance<FavoriteSetting>("FoundationTests", product, nameof(FavoriteSetting));
        var group = new FavoriteItem("Work", null);
        group.Children.Add(new FavoriteItem("Docs", "/tmp/docs"));
        first.FavoriteRootItem.Children.Add(group);
        // The favorite tree is written by an explicit Save call.
        first.Save();

        var second = SettingBase.GetSettingInstance<FavoriteSetting>("FoundationTests", product, nameof(FavoriteSetting));
        var loadedGroup = Assert.Single(second.FavoriteRootItem.Children);
        Assert.Equal("Work", loadedGroup.Name);
        var docs = Assert.Single(loadedGroup.Children);
        // The group was made with a null path. The child keeps its own name and gives its path
        // through GetFullPath.
        Assert.Equal(("Docs", "/tmp/docs"), (docs.Name, docs.GetFullPath()));
    }
}
