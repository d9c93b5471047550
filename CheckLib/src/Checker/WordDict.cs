/*
 * Keeps a set of distinct words in memory and stores it as a text file with one word per line.
 * LoadFromFile replaces the set with the file's trimmed lines, and SaveToFile writes entries as
 * stored. So a save followed by a load gives back the same set, except that surrounding whitespace
 * is trimmed.
 */
using System.Diagnostics;
using System.Text;

namespace CheckLib.Checker
{
    public class WordDict
    {
        /// <summary>
        /// Uses the default string comparer, so matching is case-sensitive; a set keeps no order,
        /// so the order of lines in a saved file is not fixed.
        /// </summary>
        private HashSet<string> _wordEntries;

        public WordDict()
        {
            _wordEntries = [];
        }

        /// <summary>
        /// 添加单词词条
        /// </summary>
        /// <param name="word">单词</param>
        public void AddWordEntry(string word)
        {
            if (_wordEntries.Contains(word))
            {
                return;
            }
            _wordEntries.Add(word);
        }

        /// <summary>
        /// 删除单词词条
        /// </summary>
        /// <param name="word">单词</param>
        public void RemoveWordEntry(string word)
        {
            _wordEntries.Remove(word);
        }

        /// <summary>
        /// 判断是否存在单词词条
        /// </summary>
        /// <param name="word">单词</param>
        /// <returns>是否存在</returns>
        public bool HasWord(string word)
        {
            return _wordEntries.Contains(word);
        }

        /// <summary>
        /// 保存词典到文件
        /// </summary>
        /// <param name="filePath">文件路径</param>
        public void SaveToFile(string? filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                Trace.TraceError("[WordDict.SaveToFile] 没有设置文件名。");
                return;
            }
            // The writer overwrites any existing file, and every entry gets a trailing '\n', so
            // the set {a, b} is saved as "a\nb\n" in some order.
            using var writer = new StreamWriter(filePath);
            var sb = new StringBuilder();
            foreach (var entry in _wordEntries)
            {
                sb.Append(entry + "\n");
            }
            writer.Write(sb.ToString());
        }

        /// <summary>
        /// 从文件加载词典
        /// </summary>
        /// <param name="filePath">文件路径</param>
        public void LoadFromFile(string? filePath)
        {
            // A missing file or an empty path leaves the current entries as they are instead of
            // clearing them.
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                return;
            }
            _wordEntries.Clear();
            using var reader = new StreamReader(filePath);
            string? line;
            while ((line = reader.ReadLine()) != null)
            {
                // A blank line adds an empty-string entry, and repeated lines collapse into one
                // entry.
                _wordEntries.Add(line.Trim());
            }
        }
    }
}
