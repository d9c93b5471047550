/*
 * Checks the shared UI library: hotkeys saved and loaded by the singleton HotkeyManager, the
 * single-instance check that passes a later start's arguments over a named pipe, and the title bar
 * and top menu of NewWindow. The window tests show a window headlessly before reading visibility.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Libs.UI;
using Libs.UI.Hotkey;

namespace LibsUI.Tests;

public class LibsUITests
{
    [Fact]
    public async Task ChangedHotkeyIsReadBackAfterSaveAndLoad()
    {
        // The config file goes into a new Guid-named temp folder, so no earlier run's file is
        // read.
        var path = Path.Combine(Path.GetTempPath(), "LibsUITests" + Guid.NewGuid().ToString("N"), "HotkeyManager.json");
        var manager = HotkeyManager.Instance;
        manager.Init(path);
        manager.AddHotkey(new HotkeyInfo { Id = "copy", Name = "Copy", KeyGestureDefault = new KeyGesture(Key.C, KeyModifiers.Control) });
        manager.AddHotkey(new HotkeyInfo { Id = "paste", Name = "Paste", KeyGestureDefault = new KeyGesture(Key.V, KeyModifiers.Control) });

        // The change is made on a clone. UpdateHotkey returns false when another hotkey already
        // holds the gesture.
        var edited = manager.GetHotkey("copy")!.Clone();
        edited.KeyGesture = new KeyGesture(Key.V, KeyModifiers.Control);
        Assert.False(manager.UpdateHotkey(edited)); // taken by "paste"
        edited.KeyGesture = new KeyGesture(Key.K, KeyModifiers.Control | KeyModifiers.Shift);
        Assert.True(manager.UpdateHotkey(edited));
        Assert.True(await manager.SaveConfigAsync());

        // Changing the live gesture before loading shows that LoadConfig puts the saved gestures
        // back.
        manager.GetHotkey("copy")!.KeyGesture = new KeyGesture(Key.X);
        Assert.True(manager.LoadConfig());
        Assert.Equal(new KeyGesture(Key.K, KeyModifiers.Control | KeyModifiers.Shift), manager.GetHotkey("copy")!.KeyGesture);
        Assert.Equal(new KeyGesture(Key.V, KeyModifiers.Control), manager.GetHotkey("paste")!.KeyGesture);

        // A reset is saved: after a reload the default gesture stands.
        manager.ResetAllToDefault();
        // SpinUntil reloads again and again, for up to 5 seconds, until the default Ctrl+C is
        // back.
        Assert.True(SpinWait.SpinUntil(() => manager.LoadConfig() && manager.GetHotkey("copy")!.KeyGesture == new KeyGesture(Key.C, KeyModifiers.Control), 5000));
    }

    [AvaloniaFact]
    public async Task SecondStartHandsItsArgumentsOverThePipe()
    {
        var name = "LibsUITests" + Guid.NewGuid().ToString("N");
        // The first call with a new mutex name returns true: this is the instance that runs.
        Assert.True(App.CanRunNext(["first"], name, name));
        var received = new TaskCompletionSource<string[]>();
        App.StartPipeServer(name, args => received.TrySetResult(args));

        // The second start returns false and hands its arguments over whole and in order,
        // including one that contains a space. It runs on the thread pool while the test awaits
        // it.
        Assert.False(await Task.Run(() => App.CanRunNext(["a b.txt", "-x"], name, name)));
        Assert.Equal(["a b.txt", "-x"], await received.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        // An argument naming a new window runs on its own.
        Assert.True(await Task.Run(() => App.CanRunNext(["--newwindow", "c.txt"], name, name)));
        // Such an instance serves no pipe (off Windows it would take the pipe over from the first),
        // so a start that finds no first instance listening runs itself.
        var pipe = name + "Second";
        App.StartPipeServer(pipe, args => received.TrySetResult(args));
        Assert.True(await Task.Run(() => App.CanRunNext(["d.txt"], name, pipe)));
        // Stops the pipe server so that later tests start without one.
        App.StopPipeServer();
    }

    /// <summary>
    /// Finds a template part by name. A missing part gives null, and reading IsVisible on it
    /// throws.
    /// </summary>
    private static bool Shown(NewWindow window, string part) =>
        Libs.UI.Utils.FindDescendant<Control>(window, part)!.IsVisible;

    [AvaloniaFact]
    public void TitleBarButtonsFollowTheirFlags()
    {
        // Flags set before Show decide the first state. The parts with no flag set here are shown.
        var window = new NewWindow { IsUserButtonVisible = false, IsPinTopButtonVisible = true, IsMaximizeButtonVisible = false };
        window.Show();

        Assert.False(Shown(window, "PART_UserButton"));
        Assert.True(Shown(window, "PART_SettingButton"));
        Assert.True(Shown(window, "PART_PinTopButton"));
        Assert.True(Shown(window, "PART_FullScreenButton"));
        Assert.True(Shown(window, "PART_MinimizeButton"));
        Assert.False(Shown(window, "PART_MaximizeButton"));
        Assert.True(Shown(window, "PART_CloseButton"));

        // Flags changed after Show take effect on the shown window.
        window.IsSettingButtonVisible = false;
        window.IsUserButtonVisible = true;
        Assert.False(Shown(window, "PART_SettingButton"));
        Assert.True(Shown(window, "PART_UserButton"));
    }

    [AvaloniaFact]
    public void TopMenuCollapsesBelowItsMinimumWidth()
    {
        // A width of 500 is below the minimum of 850, so the collapse button takes the place of
        // the top menu. At 900 they swap.
        var window = new NewWindow { Width = 500, Height = 300, CollapseMenuMinWindowWidth = 850, CollapseMenuContent = new MenuFlyout(), TopMenuContent = new Menu() };
        window.Show();
        // Running the jobs lets layout finish before visibility is read.
        Dispatcher.UIThread.RunJobs();
        Assert.True(Shown(window, "PART_CollapseMenuButton"));
        Assert.False(Shown(window, "PART_TopMenu"));

        window.Width = 900;
        Dispatcher.UIThread.RunJobs();
        Assert.False(Shown(window, "PART_CollapseMenuButton"));
        Assert.True(Shown(window, "PART_TopMenu"));
    }
}
