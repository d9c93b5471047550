/*
 * Pinned folder entry with a path and a display name; GetFullPath returns its path.
 */
using ReactiveUI;

namespace File.Model
{
    public class PinFolderItem : DragableItem
    {
        /// <summary>
        /// Takes the path first and the name second, the reverse of FavoriteItem's constructor.
        /// </summary>
        public PinFolderItem(string fullPath, string name)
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

        public override string GetFullPath() => FullPath;
    }
}
