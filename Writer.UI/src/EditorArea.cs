/*
 * Tabs live in EditorAreaModel, and each TabInfo points to its editor through EditorControl.
 * Selection flows one way: the tab strips call Model.SelectTab, and the model's SelectedItem
 * change runs ShowSelected, which syncs both strips and host visibility. Opening adds a hidden
 * host and a tab, selects it and then loads the file; a failed load closes the tab again. Save,
 * check, undo and switching between text and hex all act on the selected tab's EditorControl.
 */
using System.Diagnostics;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using CheckLib;
using EditorCore;
using TextMateSharp.Grammars;
using Ursa.Controls;
using Writer.UI.Properties;

namespace Writer.UI;

/// <summary>
/// The Writer's tabs. The tab strips show the headers; every tab's editor stays in editorHost and
/// only the selected one is visible, so switching tabs keeps each editor's text and state.
/// </summary>
public partial class EditorArea : UserControl
{
    public EditorAreaModel Model { get; } = new();

    public EditorArea()
    {
        // A static default on EditorCoreCtrl, assigned before InitializeComponent and before this
        // area creates any editor.
        EditorCoreCtrl.DefaultTextControlConfig = WriterConfig.Instance.TextControlConfig;
        Model.EditorArea = this;
        DataContext = Model;
        InitializeComponent();
        // ShowSelected runs on each SelectedItem change, whether a strip or the model's own calls
        // made it.
        Model.PropertyChanged += (s, e) =>
        {
            if (e.PropertyName == nameof(EditorAreaModel.SelectedItem))
            {
                ShowSelected();
            }
        };
    }

    private void ShowSelected()
    {
        var tab = Model.SelectedItem;
        // The strip holding the tab selects it and the other strip is cleared; a null tab clears
        // both.
        pinnedTabControl.SelectedItem = tab != null && Model.PinnedTabs.Contains(tab) ? tab : null;
        tabControl.SelectedItem = tab != null && Model.UnPinnedTabs.Contains(tab) ? tab : null;
        foreach (var child in editorHost.Children)
        {
            // Matched by editor instance, since a text tab's host is an EditorPanel wrapping the
            // editor while a hex host is the editor itself. With no tab, every host is hidden.
            child.IsVisible = tab != null && GetEditor(child) == tab.EditorControl;
        }
        // With no tab or no EditorInfo, CurrentEditorInfo keeps the previous tab's info.
        if (tab?.EditorInfo != null)
        {
            Model.CurrentEditorInfo = tab.EditorInfo;
        }
    }

    /// <summary>
    /// Any other kind of control gives null.
    /// </summary>
    private static EditorCoreCtrl GetEditor(Control host) => host is EditorPanel panel ? panel.textBox : host as EditorCoreCtrl;

