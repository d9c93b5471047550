/*
 * Connects the Avalonia file explorer to the Windows shell through Vanara: it shows the Properties
 * and Open With dialogs, creates and reads shortcuts, shows shell context menus and reads
 * modifier-key state. Path strings become shell items, or PIDLs for Properties, and are handed to
 * shell APIs. Context menus come in two forms. The native popup's HMENU is kept in a static field
 * and destroyed by window event handlers, which also unhook themselves. The Avalonia form copies
 * the native menu tree into an ItemCollection whose clicks call back into the stored shell menu.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Libs.UI.Image;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Utils;
using Vanara.InteropServices;
using Vanara.PInvoke;
using Vanara.Windows.Shell;
using static Vanara.PInvoke.User32;

namespace File.Explorer
{
    static class Shell32Interop
    {
        /// <summary>
        /// Handle of the most recent native menu shown by the popup overload, set from MenuCreated
        /// and destroyed in Window_Activated; a later menu overwrites it.
        /// </summary>
        private static HMENU hmenu = default;
        /// <summary>
        /// Shell menu behind the Avalonia-built menu, replaced each time that overload runs and
        /// kept referenced after it returns.
        /// </summary>
        private static ShellContextMenu shellContextMenu = null;

        /// <summary>
        /// Packs the PIDLs of the given paths back to back into one CoTaskMem buffer, with a
        /// pointer-sized zero after the last one. Paths that fail to parse are skipped. For
        /// example, on 64-bit with PIDLs of 30 and 40 bytes: 8 + 30 + 40 = 78 bytes, copies at
        /// offsets 0 and 30, and the zero written at 70. The caller owns and disposes the returned
        /// handle.
        /// </summary>
        private static SafeCoTaskMemHandle CreatePidlArray(List<string> filePaths)
        {
            // Starting at IntPtr.Size reserves room for the trailing zero written after the copy
            // loop.
            int bufSize = IntPtr.Size;
            List<Vanara.PInvoke.Shell32.PIDL> pidls = new List<Vanara.PInvoke.Shell32.PIDL>();
            foreach (var filePath in filePaths)
            {
                var hr = Vanara.PInvoke.Shell32.SHParseDisplayName(filePath, IntPtr.Zero, out Vanara.PInvoke.Shell32.PIDL pidl, 0, out Vanara.PInvoke.Shell32.SFGAO pdwAttributes);
                if (hr.Failed || pidl == IntPtr.Zero)
                {
                    continue;
                }
                pidls.Add(pidl);
                bufSize += (int)pidl.Size;
            }
            SafeCoTaskMemHandle pidlArray = new(bufSize);
            IntPtr address_offset = pidlArray.DangerousGetHandle();
            foreach (var item in pidls)
            {
                uint size = item.Size;
                byte[] tmp = new byte[size];
                // The bytes pass through a managed array because Marshal.Copy has no direct
                // pointer-to-pointer overload.
                Marshal.Copy(item.DangerousGetHandle(), tmp, 0, (int)size);
                Marshal.Copy(tmp, 0, address_offset, (int)size);
                address_offset += (int)size;
                // Each PIDL is freed once copied, so the buffer is the only remaining copy.
                item.Dispose();
            }
            Marshal.WriteIntPtr(address_offset, IntPtr.Zero);
            return pidlArray;
        }

        /// <summary>
        /// Opens the shell Properties sheet through ShellExecuteEx with SEE_MASK_INVOKEIDLIST.
        /// lpIDList points at the start of the packed buffer, which holds the first path that
        /// parsed. An empty list does nothing. A false return is logged with the Win32 error code,
        /// and exceptions are logged and swallowed.
        /// </summary>
        public static void ShowProperties(List<string> fullPaths)
        {
            if (fullPaths.Count <= 0)
                return;
            try
            {
                // The using keeps the buffer alive until ShellExecuteEx has returned.
                using var pidlArray = CreatePidlArray(fullPaths);

                Vanara.PInvoke.Shell32.SHELLEXECUTEINFO info = new()
                {
                    cbSize = Marshal.SizeOf<Vanara.PInvoke.Shell32.SHELLEXECUTEINFO>(),
                    lpVerb = "properties",
                    nShellExecuteShow = ShowWindowCommand.SW_SHOW,
                    fMask = Vanara.PInvoke.Shell32.ShellExecuteMaskFlags.SEE_MASK_INVOKEIDLIST,
                    lpIDList = pidlArray.DangerousGetHandle()
                };
                if (!Vanara.PInvoke.Shell32.ShellExecuteEx(ref info))
                    Logger.Error(Marshal.GetLastWin32Error().ToString());
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// show open as dialog
        /// </summary>
        public static void ShowOpenAsDialog(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                return;

            // The allow-registration flag lets the user store the chosen association, and
            // OAIF_EXEC runs the file with the chosen program afterwards.
            var openDlgInfo = new Vanara.PInvoke.Shell32.OPENASINFO
            {
                pcszFile = filePath,
                pcszClass = string.Empty,
                oaifInFlags = Vanara.PInvoke.Shell32.OPEN_AS_INFO_FLAGS.OAIF_ALLOW_REGISTRATION
                                | Vanara.PInvoke.Shell32.OPEN_AS_INFO_FLAGS.OAIF_EXEC,
            };
            try
            {
                // The returned HRESULT is discarded, so a cancelled dialog raises nothing.
                _ = Vanara.PInvoke.Shell32.SHOpenWithDialog((HWND)IntPtr.Zero, ref openDlgInfo);
            }
            catch (Exception e)
            {
                // Rethrows the failure as the exception that the runtime maps to its HRESULT.
                Marshal.ThrowExceptionForHR(Marshal.GetHRForException(e));
            }
        }

        /// <summary>
        /// Saves a .lnk file at lnkPath pointing at targetPath. Null or empty paths throw
        /// ArgumentNullException, but any error while building or saving is swallowed, so callers
        /// get no sign of failure. A given icon is set with index 1.
        /// </summary>
        public static void CreateLnk(string targetPath, string lnkPath, string? description = null, string? iconPath = null)
        {
            if (string.IsNullOrEmpty(targetPath))
                throw new ArgumentNullException(nameof(targetPath));

            if (string.IsNullOrEmpty(lnkPath))
                throw new ArgumentNullException(nameof(lnkPath));

            try
            {
                ShellLink sl = new(targetPath);
                if (description != null)
                    sl.Description = description;

                if (iconPath != null)
                    sl.IconLocation = new(iconPath, 1);
                sl.SaveAs(lnkPath);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads the target of an existing shortcut and returns an empty string when the link has
        /// no target path.
        /// </summary>
        public static string GetLnkTargetPath(string lnkPath)
        {
            if (string.IsNullOrEmpty(lnkPath))
                throw new ArgumentNullException(nameof(lnkPath));

            ShellLink sl = new(lnkPath);
            return sl?.TargetPath ?? "";
        }

        /// <summary>
        /// show shell context menu
        /// </summary>
        /// <param name="hwnd">handle</param>
        /// <param name="window">handle manager</param>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public static void ShowShellContextMenu(POINT pos, string[] fullPaths, IntPtr hwnd, Window window)
        {
            if (fullPaths.Length == 0)
                throw new ArgumentOutOfRangeException(nameof(fullPaths));

            var items = CreateShellItems(fullPaths);

            if (items.Count == 0)
                return;

            var shitemarr = new ShellItemArray(items);
            // BHID_SFUIObject asks the shell item array for its UI object, here an IContextMenu. A
            // null array or a failed cast ends the call without a menu.
            if (shitemarr.IShellItemArray?.BindToHandler(null, Vanara.PInvoke.ShlGuidExt.Guid(Vanara.PInvoke.Shell32.BHID.BHID_SFUIObject), typeof(Vanara.PInvoke.Shell32.IContextMenu).GUID) is not Vanara.PInvoke.Shell32.IContextMenu icm6)
                return;

            var menu = new ShellContextMenu(icm6);
            menu.MenuCreated += (s, e) => { hmenu = e.MenuHandle; };

            window.PointerPressed += Window_PointerPressed;
            window.Deactivated += Window_Deactivated;
            window.Activated += Window_Activated;
            window.LostFocus += Window_LostFocus;
            window.GotFocus += Window_GotFocus;
            menu.ShowContextMenu(pos, Vanara.PInvoke.Shell32.CMF.CMF_NORMAL, null, (Vanara.PInvoke.HWND)hwnd);
            // ShowContextMenu returns before the COM reference is released, so the menu never
            // outlives its interface.
            Marshal.ReleaseComObject(icm6);
        }

        static void Window_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            Window_Activated(sender, EventArgs.Empty);
        }

        static void Window_Deactivated(object? sender, EventArgs e)
        {
            Window_Activated(sender, EventArgs.Empty);
        }

        static void Window_GotFocus(object? sender, GotFocusEventArgs e)
        {
            Window_Activated(sender, EventArgs.Empty);
        }

        static void Window_LostFocus(object? sender, RoutedEventArgs e)
        {
            Window_Activated(sender, EventArgs.Empty);
        }

        /// <summary>
        /// Shared cleanup for every subscribed event. The window is taken from sender, and nothing
        /// happens if it is not a Window.
        /// </summary>
        static void Window_Activated(object? sender, EventArgs e)
        {
            if (sender is Window wind)
            {
                wind.PointerPressed -= Window_PointerPressed;
                wind.Deactivated -= Window_Deactivated;
                wind.Activated -= Window_Activated;
                wind.LostFocus -= Window_LostFocus;
                wind.GotFocus -= Window_GotFocus;

                DestroyMenu(hmenu);
            }
        }

        /// <summary>
        /// create belong item
        /// </summary>
        public static List<ShellItem> CreateShellItems(string[] fullPaths)
        {
            List<ShellItem> items = [];
            foreach (var fullPath in fullPaths)
            {
                if (string.IsNullOrWhiteSpace(fullPath))
                    continue;
                var item = ShellItem.Open(fullPath);
                items.Add(item);
            }
            return items;
        }

        /// <summary>
        /// show shell context menu.
        /// </summary>
        /// <param name="fullPaths"></param>
        /// <param name="menuItemRoot"></param>
        /// <param name="hwnd"></param>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public static void ShowShellContextMenu(string[] fullPaths, ItemCollection menuItemRoot, IntPtr hwnd)
        {
            if (fullPaths.Length == 0)
                throw new ArgumentOutOfRangeException(nameof(fullPaths));

            var items = CreateShellItems(fullPaths);

            if (items.Count == 0)
                return;

            var shitemarr = new ShellItemArray(items);
            if (shitemarr.IShellItemArray?.BindToHandler(null, Vanara.PInvoke.ShlGuidExt.Guid(Vanara.PInvoke.Shell32.BHID.BHID_SFUIObject), typeof(Vanara.PInvoke.Shell32.IContextMenu).GUID) is not Vanara.PInvoke.Shell32.IContextMenu icm6)
                return;

            shellContextMenu = new ShellContextMenu(icm6);

            var menuHandle = CreatePopupMenu();

            shellContextMenu.ComInterface.QueryContextMenu(menuHandle, 0, 0, int.MaxValue, Vanara.PInvoke.Shell32.CMF.CMF_EXPLORE | Vanara.PInvoke.Shell32.CMF.CMF_ITEMMENU).ThrowIfFailed();

            int itemCount = GetMenuItemCount(menuHandle);
            // One 512-character buffer receives every item's text, both top-level and submenu.
            var strmem = new SafeLPTSTR(512);

            try
            {
                var itemInfo = new MENUITEMINFO
                {
                    cbSize = (uint)Marshal.SizeOf(typeof(MENUITEMINFO)),
                    fMask = MenuItemInfoMask.MIIM_BITMAP | MenuItemInfoMask.MIIM_FTYPE | MenuItemInfoMask.MIIM_ID
                                    | MenuItemInfoMask.MIIM_STRING | MenuItemInfoMask.MIIM_SUBMENU,
                    dwTypeData = strmem,
                    cch = (uint)strmem.Capacity
                };

                var paramters = string.Join(' ', fullPaths);

                for (uint i = 0; i < itemCount; i++)
                {
                    try
                    {
                        // cch is reset before every item because GetMenuItemInfo overwrites it
                        // with the length it copied, which would shrink the buffer seen by the
                        // next item.
                        itemInfo.cch = (uint)strmem.Capacity;

                        AddMenu(menuHandle, i, itemInfo, strmem, shellContextMenu, menuItemRoot, paramters, hwnd);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex);
                    }

                }
            }
            finally
            {
                strmem?.Dispose();
            }
        }

        /// <summary>
        /// Reads one native menu item by position and appends its Avalonia equivalent. itemInfo is
        /// a struct passed by value, so each call, including recursive ones, works on its own copy.
        /// </summary>
        static void AddMenu(HMENU hMenuCtx, uint index, MENUITEMINFO itemInfo, SafeLPTSTR strmem, ShellContextMenu shellContextMenu, ItemCollection menuItemParent, string paramters, nint hwnd)
        {

            GetMenuItemInfo(hMenuCtx, index, true, ref itemInfo);
            // Separators become "-" and string items take the buffer text. Any other type yields
            // an empty string and is skipped below.
            string text = itemInfo.fType.HasFlag(MenuItemType.MFT_SEPARATOR) ? "-" : itemInfo.fType.HasFlag(MenuItemType.MFT_STRING) ? strmem.ToString() ?? "" : "";

            // Removes the first access-key marker. "&Open" becomes "Open" and "Pr&operties"
            // becomes "Properties". "Open with(&H)" loses the whole "(&H)" group and becomes "Open
            // with". A trailing '&' is left as is. Since n is at least 1 in the else branch,
            // text[n - 1] is in range, and n < Length - 2 keeps text[n + 2] in range.
            int n = text.IndexOf('&');
            if (n != -1 && n < text.Length - 1)
            {
                if (n == 0)
                    text = text[1..];
                else
                {
                    if (n < text.Length - 2 && text[n - 1] == '(' && text[n + 2] == ')')
                        text = text[..(n - 1)] + text[(n + 3)..];
                    else
                        text = text[..n] + text[(n + 1)..];
                }
            }

            // Any item whose text is exactly "-" becomes a separator, whether or not it is flagged
            // as one.
            if (text == "-")
            {
                menuItemParent.Add(new Separator());
                return;
            }

            if (!string.IsNullOrEmpty(text))
            {
                var menuItem = new Avalonia.Controls.MenuItem()
                {
                    Header = text,

                };
                menuItemParent.Add(menuItem);
                HBITMAP hbitmap = itemInfo.hbmpItem;

                if (!hbitmap.IsInvalid)
                {
                    // Native bitmaps go through System.Drawing, and ImageHelper.ReplaceColor turns
                    // black into transparent before conversion to an Avalonia bitmap. A null
                    // result leaves the item without an icon.
                    var btm = System.Drawing.Image.FromHbitmap(hbitmap.DangerousGetHandle());
                    var bitmap = ImageHelper.BitmapToBitmap(ImageHelper.ReplaceColor(btm, 10, System.Drawing.Color.Black, System.Drawing.Color.Transparent));
                    if (bitmap != null)
                    {
                        var iconImage = new Avalonia.Controls.Image() { Source = bitmap };
                        menuItem.Icon = iconImage;
                    }

                }

                // Items with a submenu get their children added recursively and no click handler.
                // Only leaf items can run a command.
                if (!itemInfo.hSubMenu.IsInvalid)
                {
                    var hsubMenuCount = GetMenuItemCount(itemInfo.hSubMenu);
                    for (uint j = 0; j < hsubMenuCount; j++)
                    {
                        itemInfo.cch = (uint)strmem.Capacity;

                        AddMenu(itemInfo.hSubMenu, j, itemInfo, strmem, shellContextMenu, menuItem.Items, paramters, hwnd);
                    }
                }
                else
                {
                    // The lambda captures this call's copy of itemInfo, which is not changed after
                    // this point, so a click sends this item's wID as the command offset to the
                    // stored shell menu.
                    menuItem.Click += (s, e) =>
                    {
                        try
                        {
                            var invokeInfo = new Vanara.PInvoke.Shell32.CMINVOKECOMMANDINFOP((int)itemInfo.wID)
                            {
                                hwnd = (HWND)hwnd,
                                nShow = ShowWindowCommand.SW_SHOWNORMAL,
                            };

                            var hr = Vanara.PInvoke.Shell32.InvokeCommand(shellContextMenu.ComInterface, ref invokeInfo);
                            if (hr.Failed)
                            {
                                Logger.Error($"Invoke menu failed for {itemInfo.wID}.");
                            }

                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex);
                        }
                    };
                }
            }
        }

        /// <summary>
        /// Same conversion as AddMenu, but from ShellContextMenu.MenuItemInfo records. Type is
        /// compared for equality, so an item whose type combines flags is neither separator nor
        /// string and is skipped. A leaf invokes its command by item.Id.
        /// </summary>
        static void AddMenu2(ShellContextMenu shellContextMenu, ShellContextMenu.MenuItemInfo[] menuItems, ItemCollection menuItemRoot, string paramters, nint hwnd)
        {

            foreach (var item in menuItems)
            {
                string text = item.Text;

                int n = text.IndexOf('&');
                if (n != -1 && n < text.Length - 1)
                {
                    if (n == 0)
                        text = text[1..];
                    else
                    {
                        if (n < text.Length - 2 && text[n - 1] == '(' && text[n + 2] == ')')
                            text = text[..(n - 1)] + text[(n + 3)..];
                        else
                            text = text[..n] + text[(n + 1)..];
                    }
                }

                var bitmapHandle = item.BitmapHandle;

                MenuItemType itemType = item.Type;
                if (itemType == MenuItemType.MFT_SEPARATOR)
                {
                    menuItemRoot.Add(new Separator());
                }
                else if (itemType == MenuItemType.MFT_STRING)
                {
                    var menuItem = new Avalonia.Controls.MenuItem()
                    {
                        Header = text,
                    };

                    menuItemRoot.Add(menuItem);

                    var subMenuItems = item.SubMenus;
                    if (subMenuItems.Length > 0)
                    {
                        AddMenu2(shellContextMenu, subMenuItems, menuItem.Items, paramters, hwnd);
                    }
                    else
                    {
                        menuItem.Click += (s, e) =>
                        {
                            try
                            {
                                shellContextMenu.InvokeCommand(item.Id, (HWND)hwnd);
                            }
                            catch (Exception ex)
                            {
                                Logger.Error(ex);
                            }
                        };
                    }
                }




            }
        }

        /// <summary>
        /// Returns the Control, Alt and Shift keys currently down, as seen by the calling thread.
        /// The high bit of GetKeyState's result marks a pressed key, and 0x11, 0x12 and 0x10 are
        /// the virtual-key codes for Control, Alt and Shift. Any exception is logged and yields
        /// None.
        /// </summary>
        public static KeyModifiers GetKeyModifiers()
        {
            try
            {
                KeyModifiers keyModifiers = KeyModifiers.None;
                if ((GetKeyState(0x11) & 0x8000) > 0)
                    keyModifiers |= KeyModifiers.Control;

                if ((GetKeyState(0x12) & 0x8000) > 0)
                    keyModifiers |= KeyModifiers.Alt;

                if ((GetKeyState(0x10) & 0x8000) > 0)
                    keyModifiers |= KeyModifiers.Shift;
                return keyModifiers;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            return KeyModifiers.None;
        }

    }
}
