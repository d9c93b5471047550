namespace File.Classify.Models;

/// <summary>
/// 文件操作类型
/// </summary>
public enum FileOperationType
{
    /// <summary>
    /// Values follow declaration order from zero, so Move is the default.
    /// </summary>
    Move,
    Copy,
    Delete,
    Rename
}
