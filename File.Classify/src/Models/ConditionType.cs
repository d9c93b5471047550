namespace File.Classify.Models;

/// <summary>
/// 条件类型
/// </summary>
public enum ConditionType
{
    /// <summary>
    /// 文件名
    /// </summary>
    FileName,

    /// <summary>
    /// 文件扩展名
    /// </summary>
    FileExtension,

    /// <summary>
    /// 文件大小
    /// </summary>
    FileSize,

    /// <summary>
    /// 创建时间
    /// </summary>
    CreationTime,

    /// <summary>
    /// 修改时间
    /// </summary>
    ModificationTime,

    /// <summary>
    /// 文件属性
    /// </summary>
    FileAttributes,

    /// <summary>
    /// 内容类型
    /// </summary>
    ContentType,

    /// <summary>
    /// 来源路径
    /// </summary>
    SourcePath
}
