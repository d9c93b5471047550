/*
 * Node of the favorites tree: each item holds a display name, a path and its child items, and
 * raises change notifications for binding.
 */
using ReactiveUI;
using System.Collections.ObjectModel;

namespace File.Model
{
    public class FavoriteItem : DragableItem
    {
        public FavoriteItem(string name, string fullPath)
        {
            FullPath = fullPath;
            Name = name;
        }

        private string _fullPath;
        public string FullPath
        {
            get => _fullPath;
            set => this.RaiseAndSetIfChanged(ref _fullPath, value);
        }

        private string _name;
        public string Name
        {
            get => _name;
            set => this.RaiseAndSetIfChanged(ref _name, value);
        }

        private bool _isExpanded;
        public bool IsExpanded
        {
            get => _isExpanded;
            set => this.RaiseAndSetIfChanged(ref _isExpanded, value);
        }

        /// <summary>
        /// Starts as an empty collection, so callers can add children without a null check.
        /// </summary>
        public ObservableCollection<FavoriteItem> Children { get; set; } = [];

        /// <summary>
        /// Copies only Name and FullPath; the clone starts with empty Children, collapsed and not
        /// drag-over.
        /// </summary>
        public FavoriteItem Clone()
        {
            return new FavoriteItem(this.Name, this.FullPath);
        }

        public override string GetFullPath() => FullPath;
    }
}
