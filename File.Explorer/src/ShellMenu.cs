/*
 * Builds the context menus that the explorer shows for a selection of files and folders, and runs
 * the file actions those menus offer. Each public Get…Menu method passes a ShellMenuType to
 * GetFileFolderMenu. That method fills the caller's ItemCollection in a fixed order: a toolbar row
 * of buttons, file-only or folder-only items, Copy To and Move To, New, Pin (tree only),
 * Properties, and a More item that hosts the native shell menu. If Shift is held while the menu is
 * built, the native shell menu replaces all of it. Submenus start with a placeholder Separator and
 * are rebuilt on every SubmenuOpened. The only instance state is FileExplorerSetting, which the
 * click handlers read when they run.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Styling;
using File.Base;
using File.Explorer.Shell;
using File.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using File.Explorer.Properties;
using IconPacks.Avalonia.PhosphorIcons;
using Utils;

namespace File.Explorer
{
    /// <summary>
    /// Stateless apart from FileExplorerSetting, so one instance can build any number of menus;
    /// each menu's handlers capture the item list that was passed in when it was built.
    /// </summary>
    public class ShellMenu
    {
        /// <summary>
        /// Supplies the opened paths for Copy To and Move To, opens new tabs, and receives the path
        /// to highlight after a create. When it is null, Copy To and Move To are left out, new-tab
        /// actions do nothing and no highlight is set.
        /// </summary>
        public FileExplorerSetting FileExplorerSetting { get; set; }
        /// <summary>
        /// Tree variant; it is the only one that adds Pin Folder, which passes the items and
        /// MenuCommand.PinFolder to menuItemCommand. The other variants ignore menuItemCommand.
        /// </summary>
        public bool GetFolderMenuForTree(ItemCollection menuItemParent, List<FileFolderItem> folderOnlyItem, MenuCommandHandler menuItemCommand = null)
        {
            return GetFileFolderMenu(menuItemParent, folderOnlyItem, ShellMenuType.MenuForTree, menuItemCommand);
        }

        /// <summary>
        /// Current-folder variant; AddNewFileMenu adds New here only when exactly one FolderItem is
        /// passed.
        /// </summary>
        public bool GetCurrentFileFolderMenu(ItemCollection menuItemParent, List<FileFolderItem> folderOnlyItem, MenuCommandHandler menuItemCommand = null)
        {
            return GetFileFolderMenu(menuItemParent, folderOnlyItem, ShellMenuType.MenuForCurrent, menuItemCommand);
        }
        /// <summary>
        /// Parent variant; the toolbar disables Copy, Cut, Rename and Delete, while Paste still
        /// follows the clipboard.
        /// </summary>
        public bool GetFolderMenuForParent(ItemCollection menuItemParent, List<FileFolderItem> folderItem, MenuCommandHandler menuItemCommand = null)
        {
            return GetFileFolderMenu(menuItemParent, folderItem, ShellMenuType.MenuForParent, menuItemCommand);
        }

        /// <summary>
        /// Breadcrumb button variant; GetFileFolderMenu gives it no special case, so it gets the
        /// general layout with New always added.
        /// </summary>
        public bool GetBreadcrumbButtonMenu(ItemCollection menuItemParent, List<FileFolderItem> folderItem, MenuCommandHandler menuItemCommand = null)
        {
            return GetFileFolderMenu(menuItemParent, folderItem, ShellMenuType.BreadcrumbButtonMenu, menuItemCommand);
        }

        /// <summary>
        /// Breadcrumb variant; like the button variant, it takes the general path through
        /// GetFileFolderMenu.
        /// </summary>
        public bool GetBreadcrumbMenu(ItemCollection menuItemParent, List<FileFolderItem> folderItem, MenuCommandHandler menuItemCommand = null)
        {
            return GetFileFolderMenu(menuItemParent, folderItem, ShellMenuType.BreadcrumbMenu, menuItemCommand);
        }
        /// <summary>
        /// Opens one item through the shell, passing whether Shift is held at the moment of the
        /// call.
        /// </summary>
        public static void DoActionForFile(FileFolderItem fileFolderItem)
        {
            FileShell.ShellOpenFile([fileFolderItem.FullPath], Shell32Interop.GetKeyModifiers().HasFlag(KeyModifiers.Shift));
        }
        
        /// <summary>
        /// Keeps the input order and any duplicates, giving one FullPath per item; a null list
        /// throws from the foreach.
        /// </summary>
        public static List<string> ToList(List<FileFolderItem> fileFolderItems)
        {
            var lstFullPaths = new List<string>();
            foreach (var item in fileFolderItems) {
                lstFullPaths.Add(item.FullPath);
            }
            return lstFullPaths;
        }

        /// <summary>
        /// Called only when every item is a FileItem. Open always goes in; Quick View and Open With
        /// need a single-item selection.
        /// </summary>
        private void AddFileMenu(List<FileFolderItem> fileFolderItems, ItemCollection menuItemParent)
        {
            // Quick View appears only for a single file whose path the quick viewer reports as
            // supported. The hotkey text is appended after two tabs so it lines up as a second
            // column.
            if (fileFolderItems.Count == 1 && QuickView.QuickViewerManager.Instance.IsSupportedQuickView(fileFolderItems[0].FullPath)) {
                var menuQuickView = new MenuItem {
                    Header = Resource.QuickView + FileHotkey.Instance.GetHotKeyString("HOT_ID_FILE_PREVIEW", "\t\t"),
                    Icon = new PackIconPhosphorIcons() { Kind = PackIconPhosphorIconsKind.Eye },
                };
                menuQuickView.Click += (s,e) => {
                    QuickView.QuickViewerManager.Instance.View(fileFolderItems[0].FullPath);
                };
                menuItemParent.Add(menuQuickView);
            }

            // Open is bold as the default action and hands every selected path to the shell in one
            // call.
            var menu = new MenuItem {
                Header = Resource.OpenFile,
                Icon = new PackIconPhosphorIcons() { Kind = PackIconPhosphorIconsKind.FolderOpen },
                FontWeight = FontWeight.Bold,
            };
            menu.Click += (sender, e) => {
                // Shift is read when the item is clicked, not when the menu was built.
                FileShell.ShellOpenFile(fileFolderItems.Select(x => x.FullPath).ToArray(), Shell32Interop.GetKeyModifiers().HasFlag(KeyModifiers.Shift));
            };
            menuItemParent.Add(menu);

            if (fileFolderItems.Count == 1) {
                var menuOpenWith = new MenuItem {
                    Header = Resource.OpenWith,
                    Icon = new PackIconPhosphorIcons() { Kind = PackIconPhosphorIconsKind.FolderOpen }
                };

                menuItemParent.Add(menuOpenWith);
                menuOpenWith.Click += (s, e) => {
                    // FirstOrDefault is safe here because this branch runs only when exactly one
                    // item is present.
                    Shell32Interop.ShowOpenAsDialog(fileFolderItems.FirstOrDefault()?.FullPath);
                };
            }
        }

        /// <summary>
        /// Called only when every item is a FolderItem. New window and console use only the first
        /// folder; new tab handles all of them.
        /// </summary>
        private void AddFolderMenu(List<FileFolderItem> fileFolderItems, ItemCollection menuItemParent)
        {
            var menuOpenFolderInNewTab = new MenuItem {
                Header = Resource.OpenFolderInNewTab,
                Icon = new PackIconPhosphorIcons() { Kind = PackIconPhosphorIconsKind.Tabs }
            };
            menuItemParent.Add(menuOpenFolderInNewTab);
            menuOpenFolderInNewTab.Click += (s, e) => {
                foreach (var item in fileFolderItems) {
                    // Each folder is checked when the click happens, so a folder deleted after the
                    // menu opened is skipped instead of opened.
                    if (!string.IsNullOrEmpty(item.FullPath) && System.IO.Directory.Exists(item.FullPath)) {
                        FileExplorerSetting?.CreateNewExplorer(item.FullPath, null, true);
                    }
                }
            };

            var menuOpenFolderInNewWindow = new MenuItem {
                Header = Resource.OpenFolderInNewWindow,
                Icon = new PackIconPhosphorIcons() { Kind = PackIconPhosphorIconsKind.BrowserTabDuotone }
            };
            menuOpenFolderInNewWindow.Click += (s, e) => {
                // Only the first selected folder gets a window; a blank path does nothing.
                var folder = fileFolderItems?.FirstOrDefault()?.FullPath;
                if (!string.IsNullOrWhiteSpace(folder)) {
                    FolderUtils.OpenFolder(folder, true);
                }
            };
            menuItemParent.Add(menuOpenFolderInNewWindow);

            var menuOpenFolderInConsole = new MenuItem {
                Header = Resource.OpenFolderInConsole,
                Icon = new PackIconPhosphorIcons() { Kind = PackIconPhosphorIconsKind.Terminal }
            };
            menuOpenFolderInConsole.Click += (s, e) => {
                 // The terminal opens in the first folder, with the Shift state at click time
                 // passed through.
                 Terminal.RunTerminal(fileFolderItems.FirstOrDefault()?.FullPath, Shell32Interop.GetKeyModifiers().HasFlag(KeyModifiers.Shift));
             };
            menuItemParent.Add(menuOpenFolderInConsole);
        }

        /// <summary>
        /// Classifies the selection: 1 for files only, -1 for folders only, and 0 for mixed. It
        /// also returns 0 when nothing matched, for example an empty list or items that are neither
        /// FileItem nor FolderItem. Example: [FileItem, FolderItem] returns 0 on the second item,
        /// while [FolderItem, FolderItem] returns -1.
        /// </summary>
        private int GetItemType(List<FileFolderItem> fileItems)
        {
            bool fileFound = false;
            bool folderFound = false;
            
            foreach (var item in fileItems) {
                if (item is FileItem) {
                    fileFound = true;
                } else if (item is FolderItem) {
                    folderFound = true;
                }

                // break early
                if (folderFound && fileFound) {
                    return 0;
                }
            }

            if (fileFound) {
                return 1;
            } else if (folderFound) {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Returns false without adding anything for an empty list. Otherwise it returns whether
        /// the collection holds any item, and items the caller added earlier count too. Separators
        /// are added only after sections that actually produced items.
        /// </summary>
        private bool GetFileFolderMenu(ItemCollection menuItemParent, List<FileFolderItem> fileFolderItems, ShellMenuType shellMenuType, MenuCommandHandler menuItemCommand = null)
        {
            if (fileFolderItems.Count <= 0) {
                return false;
            }

            // With Shift held, only the native shell menu is shown. If the main window has no
            // platform handle, nothing is added and the result depends on what the collection held
            // already.
            if (Shell32Interop.GetKeyModifiers().HasFlag(KeyModifiers.Shift)) {
                CreateSystemMenuList(menuItemParent, fileFolderItems);
                return menuItemParent.Count > 0;
            }

            // The toolbar always comes first, even for a single item.
            menuItemParent.Add(CreateToolbar(fileFolderItems, shellMenuType));
            menuItemParent.Add(new Separator());

            if (fileFolderItems.Count > 0) {
                // A mixed selection (type 0) gets neither the file section nor the folder section,
                // and no separator for them.
                if (GetItemType(fileFolderItems) == 1) { // only file items.
                    AddFileMenu(fileFolderItems, menuItemParent);
                    menuItemParent.Add(new Separator());
                } else if (GetItemType(fileFolderItems) == -1) { // only folder items.
                    AddFolderMenu(fileFolderItems, menuItemParent);
                    menuItemParent.Add(new Separator());
                }
            }

            // Copy To and Move To exist only when FileExplorerSetting reports at least one opened
            // path.
            if (AddCopyMoveMenu(fileFolderItems, menuItemParent)) {
                menuItemParent.Add(new Separator());
            }

            if (AddNewFileMenu(fileFolderItems, menuItemParent, shellMenuType)) {
                menuItemParent.Add(new Separator());
            }

            // Pinning is forwarded to the caller through menuItemCommand; a null handler makes the
            // click do nothing.
            if (shellMenuType == ShellMenuType.MenuForTree) {
                var menuPinFolder = new MenuItem {
                    Header = Resource.PinFolder,
                    Icon = new PackIconPhosphorIcons() { Kind = PackIconPhosphorIconsKind.Pushpin },
                };
                menuPinFolder.Click += (s, e) => {
                    menuItemCommand?.Invoke(fileFolderItems, MenuCommand.PinFolder);
                };
                menuItemParent.Add(menuPinFolder);
                menuItemParent.Add(new Separator());
            }

            var menuProperty = new MenuItem {
                Header = Resource.Property,
                Icon = new PackIconPhosphorIcons() { Kind = PackIconPhosphorIconsKind.Info }
            };
            menuProperty.Click += (s, e) => {
                // Properties receives every selected path in one call.
                Shell32Interop.ShowProperties(fileFolderItems.Select(x => x.FullPath).ToList());
            };
            menuItemParent.Add(menuProperty);
            // More goes last, so the native menu is loaded only if the user opens it.
            menuItemParent.Add(CreateSystemMenu(fileFolderItems));

            return menuItemParent.Count > 0;
        }

        /// <summary>
        /// Adds one item per HashAlgorithmType value and returns whether any were added; nothing is
        /// added unless SettingDefine.IsPro. Hashes are calculated only on click, once per item,
        /// and blank results are dropped before the rest are joined with "\n".
        /// </summary>
        private bool AddCopyFileChecksumMenu(List<FileFolderItem> fileFolderItems, ItemCollection lstMenuItems)
        {
            if (!SettingDefine.IsPro) {
                return false;
            }

            // The foreach variable is fresh on each iteration, so every click handler casts and
            // uses its own algorithm value.
            foreach (var hashAlgorithmType in Enum.GetValues(typeof(HashAlgorithmType))) {
                var menuText = string.Format(Resource.CopyChecksum, hashAlgorithmType.ToString());
                var menu = new MenuItem()
                {
                    Header = menuText,
                    Icon = new PackIconPhosphorIcons() { Kind = PackIconPhosphorIconsKind.Textbox },
                };
                menu.Click += (sender, e) => {
                    var lst = new List<string>();
                    foreach (var item in fileFolderItems) {
                        var hash = FileChecksum.CalculateHash(item.FullPath, (HashAlgorithmType)hashAlgorithmType);
                        if (!string.IsNullOrWhiteSpace(hash)) {
                            lst.Add(hash);
                        }
                    }
                    Clipboard.SetText(string.Join("\n", lst));
                };
                lstMenuItems.Add(menu);
            }

            return true;
        }

        /// <summary>
        /// Fills the flyout of the copy button's caret: checksum items first, then a separator if
        /// any were added, then the two copy-text items.
        /// </summary>
        private void AddCopyPathMenu(List<FileFolderItem> fileFolderItems, ItemCollection lstMenuItems)
        {
            if (AddCopyFileChecksumMenu(fileFolderItems, lstMenuItems)) {
                lstMenuItems.Add(new Separator());
            }
           
            var menuCopyFullPath = new MenuItem {
                Header = Resource.CopyFullPath,
                Icon = new PackIconPhosphorIcons() { Kind = PackIconPhosphorIconsKind.Clipboard }
            };
            menuCopyFullPath.Click += (sender, e) => {
                // Joins the entries with CRLF and no trailing newline; for example "D:\a.txt" and
                // "D:\b" become "D:\a.txt\r\nD:\b".
                var strPath = "";
                foreach (var item in fileFolderItems) {
                    if (!string.IsNullOrEmpty(strPath)) {
                        strPath += "\r\n";
                    }
                    strPath += item.FullPath;
                }
                Clipboard.SetText(strPath);
            };
            lstMenuItems.Add(menuCopyFullPath);

            var menuCopyFileName = new MenuItem {
                Header = Resource.CopyFileName,
                Icon = new PackIconPhosphorIcons() { Kind = PackIconPhosphorIconsKind.File }
            };
            menuCopyFileName.Click += (sender, e) => {
                var strPath = "";
                foreach (var item in fileFolderItems) {
                    if (!string.IsNullOrEmpty(strPath)) {
                        strPath += "\r\n";
                    }
                    // Only the last path segment of each item is copied, joined the same way as
                    // full paths.
                    strPath += System.IO.Path.GetFileName(item.FullPath);
                }
                Clipboard.SetText(strPath);
            };
            lstMenuItems.Add(menuCopyFileName);
        }

        /// <summary>
        /// Finds the window that owns a menu item by going from the item to its hosting Popup, then
        /// to the popup's parent control's top level. Returns null when there is no item or no
        /// Popup ancestor, or when the top level is not a Window.
        /// </summary>
        private Window GetWindow(MenuItem menuItem)
        {
            if (menuItem == null) {
                return null;
            }
            return TopLevel.GetTopLevel(menuItem.FindLogicalAncestorOfType<Popup>(true)?.Parent as Control) as Window;
        }

        /// <summary>
        /// Uses the main window's platform handle to fill the collection with native shell items;
        /// if there is no main window or handle, nothing is added.
        /// </summary>
        private void CreateSystemMenuList(ItemCollection menuItemParent, List<FileFolderItem> fileFolderItems)
        {
            var handle = GlobalParam.Instance.WindowMain?.TryGetPlatformHandle();
            if (handle == null) {
                return;
            }

            Shell32Interop.ShowShellContextMenu(ToList(fileFolderItems).ToArray(), menuItemParent, handle.Handle);
        }

        /// <summary>
        /// Builds the More item, which holds the native shell menu for the selection and loads it
        /// only when opened.
        /// </summary>
        private MenuItem CreateSystemMenu(List<FileFolderItem> fileFolderItems)
        {
            var menuItem = new MenuItem {
                Header = Resource.More,
                Icon = new PackIconPhosphorIcons() { Kind = PackIconPhosphorIconsKind.DotsThreeVertical}
            };
            // The placeholder makes the item show a submenu arrow and fire SubmenuOpened; the open
            // handler removes it.
            menuItem.Items.Add(new Separator()); // in order not to load immediately
            menuItem.SubmenuOpened += (sender, e) => {
                // SubmenuOpened also arrives from nested native submenus, so only this item's own
                // opening is handled; otherwise opening a nested submenu would clear the list.
                if (!ReferenceEquals(e.Source as MenuItem, menuItem)) {
                    return;
                }

                // Clearing comes before the handle lookup, so if no window is found the submenu is
                // left empty instead of showing the placeholder.
                menuItem.Items.Clear();
                var handle = GetWindow(sender as MenuItem)?.TryGetPlatformHandle();
                if (handle == null) {
                    return;
                }
                // The native items are queried again on every open, using the window that hosts
                // this menu rather than the main window.
                Shell32Interop.ShowShellContextMenu(ToList(fileFolderItems).ToArray(), menuItem.Items, handle.Handle);
            };
            return menuItem;
        }

        /// <summary>
        /// Returns whether New was added. The submenu's contents are built only when it opens, and
        /// created items go under the first selected path.
        /// </summary>
        private bool AddNewFileMenu(List<FileFolderItem> fileFolderItems, ItemCollection menuItemParent, ShellMenuType shellMenuType)
        {
            // For MenuForCurrent, "New" is offered only when exactly one FolderItem is selected.
            // Every other menu type always gets it.
            if (shellMenuType == ShellMenuType.MenuForCurrent) {
                if (fileFolderItems.Count != 1 || fileFolderItems[0] is not FolderItem) {
                    return false;
                }
            }

            MenuItem menuNew = new MenuItem {
                Header = Resource.CreateNewFile,
                Icon = new PackIconPhosphorIcons() { Kind = PackIconPhosphorIconsKind.Plus },
            };
            menuNew.Items.Add(new Separator());
            menuItemParent.Add(menuNew);

            // Rebuilt on each open so that template changes on disk show up; UpdateNewFileTemplate
            // refreshes the list before it is read.
            menuNew.SubmenuOpened += (s, e) => {
                menuNew.Items.Clear();
                var menuNewFolder = new MenuItem {
                    Header = Resource.CreateNewFolder + FileHotkey.Instance.GetHotKeyString("HOT_ID_FILE_CREATE_NEW_FOLDER", "\t\t"),
                    Icon = new PackIconPhosphorIcons() { Kind = PackIconPhosphorIconsKind.FolderSimplePlus }
                };
                menuNewFolder.Click += (sender, args) => {
                    // The new folder is created under the first item's path. A non-empty result is
                    // stored in HighlightFullPath so the view can select what was created.
                    var id = FileOperation.CreateNewFolder(fileFolderItems.FirstOrDefault()?.FullPath, Resource.NewFolderName);
                    if (!string.IsNullOrEmpty(id) && FileExplorerSetting != null) {
                        FileExplorerSetting.HighlightFullPath = id;
                    }
                };

                menuNew.Items.Add(menuNewFolder);
                menuNew.Items.Add(new Separator());

                // add new file template items.
                NewFile.Instance.UpdateNewFileTemplate();
                // Records whether the previous named template was a folder, so that a separator
                // goes between a folder template and the file template after it. Example:
                // [FolderA, Doc, Sheet] gives FolderA, separator, Doc, Sheet. Templates with blank
                // names are skipped and leave the flag unchanged.
                bool isAddedSeparator = false;
                
                if (NewFile.Instance.NewFileTemplates.Count > 0) {
                    foreach (var item in NewFile.Instance.NewFileTemplates) {
                        if (!string.IsNullOrWhiteSpace(item.Name)) {
                            var menuNewFile = new MenuItem {
                                Header = item.Name,
                            };
                            if (item.IsFolder) {
                                menuNewFile.Icon = new PackIconPhosphorIcons() { Kind = PackIconPhosphorIconsKind.FolderSimplePlus };
                            } else if (!string.IsNullOrEmpty(item.FullPath)) {
                                if (isAddedSeparator) {
                                    menuNew.Items.Add(new Separator());
                                }

                                // File templates use the icon of their source file; if none is
                                // found, the item has no icon.
                                var image = IconHelper.GetFileIcon(item.FullPath);
                                if (image != null) {
                                    menuNewFile.Icon = new Avalonia.Controls.Image { Source = image, Stretch = Stretch.Fill, Margin = new Thickness(0)};
                                }
                            }

                            isAddedSeparator = item.IsFolder;

                            menuNewFile.Click += (sender, args) => {
                                // The parent is read at click time; an empty first path skips
                                // creation, and the template item captured for this iteration is
                                // the one created.
                                var parent = fileFolderItems.FirstOrDefault()?.FullPath;
                                if (!string.IsNullOrEmpty(parent)) {

                                    var id = NewFile.Instance.CreateNewFile(item, parent);
                                    if (!string.IsNullOrEmpty(id) && FileExplorerSetting != null) {
                                        FileExplorerSetting.HighlightFullPath = id;
                                    }
                                }
                            };

                            menuNew.Items.Add(menuNewFile);
                        }
                    }
                           
                    // Separates the template list from the entry that opens the template folder;
                    // it is added only when templates exist.
                    menuNew.Items.Add(new Separator());
                }

                var menuOpenFolder = new MenuItem {
                    Header = Resource.ShellMenu_OpenNewFileTemplateFolder,
                    Icon = new PackIconPhosphorIcons() { Kind = PackIconPhosphorIconsKind.FolderSimplePlus }
                };
                menuOpenFolder.Click += (sender, args) => {

                    // Opens the template folder in a new tab, which needs FileExplorerSetting.
                    FileExplorerSetting?.CreateNewExplorer(NewFile.Instance.NewFileTemplatePath, null, true);
                };

                menuNew.Items.Add(menuOpenFolder);
            };

            return true;
        }

        /// <summary>
        /// Adds Copy To and Move To, whose targets are the paths FileExplorerSetting reports as
        /// opened. Returns false and adds nothing when the setting is null or reports no path. The
        /// list fetched here is the one both submenus read on each open.
        /// </summary>
        private bool AddCopyMoveMenu(List<FileFolderItem> fileFolderItems, ItemCollection menuItemParent)
        {
            var openedPath = FileExplorerSetting?.GetOpendPath(false, true);
            if (openedPath == null || openedPath.Count <= 0) {
                return false;
            }

            {
                // The braces give each block its own menu variable, so each SubmenuOpened handler
                // captures its own item.
                var menu = new MenuItem {
                    Header = Resource.CopyTo,
                    Icon = new PackIconPhosphorIcons() { Kind = PackIconPhosphorIconsKind.Copy }
                };
                menuItemParent.Add(menu);
                // Placeholder so the submenu can open; it is replaced on every open.
                menu.Items.Add(new Separator());
                
                menu.SubmenuOpened += (s, e) => {
                    menu.Items.Clear();
                    AddCopyMove(openedPath, fileFolderItems, menu, false);
                };
            }

            {
                var menu = new MenuItem {
                    Header = Resource.MoveTo,
                    Icon = new PackIconPhosphorIcons() { Kind = PackIconPhosphorIconsKind.Swap }
                };
                menuItemParent.Add(menu);
                menu.Items.Add(new Separator());
                
                menu.SubmenuOpened += (s, e) => {
                    menu.Items.Clear();
                    AddCopyMove(openedPath, fileFolderItems, menu, true);
                };
            }

            return true;
        }

        /// <summary>
        /// Adds one entry per distinct opened path, keeping first-seen order. Clicking an entry
        /// copies or moves every selected path there, depending on isMove.
        /// </summary>
        private void AddCopyMove(List<string> openedPath, List<FileFolderItem> fileFolderItems, MenuItem menuItemParent, bool isMove)
        {
            foreach(var path in openedPath.Distinct().ToList()) {
                var item = new MenuItem();

                var text = System.IO.Path.GetFileName(path);
                // A root path has no file name; for example "C:\" gives an empty name, so the full
                // path is used as the label.
                if (string.IsNullOrWhiteSpace(text)) {
                    text = path;
                }
                    
                item.Header = text;
                menuItemParent.Items.Add(item);

                item.Click += (s, e) => {
                    FileOperation.CopyMove(ToList(fileFolderItems), path, isMove);
                };
            }
        }

        /// <summary>
        /// Wraps a horizontal row of buttons in a MenuItem header. The transparent background, zero
        /// margin and padding, and the hover override make the row look like a toolbar rather than
        /// a selectable item. The negative left margin pulls the row into the space where the item
        /// would put its icon.
        /// </summary>
        private MenuItem CreateToolbar(List<FileFolderItem> fileFolderItems, ShellMenuType shellMenuType)
        {
            var menuItem = new MenuItem();
            var panel = new StackPanel();
            menuItem.Header = panel;
            menuItem.Background = Brushes.Transparent;
            menuItem.Margin = new Avalonia.Thickness(0);
            menuItem.Padding = new Avalonia.Thickness(0);
            // Overrides the template border named PART_LayoutRoot in its pointer-over state so
            // hovering over the row does not highlight it.
            menuItem.Styles.Add(new Avalonia.Styling.Style(x => x.OfType<MenuItem>().Template().OfType<Border>().Name("PART_LayoutRoot").Class(":pointerover")) {
                Setters = {
                    new Avalonia.Styling.Setter(Border.BackgroundProperty, Brushes.Transparent)
                }
            });

            panel.Orientation = Avalonia.Layout.Orientation.Horizontal;
            panel.Spacing = 5;
            panel.Margin = new Avalonia.Thickness(-10, 0, 5, 0);

            // Captured once at build time and shared by the Cut, Paste, Rename and Delete
            // handlers.
            var fullPaths = ToList(fileFolderItems);
            var isEnabled = shellMenuType != ShellMenuType.MenuForParent; // disable copy, cut, rename and delete for parent
            CreateCopyButton(fileFolderItems, Resource.Copy + FileHotkey.Instance.GetHotKeyString("HOT_ID_FILE_COPY", "\t\t"), PackIconPhosphorIconsKind.Copy, panel, null, isEnabled);
            var btnCut = CreateButton(Resource.Cut + FileHotkey.Instance.GetHotKeyString("HOT_ID_FILE_CUT", "\t\t"), PackIconPhosphorIconsKind.Scissors, panel, null, isEnabled);
            btnCut.Click += (sender, args) => {
                CloseContextMenu(sender);
                Clipboard.FilesToClipboard(fullPaths, false);
            };

            // Paste availability is taken from the clipboard when the menu is built, not when it
            // is clicked.
            var canPaste = Clipboard.HasContent();
            // A single item with PathType.LocalFile always gets Paste disabled, whatever the
            // clipboard holds.
            if (fileFolderItems.Count == 1 && fileFolderItems[0].PathType == PathType.LocalFile) {
                canPaste = false; // local file does not use clipboard, fixed paste does not work
            }
            var btnPaste = CreateButton(Resource.Paste + FileHotkey.Instance.GetHotKeyString("HOT_ID_FILE_PASTE", "\t\t"), PackIconPhosphorIconsKind.Clipboard, panel, null, canPaste);
            btnPaste.Click += (sender, args) => {
                CloseContextMenu(sender);
                // Paste targets the first selected folder, or the folder that holds the first
                // selected file.
                var folder = fullPaths.FirstOrDefault();
                // A path that is an existing directory is used as is, and anything else is
                // replaced by its parent; for example "D:\docs\a.txt" pastes into "D:\docs".
                FileOperation.Paste(System.IO.Directory.Exists(folder) ? folder : System.IO.Path.GetDirectoryName(folder));
            };

            var btnRename = CreateButton(Resource.Rename + FileHotkey.Instance.GetHotKeyString("HOT_ID_FILE_RENAME", "\t\t"), PackIconPhosphorIconsKind.CursorText, panel, null, isEnabled);
            btnRename.Click += (sender, args) => {
                CloseContextMenu(sender);
                FileOperation.Rename(fullPaths);

            };

            // The Danger class replaces the default Tertiary style for Delete.
            var btnDelete = CreateButton(Resource.Delete + FileHotkey.Instance.GetHotKeyString("HOT_ID_FILE_DELETE", "\t\t"), PackIconPhosphorIconsKind.Trash, panel, "Danger", isEnabled);
            btnDelete.Click += (sender, args) => {
                CloseContextMenu(sender);
                // Holding Shift at click time adds a true argument to DeleteWithDialog; otherwise
                // its default applies.
                if (Shell32Interop.GetKeyModifiers().HasFlag(KeyModifiers.Shift)) {
                    FileOperation.DeleteWithDialog(fullPaths, true);
                } else {
                    FileOperation.DeleteWithDialog(fullPaths);
                }
            };

            return menuItem;
        }

        /// <summary>
        /// Looks from the button's parent up to the nearest ContextMenu and closes it. When the
        /// button is not inside a ContextMenu, nothing is closed.
        /// </summary>
        private void CloseContextMenu(object sender)
        {
            var button = (sender as Button);
            var parent = button?.Parent;
            var menu = (parent as StyledElement)?.FindLogicalAncestorOfType<ContextMenu>(true);
            if (menu != null) {
                (menu as ContextMenu)?.Close();
            }
        }

        /// <summary>
        /// Builds a split button: a copy button and a caret button in an inner panel with zero
        /// spacing, so they read as one control. The caret opens a flyout above it with the
        /// checksum and copy-path items. Returns the inner panel, which is already added to parent.
        /// </summary>
        private Control CreateCopyButton(List<FileFolderItem> fileFolderItems, string tooltip, PackIconPhosphorIconsKind kind, StackPanel parent, string classes = null, bool isEnabled = true)
        {
            var stackPanel = new StackPanel();
            stackPanel.Orientation = Avalonia.Layout.Orientation.Horizontal;
            parent.Children.Add(stackPanel);
            stackPanel.Spacing = 0;

            var btn = CreateButton(tooltip, kind, stackPanel, classes, isEnabled);
            btn.Click += (sender, args) => {
                CloseContextMenu(sender);
                // Copy sends true where Cut sends false; the paths are rebuilt from the items at
                // click time.
                Clipboard.FilesToClipboard(ToList(fileFolderItems), true);
            };

            // The caret has no tooltip, tighter padding and an 11-pixel icon. The cast relies on
            // CreateButton always setting the icon as Content.
            var btnMore = CreateButton(null, PackIconPhosphorIconsKind.CaretDown, stackPanel, classes, isEnabled);
            btnMore.Padding = new Avalonia.Thickness(3, 6, 3, 6);
            (btnMore.Content as PackIconPhosphorIcons).Width = 11;

            var menuFlyOut = new MenuFlyout();
            menuFlyOut.Placement = PlacementMode.Top;
            btnMore.Flyout = menuFlyOut;
            // The flyout items are built once here, not on each open, unlike the lazy submenus.
            AddCopyPathMenu(fileFolderItems, menuFlyOut.Items);

            return stackPanel;
        }

        /// <summary>
        /// Uses the BorderlessButton theme from application resources, leaving Theme null when the
        /// resource is missing. Adds Tertiary unless another class is given, and always adds Small.
        /// Sets a tooltip only when the text is not blank, then adds the button to parent and
        /// returns it for the caller to wire Click.
        /// </summary>
        private Button CreateButton(string tooltip, PackIconPhosphorIconsKind kind, StackPanel parent, string classes=null, bool isEnabled = true)
        {
            var btn = new Button {
                Margin = new Avalonia.Thickness(0),
                Padding = new Avalonia.Thickness(6),
                Theme = Application.Current?.FindResource("BorderlessButton") as Avalonia.Styling.ControlTheme,
                IsEnabled = isEnabled
            };
            if (string.IsNullOrEmpty(classes)) {
                btn.Classes.Add("Tertiary");
            } else {
                btn.Classes.Add(classes);
            }
            btn.Classes.Add("Small");

            if (!string.IsNullOrWhiteSpace(tooltip)) {
                ToolTip.SetTip(btn, tooltip);
            }

            var icon = new PackIconPhosphorIcons {
                Kind = kind
            };
            btn.Content = icon;
            parent.Children.Add(btn);

            return btn;
        }
    }
}
