using File.Model;

namespace File.Copy
{
    /// <summary>
    /// 表示文件拷贝操作的配置选项
    /// </summary>
    public class FileCopyOption
    {
        /// <summary>
        /// 获取或设置要拷贝的源文件夹列表（支持多个路径）
        /// </summary>
        public List<string> Source { get; set; } = new();

        /// <summary>
        /// 获取或设置目标文件夹路径
        /// </summary>
        public string Target { get; set; } = string.Empty;

        /// <summary>
        /// 重命名配置
        /// </summary>
        public RenameSetting RenameSetting { get; set; } = new();

        /// <summary>
        /// 匹配模式（通配符或正则表达式）
        /// </summary>
        public string Pattern { get; set; } = "";

        /// <summary>
        /// 最大线程数量
        /// </summary>
        public int MaxThreads { get; set; } = 4;

        /// <summary>
        /// 缓冲区大小（字节）
        /// </summary>
        public int BufferSize { get; set; } = 128 * 1024;

        /// <summary>
        /// 是否递归子目录
        /// </summary>
        public bool IsRecursive { get; set; } = true;

        /// <summary>
        /// 是否复制空目录
        /// </summary>
        public bool CopyEmptyDirectories { get; set; } = true;
        /// <summary>
        /// Copies the source creation and last write times onto each copied file; failures are only
        /// logged.
        /// </summary>
        public bool IsSyncFileTime { get; set; } = true;

        /// <summary>
        /// Chooses delete, copy or move for every entry; FileCopyHandler does nothing for any other
        /// value.
        /// </summary>
        public Operation Operation { get; set; }
        /// <summary>
        /// Used when an entry has no conflict choice of its own; null or Customize here makes
        /// conflicting entries wait for the user.
        /// </summary>
        public ConflictOperationType? ConflictOperationForAll { get; set; }
        public bool IsOverwrite { get; set; }

        public bool IsVerify { get; set; }
    }
}
