/*
 * Keeps the pinned-folder list that lives in the settings object and exposes it for binding. The
 * constructor uses the settings' collection itself and subscribes to its changes, so every add or
 * remove re-raises the visibility flag. Pins are added by path and name, removed by item or by the
 * first matching path, and read back as a list of non-empty paths.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using File.Model;
using ReactiveUI;

namespace File.Explorer
{
    public class FolderPinViewModel : ReactiveObject
    {
        private PinFolderItem _selectedItem;

        public ObservableCollection<PinFolderItem> PinFolderItems { get; set; }

        public FileExplorerSetting FileExplorerSetting { get; }

        /// <summary>
        /// Computed, so it raises no notification by itself; the collection-change handler raises
        /// it.
        /// </summary>
        public bool IsFolderPinVisible => PinFolderItems.Count > 0; // 控制可见性

        public PinFolderItem SelectedItem
        {
            get => _selectedItem;
            set => this.RaiseAndSetIfChanged(ref _selectedItem, value);
        }

        public FolderPinViewModel(FileExplorerSetting fileExplorerSetting)
        {
            FileExplorerSetting = fileExplorerSetting;
            // This is the same collection instance the settings hold, so edits made here also
            // appear in FileExplorerSetting.PinFolderItems.
            PinFolderItems = fileExplorerSetting.PinFolderItems;
            PinFolderItems.CollectionChanged += TreeFolderItems_CollectionChanged; // 订阅集合更改事件
        }

        private void TreeFolderItems_CollectionChanged(object sender,
                                                       System.Collections.Specialized
                                                             .NotifyCollectionChangedEventArgs e)
        {
            this.RaisePropertyChanged(nameof(IsFolderPinVisible));
        }


        public void AddPin(string fullPath,
                           string name)
        {
            // Null or empty paths are ignored; duplicates are not checked, so the same path can be
            // pinned twice.
            if (string.IsNullOrEmpty(fullPath))
            {
                return;
            }

            PinFolderItems.Add(new PinFolderItem(fullPath, name));
        }

        public void RemovePinCommand(PinFolderItem pinFolderItem)
        {
            PinFolderItems.Remove(pinFolderItem);
        }

        public void RemovePin(string fullPath)
        {
            // Only the first match is removed, so a path pinned twice keeps one copy.
            var itemToRemove = PinFolderItems.FirstOrDefault(x => x.FullPath == fullPath);
            if (itemToRemove != null)
            {
                PinFolderItems.Remove(itemToRemove);
            }
        }

        public List<string> GetPinnedPaths()
        {
            // Entries with a null or empty path are skipped.
            return PinFolderItems.Where(x => !string.IsNullOrEmpty(x.FullPath))
                                 .Select(x => x.FullPath)
                                 .ToList();
        }
    }
}
