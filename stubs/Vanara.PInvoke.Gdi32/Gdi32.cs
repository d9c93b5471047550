// Stand-in for Vanara's Gdi32 bindings: the device-context and bitmap calls of IconHelper. GDI is
// not on Linux: no device context or bitmap is made (null handles) and GetDIBits copies no rows.
using System.Runtime.InteropServices;

namespace Vanara.PInvoke;

public static class Gdi32
{
    public enum DIBColorMode
    {
        DIB_RGB_COLORS = 0,
    }

    public struct BITMAPINFOHEADER
    {
        public uint biSize;
        public int biWidth;
        public int biHeight;
        public ushort biPlanes;
        public ushort biBitCount;
        public uint biCompression;
    }

    public struct BITMAPINFO
    {
        public BITMAPINFOHEADER bmiHeader;
    }

    public class SafeHDC : SafeHandle
    {
        public SafeHDC(IntPtr hdc) : base(IntPtr.Zero, true) => SetHandle(hdc);

        public override bool IsInvalid => handle == IntPtr.Zero;

        public HGDIOBJ SelectObject(SafeHandle hObject) => HGDIOBJ.NULL;

        public static implicit operator HDC(SafeHDC hdc) => new(hdc?.handle ?? IntPtr.Zero);

        protected override bool ReleaseHandle() => true;
    }

    public class SafeHBITMAP : SafeHandle
    {
        public SafeHBITMAP(IntPtr hbitmap) : base(IntPtr.Zero, true) => SetHandle(hbitmap);

        public override bool IsInvalid => handle == IntPtr.Zero;

        public static implicit operator HBITMAP(SafeHBITMAP hbitmap) => new(hbitmap?.handle ?? IntPtr.Zero);

        protected override bool ReleaseHandle() => true;
    }

    public class SafeHBRUSH : SafeHandle
    {
        public SafeHBRUSH(IntPtr hbrush) : base(IntPtr.Zero, true) => SetHandle(hbrush);

        public static SafeHBRUSH Null => new(IntPtr.Zero);

        public override bool IsInvalid => handle == IntPtr.Zero;

        public static implicit operator HBRUSH(SafeHBRUSH hbrush) => new(hbrush?.handle ?? IntPtr.Zero);

        protected override bool ReleaseHandle() => true;
    }

    public static HDC GdiGetDC(HWND hwnd) => HDC.NULL;

    public static SafeHDC CreateCompatibleDC(HDC hdc) => new(IntPtr.Zero);

    public static SafeHBITMAP CreateBitmap(int nWidth, int nHeight, uint nPlanes, uint nBitCount, IntPtr lpBits) => new(IntPtr.Zero);

    public static int GetDIBits(HDC hdc, HBITMAP hbm, uint start, uint cLines, byte[] lpvBits, ref BITMAPINFO lpbmi, DIBColorMode usage) => 0;

    public static bool DeleteDC(HDC hdc) => false;
}
