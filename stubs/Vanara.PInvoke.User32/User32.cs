// Stand-in for Vanara's User32 bindings. There are no Win32 windows, menus or icons on Linux:
// menu, icon and window-style calls do nothing and answer "none" (an empty menu, false, 0), so
// nothing ends the program. The pointer position and the Shift, Ctrl and Alt keys are read from
// the X server (libX11's XQueryPointer), as GetCursorPos and GetKeyState read them on Windows;
// without an X display the keys read as up and GetCursorPos fails.
using System.Runtime.InteropServices;

namespace Vanara.PInvoke;

public static class User32
{
    public enum SystemMetric
    {
        SM_CYCURSOR = 14,
    }

    public enum WindowLongFlags
    {
        GWL_EXSTYLE = -20,
    }

    [Flags]
    public enum MenuItemInfoMask : uint
    {
        MIIM_ID = 0x2,
        MIIM_SUBMENU = 0x4,
        MIIM_STRING = 0x40,
        MIIM_BITMAP = 0x80,
        MIIM_FTYPE = 0x100,
    }

    [Flags]
    public enum MenuItemType : uint
    {
        MFT_STRING = 0x0,
        MFT_SEPARATOR = 0x800,
    }

    [Flags]
    public enum DrawIconExFlags
    {
        DI_NORMAL = 0x3,
    }

    public struct MENUITEMINFO
    {
        public uint cbSize;
        public MenuItemInfoMask fMask;
        public MenuItemType fType;
        public uint wID;
        public HMENU hSubMenu;
        public IntPtr dwTypeData;
        public uint cch;
        public HBITMAP hbmpItem;
    }

    public class ICONINFO
    {
    }

    public static HMENU CreatePopupMenu() => HMENU.NULL;

    public static bool DestroyMenu(HMENU hMenu) => false;

    public static int GetMenuItemCount(HMENU hMenu) => 0;

    public static bool GetMenuItemInfo(HMENU hMenu, uint item, bool fByPosition, ref MENUITEMINFO lpmii) => false;

    public static bool DestroyIcon(HICON hIcon) => false;

    public static bool GetIconInfo(HICON hIcon, ICONINFO piconinfo) => false;

    public static bool DrawIconEx(HDC hdc, int xLeft, int yTop, HICON hIcon, int cxWidth, int cyWidth, uint istepIfAniCur, HBRUSH hbrFlickerFreeDraw, DrawIconExFlags diFlags) => false;

    public static int GetWindowLong(HWND hWnd, WindowLongFlags nIndex) => 0;

    public static int SetWindowLong(HWND hWnd, WindowLongFlags nIndex, IntPtr dwNewLong) => 0;

    /// <summary>The height Windows gives a cursor at 96 dpi.</summary>
    public static int GetSystemMetrics(SystemMetric nIndex) => nIndex == SystemMetric.SM_CYCURSOR ? 32 : 0;

    public static bool GetCursorPos(out POINT lpPoint)
    {
        var ok = QueryPointer(out var x, out var y, out _);
        lpPoint = new POINT(x, y);
        return ok;
    }

    /// <summary>
    /// The high bit (0x8000) is set while the key is down, for VK_SHIFT (0x10), VK_CONTROL (0x11)
    /// and VK_MENU (Alt, 0x12); other keys read as up.
    /// </summary>
    public static short GetKeyState(int nVirtKey)
    {
        if (!QueryPointer(out _, out _, out var mask))
            return 0;
        var xMask = nVirtKey switch { 0x10 => ShiftMask, 0x11 => ControlMask, 0x12 => Mod1Mask, _ => 0u };
        return (mask & xMask) != 0 ? unchecked((short)0x8000) : (short)0;
    }

    private const uint ShiftMask = 1, ControlMask = 4, Mod1Mask = 8;
    private static readonly object XLock = new();
    private static IntPtr _display;
    private static bool _noDisplay;

    private static bool QueryPointer(out int x, out int y, out uint mask)
    {
        x = y = 0;
        mask = 0;
        lock (XLock)
        {
            try
            {
                if (_display == IntPtr.Zero && !_noDisplay)
                {
                    _display = XOpenDisplay(IntPtr.Zero);
                    _noDisplay = _display == IntPtr.Zero;
                }
                return _display != IntPtr.Zero
                       && XQueryPointer(_display, XDefaultRootWindow(_display), out _, out _, out x, out y, out _, out _, out mask) != 0;
            }
            catch (Exception)
            {
                // No libX11 here.
                _noDisplay = true;
                return false;
            }
        }
    }

    [DllImport("libX11.so.6")]
    private static extern IntPtr XOpenDisplay(IntPtr displayName);

    [DllImport("libX11.so.6")]
    private static extern IntPtr XDefaultRootWindow(IntPtr display);

    [DllImport("libX11.so.6")]
    private static extern int XQueryPointer(IntPtr display, IntPtr window, out IntPtr root, out IntPtr child,
        out int rootX, out int rootY, out int winX, out int winY, out uint mask);
}
