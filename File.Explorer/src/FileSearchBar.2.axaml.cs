/*
 * Holds search text and notifies bound views only when a different value is assigned.
 */
using ReactiveUI;

namespace File.Explorer
{
    public class FileSearchBarModel : ReactiveObject
    {
        public string SearchText
        {
            get => _searchText;
            set => this.RaiseAndSetIfChanged(ref _searchText, value);
        }

        private string _searchText = "";
    };
}
