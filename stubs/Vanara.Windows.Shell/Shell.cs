// Stand-in for Vanara.Windows.Shell, the Windows shell's object model. On Linux there is no shell
// namespace, context-menu handler or file association registry: an item array binds to no handler
// (so no shell context menu is added), a file extension has no "open with" handlers, and a
// shortcut is a symbolic link (SaveAs makes one, TargetPath reads one).
using Vanara.PInvoke;
using static Vanara.PInvoke.User32;

namespace Vanara.Windows.Shell;

public class ShellItem
{
    private readonly string _path;

    private ShellItem(string path) => _path = path;

    public static ShellItem Open(string path) => new(path);
}

public class ShellItemArray
{
    private readonly List<ShellItem> _items;

    public ShellItemArray(IEnumerable<ShellItem> items) => _items = items.ToList();

    /// <summary>No shell to bind handlers: null.</summary>
    public Shell32.IShellItemArray IShellItemArray => null;
}

public class ShellContextMenu
{
    public ShellContextMenu(Shell32.IContextMenu contextMenu) => ComInterface = contextMenu;

    public Shell32.IContextMenu ComInterface { get; }

    public event EventHandler<MenuCreatedEventArgs> MenuCreated;

    /// <summary>No shell menu to show here.</summary>
    public void ShowContextMenu(POINT pos, Shell32.CMF flags, object invokeInfo, HWND hwnd)
    {
    }

    public void InvokeCommand(int id, HWND hwnd)
    {
    }

    public class MenuCreatedEventArgs : EventArgs
    {
        public HMENU MenuHandle { get; init; }
    }

    public class MenuItemInfo
    {
        public int Id { get; init; }
        public string Text { get; init; } = "";
        public MenuItemType Type { get; init; }
        public HBITMAP BitmapHandle { get; init; }
        public MenuItemInfo[] SubMenus { get; init; } = [];
    }
}

public class IconLocation
{
    private readonly int _index;

    public IconLocation(string module, int resourceIdOrIndex)
    {
        ModuleFileName = module;
        _index = resourceIdOrIndex;
    }

    public string ModuleFileName { get; }
    public string RawValue => $"{ModuleFileName},{_index}";
}

/// <summary>A shortcut, which on Linux is a symbolic link.</summary>
public class ShellLink
{
    /// <summary>A link is read for its target; any other path is taken as the target.</summary>
    public ShellLink(string path)
    {
        var info = new FileInfo(path);
        TargetPath = info.LinkTarget != null
            ? Path.GetFullPath(info.LinkTarget, Path.GetDirectoryName(info.FullName)!)
            : info.FullName;
    }

    public string TargetPath { get; }
    public string Description { get; set; }
    public IconLocation IconLocation { get; set; }

    public void SaveAs(string linkFile)
    {
        if (Directory.Exists(TargetPath))
            Directory.CreateSymbolicLink(linkFile, TargetPath);
        else
            System.IO.File.CreateSymbolicLink(linkFile, TargetPath);
    }
}

public class ShellAssociation
{
    private ShellAssociation() { }

    /// <summary>No association registry here: no handlers.</summary>
    public static ShellAssociation FromFileExtension(string ext) => new();

    public IReadOnlyList<ShellAssociationHandler> Handlers { get; } = [];

    public class ShellAssociationHandler
    {
        public string UIName { get; init; }
        public IconLocation IconLocation { get; init; }

        public void Invoke(IEnumerable<ShellItem> items)
        {
        }
    }
}
