/*
 * Keeps a tree of favorite folders and groups for the explorer, backed by the shared
 * FavoriteSetting instance. The constructor takes the saved root and seeds it with a System group
 * of the user's special folders when it is empty. The add, edit and delete commands open dialogs
 * over the owner window. SetOwnerWindow must be called first, or these commands return without
 * doing anything. Each change, including a new selection, writes the settings through SaveSetting.
 */
using Avalonia.Controls;
using File.Explorer.Dialogs;
using File.Model;
using ReactiveUI;
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Ursa.Controls;
using Utils;

namespace File.Explorer;

public class FavoriteViewModel : ReactiveObject
{
    /// <summary>
    /// Parent for the dialogs. It stays null until SetOwnerWindow is called, and all three
    /// dialog-based commands check it before acting.
    /// </summary>
    private Window? _ownerWindow;

    public void SetOwnerWindow(Window window)
    {
        _ownerWindow = window;
    }

    private FavoriteItem _favoriteRootItem = new(null, null);
    public FavoriteItem FavoriteRootItem
    {
        get => _favoriteRootItem;
        set => this.RaiseAndSetIfChanged(ref _favoriteRootItem, value);
    }
    public FileExplorerSetting FileExplorerSetting { get; }

    private FavoriteItem? _selectedItem;
    public FavoriteItem? SelectedItem
    {
        get => _selectedItem;
        set
        {
            this.RaiseAndSetIfChanged(ref _selectedItem, value);
            // Runs even when the value did not change, so every assignment to the selection writes
            // the settings.
            SaveSetting();
        }
    }

    public FavoriteViewModel(FileExplorerSetting fileExplorerSetting)
    {
        FileExplorerSetting  = fileExplorerSetting;
        FavoriteRootItem = FavoriteSetting.Instance.FavoriteRootItem;
        // Only an empty root is seeded, so favorites loaded from saved settings are left as they
        // are.
        if (FavoriteRootItem.Children.Count <= 0)
        {
            var system = new FavoriteItem("System", "")
            {
                IsExpanded = true
            };
            FavoriteRootItem.Children.Add(system);
            // If one lookup fails, the entries added before it stay in place and the error is only
            // logged.
            try
            {
                system.Children.Add(new FavoriteItem("Desktop", Environment.GetFolderPath(Environment.SpecialFolder.Desktop)));
                system.Children.Add(new FavoriteItem("Documents", Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)));
                // Environment.SpecialFolder has no entry for Downloads, so its path comes from the
                // Windows shell known-folder API using the GUID below.
                SHGetKnownFolderPath(KnownFolder.Downloads, 0, IntPtr.Zero, out var path);
                system.Children.Add(new FavoriteItem("Downloads", path));
                system.Children.Add(new FavoriteItem("Music", Environment.GetFolderPath(Environment.SpecialFolder.MyMusic)));
                system.Children.Add(new FavoriteItem("Pictures", Environment.GetFolderPath(Environment.SpecialFolder.MyPictures)));
                system.Children.Add(new FavoriteItem("Videos", Environment.GetFolderPath(Environment.SpecialFolder.MyVideos)));
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }

        }

        // Expands every top-level node, whether seeded or loaded, so the groups show as open on
        // startup.
        foreach (var child in FavoriteRootItem.Children)
        {
            child.IsExpanded = true;
        }
    }

    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken,
        out string pszPath);

    public static class KnownFolder
    {
        public static readonly Guid Downloads = new("374DE290-123F-4565-9164-39C4925E467B");
    }


    /// <summary>
    /// Removes the item only after the user confirms. A node with children gets the group message,
    /// since its whole subtree is removed with it.
    /// </summary>
    public async void DeleteFavorite(FavoriteItem? favoriteItem)
    {
        if (favoriteItem is null || _ownerWindow is null)
        {
            return;
        }

        var message = string.Format(Properties.Resource.Favorite_DeleteFavoriteConfirmation, favoriteItem.Name);
        if (favoriteItem.Children.Count > 0)
        {
            message = string.Format(Properties.Resource.Favorite_DeleteFavoriteGroupConfirmation, favoriteItem.Name);
        }
        var result = await MessageBox.ShowAsync(message, Properties.Resource.Favorite_DeleteConfirmationTitle, MessageBoxIcon.Question, MessageBoxButton.OKCancel);
        if (result == MessageBoxResult.OK)
        {
            RemoveItemFromParent(favoriteItem);
            SaveSetting();
        }
    }

    public void NewFavorite(FavoriteItem? favoriteItem)
    {
        DoNewFavorite(favoriteItem, false);
    }

    public void NewGroup(FavoriteItem? favoriteItem)
    {
        DoNewFavorite(favoriteItem, true);
    }

    /// <summary>
    /// For a favorite, the name defaults to the last segment of the current tab path, so
    /// C:\Data\Music gives Music; for a group, the path stays empty. A null target adds the new
    /// item to the root. A cancelled dialog or a blank name adds nothing.
    /// </summary>
    private async Task DoNewFavorite(FavoriteItem? favoriteItem, bool isGroup)
    {
        if (_ownerWindow is null)
        {
            return;
        }

        string? path = "";
        string name = Properties.Resource.Favorite_NewFavorite;
        if (!isGroup)
        {
            path = FileExplorerSetting?.GetCurrentTabPath();
            name = System.IO.Path.GetFileName(path) ?? "";
        }

        var copy = await ModifyDialog.ShowDialog(_ownerWindow, new FavoriteItem(name, path), isGroup, true);
        if (copy is not null && !string.IsNullOrWhiteSpace(copy.Name))
        {
            copy.IsExpanded = true;
            if (favoriteItem is null)
            {
                FavoriteRootItem.Children.Add(copy);
            }
            else
            {
                favoriteItem.Children.Add(copy);
            }
            SaveSetting();
        }
    }

    public async Task ModifyFavorite(FavoriteItem? favoriteItem)
    {
        if (favoriteItem is null || _ownerWindow is null)
        {
            return;
        }

        // An empty FullPath marks a group, so the dialog opens in group mode. Only Name and
        // FullPath are copied back, which leaves Children and the expansion state untouched.
        var copy = await ModifyDialog.ShowDialog(_ownerWindow, favoriteItem, string.IsNullOrEmpty(favoriteItem.FullPath), false);
        if (copy is not null)
        {
            favoriteItem.Name = copy.Name;
            favoriteItem.FullPath = copy.FullPath;
            SaveSetting();
        }
    }


    public void RemoveItemFromParent(FavoriteItem item)
    {
        RemoveItemFromParent(item, FavoriteRootItem);
    }
    /// <summary>
    /// Depth-first search. If the item is a direct child of itemParent, it is removed there and
    /// that branch is not searched deeper. Otherwise the search recurses into every child, and
    /// sibling branches are still visited after a match.
    /// </summary>
    public void RemoveItemFromParent(FavoriteItem item, FavoriteItem itemParent)
    {
        if (itemParent.Children.Contains(item))
        {
            itemParent.Children.Remove(item);
        }
        else
        {
            foreach (var chil in itemParent.Children)
            {
                RemoveItemFromParent(item, chil);
            }
        }
    }

    public void SaveSetting()
    {
        // Saves the shared FavoriteSetting instance, which holds the tree this view model took
        // over in its constructor.
        FavoriteSetting.Instance.Save();
    }
}
