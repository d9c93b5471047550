/*
 * Drives the main window headlessly. Open sets the shared Setting.Instance, shows a window and
 * runs UI jobs until both panes hold a selected tab; each test then checks the panes, the layout,
 * the theme, the saved tabs or the hand-over of a second start's arguments. SavedSetting reads the
 * settings as stored under the program's names, so a check sees what was written and not only the
 * object in memory.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Styling;
using Avalonia.Threading;
using Avalonia.VisualTree;
using File.Explorer;
using File.Model;
using File.UI;
using Tabalonia.Controls;
using Utils;

namespace FileUI.Tests;

public class MainWindowTests
{
    /// <summary>
    /// Each folder gets a fresh Guid name under TestApp.Root, and each listed file holds "x", so no
    /// test sees another test's entries.
    /// </summary>
    private static string NewFolder(params string[] files)
    {
        var dir = Directory.CreateDirectory(Path.Combine(TestApp.Root, Guid.NewGuid().ToString("N"))).FullName;
        foreach (var file in files)
            System.IO.File.WriteAllText(Path.Combine(dir, file), "x");
        return dir;
    }

    /// <summary>
    /// On timeout this wait fails the test with "timed out" after 20 seconds. The condition is
    /// checked before any job runs, so one that already holds returns at once.
    /// </summary>
    private static void WaitFor(Func<bool> condition)
    {
        var end = DateTime.Now.AddSeconds(20);
        while (!condition())
        {
            Assert.True(DateTime.Now < end, "timed out");
            Dispatcher.UIThread.RunJobs();
            Thread.Sleep(20);
        }
    }

    private static MainWindow Open(bool saveTabs, params string[] args)
    {
        // Setting.Instance is one object for all tests, so each Open sets SaveTabs itself instead
        // of taking the last test's value.
        Setting.Instance.SaveTabs = saveTabs;
        var window = new MainWindow();
        window.Show();
        window.HandleArgs(args);
        WaitFor(() => window.Pane(1).Model.SelectedTabItem != null && window.Pane(2).Model.SelectedTabItem != null);
        return window;
    }

    private static Setting SavedSetting() =>
        SettingBase.GetSettingInstance<Setting>(SettingDefine.CompanyName, SettingDefine.ProductName, nameof(Setting));

    [AvaloniaFact]
    public void WindowOpensWithAnExplorerInBothPanes()
    {
        var window = Open(false);

        Assert.NotNull(window.Pane(1).Model.SelectedTabItem?.FileExplorer);
        // An empty path opens My Computer on every system.
        Assert.Equal(SettingDefine.VirtualPathMyComputer, window.Pane(2).Model.SelectedTabItem?.FullPath);
    }

    [AvaloniaFact]
    public void ArgumentsOpenTheFolderAndHighlightTheItem()
    {
        var folder = NewFolder("a.txt", "b.txt");
        var file = Path.Combine(folder, "b.txt");
        // The folder follows "/e," in quotes, and the file follows "/select,". The assertion below
        // shows that the quotes are not part of the tab's path.
        var window = Open(false, $"/e,\"{folder}\"", "/select," + file);

        var tab = window.Pane(1).Model.SelectedTabItem!;
        Assert.Equal(folder, tab.FullPath);
        // The list fills later, so the test waits until a DataGrid of the tab has the file's item
        // selected.
        WaitFor(() => tab.FileExplorer.GetVisualDescendants().OfType<DataGrid>()
            .Any(grid => (grid.SelectedItem as FileFolderItem)?.FullPath == file));
    }

    [AvaloniaFact]
    public void SplitSettingLaysThePanesOut()
    {
        var window = Open(false);
        var second = window.Pane(2);

        // Each mode flag writes Setting.Instance at once and moves the second pane: to row 2 for
        // top-bottom, or to column 2 once the other orientation is set.
        window.Model.IsHorizontal = true;
        Assert.Equal(SplitWindowType.TopBottom, Setting.Instance.SplitWindowType);
        Assert.True(second.IsVisible);
        Assert.Equal((2, 0), (Grid.GetRow(second), Grid.GetColumn(second)));

        window.Model.IsVertical = true;
        Assert.False(window.Model.IsHorizontal);
        Assert.Equal((0, 2), (Grid.GetRow(second), Grid.GetColumn(second)));

        // With no split the second pane is hidden and the first spans all three columns.
        window.Model.IsVertical = false;
        Assert.Equal(SplitWindowType.None, Setting.Instance.SplitWindowType);
        Assert.False(second.IsVisible);
        Assert.Equal(3, Grid.GetColumnSpan(window.Pane(1)));
    }

    [AvaloniaFact]
    public void DarkThemeSwitchesTheVariantAndIsSaved()
    {
        var window = Open(false);

        window.Model.IsDark = true;
        Assert.Equal(ThemeVariant.Dark, Application.Current!.ActualThemeVariant);
        // ColorMode is read from the stored settings, so setting the flag both switches the
        // variant and saves it.
        Assert.Equal(ColorMode.Dark, SavedSetting().ColorMode);

        window.Model.IsDark = false;
        Assert.Equal(ThemeVariant.Light, Application.Current.ActualThemeVariant);
        Assert.Equal(ColorMode.Light, SavedSetting().ColorMode);
    }

    [AvaloniaFact]
    public void PinnedTabIsRestoredAndClosedTabIsNot()
    {
        // The lists are emptied first because Setting.Instance carries the tabs of earlier tests.
        Setting.Instance.PinnedFileExplorerSettings1.Clear();
        Setting.Instance.UnPinnedFileExplorerSettings1.Clear();
        var pane = Open(true).Pane(1);
        var pinned = pane.CreateNewExplorer(NewFolder())!;
        var closed = pane.CreateNewExplorer(NewFolder())!;
        var strip = pane.FindControl<TabsControl>("unpinnedTabControl")!;
        // The pin and close commands take the tab's container in the strip, not the tab model.
        WaitFor(() => strip.ContainerFromItem(closed) != null);
        pane.Model.PinItemCommand.Execute(strip.ContainerFromItem(pinned));
        pane.Model.CloseItemCommand.Execute(strip.ContainerFromItem(closed));

        var saved = SavedSetting();
        Assert.Contains(pinned.FullPath, saved.PinnedFileExplorerSettings1.Select(s => s.FullPath));
        Assert.DoesNotContain(closed.FullPath, saved.UnPinnedFileExplorerSettings1.Select(s => s.FullPath));

        // A second window with SaveTabs on restores from the settings: there is exactly one pinned
        // tab and no tab for the closed folder.
        var restored = Open(true).Pane(1).Model;
        var tab = Assert.Single(restored.PinnedTabs);
        Assert.Equal((pinned.FullPath, true), (tab.FullPath, tab.IsPinned));
        Assert.DoesNotContain(restored.Tabs, t => t.FullPath == closed.FullPath);
    }

    [AvaloniaFact]
    public void ArgumentsOfASecondStartOpenATab()
    {
        // OnExplicitShutdown keeps closed windows from ending the lifetime.
        // OnFrameworkInitializationCompleted creates the MainWindow that the lifetime then holds.
        var lifetime = new ClassicDesktopStyleApplicationLifetime { Args = [], ShutdownMode = ShutdownMode.OnExplicitShutdown };
        new App { ApplicationLifetime = lifetime }.OnFrameworkInitializationCompleted();
        var window = (MainWindow)lifetime.MainWindow!;
        var folder = NewFolder();

        // With a fresh mutex name the first call is the instance that runs. The second call, made
        // on the thread pool, returns false and hands its "/e," argument over App.PipeName.
        var mutex = "FileUITests" + Guid.NewGuid().ToString("N");
        Assert.True(Libs.UI.App.CanRunNext(["first"], mutex, App.PipeName));
        Assert.False(Task.Run(() => Libs.UI.App.CanRunNext(["/e," + folder], mutex, App.PipeName)).Result);

        WaitFor(() => window.Pane(1).Model.SelectedTabItem?.FullPath == folder);
        Libs.UI.App.StopPipeServer();
    }
}

internal static class WindowExtensions
{
    /// <summary>
    /// Looks up "fileExplorerTab1" or "fileExplorerTab2". For any other number the result is null
    /// despite the "!".
    /// </summary>
    public static FileExplorerTab Pane(this MainWindow window, int number) =>
        window.FindControl<FileExplorerTab>("fileExplorerTab" + number)!;
}
