/*
 * Keeps the explorer's open tabs and their pin state. Every tab sits in Tabs and in either
 * PinnedTabs or UnPinnedTabs, and its explorer's FileExplorerSetting sits in the matching pinned
 * or unpinned settings collection. AddTab, PinItem and CloseTab are the places that keep these
 * lists in step. Selection goes through SelectTab, which sets IsSelected on every tab, and the
 * TabInfo setter turns that into showing or hiding each tab's explorer. The remaining actions take
 * a TabInfo and hand its FullPath to the shell, a new process, the clipboard or the favorites
 * list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json.Serialization;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using File.Model;
using ReactiveUI;
using Tabalonia;
using Process = System.Diagnostics.Process;
namespace File.UI
{
    public class FileExplorerTabModel:ReactiveObject
    {

        /// <summary>
        /// 已加载的标签集合
        /// </summary>
        public ObservableCollection<TabInfo> Tabs { get; set; } = new();
        /// <summary>
        /// AddTab puts each tab into one of these two lists according to isPinned, and PinItem
        /// moves it across when its pin state flips.
        /// </summary>
        public ObservableCollection<TabInfo> UnPinnedTabs { get; set; } = new();
        public ObservableCollection<TabInfo> PinnedTabs { get; set; } = new();
        /// <summary>
        /// The settings collections have no initializer and are always reached through ?., so while
        /// they are unassigned, pin changes are simply not recorded in them.
        /// </summary>
        public ObservableCollection<FileExplorerSetting> PinnedFileExplorerSettings { get; set; }
        public ObservableCollection<FileExplorerSetting> UnPinnedFileExplorerSettings { get; set; }
        /// <summary>
        /// 将指定项目设置为列表的置顶项目的命令
        /// </summary>
        [JsonIgnore]
        public ICommand PinItemCommand
        {
            get;
            set;
        }
        [JsonIgnore]
        /// <summary>
        /// 关闭指定项目的命令
        /// </summary>
        public ICommand CloseItemCommand
        {
            get;
            set;
        }
        /// <summary>
        /// This value is worked out from PinnedTabs on every read, so nothing notifies on its own;
        /// PinItem raises the change explicitly.
        /// </summary>
        [JsonIgnore]
        public bool IsPinnedTabVisible
        {
            get
            {
                return PinnedTabs.Count > 0;
            }
        }
        TabInfo _selectedTabItem;
        public TabInfo SelectedTabItem
        {
            get
            {
                return _selectedTabItem;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _selectedTabItem, value);
            }

        }
        [JsonIgnore]
        public FileExplorerTab FileExplorerTab { get; set; }
        [JsonIgnore]
        public TabInfo CopyTaskTab { get; set; }
        /// <summary>
        /// Both commands expect the Tabalonia TabItem as their parameter and read the TabInfo from
        /// its DataContext.
        /// </summary>
        public FileExplorerTabModel()
        {
            PinItemCommand = new SimpleParamActionCommand(PinItem);
            CloseItemCommand = new SimpleParamActionCommand(CloseItem);
        }


        /// <summary>
        /// 根据全路径查找之前打开的窗口（不区分大小写）
        /// </summary>
        public TabInfo GetTabInfoByPath(string path)
        {
            if (path == null)
            {
                return null;
            }
            foreach (TabInfo tab in Tabs)
            {
                // The comparison is ordinal and ignores case, and the first match wins. A tab with
                // a null FullPath gives null here, which is not true, so it is skipped.
                if (tab.FullPath?.Equals(path, StringComparison.OrdinalIgnoreCase) == true)
                {
                    return tab;
                }
            }
            return null;
        }


        /// <summary>
        /// 获取所有已经打开的路径
        /// </summary>
        /// <param name="includeCurrentTab">是否包括当前标签（默认不包括当前的标签）</param>
        public List<string> GetOpendPath(bool includeCurrentTab = false, bool includeCurrentTabPinned = true)
        {
            // Blank paths are dropped, but duplicates are kept. For example, with tabs A
            // (selected) and B and the default arguments, the result is [B.FullPath] followed by
            // the folder-pinned paths of A.
            var list = new List<string>();
            foreach (TabInfo tab in Tabs)
            {
                if (includeCurrentTab == false && tab == this.SelectedTabItem)
                {
                    continue;
                }
                if (!string.IsNullOrWhiteSpace(tab.FullPath))
                {
                    list.Add(tab.FullPath);
                }
            }
            // The pinned paths always come from the selected tab's folder tree, even when
            // includeCurrentTab is false.
            if (SelectedTabItem != null && includeCurrentTabPinned == true)
            {
                var pinedPaths = SelectedTabItem?.FileExplorer?.Model.FolderTreeViewModel.FolderPinViewModel.GetPinnedPaths();
                if (pinedPaths != null)
                {
                    list.AddRange(pinedPaths);
                }
            }
            return list;
        }
        public void AddTab(TabInfo tabInfo, bool isPinned = false)
        {
            Tabs.Add(tabInfo);
            tabInfo.IsPinned = isPinned;
            if (isPinned == true)
            {
                PinnedTabs.Add(tabInfo);
            }
            else
            {
                UnPinnedTabs.Add(tabInfo);
            }
            // The setting goes into the collection that matches isPinned, and only when it is not
            // already there, so re-adding a tab for the same setting adds no duplicate.
            if (tabInfo.FileExplorer?.Model?.FileExplorerSetting != null)
            {
                if (isPinned == true)
                {
                    if (PinnedFileExplorerSettings?.Contains(tabInfo.FileExplorer.Model.FileExplorerSetting) == false)
                    {
                        PinnedFileExplorerSettings?.Add(tabInfo.FileExplorer.Model.FileExplorerSetting);
                    }
                }
                else
                {
                    if (UnPinnedFileExplorerSettings?.Contains(tabInfo.FileExplorer.Model.FileExplorerSetting) == false)
                    {
                        UnPinnedFileExplorerSettings?.Add(tabInfo.FileExplorer.Model.FileExplorerSetting);
                    }
                }
            }
        }
        public bool CloseTab(TabInfo tabInfo)
        {
            if (tabInfo == null)
            {
                // A null tab counts as successfully closed.
                return true;
            }
            if (CopyTaskTab == tabInfo)
            {
                this.CopyTaskTab = null;//说明主动关闭这个标签
            }
            // The neighbor is chosen before the tab is removed, so the index still points at the
            // right place. With unpinned [A,B,C], closing A selects B, and closing B or C selects
            // the tab before it. A pinned tab gives index -1, which selects the first unpinned tab
            // if there is one. Closing the only unpinned tab selects nothing.
            int index = UnPinnedTabs.IndexOf(tabInfo);
            if (index > 0)
            {
                SelectTab(UnPinnedTabs.ElementAt(index - 1));
            }
            else if (index < UnPinnedTabs.Count - 1)
            {
                SelectTab(UnPinnedTabs.ElementAt(index + 1));
            }
            // Close hides the tab's explorer and control and shuts the explorer down before the
            // tab is dropped from the lists.
            tabInfo.Close();
            if (tabInfo.FileExplorer != null)
            {
                this.FileExplorerTab?.RemoveFileExplorerControl(tabInfo.FileExplorer);
            }
            // The tab is removed from all three lists, and also from both settings collections,
            // since Remove on a list that lacks it does nothing.
            Tabs.Remove(tabInfo);
            PinnedTabs.Remove(tabInfo);
            UnPinnedTabs.Remove(tabInfo);
            if (tabInfo.FileExplorer?.Model?.FileExplorerSetting != null)
            {
                UnPinnedFileExplorerSettings?.Remove(tabInfo.FileExplorer.Model.FileExplorerSetting);
                PinnedFileExplorerSettings?.Remove(tabInfo.FileExplorer.Model.FileExplorerSetting);
            }
            return true;
        }
        public void CloseItem(object obj)
        {
            // Anything that is not a TabItem with a TabInfo DataContext becomes null, which
            // CloseTab ignores.
            TabInfo tabInfo = (obj as TabItem)?.DataContext as TabInfo;
            CloseTab(tabInfo);
        }
        public void PinItem(object obj)
        {
            TabInfo tabInfo = (obj as TabItem)?.DataContext as TabInfo;
            if (tabInfo != null)
            {
                // After the flag flips, the tab and its setting move to the other side. A tab that
                // is unpinned is appended at the end of UnPinnedTabs rather than returned to its
                // old position.
                tabInfo.IsPinned = !tabInfo.IsPinned;
                if (tabInfo.IsPinned)
                {
                    UnPinnedTabs.Remove(tabInfo);
                    PinnedTabs.Add(tabInfo);
                    if (tabInfo.FileExplorer?.Model?.FileExplorerSetting != null)
                    {
                        // 如果当前已经置顶，则删除非置顶管理中的FileExplorerSetting
                        UnPinnedFileExplorerSettings?.Remove(tabInfo.FileExplorer.Model.FileExplorerSetting);
                        if (PinnedFileExplorerSettings?.Contains(tabInfo.FileExplorer.Model.FileExplorerSetting) == false)
                        {
                            PinnedFileExplorerSettings?.Add(tabInfo.FileExplorer.Model.FileExplorerSetting);
                        }
                    }

                }
                else
                {
                    UnPinnedTabs.Add(tabInfo);
                    PinnedTabs.Remove(tabInfo);
                    if (tabInfo.FileExplorer?.Model?.FileExplorerSetting != null)
                    {
                        if (UnPinnedFileExplorerSettings?.Contains(tabInfo.FileExplorer.Model.FileExplorerSetting) == false)
                        {
                            UnPinnedFileExplorerSettings?.Add(tabInfo.FileExplorer.Model.FileExplorerSetting);
                        }
                        PinnedFileExplorerSettings?.Remove(tabInfo.FileExplorer.Model.FileExplorerSetting);
                    }
                }
                this.RaisePropertyChanged("IsPinnedTabVisible");
            }
        }


        public void CloseOtherTabs(TabInfo tabInfo)
        {
            if (tabInfo == null)
            {
                return;
            }
            // The snapshot is needed because CloseTab removes entries from Tabs while the loop
            // runs.
            foreach (TabInfo tab in Tabs.Where(t => t != tabInfo).ToList())
            {
                CloseTab(tab);
            }
            // The closings above may have selected a neighbor, so the kept tab is selected again
            // explicitly.
            SelectTab(tabInfo);
        }

        public void CloseAllTabs()
        {
            // The loop iterates a copy because every CloseTab call shrinks Tabs.
            foreach (TabInfo tab in Tabs.ToList())
            {
                CloseTab(tab);
            }
        }
        public void OpenPathInNewTab(TabInfo tabInfo)
        {
            // A null tab passes a null path to CreateNewExplorer.
            FileExplorerTab?.CreateNewExplorer(tabInfo?.FullPath);
        }

        public void OpenPathInExplorer(TabInfo tabInfo)
        {
            // Only tabs whose path is an existing file or folder open anything.
            if (tabInfo != null && !string.IsNullOrWhiteSpace(tabInfo.FullPath) && (System.IO.File.Exists(tabInfo.FullPath) || System.IO.Directory.Exists(tabInfo.FullPath)))
            {
                // The "/select," argument makes Windows Explorer open the parent folder with this
                // item highlighted.
                string argument = "/select," + tabInfo.FullPath;
                ProcessStartInfo psi = new ProcessStartInfo
                {
                    FileName = "explorer.exe",
                    Arguments = argument,
                    UseShellExecute = true
                };

                Process.Start(psi);
            }
        }
      

        public void AddToFavorite(TabInfo tabInfo)
        {
            var	fullName = tabInfo.FullPath;
            if (string.IsNullOrWhiteSpace(fullName))
            {
                return;
            }
            // The favorite's display name is the last path segment, so "C:\Docs\Reports" is stored
            // as "Reports". The favorites are saved straight away.
            FavoriteSetting.Instance.FavoriteRootItem.Children.Add(new FavoriteItem(Path.GetFileName(fullName), fullName));
            FavoriteSetting.Instance.Save();
        }

        public void OpenInNewWindow(TabInfo tabInfo)
        {
            if (CloseTab(tabInfo) == false)
            {
                return;
            }
            // FullPath can still be read after CloseTab, because Close only hides and closes the
            // explorer and leaves the path in place.
            string path = tabInfo.FullPath;
            // 3. 构建进程启动信息
            var startInfo = new ProcessStartInfo
            {
                // 程序本身的路径
                FileName = Process.GetCurrentProcess().MainModule?.FileName,
                ArgumentList = { "-NewWindow", "/e," + path },

                UseShellExecute = false, // 禁用Shell调用，支持跨平台
            };

            // 4. 启动新进程（捕获异常，避免崩溃）
            try
            {
                // This starts the running executable again. ArgumentList passes "-NewWindow" and
                // "/e,<path>" as separate arguments, so a path with spaces needs no quoting. The
                // tab is already closed at this point, so a failed launch leaves it closed and
                // only writes to the console.
                Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"启动新进程失败: {ex.Message}");
            }
        }

        public void CopyFullPath(TabInfo tabInfo)
        {
            if (tabInfo?.FullPath != null)
            {
                // The clipboard is reached through the top-level window of the FileExplorerTab
                // control. The asynchronous write is not awaited.
                var topLevel = TopLevel.GetTopLevel(FileExplorerTab);
                topLevel?.Clipboard?.SetTextAsync(tabInfo.FullPath);
            }
        }
        public TabInfo GetTabInfo(string fullFileName)
        {
            if (fullFileName != null)
            {
                // Unlike GetTabInfoByPath, this match is exact and case-sensitive.
                return this.Tabs.FirstOrDefault(x => x.FullPath == fullFileName);
            }
            return null;
        }
        public void SelectTab(TabInfo tabInfo)
        {
            if (tabInfo == null)
            {
                return;
            }
            // Every tab is assigned, so exactly one tab ends up with IsSelected true when the
            // target is in Tabs. If the target is not in Tabs, all tabs are deselected but
            // SelectedTabItem still points to it.
            foreach (TabInfo tab in Tabs)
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
            SelectedTabItem = tabInfo;
        }
    }
}
