/*
 * Fields marshal in declared order with UTF-16 strings, so their order must not change.
 */
using System.Runtime.InteropServices;

namespace File.Explorer;

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public class ShFileOpStruct()
{
    public nint hwnd;

    public FileOpType fileOpType;
    /// <summary>
    /// Paths are null-separated, ending in a double null.
    /// </summary>
    public string pFrom;
    public string pTo;

    public FileOpFlags fFlags;
    public bool fAnyOperationsAborted;
    public nint hNameMappings;

    public string lpszProgressTitle;
}
