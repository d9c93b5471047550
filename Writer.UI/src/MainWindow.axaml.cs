/*
 * Main window that ties together the editor area, the folder explorer, the status bar and the
 * history flyout, and starts a background update check. The constructor fills ClientAppConfig from
 * one of two constant sets chosen by Model.WithChecker and then builds the UI. It restores the
 * folder column and wires events so that the status bar follows the current editor and the
 * explorer follows the selected tab. Files and folders reach the editor or the explorer from
 * command-line args, menus, drag and drop, and history items. Closing is cancelled while tabs
 * remain open and is retried after they close, and the config is saved only on the pass with no
 * tabs.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Styling;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Avalonia.Threading;
using System.Reflection;
using ReactiveUI;
using Avalonia.Platform.Storage;
using EditorCore;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using CheckLib;
using Libs.UI;

namespace Writer.UI;

/// <summary>
/// Main UI.
/// </summary>
public partial class MainWindow : NewWindow
{
    /// <summary>
    /// Taken from the shared WriterConfig instance, so its values are saved with the rest of the
    /// config.
    /// </summary>
    public MainWindowModel Model { get; set; }

    /// <summary>
    /// Write-only; assigning it runs HandleArgs with a default editor allowed.
    /// </summary>
    public string[] Args
    {
        set
        {
            HandleArgs(value, true);
        }
    }

    /// <summary>
    /// If any argument contains App.ArgLoadContentOnly as a case-insensitive substring, every
    /// existing file is opened with LoadContentOnly instead of OpenFile. Arguments that are neither
    /// an existing file nor a directory, including the flag itself, are skipped. For example, with
    /// args { "a.txt", "gone.txt" } where only a.txt exists, a.txt opens and no blank editor is
    /// created.
    /// </summary>
    public void HandleArgs(string[] args, bool createDefaultEditor)
    {
        bool bFileExists = false;
        bool bLoad = false;

        if (args != null)
        {
            var hasOnlyFlag = args.Any(arg => arg.Contains(App.ArgLoadContentOnly, StringComparison.OrdinalIgnoreCase));
            if (hasOnlyFlag)
            {
                bLoad = true;
            }
        }

        if (args != null && args.Length > 0)
        {
            foreach (var arg in args)
            {
                if (File.Exists(arg))
                {
                    // Relative arguments are resolved against the process working directory before
                    // being handed to the editor.
                    var fullPath = Path.GetFullPath(arg);

                    if (bLoad)
                    {
                        editorArea.LoadContentOnly(fullPath);
                    }
                    else
                    {
                        editorArea.OpenFile(fullPath);
                    }

                    bFileExists = true;
                }
                else if (Directory.Exists(arg))
                {
                    // Folders are passed as given, not converted to a full path.
                    OpenFolder(arg);
                    bFileExists = true;
                }
            }
        }

        // A blank text editor appears only when nothing was opened and the caller allows it;
        // assigning Args allows it.
        if (!bFileExists & createDefaultEditor)
        {
            editorArea.CreateNewEditor(EditorType.Text);
        }
    }

    public MainWindow()
    {
        // Registers the code-page encodings so that Encoding.GetEncoding can resolve legacy code
        // pages, which .NET does not include by default.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        Model = WriterConfig.Instance.MainWindowModel;
        this.DataContext = Model;
        Model.PropertyChanged += Model_PropertyChanged;

        // WithChecker picks the constant set for company, product and login URLs. UrlCheck and
        // UrlGenerate are assigned only when CanCheck is true; otherwise they keep whatever value
        // they already had.
        if (Model.WithChecker)
        {
            ClientAppConfig.CompanyName = ConstDefineChecker.CompanyName;
            ClientAppConfig.ProductName = ConstDefineChecker.ProductName;
            ClientAppConfig.UrlLogin = ConstDefineChecker.UrlLogin;
            ClientAppConfig.UrlDashboard = ConstDefineChecker.UrlDashboard;
            ClientAppConfig.UrlLoginCallback = ConstDefineChecker.UrlLoginCallback;
            ClientAppConfig.UrlGetAuthInfo = ConstDefineChecker.UrlGetAuthInfo;
            if (Model.CanCheck)
            {
                ClientAppConfig.UrlCheck = ConstDefineChecker.UrlCheck;
                ClientAppConfig.UrlGenerate = ConstDefineChecker.UrlGenerate;
            }
        }
        else
        {
            ClientAppConfig.CompanyName = ConstDefine.CompanyName;
            ClientAppConfig.ProductName = ConstDefine.ProductName;
            ClientAppConfig.UrlLogin = ConstDefine.UrlLogin;
            ClientAppConfig.UrlDashboard = ConstDefine.UrlDashboard;
            ClientAppConfig.UrlLoginCallback = ConstDefine.UrlLoginCallback;
            ClientAppConfig.UrlGetAuthInfo = ConstDefine.UrlGetAuthInfo;
            if (Model.CanCheck)
            {
                ClientAppConfig.UrlCheck = ConstDefineChecker.UrlCheck;
                ClientAppConfig.UrlGenerate = ConstDefine.UrlGenerate;
            }
        }
        // ClientVer can be null when the assembly has no version.
        ClientAppConfig.ClientId = ConstDefineChecker.ProductName;
        ClientAppConfig.ClientVer = Assembly.GetExecutingAssembly().GetName()?.Version?.ToString();

        InitializeComponent();

        statusBar.EditorArea = editorArea;
        var c = WriterConfig.Instance;
        // Column 0 holds the folder view. It starts at the saved width, and UpdatePosition below
        // collapses it if the view is hidden.
        gridMain.ColumnDefinitions[0].Width = new GridLength(Model.FolderViewWidth);
        gridMain.ColumnDefinitions[0].MinWidth = _folderViewMiniWidth;
        fileExplorer.SizeChanged += FileExplorer_SizeChanged;
        // Hiding from inside the explorer only clears the flag; Model_PropertyChanged then
        // collapses the column.
        fileExplorer.HideThis += (s, e) =>
        {
            Model.ShowFolderView = false;
        };
        UpdatePosition();

        editorArea.Model.MainWindow = this;
        editorArea.Model.PropertyChanged += (s, e) =>
        {
            // The status bar keeps its last editor when CurrentEditorInfo becomes null.
            if (e.PropertyName == nameof(editorArea.Model.CurrentEditorInfo) && editorArea.Model.CurrentEditorInfo != null)
            {
                statusBar.Model.AttachEditorInfo(editorArea.Model.CurrentEditorInfo);
            }

            if (e.PropertyName == nameof(editorArea.Model.SelectedItem))
            {
                fileExplorer.Model.CurrentTabInfo = editorArea.Model.SelectedItem;
            }
        };

        AddHandler(DragDrop.DropEvent, Drop);
        AddHandler(DragDrop.DragOverEvent, DragOver);
        if (historyView is not null)
        {
            historyView.HistoryItemSelected += this.OnHistoryItemSelected;
        }

        UserButtonClick += new EventHandler(User_Click);
        SettingButtonClick += new EventHandler(Setting_Click);

        CheckOneTime();
    }

    protected override void OnClosing(WindowClosingEventArgs e)
    {
        if (editorArea.Model.Tabs.Count > 0)
        {
            e.Cancel = true; // Cancel this close event

            // CloseAllTabs may keep some tabs open. After it finishes, the work returns to the UI
            // thread and calls Close again only if no tabs remain. That call re-enters this method
            // with an empty tab list and reaches the save below.
            editorArea.Model.CloseAllTabs().ContinueWith(ee =>
            {
                Dispatcher.UIThread.InvokeAsync(() =>
                {
                    if (editorArea.Model.Tabs.Count == 0)
                    {
                        Close();
                    }
                });
            });
            return;
        }

        var c = WriterConfig.Instance;
        c.SaveToFile();
        base.OnClosing(e);
    }

    private void Model_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(Model.ShowFolderView))
        {
            UpdatePosition();
        }
    }

    /// <summary>
    /// Minimum width of the visible folder column, and also the threshold below which a width is
    /// not recorded.
    /// </summary>
    private double _folderViewMiniWidth = 100;
    private void UpdatePosition()
    {
        // update folder position.
        if (Model.ShowFolderView)
        {
            gridMain.ColumnDefinitions[0].Width = new GridLength(Model.FolderViewWidth);
            gridMain.ColumnDefinitions[0].MinWidth = _folderViewMiniWidth;
        }
        else
        {
            // MinWidth must also be zeroed, because a Grid column never shrinks below its MinWidth
            // and would stay 100 wide.
            gridMain.ColumnDefinitions[0].Width = new GridLength(0);
            gridMain.ColumnDefinitions[0].MinWidth = 0;
        }
    }

    void FileExplorer_SizeChanged(object? sender, SizeChangedEventArgs e)
    {
        // Collapsing the column to width 0 fails this test, so the stored width survives. For
        // example, a column at 240 that is hidden and shown again returns to 240.
        if (gridMain.ColumnDefinitions[0].Width.Value >= _folderViewMiniWidth)
        {
            Model.FolderViewWidth = gridMain.ColumnDefinitions[0].Width.Value;
        }
    }

    public void FileSelected(object sender, FileSelectedEventArgs e)
    {
        editorArea.OpenFile(e.FullFileName);
    }

    /// <summary>
    /// Closes the history flyout, then checks the path against the disk as it is now: an existing
    /// file opens in the editor and an existing directory goes to the explorer. IsFolder only
    /// chooses which error message to show.
    /// </summary>
    private void OnHistoryItemSelected(object? sender, HistoryItem item)
    {
        if (btnHistory?.Flyout != null)
        {
            btnHistory.Flyout.Hide();
        }

        if (item != null)
        {
            if (File.Exists(item.Path))
            {
                editorArea.OpenFile(item.Path);
            }
            else if (Directory.Exists(item.Path))
            {
                Model.ShowFolderView = true;
                fileExplorer.Model.CurrentPath = item.Path;
            }
            else
            {
                ShowErrorToast(item.IsFolder ? Properties.Resource.FolderNotExists : Properties.Resource.FileNotExists);
            }
        }
    }

    /// <summary>
    /// A logged-in user gets the dashboard URL opened. Otherwise a modal login window is shown, and
    /// Model.IsLogin is re-read when it closes, whatever the outcome.
    /// </summary>
    private void User_Click(object sender, EventArgs e)
    {
        if (UserClient.Instance.IsLogin())
        {
            UtilLib.OpenUrl(ClientAppConfig.UrlDashboard);
        }
        else
        {
            var login = new WindowLogin();
            login.Closed += (s, e) =>
            {
                Model.IsLogin = UserClient.Instance.IsLogin();
            };
            login.ShowDialog(this);
        }
    }

    private void Setting_Click(object sender, EventArgs e)
    {
        var settingWindow = new SettingWindow();
        settingWindow.ShowDialog(this);
    }

    private void OnMenuExit(object sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        Close();
    }

    private void OnMenuAbout(object sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        var w = new WindowAbout()
        {
            Model =
            {
                UrlHome = ConstDefine.UrlHome,
                CopyRight = Properties.Resource.CopyRight,
                Version = GetType().Assembly.GetName().Version?.ToString(),
                ProductName = Properties.Resource.ProductName,
                AppLogo = new Bitmap(AssetLoader.Open(new Uri("avares://Writer.UI/Assets/logo.ico")))
            }
        };
        w.ShowDialog(this);
    }

    private void OnMenuCheckUpdate(object sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        CheckUpdate(true);
    }

    /// <summary>
    /// Checks when no time was recorded, or when more than one full day has passed. For example, a
    /// check last made at 09:00 the previous day and a start at 09:30 gives 24.5 hours, which is
    /// more than one day, so a check runs; exactly 24 hours does not.
    /// </summary>
    private void CheckOneTime()
    {
        if (WriterConfig.Instance.LastUpdateCheckTime != null)
        {
            var now = DateTime.Now;
            var lastTime = WriterConfig.Instance.LastUpdateCheckTime.Value;
            var interval = now - lastTime;
            if (interval > TimeSpan.FromDays(1))
            {
                CheckUpdate(false);
            }
        }
        else
        {
            CheckUpdate(false);
        }
    }

    /// <summary>
    /// The time is recorded and saved before the launch, so a failed or skipped launch still counts
    /// toward the one-day interval. The launch runs on a thread-pool task, and any exception is
    /// only traced.
    /// </summary>
    public void CheckUpdate(bool showUI)
    {
        WriterConfig.Instance.LastUpdateCheckTime = DateTime.Now;
        WriterConfig.Instance.SaveToFile();
        Task.Run(() =>
        {
            try
            {
                var programName = "AutoUpdater.exe";
                var fileName = "Writer.UI.dll";
                var urlAppCast = ConstDefine.UrlAppCast;
                var urlCheckUpdate = ConstDefine.UrlCheckUpdate;
                // WithChecker changes only the reference assembly and the two URLs; the updater
                // program name is the same in both cases.
                if (Model.WithChecker)
                {
                    programName = "AutoUpdater.exe";
                    fileName = "CheckerNative.dll";
                    urlAppCast = ConstDefineChecker.UrlAppCast;
                    urlCheckUpdate = ConstDefineChecker.UrlCheckUpdate;
                }
                var loc = Assembly.GetExecutingAssembly().Location;

                var workDir = Path.GetDirectoryName(loc);
                var updater = Path.Combine(workDir ?? "", programName);
                // The updater must sit next to the executing assembly; if the directory is unknown
                // or the updater is missing, the method returns without a message.
                if (string.IsNullOrEmpty(workDir) || !File.Exists(updater))
                {
                    return;
                }

                var psi = new ProcessStartInfo { Arguments = showUI ? "-showui" : "" };
                // With showUI false the arguments start with a space, as in " -referenceAssembly
                // "Writer.UI.dll" -urlAppCast "…" -urlCheckUpdate "…"".
                psi.Arguments += $" -referenceAssembly \"{fileName}\" -urlAppCast \"{urlAppCast}\" -urlCheckUpdate \"{urlCheckUpdate}\"";
                psi.FileName = updater;
                psi.WorkingDirectory = workDir;

                Process.Start(psi);
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
            }
        });
    }

    public void OnMenuNew(object sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        editorArea.CreateNewEditor(EditorType.Text);
    }

    public void OnMenuOpen(object sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        editorArea.OpenFile(null);
    }

    /// <summary>
    /// Async void event handler: returns if there is no top level, lets the user pick one folder,
    /// and opens the first result's local path on the UI thread.
    /// </summary>
    public async void OnMenuOpenFolder(object sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        var topLevel = GetTopLevel(this);
        if (topLevel == null) return;

        var storageProvider = topLevel.StorageProvider;
        var options = new FolderPickerOpenOptions
        {
            Title = Properties.Resource.OpenFolderTitle,
            AllowMultiple = false,
        };

        var result = await storageProvider.OpenFolderPickerAsync(options);
        if (result.Count > 0)
        {
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                OpenFolder(result[0].Path.LocalPath);
            });
        }
    }

    public void OpenFolder(string path)
    {
        // Null, empty or whitespace-only paths are ignored, so the folder view stays as it was.
        if (string.IsNullOrWhiteSpace(path))
        {
            return;
        }

        Model.ShowFolderView = true;
        fileExplorer.Model.CurrentPath = path;
    }

    public void OnMenuSave(object sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        editorArea.SaveCurrentTab();
    }

    public void OnMenuSaveAs(object sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        editorArea.SaveAsCurrentTab();
    }

    public void OnMenuSaveAll(object sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        editorArea.SaveAllTabs();
    }

    public void OnMenuUndo(object sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        editorArea.UndoCurrentTab();
    }

    public void OnMenuRedo(object sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        editorArea.RedoCurrentTab();
    }

    public void OnMenuFolderView(object sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        Model.ShowFolderView = !Model.ShowFolderView;
    }

    public void OnDark(object sender, RoutedEventArgs e)
    {
        Model.IsDark = !Model.IsDark;
    }

    public void OnShowToolBar(object sender, RoutedEventArgs e)
    {
        Model.ShowToolBar = !Model.ShowToolBar;
    }

    private void OnShowStatusBar(object sender, RoutedEventArgs e)
    {
        Model.ShowStatusBar = !Model.ShowStatusBar;
    }

    private void OnCheck(object sender, RoutedEventArgs e)
    {
        editorArea.Check(CommandName.通用检查);
    }

    private void DragOver(object sender, DragEventArgs e)
    {
        // Only file drops show a copy effect; any other data shows that it cannot be dropped.
        if (e.Data.Contains(DataFormats.Files))
        {
            e.DragEffects = DragDropEffects.Copy;
        }
        else
        {
            e.DragEffects = DragDropEffects.None;
        }
    }

    /// <summary>
    /// Each dropped item is handled on its own. Folders replace the explorer path, so when several
    /// folders are dropped the last one wins. Items without a local path are skipped.
    /// </summary>
    private void Drop(object sender, DragEventArgs e)
    {
        if (e.Data.Contains(DataFormats.Files))
        {
            var files = e.Data.GetFiles();
            if (files != null)
            {
                foreach (var file in files)
                {
                    var path = file.TryGetLocalPath();
                    if (path != null)
                    {
                        if (Directory.Exists(path))
                        {
                            OpenFolder(path);
                        }
                        else if (File.Exists(path))
                        {
                            editorArea.OpenFile(path);
                        }
                    }
                }
            }
        }
    }
}
