/*
 * A single shared instance defines the file-group keyboard shortcuts for clipboard, rename,
 * delete, quick view and new-folder operations, and runs them against whatever selection was last
 * stored in it. Init must run first: it keeps the window used for focus checks, initialises
 * HotkeyManager and then adds the hotkeys, after which the tree and list views attach the group to
 * their controls. Callers such as FolderTreeViewModel set SelectedFileFolderItems, ShellMenuType
 * and FileExplorerSetting ahead of time, and each action reads them when the key is pressed. Every
 * action returns without doing anything while a TextBox has focus or the selection is null or
 * empty, so keys like Ctrl+C or Space still work in edit fields.
 */
using Avalonia.Controls;
using Avalonia.Input;
using File.Model;
using Libs.UI.Hotkey;
using Utils;
using System.Collections.Generic;
using System.IO;
using System.Linq;
namespace File.Explorer;

internal class FileHotkey
{
    public const string HOT_ID_FILE_COPY = "HOT_ID_FILE_COPY";
    public const string HOT_ID_FILE_CUT = "HOT_ID_FILE_CUT";
    public const string HOT_ID_FILE_PASTE = "HOT_ID_FILE_PASTE";
    public const string HOT_ID_FILE_RENAME = "HOT_ID_FILE_RENAME";
    public const string HOT_ID_FILE_DELETE = "HOT_ID_FILE_DELETE";
    public const string HOT_ID_FILE_DELETE_ADVANCE = "HOT_ID_FILE_DELETE_ADVANCE";
    public const string HOT_ID_FILE_PREVIEW = "HOT_ID_FILE_PREVIEW";
    public const string HOT_ID_FILE_CREATE_NEW_FOLDER = "HOT_ID_FILE_CREATE_NEW_FOLDER";
    public const string HOTKEY_GROUP_FILE = "HOTKEY_GROUP_FILE";
    /// <summary>
    /// Single shared instance, so the selection state below is global and not kept per view.
    /// </summary>
    public static FileHotkey Instance { get; } = new FileHotkey();

    /// <summary>
    /// Set only by Init; before that InInEditor returns false because the focus lookup yields null.
    /// </summary>
    private Window _window;
    /// <summary>
    /// Null or empty means nothing to act on. The first item decides the target folder for paste
    /// and new folder.
    /// </summary>
    public List<FileFolderItem> SelectedFileFolderItems { get; set; }
    /// <summary>
    /// MenuForParent blocks copy, cut, rename, delete and preview. Together with MenuForTree and
    /// MenuForCurrent, this value also picks the folder for a new folder.
    /// </summary>
    public ShellMenuType? ShellMenuType { get; set; }
    /// <summary>
    /// Optional; when set, the new-folder action writes the created path into its
    /// HighlightFullPath.
    /// </summary>
    public FileExplorerSetting FileExplorerSetting { get; set; }
    /// <summary>
    /// Must be called before any hotkey fires. HotkeyManager is initialised before the hotkeys are
    /// added to it.
    /// </summary>
    public void Init(Window window)
    {
        _window = window;
        HotkeyManager.Instance.Init();
        AddFileHotkeys();
    }

    /// <summary>
    /// The tree view and the file list register the same group, so each shortcut behaves the same
    /// in both.
    /// </summary>
    public void RegisterTreeViewHotkeys(Avalonia.Controls.Control control)
    {
        HotkeyManager.Instance.RegisterHotkeyByGroup(control, HOTKEY_GROUP_FILE);
    }

    public void RegisterFileListViewHotkeys(Avalonia.Controls.Control control)
    {
        HotkeyManager.Instance.RegisterHotkeyByGroup(control, HOTKEY_GROUP_FILE);

    }
    /// <summary>
    /// Returns whatever HotkeyManager reports; AddFileHotkeys ignores the result.
    /// </summary>
    public bool AddHotkey(HotkeyInfo hotkeyInfo)
    {
        return HotkeyManager.Instance.AddHotkey(hotkeyInfo);
    }

