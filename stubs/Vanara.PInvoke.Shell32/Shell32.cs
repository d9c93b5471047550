// Stand-in for Vanara's Shell32 bindings. The Windows shell is not on Linux, so: deleting with
// FOF_ALLOWUNDO moves the files to the user's trash as the Linux desktop does (XDG trash:
// files/ and info/*.trashinfo); a file type is described as the shell does for an unregistered
// extension ("TXT File"); parsing names, image lists, icons, Properties and Open with find no
// shell and answer so (a failed HRESULT, false, nothing shown), and never throw.
using System.Runtime.InteropServices;
using System.Text;

namespace Vanara.PInvoke;

public static class Shell32
{
    [Flags]
    public enum SFGAO : uint { }

    [Flags]
    public enum SHGFI
    {
        SHGFI_ICON = 0x100,
        SHGFI_TYPENAME = 0x400,
        SHGFI_SYSICONINDEX = 0x4000,
        SHGFI_LINKOVERLAY = 0x8000,
        SHGFI_USEFILEATTRIBUTES = 0x10,
    }

    public enum SHIL
    {
        SHIL_EXTRALARGE = 2,
        SHIL_JUMBO = 4,
    }

    [Flags]
    public enum ShellExecuteMaskFlags : uint
    {
        SEE_MASK_INVOKEIDLIST = 0xC,
    }

    [Flags]
    public enum OPEN_AS_INFO_FLAGS
    {
        OAIF_ALLOW_REGISTRATION = 0x1,
        OAIF_EXEC = 0x4,
    }

    [Flags]
    public enum CMF : uint
    {
        CMF_NORMAL = 0x0,
        CMF_EXPLORE = 0x4,
        CMF_ITEMMENU = 0x80,
    }

    public enum BHID
    {
        BHID_SFUIObject,
    }

    [Flags]
    public enum FILEOP_FLAGS : ushort
    {
        FOF_NOCONFIRMATION = 0x10,
        FOF_ALLOWUNDO = 0x40,
    }

    public enum ShellFileOperation : uint
    {
        FO_DELETE = 3,
    }

    /// <summary>An item ID list in unmanaged memory.</summary>
    public sealed class PIDL : SafeHandle
    {
        public PIDL(IntPtr pidl) : base(IntPtr.Zero, true) => SetHandle(pidl);

        public override bool IsInvalid => handle == IntPtr.Zero;

        /// <summary>Bytes of the list: each item's size, then the two-byte terminator.</summary>
        public uint Size
        {
            get
            {
                if (IsInvalid) return 0;
                uint size = 0;
                for (ushort cb; (cb = (ushort)Marshal.ReadInt16(handle, (int)size)) != 0;)
                    size += cb;
                return size + 2;
            }
        }

        public static implicit operator IntPtr(PIDL pidl) => pidl?.handle ?? IntPtr.Zero;

        protected override bool ReleaseHandle()
        {
            Marshal.FreeCoTaskMem(handle);
            return true;
        }
    }

    public struct SHFILEINFO
    {
        public HICON hIcon;
        public int iIcon;
        public string szTypeName;
    }

    public struct SHELLEXECUTEINFO
    {
        public int cbSize;
        public ShellExecuteMaskFlags fMask;
        public string lpVerb;
        public ShowWindowCommand nShellExecuteShow;
        public IntPtr lpIDList;
    }

    public struct OPENASINFO
    {
        public string pcszFile;
        public string pcszClass;
        public OPEN_AS_INFO_FLAGS oaifInFlags;
    }

    public struct SHFILEOPSTRUCT
    {
        public ShellFileOperation wFunc;
        /// <summary>Paths separated by a zero character and ended by two, in unmanaged memory.</summary>
        public IntPtr pFrom;
        public FILEOP_FLAGS fFlags;
    }

    public struct CMINVOKECOMMANDINFOP
    {
        public CMINVOKECOMMANDINFOP(int command) => lpVerb = (IntPtr)command;

        public IntPtr lpVerb;
        public HWND hwnd;
        public ShowWindowCommand nShow;
    }

    public interface IContextMenu
    {
        HRESULT QueryContextMenu(HMENU hmenu, uint indexMenu, uint idCmdFirst, uint idCmdLast, CMF uFlags);
    }

    public interface IShellItemArray
    {
        object BindToHandler(object pbc, Guid bhid, Guid riid);
    }

    public static HRESULT SHParseDisplayName(string pszName, IntPtr pbc, out PIDL ppidl, SFGAO sfgaoIn, out SFGAO psfgaoOut)
    {
        ppidl = new PIDL(IntPtr.Zero);
        psfgaoOut = 0;
        return HRESULT.E_NOTIMPL;
    }

    /// <summary>No shell verbs here (e.g. "properties"): nothing is shown.</summary>
    public static bool ShellExecuteEx(ref SHELLEXECUTEINFO lpExecInfo) => false;

    /// <summary>No Open with dialog here: nothing is shown.</summary>
    public static HRESULT SHOpenWithDialog(HWND hwndParent, ref readonly OPENASINFO poainfo) => HRESULT.E_NOTIMPL;

    public static HRESULT InvokeCommand(IContextMenu contextMenu, ref CMINVOKECOMMANDINFOP pici) => HRESULT.E_NOTIMPL;

