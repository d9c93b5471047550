/*
 * Builds the main file-manager window. The constructor initializes the app, binds MainWindowModel
 * as the data context, restores saved tab settings into two explorer panes, lays the panes out by
 * the split setting, builds the menus and may launch an updater. Setting.Instance is shared state:
 * a change to SplitWindowType re-runs the layout, and LastUpdateCheckTime limits the silent update
 * check to about once a day. Clipboard folders, command-line arguments and search requests lead to
 * explorer or search tabs opened through fileExplorerTab1.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Threading;
using File.Base;
using File.Copy;
using File.Explorer;
using File.Model;
using IconPacks.Avalonia.PhosphorIcons;
using Libs.UI;
using ReactiveUI;
using Ursa.Controls;
using Utils;
using Window = Avalonia.Controls.Window;


namespace File.UI
{
    public partial class MainWindow : NewWindow
    {
        /// <summary>
        /// Bound as DataContext in the constructor. The theme menu flips its IsDark, and the
        /// clipboard handler reads and fills its SkipOpenPath set.
        /// </summary>
        public MainWindowModel Model { get; set; }

        public MainWindow()
        {
            // Main.Init runs before the model exists and before InitializeComponent creates the
            // named controls. Main.Init2 later receives the fully built window.
            Main.Init();
            Model = new MainWindowModel();
            DataContext = Model;
            // On every activation the clipboard is checked for a folder path; see
            // MainWindow_Activated.
            Activated += MainWindow_Activated;
            SettingButtonClick += (_, _) => { ShowSetting(); };
            UserButtonClick += (_, _) => { User_Click(); };
            // Must run before anything below touches fileExplorerTab1, fileExplorerTab2, topMenu
            // or searchFile, because it creates those controls.
            InitializeComponent();

            // Publishes this window through GlobalParam.Instance so other code can reach it.
            GlobalParam.Instance.WindowMain = this;

            // Only when tab saving is on, each pane gets its pinned and unpinned settings from
            // Setting. This happens before LoadSettings, so LoadSettings works on the assigned
            // values.
            if (Setting.Instance.SaveTabs)
            {
                fileExplorerTab1.Model.PinnedFileExplorerSettings = Setting.Instance.PinnedFileExplorerSettings1;
                fileExplorerTab1.Model.UnPinnedFileExplorerSettings = Setting.Instance.UnPinnedFileExplorerSettings1;
                fileExplorerTab2.Model.PinnedFileExplorerSettings = Setting.Instance.PinnedFileExplorerSettings2;
                fileExplorerTab2.Model.UnPinnedFileExplorerSettings = Setting.Instance.UnPinnedFileExplorerSettings2;
                fileExplorerTab1.LoadSettings();
                fileExplorerTab2.LoadSettings();
            }

            // Subscribed before the first layout call, so later SplitWindowType changes rearrange
            // the grid. The call that follows applies the current value.
            Setting.Instance.PropertyChanged += Setting_PropertyChanged;
            UpdateGridMainLayout();
            // The top menu is filled from code here, and again whenever a flyout opens
            // (MenuFlyout_Opening).
            InitializeDynamicMenu(topMenu.Items);
            CheckOneTime();
            Main.Init2(this);
            searchFile.BeginSearch += searchFile_BeginSearch;
        }

        /// <summary>
        /// Rebuilds the View and Help menus into the given collection. Clearing first keeps
        /// repeated calls from stacking duplicate items. The dark-theme check mark is read from
        /// Model.IsDark at build time, so each rebuild shows the current theme.
        /// </summary>
        private void InitializeDynamicMenu(ItemCollection parentItems)
        {
            parentItems.Clear();

            var viewMenu = new MenuItem { Header = Properties.Resource.Menu_View };
            // The lambda resolves to the Action overload, and each click flips Model.IsDark.
            var isDarkMenuItem = CreateMenuItem(Properties.Resource.DarkTheme,
                () => { Model.IsDark = !Model.IsDark; },
                null,
                PackIconPhosphorIconsKind.Moon);
            isDarkMenuItem.IsChecked = Model.IsDark;
            isDarkMenuItem.ToggleType = MenuItemToggleType.CheckBox;
            viewMenu.Items.Add(isDarkMenuItem);
            viewMenu.Items.Add(new Separator());
            // Method groups with the (sender, RoutedEventArgs) signature resolve to the
            // EventHandler overload instead.
            viewMenu.Items.Add(CreateMenuItem(Properties.Resource.Menu_CopyTasks, OnMenuCopyTasks,
                null,
                PackIconPhosphorIconsKind.Copy));

            parentItems.Add(viewMenu);

            var helpMenu = new MenuItem { Header = Properties.Resource.Menu_Help };
            helpMenu.Items.Add(CreateMenuItem(Properties.Resource.Menu_CheckUpdate, OnMenuCheckUpdate,
                null,
                PackIconPhosphorIconsKind.ArrowClockwise));
            helpMenu.Items.Add(new Separator());
            helpMenu.Items.Add(CreateMenuItem(Properties.Resource.Menu_About, OnMenuAbout,
                null,
                PackIconPhosphorIconsKind.Info));
            parentItems.Add(helpMenu);
        }

        /// <summary>
        /// Wraps the Action in a Click handler that ignores sender and args. A null action leaves
        /// the item without a click handler, and a null hotKey leaves it without a gesture. A
        /// non-null hotKey string is parsed by KeyGesture.Parse. The item gets a Phosphor icon of
        /// the given kind.
        /// </summary>
        private MenuItem CreateMenuItem(string header,
            Action action,
            string hotKey,
            PackIconPhosphorIconsKind iconKind)
        {
            var menuItem = new MenuItem { Header = header };
            if (action != null)
            {
                menuItem.Click += (_, _) => { action(); };
            }

            if (hotKey != null)
            {
                menuItem.HotKey = Avalonia.Input.KeyGesture.Parse(hotKey);
            }

            menuItem.Icon = new PackIconPhosphorIcons
            {
                Kind = iconKind
            };

            return menuItem;
        }

        /// <summary>
        /// Same as the Action overload, but the routed handler is attached directly, so it receives
        /// the menu item as sender.
        /// </summary>
        private MenuItem CreateMenuItem(string header,
            EventHandler<RoutedEventArgs> handler,
            string hotKey,
            PackIconPhosphorIconsKind iconKind)
        {
            var menuItem = new MenuItem { Header = header };
            if (handler != null)
            {
                menuItem.Click += handler;
            }

            if (hotKey != null)
            {
                menuItem.HotKey = Avalonia.Input.KeyGesture.Parse(hotKey);
            }

            menuItem.Icon = new PackIconPhosphorIcons
            {
                Kind = iconKind
            };

            return menuItem;
        }

        private void OnMenuExit(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The version comes from this assembly's name metadata and is null when the assembly has
        /// none. The logo is loaded from the app's embedded assets.
        /// </summary>
        private void OnMenuAbout(object sender, RoutedEventArgs e)
        {
            var aboutWindow = new WindowAbout
            {
                Model =
                {
                    UrlHome = SettingDefine.UrlWebRoot,
                    CopyRight = Properties.Resource.CopyRight,
                    Version = GetType().Assembly.GetName().Version?.ToString(),
                    ProductName = Properties.Resource.AppName,
                    AppLogo = new
                        Bitmap(AssetLoader.Open(new Uri("avares://File.UI/Assets/logo.ico"))),
                }
            };
            // The task from ShowDialog is not awaited, so this handler returns while the dialog is
            // still open.
            aboutWindow.ShowDialog(this);
        }

        private void OnMenuCopyTasks(object sender, RoutedEventArgs e)
        {
            fileExplorerTab1.CreateCopyTasksTab();
        }

        private void OnMenuCheckUpdate(object sender, RoutedEventArgs e)
        {
            CheckUpdate(true);
        }

        /// <summary>
        /// A missing stored time means no check has run, so the check goes ahead; otherwise it goes
        /// ahead only after more than one day. Example: last check yesterday 09:00 and now 10:00
        /// gives 25 h &gt; 24 h, so CheckUpdate(false) runs. At 08:00 the difference is 23 h, and
        /// only a debug message is logged.
        /// </summary>
        private void CheckOneTime()
        {
            if (Setting.Instance?.LastUpdateCheckTime != null)
            {
                var now = DateTime.Now;
                DateTime? last = Setting.Instance?.LastUpdateCheckTime;
                var diff = now - last;
                if (diff > TimeSpan.FromDays(1))
                {
                    CheckUpdate(false);
                }
                else
                {
                    Logger.Debug("距离上次更新还不到一天");
                }
            }
            else
            {
                CheckUpdate(false);
            }
        }

        /// <summary>
        /// The check time is stamped before the launch is attempted, so a failed launch still
        /// counts as a check. The launch runs on a thread-pool task: it finds AutoUpdater.exe
        /// beside this assembly and starts it with that folder as the working directory. An empty
        /// directory name ends the task silently, and any exception is logged, not rethrown.
        /// </summary>
        public void CheckUpdate(bool showUI)
        {
            Setting.Instance.LastUpdateCheckTime = DateTime.Now;
            {
                Task.Run(() =>
                {
                    try
                    {
                        var dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                        if (string.IsNullOrEmpty(dir))
                        {
                            return;
                        }

                        // -showui is passed only when showUI is true; the silent check leaves
                        // Arguments empty before the append below.
                        var psi = new ProcessStartInfo
                        {
                            Arguments = showUI ? "-showui" : "",
                        };
                        // Each value is wrapped in double quotes so names or URLs with spaces stay
                        // single arguments. The leading space separates these switches from
                        // -showui, or is a harmless leading blank when that switch is absent.
                        psi.Arguments +=
                            $" -ReferenceAssembly \"{Assembly.GetExecutingAssembly().GetName().Name}.dll\"" +
                            $" -UrlAppCast \"{SettingDefine.UrlAppCast}\" -UrlCheckUpdate \"{SettingDefine.UrlCheckUpdate}\"";
                        psi.FileName = Path.Combine(dir, "AutoUpdater.exe");
                        psi.WorkingDirectory = dir;
                        Process.Start(psi);
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e);
                    }
                });
            }
        }

        public void OnMenuSearch(object sender, RoutedEventArgs e)
        {
            fileExplorerTab1.CreateSearchTab("D:\\", "");
        }

        public void OnMenuNew(object sender, RoutedEventArgs e)
        {
        }

        public void OnMenuOpen(object sender, RoutedEventArgs e)
        {
        }

        public void OnMenuOpenFolder(object sender, RoutedEventArgs e)
        {
        }

        public void OnMenuSave(object sender, RoutedEventArgs e)
        {
        }

        public void OnMenuSaveAs(object sender, RoutedEventArgs e)
        {
        }

        public void OnMenuSaveAll(object sender, RoutedEventArgs e)
        {
        }

        public void OnMenuUndo(object sender, RoutedEventArgs e)
        {
        }

        public void OnMenuRedo(object sender, RoutedEventArgs e)
        {
        }

        public void OnMenuFolderView(object sender, RoutedEventArgs e)
        {
        }

        public void OnShowToolBar(object sender, RoutedEventArgs e)
        {
        }

        private void OnShowStatusBar(object sender, RoutedEventArgs e)
        {
        }

        private void OnCheck(object sender, RoutedEventArgs e)
        {
        }


        private void User_Click()
        {
        }

        private void OnMenuSettings(object sender, RoutedEventArgs e)
        {
            ShowSetting();
        }

        /// <summary>
        /// The registry is cleared before the hotkey extension registers, so repeated openings
        /// don't pile up registrations from earlier calls.
        /// </summary>
        private void ShowSetting()
        {
            Libs.UI.SettingsExtensionRegistry.Clear();
            HotkeySettingsExtension.Register();
            new SettingsWindow().ShowDialog(this);
        }

        /// <summary>
        /// Only SplitWindowType changes trigger a relayout; other setting changes are ignored here.
        /// </summary>
        private void Setting_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Setting.SplitWindowType))
            {
                UpdateGridMainLayout();
            }
        }

        /// <summary>
        /// Places the two panes and the splitter in a 3x3 grid. TopBottom puts tab1, the splitter
        /// and tab2 in rows 0, 1 and 2, each spanning three columns. LeftRight puts them in columns
        /// 0, 1 and 2, each spanning three rows. Any other value gives tab1 the whole grid and
        /// hides the splitter and tab2. Returns early if the grid control does not exist yet.
        /// </summary>
        private void UpdateGridMainLayout()
        {
            var type = Setting.Instance.SplitWindowType;
            if (gridMainContainer == null)
            {
                return;
            }

            if (type == SplitWindowType.TopBottom)
            {
                gridSplitterMain.IsVisible = true;
                fileExplorerTab2.IsVisible = true;
                Grid.SetRow(fileExplorerTab1, 0);
                Grid.SetColumn(fileExplorerTab1, 0);
                Grid.SetRowSpan(fileExplorerTab1, 1);
                Grid.SetColumnSpan(fileExplorerTab1, 3);

                Grid.SetRow(gridSplitterMain, 1);
                Grid.SetColumn(gridSplitterMain, 0);
                Grid.SetRowSpan(gridSplitterMain, 1);
                Grid.SetColumnSpan(gridSplitterMain, 3);

                Grid.SetRow(fileExplorerTab2, 2);
                Grid.SetColumn(fileExplorerTab2, 0);
                Grid.SetRowSpan(fileExplorerTab2, 1);
                Grid.SetColumnSpan(fileExplorerTab2, 3);
            }
            else if (type == SplitWindowType.LeftRight)
            {
                gridSplitterMain.IsVisible = true;
                fileExplorerTab2.IsVisible = true;
                Grid.SetRow(fileExplorerTab1, 0);
                Grid.SetColumn(fileExplorerTab1, 0);
                Grid.SetRowSpan(fileExplorerTab1, 3);
                Grid.SetColumnSpan(fileExplorerTab1, 1);

                Grid.SetRow(gridSplitterMain, 0);
                Grid.SetColumn(gridSplitterMain, 1);
                Grid.SetRowSpan(gridSplitterMain, 3);
                Grid.SetColumnSpan(gridSplitterMain, 1);

                Grid.SetRow(fileExplorerTab2, 0);
                Grid.SetColumn(fileExplorerTab2, 2);
                Grid.SetRowSpan(fileExplorerTab2, 3);
                Grid.SetColumnSpan(fileExplorerTab2, 1);
            }
            else
            {
                // Hidden controls keep their old positions. Both split branches show them again
                // and set all positions and spans, so switching back needs nothing more.
                Grid.SetRow(fileExplorerTab1, 0);
                Grid.SetColumn(fileExplorerTab1, 0);
                Grid.SetColumnSpan(fileExplorerTab1, 3);
                Grid.SetRowSpan(fileExplorerTab1, 3);

                gridSplitterMain.IsVisible = false;
                fileExplorerTab2.IsVisible = false;
            }
        }

        /// <summary>
        /// Clipboard text is read asynchronously, and a path is offered only if it is non-blank, an
        /// existing directory and not in SkipOpenPath. SkipOpenPath keys are lower-cased, so
        /// C:\Data and c:\data count as one path. The tab check and the prompt run on the UI thread
        /// through Dispatcher.UIThread.Invoke.
        /// </summary>
        private void MainWindow_Activated(object sender, EventArgs e)
        {
            var clip = Clipboard;
            if (clip == null)
            {
                return;
            }

            clip.TryGetTextAsync().ContinueWith(result =>
            {
                var path = result.Result;
                if (string.IsNullOrWhiteSpace(path) ||
                    !Directory.Exists(path) ||
                    Model.SkipOpenPath.Contains(path.ToLower()))
                {
                    return;
                }

                Dispatcher.UIThread.Invoke(async () =>
                {
                    // A path already open in tab1 is skipped without being recorded, so it can be
                    // offered later once it is closed.
                    if (fileExplorerTab1.IsPathOpened(path))
                    {
                        return;
                    }

                    // Recorded before the question is asked, so later activations don't ask again
                    // about this path, whatever the answer.
                    Model.SkipOpenPath.Add(path.ToLower());
                    var ret = await MessageBox.ShowAsync(
                        string.Format(Properties.Resource.OpenClipboardPathMessage,
                            path),
                        Properties.Resource.OpenClipboardPathTitle,
                        MessageBoxIcon.Question,
                        MessageBoxButton.YesNo);
                    if (ret == MessageBoxResult.Yes)
                    {
                        // The new explorer uses the clipboard text as it was, not the lower-cased
                        // key.
                        fileExplorerTab1.CreateNewExplorer(result.Result, null, false);
                    }
                });
            });
        }

        protected override void OnClosing(Avalonia.Controls.WindowClosingEventArgs e)
        {
            base.OnClosing(e);
        }

        // 接收命令行参数的方法
        public void HandleArgs(string[] args)
        {
            // Parses Explorer-style switches: an argument starting with /e, gives the folder and
            // one starting with /select, gives the item to highlight. Surrounding double quotes
            // are trimmed, later duplicates overwrite earlier ones, and other arguments are
            // ignored. Example: /e,"C:\Data" yields C:\Data.
            var folderPath = "";
            var selectPath = "";

            if (args != null && args.Length > 0)
            {
                foreach (var arg in args)
                {
                    if (arg.StartsWith("/e,"))
                    {
                        folderPath = arg.Substring("/e,".Length);
                        folderPath = folderPath.Trim('"');
                    }
                    else if (arg.StartsWith("/select,"))
                    {
                        selectPath = arg.Substring("/select,".Length);
                        selectPath = selectPath.Trim('"');
                    }
                }
            }

            // The folder opens only if it exists. Both panes then get their default explorers
            // whether or not any arguments were given.
            if (!string.IsNullOrEmpty(folderPath) && Directory.Exists(folderPath))
            {
                OpenFolder(folderPath, selectPath);
            }

            fileExplorerTab1.CreateDefaultExplorer();
            fileExplorerTab2.CreateDefaultExplorer();
        }

        /// <summary>
        /// A directory opens with nothing highlighted. A file opens its parent folder with the file
        /// highlighted. A path that is neither does nothing.
        /// </summary>
        public void OpenFolder(string folderOrFile)
        {
            if (Directory.Exists(folderOrFile))
            {
                OpenFolder(folderOrFile, null);
            }
            else if (System.IO.File.Exists(folderOrFile))
            {
                OpenFolder(Path.GetDirectoryName(folderOrFile), folderOrFile);
            }
        }

        /// <summary>
        /// Blank paths are ignored. Otherwise the folder opens in a new explorer in tab1 with the
        /// given item highlighted.
        /// </summary>
        public void OpenFolder(string path, string highlightFullPath)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return;
            }

            fileExplorerTab1.CreateNewExplorer(path, highlightFullPath, true);
        }

        /// <summary>
        /// The flyout's items are rebuilt on each opening, so the theme check mark matches the
        /// current Model.IsDark.
        /// </summary>
        private void MenuFlyout_Opening(object? sender, EventArgs e)
        {
            if (sender is not MenuFlyout menuFlyout)
            {
                return;
            }

            InitializeDynamicMenu(menuFlyout.Items);
        }

        /// <summary>
        /// The search box's text opens a search tab in tab1, with no root folder passed.
        /// </summary>
        private void searchFile_BeginSearch(object? sender, BeginSearchEventArgs e)
        {
            fileExplorerTab1.CreateSearchTab(null, e.SearchText);
        }
    }
}