    /// <summary>
    /// True when the focused element is a TextBox or a subclass of it. False when there is no
    /// window, no focus manager or no focused element.
    /// </summary>
    public bool InInEditor()
    {
        var focusedElement = _window?.FocusManager?.GetFocusedElement();
        if (focusedElement == null)
        {
            return false;
        }
        return focusedElement.GetType().IsSubclassOf(typeof(TextBox)) || focusedElement.GetType() == typeof(TextBox);
    }

    private void AddFileHotkeys()
    {
        // Copy and cut differ only in the last argument to Clipboard.FilesToClipboard: true here,
        // false in the cut action below.
        AddHotkey(new HotkeyInfo
        {
            Id = HOT_ID_FILE_COPY,
            HotkeyGroupId = HOTKEY_GROUP_FILE,
            Name = Properties.Resource.Copy,
            Description = "",
            KeyGestureDefault = new KeyGesture(Key.C, KeyModifiers.Control),
            Action = () =>
            {
                // Skips when a text box has focus, when nothing is selected, or when the selection
                // came from the parent-folder menu.
                if (InInEditor() || SelectedFileFolderItems == null || 
                    SelectedFileFolderItems.Count == 0
                    || ShellMenuType == Explorer.ShellMenuType.MenuForParent)
                {
                    return;
                }
                Clipboard.FilesToClipboard(ShellMenu.ToList(SelectedFileFolderItems), true);
            }
        });
        AddHotkey(new HotkeyInfo
        {
            Id = HOT_ID_FILE_CUT,
            HotkeyGroupId = HOTKEY_GROUP_FILE,
            Name = Properties.Resource.Cut,
            Description = "",
            KeyGestureDefault = new KeyGesture(Key.X, KeyModifiers.Control),
            Action = () =>
            {
                if (InInEditor() || SelectedFileFolderItems == null
                    || SelectedFileFolderItems.Count == 0 
                    || ShellMenuType == Explorer.ShellMenuType.MenuForParent)
                {
                    return;
                }
                Clipboard.FilesToClipboard(ShellMenu.ToList(SelectedFileFolderItems), false);
            }
        });
        AddHotkey(new HotkeyInfo
        {
            Id = HOT_ID_FILE_PASTE,
            HotkeyGroupId = HOTKEY_GROUP_FILE,
            Name = Properties.Resource.Paste,
            Description = "",
            KeyGestureDefault = new KeyGesture(Key.V, KeyModifiers.Control),
            Action = () =>
            {
                // Unlike copy and cut, paste is not blocked for MenuForParent; it only needs a
                // target folder.
                if (InInEditor() || SelectedFileFolderItems == null
                    || SelectedFileFolderItems.Count == 0)
                {
                    return;
                }
                // If the first selected item is a folder, paste goes into it; otherwise its
                // containing folder is used. For example, selecting /home/a/b.txt pastes into
                // /home/a.
                string folder = SelectedFileFolderItems.FirstOrDefault()?.FullPath;
                if (!Directory.Exists(folder))
                {
                    folder = Path.GetDirectoryName(folder);
                }
                FileOperation.Paste(folder);
            }
        });
        // F2 passes the whole selection list to FileOperation.Rename.
        AddHotkey(new HotkeyInfo
        {
            Id = HOT_ID_FILE_RENAME,
            HotkeyGroupId = HOTKEY_GROUP_FILE,
            Name = Properties.Resource.Rename,
            Description = "",
            KeyGestureDefault = new KeyGesture(Key.F2, KeyModifiers.None),
            Action = () =>
            {
                if (InInEditor() || SelectedFileFolderItems == null
                    || SelectedFileFolderItems.Count == 0
                    || ShellMenuType == Explorer.ShellMenuType.MenuForParent)
                {
                    return;
                }
                FileOperation.Rename(ShellMenu.ToList(SelectedFileFolderItems));
            }
        });
        // Delete and Shift+Delete both go through DeleteWithDialog and share the same display
        // name.
        AddHotkey(new HotkeyInfo
        {
            Id = HOT_ID_FILE_DELETE,
            HotkeyGroupId = HOTKEY_GROUP_FILE,
            Name = Properties.Resource.Delete,
            Description = "",
            KeyGestureDefault = new KeyGesture(Key.Delete, KeyModifiers.None),
            Action = () =>
            {
                if (InInEditor() || SelectedFileFolderItems == null
                    || SelectedFileFolderItems.Count == 0
                    || ShellMenuType == Explorer.ShellMenuType.MenuForParent)
                {
                    return;
                }
                FileOperation.DeleteWithDialog(ShellMenu.ToList(SelectedFileFolderItems));
            }
        });
        AddHotkey(new HotkeyInfo
        {
            Id = HOT_ID_FILE_DELETE_ADVANCE,
            HotkeyGroupId = HOTKEY_GROUP_FILE,
            Name = Properties.Resource.Delete,
            Description = "",
            KeyGestureDefault = new KeyGesture(Key.Delete, KeyModifiers.Shift),
            Action = () =>
            {
                if (InInEditor() || SelectedFileFolderItems == null
                    || SelectedFileFolderItems.Count == 0
                    || ShellMenuType == Explorer.ShellMenuType.MenuForParent)
                {
                    return;
                }
                // Same as plain Delete except for the extra true argument.
                FileOperation.DeleteWithDialog(ShellMenu.ToList(SelectedFileFolderItems), true);
            }
        });
        // Space opens quick view; the TextBox check keeps Space typable in edit fields.
        AddHotkey(new HotkeyInfo
        {
            Id = HOT_ID_FILE_PREVIEW,
            HotkeyGroupId = HOTKEY_GROUP_FILE,
            Name = Properties.Resource.QuickView,
            Description = "",
            KeyGestureDefault = new KeyGesture(Key.Space, KeyModifiers.None),
            Action = () =>
            {
                if (InInEditor() || SelectedFileFolderItems == null
                    || SelectedFileFolderItems.Count == 0
                    || ShellMenuType == Explorer.ShellMenuType.MenuForParent)
                {
                    return;
                }
                FileOperation.QuickView(ShellMenu.ToList(SelectedFileFolderItems));
            }
        });
        // Ctrl+Shift+N: the target folder depends on which menu context the selection came from.
        AddHotkey(new HotkeyInfo
        {
            Id = HOT_ID_FILE_CREATE_NEW_FOLDER,
            HotkeyGroupId = HOTKEY_GROUP_FILE,
            Name = Properties.Resource.NewFolderName,
            Description = "",
            KeyGestureDefault = new KeyGesture(Key.N, KeyModifiers.Control | KeyModifiers.Shift),
            Action = () =>
            {
                if (InInEditor() || SelectedFileFolderItems == null
                    || SelectedFileFolderItems.Count == 0)
                {
                    return;
                }
                string folder = null;
                // For a tree or parent-menu selection, the selected item itself is the folder. For
                // MenuForCurrent its containing folder is used, so /home/a/b becomes /home/a. Any
                // other value, including null, leaves folder null.
                if (ShellMenuType == Explorer.ShellMenuType.MenuForParent
                    || ShellMenuType == Explorer.ShellMenuType.MenuForTree)
                {
                    folder = SelectedFileFolderItems.FirstOrDefault()?.FullPath;
                }
                else if (ShellMenuType == Explorer.ShellMenuType.MenuForCurrent)
                {
                    folder = Path.GetDirectoryName( SelectedFileFolderItems.FirstOrDefault()?.FullPath);
                }
                string newPath = FileOperation.CreateNewFolder(folder, Properties.Resource.NewFolderName);
                // Nothing is written when creation returns null or empty, or when no setting was
                // given.
                if (!string.IsNullOrEmpty(newPath) && FileExplorerSetting != null)
                {
                    FileExplorerSetting.HighlightFullPath = newPath;
                }
            }
        });
    }
    /// <summary>
    /// Builds menu text for a hotkey: the prefix, two tabs by default, followed by the text of the
    /// registered KeyGesture. Returns null when the id is unknown or the gesture's text is empty.
    /// </summary>
    public string GetHotKeyString(string id, string prefix = "\t\t")
    {
        var keyGuesture = HotkeyManager.Instance.GetHotkey(id)?.KeyGesture;
        string strHotKey = keyGuesture?.ToString();
        if (!string.IsNullOrEmpty(strHotKey))
        {
            return prefix + strHotKey;
        }
        return null;
    }
}