    public static HRESULT SHGetImageList(SHIL iImageList, Guid riid, out object ppvObj)
    {
        ppvObj = null;
        return HRESULT.E_NOTIMPL;
    }

    /// <summary>
    /// Gives no icon (iIcon -1, no hIcon). With SHGFI_TYPENAME it gives the description the shell
    /// gives an extension that no program registered, "TXT File", and returns non-zero.
    /// </summary>
    public static IntPtr SHGetFileInfo(string pszPath, FileAttributes dwFileAttributes, ref SHFILEINFO psfi, int cbFileInfo, SHGFI uFlags)
    {
        psfi.iIcon = -1;
        psfi.hIcon = HICON.NULL;
        if (!uFlags.HasFlag(SHGFI.SHGFI_TYPENAME))
            return IntPtr.Zero;
        var ext = Path.GetExtension(pszPath).TrimStart('.');
        psfi.szTypeName = ext.Length > 0 ? ext.ToUpperInvariant() + " File" : "File";
        return (IntPtr)1;
    }

    /// <summary>
    /// FO_DELETE only. With FOF_ALLOWUNDO each path goes to the trash, else it is deleted. Returns
    /// 0 when every path was handled, else 2 (not found) or 5 (access denied or other failure).
    /// </summary>
    public static int SHFileOperation(ref SHFILEOPSTRUCT lpFileOp)
    {
        if (lpFileOp.wFunc != ShellFileOperation.FO_DELETE)
            return 0x78; // ERROR_CALL_NOT_IMPLEMENTED
        int result = 0;
        foreach (var path in ReadPaths(lpFileOp.pFrom))
        {
            try
            {
                var full = Path.GetFullPath(path);
                if (!System.IO.File.Exists(full) && !Directory.Exists(full))
                    result = 2;
                else if (lpFileOp.fFlags.HasFlag(FILEOP_FLAGS.FOF_ALLOWUNDO))
                    MoveToTrash(full);
                else if (Directory.Exists(full))
                    Directory.Delete(full, true);
                else
                    System.IO.File.Delete(full);
            }
            catch (Exception)
            {
                result = 5;
            }
        }
        return result;
    }

    /// <summary>Reads the zero-separated list that ends with an empty string.</summary>
    private static List<string> ReadPaths(IntPtr pFrom)
    {
        // Marshal's "Auto" strings are UTF-16 on Windows and UTF-8 elsewhere.
        var paths = new List<string>();
        for (var p = pFrom; p != IntPtr.Zero;)
        {
            var s = Marshal.PtrToStringAuto(p);
            if (string.IsNullOrEmpty(s))
                break;
            paths.Add(s);
            p += OperatingSystem.IsWindows() ? (s.Length + 1) * 2 : Encoding.UTF8.GetByteCount(s) + 1;
        }
        return paths;
    }

    /// <summary>
    /// The trash of the user's data folder ($XDG_DATA_HOME/Trash, else ~/.local/share/Trash): the
    /// item goes to files/NAME and info/NAME.trashinfo records where it was and when. A name taken
    /// there gets " 2", " 3", ... before its extension.
    /// </summary>
    private static void MoveToTrash(string fullPath)
    {
        var dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        if (string.IsNullOrEmpty(dataHome))
            dataHome = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share");
        var trash = Path.Combine(dataHome, "Trash");
        var filesDir = Directory.CreateDirectory(Path.Combine(trash, "files")).FullName;
        var infoDir = Directory.CreateDirectory(Path.Combine(trash, "info")).FullName;

        var name = Path.GetFileName(fullPath.TrimEnd('/'));
        var stem = Path.GetFileNameWithoutExtension(name);
        var ext = Path.GetExtension(name);
        FileStream info = null;
        for (int n = 1; info == null; n++)
        {
            var candidate = n == 1 ? name : $"{stem} {n}{ext}";
            if (System.IO.File.Exists(Path.Combine(filesDir, candidate)) || Directory.Exists(Path.Combine(filesDir, candidate)))
                continue;
            try
            {
                // CreateNew claims the name, so two deletes never pick the same one.
                info = new FileStream(Path.Combine(infoDir, candidate + ".trashinfo"), FileMode.CreateNew);
                name = candidate;
            }
            catch (IOException) when (System.IO.File.Exists(Path.Combine(infoDir, candidate + ".trashinfo")))
            {
            }
        }

        var infoPath = info.Name;
        using (var writer = new StreamWriter(info, new UTF8Encoding(false)))
        {
            var escaped = string.Join("/", fullPath.Split('/').Select(Uri.EscapeDataString));
            writer.Write($"[Trash Info]\nPath={escaped}\nDeletionDate={DateTime.Now:yyyy-MM-ddTHH:mm:ss}\n");
        }
        try
        {
            var target = Path.Combine(filesDir, name);
            if (Directory.Exists(fullPath))
                Directory.Move(fullPath, target);
            else
                System.IO.File.Move(fullPath, target);
        }
        catch
        {
            System.IO.File.Delete(infoPath);
            throw;
        }
    }
}

public static class ShlGuidExt
{
    public static Guid Guid(Shell32.BHID bhid) => bhid switch
    {
        Shell32.BHID.BHID_SFUIObject => new Guid("3981e225-f559-11d3-8e3a-00c04f6837d5"),
        _ => System.Guid.Empty,
    };
}
