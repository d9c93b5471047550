/*
 * Manages shell context-menu entries in the current user's registry: one for all files and one for
 * directories, each a shell key with a display name, an icon and a command that starts the running
 * executable with the clicked path. The two show flags are excluded from JSON and their getters
 * query the registry on every read, so they report the registry's state rather than saved config.
 * The menu names are saved and fall back to a resource string while unset.
 */
using System.Diagnostics;
using System.Text.Json.Serialization;
using Microsoft.Win32;
using ReactiveUI;
using Writer.UI.Properties;

namespace Writer.UI;

public class NormalSetting : ReactiveObject
{
    [JsonIgnore]
    public bool ShowFileContextMenu
    {
        get
        {
            // The key's presence alone counts as enabled; its values are not checked.
            using var key = Registry.CurrentUser.OpenSubKey("Software\\Classes\\*\\shell\\Renrirex");
            _showFileContextMenu = key != null;
            return _showFileContextMenu;
        }
        set
        {
            if (value)
            {
                using var key = Registry.CurrentUser.CreateSubKey("Software\\Classes\\*\\shell\\Renrirex");
                // The key's default value is the menu text; the name is read only at the moment of
                // enabling, so a later name change shows only after re-enabling.
                key?.SetValue("", FileContextMenuName);
                key?.SetValue("Icon", GetCurrentProcessPath());

                using var commandKey =
                    Registry.CurrentUser.CreateSubKey("Software\\Classes\\*\\shell\\Renrirex\\command");
                // Both the executable path and the %1 placeholder, which the shell replaces with
                // the chosen item's path, are quoted so paths containing spaces stay one argument
                // each.
                commandKey?.SetValue("", $"\"{GetCurrentProcessPath()}\" \"%1\"");
            }
            else
            {
                // Passing false makes disabling an entry that is already absent a no-op instead of
                // an exception.
                Registry.CurrentUser.DeleteSubKeyTree("Software\\Classes\\*\\shell\\Renrirex", false);
            }

            // The comparison uses the field last refreshed by a getter; if the getter was never
            // read, the field still holds false.
            this.RaiseAndSetIfChanged(ref _showFileContextMenu, value);
        }
    }

    private bool _showFileContextMenu;

    private string? _fileContextMenuName;
    public string FileContextMenuName
    {
        // Serialization reads this getter, so after one save the resource text is written out and
        // comes back on load as an explicit name.
        get => _fileContextMenuName ?? Resource.OpenWithRenrirex;
        set => this.RaiseAndSetIfChanged(ref _fileContextMenuName, value);
    }

    private string GetCurrentProcessPath()
    {
        // Yields an empty string when the process has no main module available.
        return Process.GetCurrentProcess().MainModule?.FileName ?? "";
    }

    [JsonIgnore]
    public bool ShowFolderContextMenu
    {
        get
        {
            using var key = Registry.CurrentUser.OpenSubKey("Software\\Classes\\Directory\\shell\\Renrirex");
            _showFolderContextMenu = key != null;
            return _showFolderContextMenu;
        }
        set
        {
            if (value)
            {
                // Same layout as the file entry, but under the Directory key so it appears for
                // folders.
                using var key = Registry.CurrentUser.CreateSubKey("Software\\Classes\\Directory\\shell\\Renrirex");
                key?.SetValue(
                    "",
                    FolderContextMenuName);
                key?.SetValue(
                    "Icon",
                    GetCurrentProcessPath());

                using var commandKey =
                    Registry.CurrentUser.CreateSubKey("Software\\Classes\\Directory\\shell\\Renrirex\\command");
                commandKey?.SetValue("", $"\"{GetCurrentProcessPath()}\" \"%1\"");
            }
            else
            {
                Registry.CurrentUser.DeleteSubKeyTree("Software\\Classes\\Directory\\shell\\Renrirex", false);
            }

            this.RaiseAndSetIfChanged(ref _showFolderContextMenu, value);
        }
    }

    private bool _showFolderContextMenu;

    private string? _folderContextMenuName;
    public string FolderContextMenuName
    {
        get => _folderContextMenuName ?? Resource.OpenWithRenrirex;
        set => this.RaiseAndSetIfChanged(ref _folderContextMenuName, value);
    }
}
