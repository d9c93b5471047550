/*
 * Base for search tasks. It holds the model, the match event, a files-searched counter and the
 * include and exclude extension lists, and its SearchAsync returns an empty list until a subclass
 * overrides it.
 */
using Utils;

using File.Explorer;

namespace File.Search
{
    /// <summary>
    /// 文件搜索任务基类
    /// </summary>
    public class FileSearchTaskBase
    {
        public EventHandler<SearchResultEventArgs>? MatchFileEvent { get; set; } = null;
        public int SearchedFilesCount { get; set; } = 0;

        protected FileSearchModel FileSearchModel { get; set; }
        public List<string> ExtensionInclude { get; set; } = new List<string>();
        public List<string> ExtensionExclude { get; set; } = new List<string>();

        public FileSearchTaskBase(FileSearchModel model)
        {
            this.FileSearchModel = model;
        }

        public virtual async Task<List<FileFolderItem>> SearchAsync(CancellationToken cancellationToken = default)
        {
            return await Task.FromResult(new List<FileFolderItem>());
        }

        /// <summary>
        /// Rebuilds both lists from FileExtensions, so a subclass calls it at the start of a search
        /// to pick up current settings. Entries that start with ! or ！ go to ExtensionExclude; the
        /// others go to ExtensionInclude. Each entry is trimmed, stripped of leading dots and
        /// lowercased, so ".TXT;!log" gives include [txt] and exclude [log].
        /// </summary>
        protected void UpdateModel()
        {
            this.ExtensionInclude = this.FileSearchModel?.FileExtensions?
            .Split(new[] { ';', '；' }, StringSplitOptions.RemoveEmptyEntries)
            .Where(ext => !string.IsNullOrEmpty(ext) && !ext.StartsWith("!") && !ext.StartsWith("！"))
            .Select(ext => ext.Trim().TrimStart('.').ToLower())
            .ToList() ?? new List<string>();

            this.ExtensionExclude = this.FileSearchModel?.FileExtensions?
            .Split(new[] { ';', '；' }, StringSplitOptions.RemoveEmptyEntries)
            .Where(ext => !string.IsNullOrEmpty(ext) && (ext.StartsWith("!") || ext.StartsWith("！")))
            .Select(ext => ext.Trim().TrimStart('!', '！').TrimStart('.').ToLower())
            .ToList() ?? new List<string>();

        }
    }

}
