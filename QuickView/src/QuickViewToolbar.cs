/*
 * Provides toolbar actions that open the current file through the Windows shell or the Open With
 * dialog. Both click handlers do nothing when FilePath is empty or the file does not exist.
 * ShellOpenFile falls back to ShowOpenAsDialog when no program is associated, ignores a user
 * cancel and logs other failures.
 */
using Avalonia.Interactivity;
using Libs.UI;
using Utils;
using System.ComponentModel;
using Vanara.PInvoke;
using static Vanara.PInvoke.Shell32;
using System.Runtime.InteropServices;
using Avalonia.Controls;

namespace QuickView;

public partial class QuickViewToolbar : UserControl
{
    /// <summary>
    /// Win32 error codes compared with Win32Exception.NativeErrorCode in ShellOpenFile.
    /// </summary>
    private const int ErrorNoAssociation = 1155;
    private const int ErrorCancelled = 1223;

    public string? FilePath { get; set; }

    public QuickViewToolbar()
    {
        InitializeComponent();
    }

    private void OpenFile_Click(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrEmpty(FilePath) || !System.IO.File.Exists(FilePath))
            return;

        ShellOpenFile(FilePath, false);
    }
    private void OpenFileDialog_Click(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrEmpty(FilePath) || !System.IO.File.Exists(FilePath))
            return;

        ShowOpenAsDialog(FilePath);
    }

    public static void ShellOpenFile(string filePath, bool runAs)
    {
        try
        {
            // Writes each shell verb registered for the file to the console, indented by one
            // space.
            var psi = new System.Diagnostics.ProcessStartInfo(filePath);
            foreach (var verb in psi.Verbs)
            {
                Console.WriteLine(" " + verb);
            }

            // UseShellExecute lets the shell pick the program by file association; the working
            // directory is the file's folder, or empty when it has none.
            var startInfo = new System.Diagnostics.ProcessStartInfo
            {
                FileName = filePath,
                UseShellExecute = true,
                WorkingDirectory = Path.GetDirectoryName(filePath) ?? string.Empty
            };

            // Elevation is requested only for extensions IsExecutable accepts, so a document never
            // gets the runas verb.
            if (runAs && IsExecutable(filePath))
            {
                startInfo.Verb = "runas";
            }

            System.Diagnostics.Process.Start(startInfo);
        }
        catch (Exception ex)
        {
            switch(ex)
            {
                case Win32Exception { NativeErrorCode: ErrorNoAssociation }:   // Handle the case where no application is associated
                    ShowOpenAsDialog(filePath);
                    break;
                case Win32Exception { NativeErrorCode: ErrorCancelled }:        // Operation was cancelled by user
                    break;
                default:
                    Logger.Error(ex);
                    break;
            }
        }
    }
    public static bool IsExecutable(string filePath)
    {
        // ToLower makes the check case-insensitive, so "Setup.EXE" gives ".exe" and returns true;
        // a name without an extension gives an empty string and returns false.
        var ext = Path.GetExtension(filePath).ToLower();
        return ext == ".exe" || ext == ".com" || ext == ".cmd" || ext == ".bat" || ext == ".scr";
    }
    public static void ShowOpenAsDialog(string filePath)
    {
        if (string.IsNullOrEmpty(filePath))
            throw new ArgumentNullException(nameof(filePath));

        // The flags let the user register the chosen program for the file type and run the file
        // once it is picked.
        OPENASINFO openAsInfo = new OPENASINFO
        {
            pcszFile = filePath,
            pcszClass = string.Empty,
            oaifInFlags = OPEN_AS_INFO_FLAGS.OAIF_ALLOW_REGISTRATION | OPEN_AS_INFO_FLAGS.OAIF_EXEC
        };

        try
        {
            Shell32.SHOpenWithDialog(HWND.NULL, in openAsInfo);
        }
        catch (Exception ex)
        {
            Marshal.ThrowExceptionForHR(Marshal.GetHRForException(ex));
        }
    }
}