    private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Skips when the tab is already the model's selection, which is the case when ShowSelected
        // set the strip itself, so that change does not loop back into SelectTab. Cleared strips
        // report null and are skipped too.
        if ((sender as TabControl)?.SelectedItem is TabInfo tab && tab != Model.SelectedItem)
        {
            Model.SelectTab(tab);
        }
    }

    /// <summary>
    /// Puts the host of a new editor in the area and returns its editor.
    /// </summary>
    private EditorCoreCtrl AddHost(EditorType editorType)
    {
        Control host;
        // HexView gets a bare HexViewControl; every other editor type gets an EditorPanel.
        if (editorType == EditorType.HexView)
        {
            host = new HexViewControl();
        }
        else
        {
            var panel = new EditorPanel();
            // The window's status bar serves the selected tab.
            panel.Model.ShowStatusBar = false;
            host = panel;
        }
        // Stays hidden until ShowSelected makes it the visible host.
        host.IsVisible = false;
        editorHost.Children.Add(host);
        return GetEditor(host);
    }

    private TabInfo AddTab(EditorType editorType, string fullFileName)
    {
        // A null fullFileName makes an untitled tab.
        var tab = new TabInfo { FullFileName = fullFileName, EditorControl = AddHost(editorType) };
        Model.AddTab(tab);
        // Selecting after adding lets ShowSelected find the tab in a strip and reveal its host.
        Model.SelectTab(tab);
        return tab;
    }

    public TabInfo CreateNewEditor(EditorType editorType)
    {
        return AddTab(editorType, null);
    }

    /// <summary>
    /// With no name, asks for files to open. A file already open is only selected; an unknown
    /// or unreadable one closes its new tab again and tells why.
    /// </summary>
    public async void OpenFile(string fullFileName)
    {
        if (string.IsNullOrEmpty(fullFileName))
        {
            var storageProvider = TopLevel.GetTopLevel(this)?.StorageProvider;
            if (storageProvider == null)
            {
                return;
            }
            // Picked files without a local path are skipped. The others open one after another,
            // each awaited, so their tabs appear in picking order.
            var files = await storageProvider.OpenFilePickerAsync(new FilePickerOpenOptions { AllowMultiple = true });
            foreach (var file in files)
            {
                var path = file.TryGetLocalPath();
                if (path != null)
                {
                    await OpenFileAsync(path);
                }
            }
            return;
        }
        await OpenFileAsync(fullFileName);
    }

    public async Task<TabInfo> OpenFileAsync(string fullFileName)
    {
        // A path already open only selects its tab and is not added to history again.
        var existing = Model.GetTabInfo(fullFileName);
        if (existing != null)
        {
            Model.SelectTab(existing);
            return existing;
        }
        var tab = await LoadNewTab(fullFileName);
        if (tab != null)
        {
            // Only loads that succeed go into the history.
            WriterConfig.Instance.HistoryViewModel.AddHistoryFile(fullFileName);
        }
        return tab;
    }

    private async Task<TabInfo> LoadNewTab(string fullFileName)
    {
        // For example, "data.BIN" gives ".bin", and the tab opens as hex if HexFileExtensions
        // holds ".bin". A name without an extension gives an empty string.
        var extension = Path.GetExtension(fullFileName)?.ToLower();
        var editorType = WriterConfig.Instance.HexFileExtensions.Contains(extension) ? EditorType.HexView : EditorType.PlainText;
        // The tab already exists and is selected before loading, so a failure has to close it
        // again.
        var tab = AddTab(editorType, fullFileName);
        try
        {
            await tab.EditorControl.LoadFileAsync(fullFileName);
            // Extracted text (.docx, .pdf, ...) comes without a file name, so saving asks for one.
            tab.FullFileName = tab.EditorControl.FullFileName;
        }
        catch (Exception e)
        {
            // The half-made tab is closed first, then the error is shown, and null tells callers
            // nothing was opened.
            await Model.CloseTab(tab);
            await MessageBox.ShowAsync(e.Message, Resource.Error, MessageBoxIcon.Error);
            return null;
        }
        return tab;
    }

    /// <summary>
    /// Opens the file's text in a new tab that has no file name, so the file itself is never
    /// written.
    /// </summary>
    public async void LoadContentOnly(string fullFileName)
    {
        // Uses LoadNewTab directly, so a tab already open on the same file is not reused and no
        // history entry is made.
        var tab = await LoadNewTab(fullFileName);
        if (tab != null)
        {
            // Both names are cleared, since Save copies the editor's name back onto the tab.
            tab.EditorControl.FullFileName = null;
            tab.FullFileName = null;
        }
    }

    public void RemoveEditorControl(EditorCoreCtrl editorControl)
    {
        // Matching through GetEditor finds panel-wrapped and bare hex editors alike; an editor not
        // hosted here is ignored.
        var host = editorHost.Children.FirstOrDefault(c => GetEditor(c) == editorControl);
        if (host != null)
        {
            editorHost.Children.Remove(host);
        }
    }

    /// <summary>
    /// Shared by Save and Save As. The editor's name is copied to the tab whatever the result, and
    /// only a successful save with a name goes into history.
    /// </summary>
    private static async Task<bool> Save(TabInfo tab, Func<EditorCoreCtrl, Task<bool>> save)
    {
        if (tab?.EditorControl == null)
        {
            return false;
        }
        var saved = await save(tab.EditorControl);
        tab.FullFileName = tab.EditorControl.FullFileName;
        if (saved && !string.IsNullOrEmpty(tab.FullFileName))
        {
            WriterConfig.Instance.HistoryViewModel.AddHistoryFile(tab.FullFileName);
        }
        return saved;
    }

    public async void SaveCurrentTab() => await Save(Model.SelectedItem, e => e.Save());

    public async void SaveAsCurrentTab() => await Save(Model.SelectedItem, e => e.SaveAs());

    public async void SaveAllTabs()
    {
        // Iterates over a copy, so changes to Tabs during the awaits do not break the loop. Each
        // modified tab is selected before its save so it is the one shown while saving.
        foreach (var tab in Model.Tabs.ToList())
        {
            if (tab.EditorInfo?.IsModified == true)
            {
                Model.SelectTab(tab);
                await Save(tab, e => e.Save());
            }
        }
    }

    /// <summary>
    /// Does nothing when no tab or editor is selected.
    /// </summary>
    public void UndoCurrentTab() => Model.SelectedItem?.EditorControl?.UndoCommmand();

    public void RedoCurrentTab() => Model.SelectedItem?.EditorControl?.RedoCommmand();

    /// <summary>
    /// Sends the selected tab's text to the check service and marks what it finds.
    /// </summary>
    public async void Check(CommandName commandName)
    {
        // Empty or whitespace text sends no request and never sets the busy flag.
        var editor = Model.SelectedItem?.EditorControl;
        var text = editor?.GetTextForCheck();
        if (string.IsNullOrWhiteSpace(text))
        {
            return;
        }
        var windowModel = Model.MainWindow?.Model;
        if (windowModel != null)
        {
            // IsChecking stays true across the await; the finally resets it on every path,
            // including early returns and errors.
            windowModel.IsChecking = true;
        }
        try
        {
            // Sends only the chosen command, as a one-item collection.
            var response = await CheckerClient.Instance.CheckTextAsync(text, [commandName]);
            if (response == null)
            {
                // A null response ends without a message.
                return;
            }
            if (!response.Error.IsNoError())
            {
                await MessageBox.ShowAsync(response.Error.ToString(), Resource.Error, MessageBoxIcon.Error);
                return;
            }
            // editor was captured before the await, so results go to the tab that was checked even
            // if another tab is selected meanwhile.
            editor.SetAllCheckResult(response.ReturnValue);
        }
        catch (Exception e)
        {
            await MessageBox.ShowAsync(e.Message, Resource.Error, MessageBoxIcon.Error);
        }
        finally
        {
            if (windowModel != null)
            {
                windowModel.IsChecking = false;
            }
        }
    }

    /// <summary>
    /// Shows the selected tab's file as text (in the given language) or as hex. Switching between
    /// the two kinds replaces the tab's editor with one of the other kind, loaded from the file.
    /// </summary>
    public async void SwitchEditorType(EditorType editorType, Language language = null)
    {
        var tab = Model.SelectedItem;
        if (tab?.EditorControl == null)
        {
            return;
        }
        // With the same kind nothing is reloaded; only the language below may change.
        if (tab.EditorInfo.EditorType != editorType)
        {
            // An untitled or deleted file cannot be reloaded, so the switch is refused.
            if (string.IsNullOrEmpty(tab.FullFileName) || !System.IO.File.Exists(tab.FullFileName))
            {
                return;
            }
            // Unsaved edits are saved first so the reload includes them; a save returning false
            // stops the switch.
            if (tab.EditorInfo.IsModified && !await tab.EditorControl.Save())
            {
                return;
            }
            // The new host is added before the old one is removed, and ShowSelected then reveals
            // it. The file loads afterwards, into the now visible editor.
            var old = tab.EditorControl;
            tab.EditorControl = AddHost(editorType);
            RemoveEditorControl(old);
            ShowSelected();
            // Loads the file from disk, not the old editor's text.
            await tab.EditorControl.LoadFileAsync(tab.FullFileName);
        }
        if (editorType == EditorType.PlainText)
        {
            // For text, the language is assigned on every call, a null language included.
            tab.EditorInfo.SyntaxLanguage = language;
        }
    }

    /// <summary>
    /// Reads the tab from the sender's DataContext; any other sender gives null.
    /// </summary>
    private static TabInfo TabOf(object sender) => (sender as Control)?.DataContext as TabInfo;

    /// <summary>
    /// Null when neither strip has a container for the tab.
    /// </summary>
    private TabItem ContainerOf(TabInfo tab) =>
        (pinnedTabControl.ContainerFromItem(tab) ?? tabControl.ContainerFromItem(tab)) as TabItem;

    private void Pin_Click(object sender, RoutedEventArgs e) => Model.PinItem(ContainerOf(TabOf(sender)));

    private void Close_Click(object sender, RoutedEventArgs e) => Model.CloseTab(TabOf(sender));

    private void CloseOthers_Click(object sender, RoutedEventArgs e) => Model.CloseOtherTabs(TabOf(sender));

    private void CloseAll_Click(object sender, RoutedEventArgs e) => Model.CloseAllTabs();

    private void RevealInFolder_Click(object sender, RoutedEventArgs e)
    {
        var tab = TabOf(sender);
        // An untitled tab has nothing to reveal.
        if (string.IsNullOrEmpty(tab?.FullFileName))
        {
            return;
        }
        Model.OpenPath(tab);
        // After opening the path, the file explorer panel marks the file, when the main window is
        // known.
        Model.MainWindow?.fileExplorer.Model.SynsActiveFile(tab.FullFileName);
    }

    private void OpenInFileManager_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            Model.OpenPathInExplorer(TabOf(sender));
        }
        catch (Exception ex)
        {
            // The system file manager it starts is Windows' own; elsewhere the start fails.
            Trace.TraceError(ex.ToString());
        }
    }

    private void AddToFavorite_Click(object sender, RoutedEventArgs e) => Model.AddToFavorite(TabOf(sender));

    private void OpenInNewWindow_Click(object sender, RoutedEventArgs e) => Model.OpenInNewWindow(TabOf(sender));

    private void CopyPath_Click(object sender, RoutedEventArgs e) => Model.CopyFullPath(TabOf(sender));
}
