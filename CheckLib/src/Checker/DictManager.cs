/*
 * Keeps one shared DictManager that owns the good-word WordDict and the config naming its file.
 * SetDictConfig must run first, or AddGoodWord drops the word with a traced error. The first add
 * creates the dictionary and loads it from the file, later adds go to memory only, and
 * SaveGoodWord writes the set back to the same file.
 */
using System.Diagnostics;

namespace CheckLib.Checker
{
    //词典管理器 单件
    public class DictManager
    {
        private static DictManager? _instance;
        private DictConfig? _dictConfig;

        private DictManager() { }

        public WordDict? GoodWordDict { get; set; }

        public static DictManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DictManager();
                }

                return _instance;
            }
        }

        public void SetDictConfig(DictConfig dictConfig)
        {
            _dictConfig = dictConfig;
        }

        /// <summary>
        /// 保存词典到文件
        /// </summary>
        public void SaveGoodWord()
        {
            // Does nothing until a word has been added, because the dictionary stays null until
            // then.
            GoodWordDict?.SaveToFile(_dictConfig?.GoodWordDictFileName);
        }

        public void AddGoodWord(string word)
        {
            if (_dictConfig == null)
            {
                Trace.TraceError("没有设置 DictConfig");
                return;
            }
            // Loading happens only here, on the first add, because LoadFromFile clears the set;
            // reloading on later adds would throw away words added since.
            if (GoodWordDict == null)
            {
                GoodWordDict = new WordDict();
                GoodWordDict.LoadFromFile(_dictConfig.GoodWordDictFileName);
            }
            if (GoodWordDict != null&&!string.IsNullOrEmpty(word))
                GoodWordDict.AddWordEntry(word);
        }
    }
}
