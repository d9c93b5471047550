using Avalonia.Input;

namespace File.Explorer;

/// <summary>
/// What a FileFolderItem stands for; local folders sort before the other kinds.
/// </summary>
public enum PathType
{
    Unknown,
    Home,
    DiskDrive,
    LocalFolder,
    LocalFile,
}

/// <summary>
/// Which context menu ShellMenu builds: for the selected items, the shown folder, a tree node or
/// the breadcrumb.
/// </summary>
public enum ShellMenuType
{
    MenuForCurrent,
    MenuForParent,
    MenuForTree,
    BreadcrumbButtonMenu,
    BreadcrumbMenu,
}

/// <summary>
/// Menu commands that ShellMenu hands back to the view that opened the menu.
/// </summary>
public enum MenuCommand
{
    AddFavorite,
    PinFolder,
}

/// <summary>
/// A folder's list is the default; the search tab's list (Detail) holds search results, which get
/// the relative-path column.
/// </summary>
public enum FileListViewType
{
    Folder,
    SearchResultView,
    Detail = SearchResultView,
}

/// <summary>
/// Which view the left panel shows.
/// </summary>
public enum FolderTreeViewType
{
    FolderTreeView,
    FavoriteView,
    ClipboardView,
}

/// <summary>
/// The shell's file operation codes, as ShFileOpStruct marshals them.
/// </summary>
public enum FileOpType : uint
{
    Move = 1,
    Copy = 2,
    Delete = 3,
    Rename = 4,
}

[Flags]
public enum FileOpFlags : ushort
{
    MultiDestFiles = 0x0001,
    Silent = 0x0004,
    RenameOnCollision = 0x0008,
    NoConfirmation = 0x0010,
    AllowUndo = 0x0040,
    FilesOnly = 0x0080,
    NoConfirmMkDir = 0x0200,
    NoErrorUi = 0x0400,
}

/// <summary>
/// The processor architecture of a package, with the system's numbers.
/// </summary>
public enum AppxPackageArchitecture
{
    x86 = 0,
    Arm = 5,
    x64 = 9,
    Neutral = 11,
    Arm64 = 12,
}

public delegate void MenuCommandHandler(List<FileFolderItem> items, MenuCommand command);

/// <summary>
/// Whether a press may start dragging files.
/// </summary>
public delegate bool CanDrag(object? sender, PointerEventArgs e);

/// <summary>
/// Whether a drop goes on; false leaves it to others.
/// </summary>
public delegate bool BeforeDrop(object? sender, DragEventArgs e);

/// <summary>
/// The folder a drop lands in when the element under the pointer gives none.
/// </summary>
public delegate string GetDropFullPath(object? sender, DragEventArgs e);
