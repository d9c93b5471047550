/*
 * Picks a search strategy for a FileSearchModel, runs it, and relays each match to listeners as it
 * is found. SearchAsync returns an empty list for blank path text. Otherwise it uses the
 * Everything task when the model asks for it and EverythingInterop.IsAvailable is true, and the
 * local task if not, then awaits that task's result list.
 */
using Utils;

using File.Explorer;

namespace File.Search
{
    /// <summary>
    /// 搜索结果事件参数
    /// </summary>
    public class SearchResultEventArgs : Avalonia.Interactivity.RoutedEventArgs
    {
        public SearchResultEventArgs()
        {

        }
        public SearchResultEventArgs(FileFolderItem fileFolderItem)
        {
            this.FileFolderItem = fileFolderItem;
        }

        /// <summary>
        /// Stays null when the parameterless constructor is used.
        /// </summary>
        public FileFolderItem? FileFolderItem { get; set; } = null;
    }

    public class FileSearchManager
    {
        public EventHandler<SearchResultEventArgs>? MatchFileEvent { get; set; }

        protected FileSearchModel FileSearchModel { get; set; }

        public FileSearchManager(FileSearchModel model)
        {
            this.FileSearchModel = model;
        }

        public async Task<List<FileFolderItem>> SearchAsync(CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(this.FileSearchModel?.SearchTextInPath))
            {
                return new List<FileFolderItem>();
            }

            FileSearchTaskBase? task = null;

            if (this.FileSearchModel?.SearchType == SearchType.Everything && EverythingInterop.IsAvailable)
            {
                task = new FileSearchTaskEverything(this.FileSearchModel!);
            }
            else
            {
                task = new FileSearchTaskLocal(this.FileSearchModel!);
            }

            if (task != null)
            {
                // A new task is built on every call, so this relay is attached once per search. It
                // reads this.MatchFileEvent when it fires, so handlers added after the search
                // starts still receive matches.
                task.MatchFileEvent += (s, e) =>
                {
                    this.MatchFileEvent?.Invoke(s, e);
                };

                return await task!.SearchAsync(cancellationToken);
            }

            return new List<FileFolderItem>();
        }
    }
}
