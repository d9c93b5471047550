using System.Diagnostics;

namespace Utils;

/// <summary>
/// Opens the system's terminal in a folder; admin asks for an elevated one where the system has
/// that (Windows).
/// </summary>
public static class Terminal
{
    public static void RunTerminal(string? path, bool admin)
    {
        if (string.IsNullOrWhiteSpace(path)) return;
        try
        {
            // A file opens the terminal in the folder that holds it.
            var folder = Directory.Exists(path) ? path : Path.GetDirectoryName(path);
            var psi = OperatingSystem.IsWindows()
                ? new ProcessStartInfo("cmd.exe") { UseShellExecute = true, Verb = admin ? "runas" : "" }
                : new ProcessStartInfo("x-terminal-emulator");
            psi.WorkingDirectory = folder ?? "";
            Process.Start(psi);
        }
        catch (Exception e)
        {
            Logger.Error(e);
        }
    }
}
