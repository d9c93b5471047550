/*
 * Headless UI tests and a client test for the editor. The UI tests build their own window or model
 * over files written to fresh temp folders, drive the controls directly and check the resulting
 * model state. A static class handler records every window that opens, so Answer can find a
 * message box raised by an awaited call, click one of its buttons and then await that call's
 * result. The checker test starts a local server on a free port, points the client config at it,
 * and runs the sign-in and check flow against it.
 */
using System.Net.Http;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using AvaloniaEdit;
using CheckLib;
using Writer.UI;

namespace Writer.Tests;

public class WriterTests
{
    /// <summary>
    /// Shared by every test in the class and never cleared, so Answer takes the last visible entry
    /// to be the box that was just shown.
    /// </summary>
    private static readonly List<Window> Opened = new();

    static WriterTests()
    {
        // Registered once in the static constructor, so it also captures message boxes opened
        // inside the code under test.
        Window.WindowOpenedEvent.AddClassHandler(typeof(Window), (sender, _) => Opened.Add((Window)sender));
    }

    private static string TempFile(string name, string text)
    {
        // A new GUID-named folder per call keeps tests apart; the folder test relies on its root
        // holding only this file and the folders it adds.
        var folder = Path.Combine(Path.GetTempPath(), "WriterTests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        var path = Path.Combine(folder, name);
        System.IO.File.WriteAllText(path, text);
        return path;
    }

    private static TextEditor EditorOf(Control host) =>
        host.GetVisualDescendants().OfType<TextEditor>().First();

    /// <summary>
    /// Presses a button of the message box that opens while the task runs.
    /// </summary>
    private static async Task<T> Answer<T>(Task<T> task, string button)
    {
        // Runs queued UI work so the box the task opens is shown before it is looked up; without
        // this, Last could pick an older window or throw.
        Dispatcher.UIThread.RunJobs();
        var box = Opened.Last(w => w.IsVisible);
        box.GetVisualDescendants().OfType<Button>().First(b => (string)b.Content == button)
            .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        return await task;
    }

    [AvaloniaFact]
    public async Task EditorAreaOpensPinsAndClosesTabsAndAsksBeforeClosingAModifiedOne()
    {
        var first = TempFile("first.txt", "one");
        var second = TempFile("second.txt", "two");
        var area = new EditorArea();
        new Window { Content = area }.Show();

        var a = await area.OpenFileAsync(first);
        var b = await area.OpenFileAsync(second);
        Assert.Equal([a, b], area.Model.Tabs);
        Assert.Same(b, area.Model.SelectedItem);
        // Opening a path that is already open returns its existing tab instead of adding a third
        // one.
        Assert.Same(a, await area.OpenFileAsync(first));

        area.Model.PinItem(area.FindControl<TabControl>("tabControl").ContainerFromItem(a));
        Assert.Equal([a], area.Model.PinnedTabs);
        Assert.True(area.Model.IsPinnedTabVisible);

        // An edit marks the tab as modified, which adds " *" to the header and makes CloseTab ask
        // before closing.
        EditorOf(area).Document.Insert(0, "changed ");
        Assert.Equal("first.txt *", a.Header);
        Assert.False(await Answer(area.Model.CloseTab(a), "Cancel"));
        Assert.Contains(a, area.Model.Tabs);

        // "No" closes the tab without saving, so the file on disk still reads "one".
        Assert.True(await Answer(area.Model.CloseTab(a), "No"));
        Assert.Equal([b], area.Model.Tabs);
        Assert.Equal("one", System.IO.File.ReadAllText(first));
        // b was never edited, so no box opens and the task can be awaited directly.
        Assert.True(await area.Model.CloseTab(b));
        Assert.Empty(area.Model.Tabs);
    }

    [AvaloniaFact]
    public async Task StatusBarFollowsTheCaretAndSelection()
    {
        var panel = new EditorPanel();
        new Window { Content = panel }.Show();
        await panel.LoadFileAsync(TempFile("caret.txt", "first line\nsecond line\n"));
        Dispatcher.UIThread.RunJobs();
        var editor = EditorOf(panel);
        var bar = panel.FindControl<StatusBarControl>("statusBar");

        editor.TextArea.Caret.Offset = "first line\nse".Length;
        Assert.Equal("Ln: 2  Col: 3", bar.Model.LineColumnInfo);
        editor.Select(0, 5);
        Assert.Equal("Selected 5", bar.Model.SelectionInfo);
        Assert.Equal("LF (Unix)", bar.Model.LineEnding);

        // Given another editor, the bar no longer follows the first one.
        var other = new EditorPanel();
        new Window { Content = other }.Show();
        await other.LoadFileAsync(TempFile("crlf.txt", "one\r\ntwo\r\n"));
        Dispatcher.UIThread.RunJobs();
        // After this, the bar reports the CRLF file with no selection, and moving the first
        // editor's caret no longer changes it.
        bar.Model.AttachEditorInfo(other.FindControl<StatusBarControl>("statusBar").Model.CurrentEditorInfo);
        editor.TextArea.Caret.Offset = 0;
        Assert.Equal("CRLF (Windows)", bar.Model.LineEnding);
        Assert.Equal("Selected 0", bar.Model.SelectionInfo);
    }

    [AvaloniaFact]
    public void FolderPanelRevealsAFileAndLeavesOtherFoldersToLoadWhenExpanded()
    {
        var file = TempFile("f.txt", "x");
        var root = Path.GetDirectoryName(file)!;
        // The nested folders are loaded only on expansion, which the check two levels down
        // confirms.
        Directory.CreateDirectory(Path.Combine(root, "a", "t", "u"));
        var model = new FileExplorerModel(new Window()) { CurrentPath = root };

        model.SynsActiveFile(file);
        Assert.Equal(file, model.SelectedItem.fullFileName);
        var sibling = model.RootItems.Single().Children.Single(c => c.Name == "a");
        sibling.IsExpanded = true;
        Assert.Equal("u", sibling.Children.Single().Children.Single().Name);
    }

    [Fact]
    public async Task CheckerClientRefusesBeforeSignInAndFindsTheDoubledWordAfter()
    {
        var server = LocalServer.LocalServer.Build(["--urls", "http://127.0.0.1:0"]);
        await server.StartAsync();
        var url = server.Urls.First();
        // Port 0 lets the OS choose a free port, and the real address read back from server.Urls
        // is used for all three endpoints.
        ClientAppConfig.UrlLogin = $"{url}/login/";
        ClientAppConfig.UrlLoginCallback = $"{url}/api/v6/auth/login-callback/";
        ClientAppConfig.UrlCheck = $"{url}/api/v6/check/";
        var user = UserClient.Instance;
        // UserClient.Instance is shared, so any earlier sign-in is dropped first.
        user.Logout();
        const string text = "This is is a test.\nNo double here.";

        await Assert.ThrowsAsync<Exception>(() => CheckerClient.Instance.CheckTextAsync(text, [CommandName.通用检查]));
        Assert.Equal(CheckErrorMessage.LoginCallbackError.ErrorCode, (await user.GetLoginCallback()).Error.ErrorCode);

        // Fetching the login page is what lets the following callback succeed.
        await new HttpClient().GetStringAsync(user.GetLoginUrl());
        var login = await user.GetLoginCallback();
        Assert.True(user.IsLogin());
        Assert.False(login.ReturnValue.IsVip);

        var found = Assert.Single((await CheckerClient.Instance.CheckTextAsync(text, [CommandName.通用检查])).ReturnValue.AllCheckResults);
        Assert.Equal("is is", found.Wrong);
        // "This " is 5 characters, so the doubled "is is" starts at index 5.
        Assert.Equal(5, found.Pos.IndexBegin);
        Assert.Equal("is", found.SuggestList[0].Words[0].Word);

        // A token the server never gave out is refused.
        user.AuthResult.AccessToken = "forged";
        Assert.Equal(CheckErrorMessage.AccessTokenError.ErrorCode, (await CheckerClient.Instance.CheckTextAsync(text, [CommandName.通用检查])).Error.ErrorCode);
        await server.StopAsync();
    }
}
