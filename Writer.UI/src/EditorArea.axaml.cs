/*
 * Keeps the editor's tab state in three collections: AddTab puts a tab in Tabs and UnPinnedTabs,
 * PinItem moves it between UnPinnedTabs and PinnedTabs, and CloseTab removes it from all three.
 * Most actions go through CloseTab, which offers to save modified content, picks the next tab to
 * select, closes the tab and hands its editor control to the EditorArea for removal.
 * CloseOtherTabs, CloseAllTabs and OpenInNewWindow await CloseTab one tab at a time, so save
 * prompts appear in turn. SelectTab keeps the IsSelected flags, editor focus and SelectedItem in
 * step.
 */
using CheckLib;
using Tabalonia;
using EditorCore;
using Ursa.Controls;
using Writer.UI.Properties;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using System;
using System.Diagnostics;
using ReactiveUI;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Threading;
using System.Text.Json.Serialization;
using Avalonia;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Writer.UI
{
    #region EditorAreaModel
    public class EditorAreaModel : ReactiveObject
    {
        #region Locals
        /// <summary>
        /// Excluded from JSON so the window reference is not written out with the model.
        /// </summary>
        [JsonIgnore]
        public MainWindow MainWindow { get; set; }
        EditorInfo _currentEditorInfo;
        public ICommand PinItemCommand { get; set; }
        public ICommand CloseItemCommand { get; set; }
        /// <summary>
        /// The getter creates an empty EditorInfo on first read so callers never get null, but that
        /// creation raises no change notification.
        /// </summary>
        public EditorInfo CurrentEditorInfo
        {
            get
            {
                return _currentEditorInfo ??= new EditorInfo();
            }
            set => this.RaiseAndSetIfChanged(ref _currentEditorInfo, value);
        }
        public ObservableCollection<TabInfo> Tabs { get; set; } = [];
        public ObservableCollection<TabInfo> UnPinnedTabs { get; set; } = [];
        public ObservableCollection<TabInfo> PinnedTabs { get; set; } = [];
        /// <summary>
        /// Computed from PinnedTabs and raises nothing by itself, so PinItem raises the change
        /// after moving a tab.
        /// </summary>
        public bool IsPinnedTabVisible
        {
            get
            {
                return PinnedTabs.Count > 0;
            }
        }
        TabInfo _selectedItem;
        public TabInfo SelectedItem
        {
            get => _selectedItem;
            set => this.RaiseAndSetIfChanged(ref _selectedItem, value);
        }
        public EditorArea EditorArea { get; set; }
        #endregion

        #region EditorAreaModel
        /// <summary>
        /// Both commands receive a TabItem control as their parameter and read the TabInfo from its
        /// DataContext.
        /// </summary>
        public EditorAreaModel()
        {
            PinItemCommand = new SimpleParamActionCommand((obj) => PinItem(obj));
            CloseItemCommand = new SimpleParamActionCommand((obj) => CloseItem(obj));
        }
        #endregion

        #region Tab
        public void AddTab(TabInfo tabInfo)
        {
            Tabs.Add(tabInfo);
            UnPinnedTabs.Add(tabInfo);
        }
        /// <summary>
        /// Returns false when the user cancels or saving fails, leaving the tab open; returns true
        /// when the tab was closed or was null.
        /// </summary>
        public async Task<bool> CloseTab(TabInfo tabInfo)
        {
            if (tabInfo == null)
            {
                return true;
            }
            // Captured before SelectTab below changes SelectedItem, so selection can go back to
            // what the user had open.
            TabInfo previousSelected = SelectedItem;
            // check if modified, if so, ask user to save
            if (tabInfo.EditorInfo?.IsModified ?? false)
            {
                // Brings the modified tab forward so the prompt clearly refers to it.
                SelectTab(tabInfo);
                MessageBoxResult result = await MessageBox.ShowAsync(
                    Resource.SaveFirst,
                    Resource.SaveFirstTitle,
                    MessageBoxIcon.Question,
                    MessageBoxButton.YesNoCancel);
                // On Yes without an EditorControl, or on No, the tab closes without saving.
                if (tabInfo.EditorControl != null && result == MessageBoxResult.Yes)
                {
                    if (!await tabInfo.EditorControl.Save())
                    {
                        return false;
                    }
                    else //save to change file name and type
                    {
                        // Copied back so later readers, such as OpenInNewWindow, see the name
                        // chosen during the save.
                        tabInfo.FullFileName = tabInfo.EditorControl.FullFileName;
                    }
                }
                else if (result == MessageBoxResult.Cancel)
                {
                    return false;
                }
            }
            // switch to another tab
            int index = UnPinnedTabs.IndexOf(tabInfo);
            // The earlier selection wins when it was a different tab that is still open.
            if (previousSelected != null && previousSelected != tabInfo && Tabs.Contains(previousSelected))
            {
                SelectTab(previousSelected);
            }
            else if (index > 0)
            {
                SelectTab(UnPinnedTabs.ElementAt(index - 1));
            }
            else if (index < UnPinnedTabs.Count - 1)
            {
                SelectTab(UnPinnedTabs.ElementAt(index + 1));
            }
            tabInfo.Close();

            if (tabInfo.EditorControl != null)
            {
                EditorArea?.RemoveEditorControl(tabInfo.EditorControl);
                // collect memory
                Task.Run(() =>
                {
                    // Runs in the background, not awaited: ten forced, blocking generation-2
                    // collections one second apart, each followed by waiting for finalizers, about
                    // ten seconds in all.
                    for (int i = 0; i < 10; i++)
                    {
                        GC.Collect(2, GCCollectionMode.Forced, true);
                        GC.WaitForPendingFinalizers();
                        Thread.Sleep(1000);
                    }
                });
            }
            // Removal comes after the new selection is made, while the closing tab's neighbours
            // can still be found by index.
            Tabs.Remove(tabInfo);
            PinnedTabs.Remove(tabInfo);
            UnPinnedTabs.Remove(tabInfo);
            return true;
        }
        public void CloseItem(object obj)
        {
            // Anything that is not a TabItem with a TabInfo context yields null, which CloseTab
            // treats as nothing to close.
            CloseTab((obj as TabItem)?.DataContext as TabInfo);
        }
        public void PinItem(object obj) 
        {
            TabInfo tab = (obj as TabItem)?.DataContext as TabInfo;
            if (tab != null)
            {
                // Toggled first, so the branch below sees the new state.
                tab.IsPinned = !tab.IsPinned;
                if (tab.IsPinned)
                {
                    UnPinnedTabs.Remove(tab);
                    PinnedTabs.Add(tab);
                }
                else
                {
                    UnPinnedTabs.Add(tab);
                    PinnedTabs.Remove(tab);
                }
                this.RaisePropertyChanged(nameof(IsPinnedTabVisible));
            }
        }
        #endregion

        #region Files
        public async Task CloseOtherTabs(TabInfo tabInfo)
        {
            if (tabInfo == null)
            {
                return;
            }
            // Snapshot, because CloseTab removes from Tabs during the loop; tabs whose save prompt
            // is cancelled stay open.
            var tabsToClose = Tabs.Where(t => t != tabInfo).ToList();
            foreach (var tab in tabsToClose)
            {
                await CloseTab(tab);
            }
            // Reselected because CloseTab may have moved selection to another tab.
            SelectTab(tabInfo);
        }

        public async Task CloseAllTabs()
        {
            var tabs = Tabs.ToList();
            foreach (var tab in tabs)
            {
                await CloseTab(tab);
            }
        }

        public void OpenPath(TabInfo tabInfo)
        {
            if (MainWindow != null)
            {
                // Opens the directory that holds the file.
                MainWindow.OpenFolder(Path.GetDirectoryName(tabInfo.FullFileName));
            }
        }

        public void OpenPathInExplorer(TabInfo tabInfo)
        {
            if (tabInfo == null || string.IsNullOrWhiteSpace(tabInfo.FullFileName))
            {
                return;
            }
            if (File.Exists(tabInfo.FullFileName))
            {
                // Explorer's /select, argument opens the folder with the file highlighted; nothing
                // happens if the file is not on disk.
                string title = $"/select,{tabInfo.FullFileName}";
                Process.Start(new ProcessStartInfo
                {
                    FileName = "explorer.exe",
                    Arguments = title,
                    UseShellExecute = true
                });
            }
        }

        public void AddToFavorite(TabInfo tabInfo)
        {
            if (string.IsNullOrWhiteSpace(tabInfo.FullFileName))
            {
                return;
            }
            // Blank names are skipped above; the favorite is stored through the shared
            // WriterConfig instance.
            WriterConfig.Instance.HistoryViewModel.AddFavorite(tabInfo.FullFileName);
        }

        public async Task OpenInNewWindow(TabInfo tabInfo)
        {
            // If the user cancels the save prompt, no new window starts; the name is read
            // afterwards so a save under a new name is used.
            if (!await CloseTab(tabInfo))
            {
                return;
            }
            string fileName = tabInfo.FullFileName;
            var processInfo = new ProcessStartInfo
            {
                FileName = Process.GetCurrentProcess().MainModule?.FileName,
                UseShellExecute = false
            };
            processInfo.ArgumentList.Add("-NewWindow");
            processInfo.ArgumentList.Add(fileName ?? string.Empty);
            try
            {
                Process.Start(processInfo);
            }
            catch (Exception ex)
            {
                // A failed launch is only logged to the console.
                Console.WriteLine("启动新进程失败: " + ex.Message);
            }
        }

        public void CopyFullPath(TabInfo tabInfo)
        {
            if (tabInfo?.FullFileName != null)
            {
                // Nothing is copied when EditorArea has no top level; the clipboard task is not
                // awaited.
                TopLevel.GetTopLevel(EditorArea)?.Clipboard?.SetTextAsync(tabInfo.FullFileName);
            }
        }

        public TabInfo GetTabInfo(string fullFileName)
        {
            // A null name returns null without searching; otherwise the first tab whose name is
            // exactly equal, case included.
            return fullFileName switch
            {
                not null => Tabs.FirstOrDefault(x => x.FullFileName == fullFileName),
                _ => null
            };
        }
        #endregion

        #region Tab
        public void SelectTab(TabInfo tabInfo)
        {
            if (tabInfo == null)
            {
                return;
            }

            // Every other tab is cleared so only one carries IsSelected.
            foreach (var tab in Tabs)
            {
                if (tab == tabInfo)
                {
                    tab.IsSelected = true;
                }
                else
                {
                    tab.IsSelected = false;
                }
            }
            tabInfo.EditorControl?.SetEditorFocus();
            // Set last, so listeners see the change after focus has moved.
            SelectedItem = tabInfo;
        }
        #endregion
    }
    #endregion
}
