// Stand-in for Vanara's ComCtl32 bindings: the shell's image-list interface that IconHelper names.
// No image list exists on Linux (Shell32.SHGetImageList gives none), so nothing implements it here.
namespace Vanara.PInvoke;

public static class ComCtl32
{
    [Flags]
    public enum IMAGELISTDRAWFLAGS : uint
    {
        ILD_TRANSPARENT = 0x1,
    }

    public interface IImageList
    {
        HICON GetIcon(int i, IMAGELISTDRAWFLAGS flags);
    }
}
