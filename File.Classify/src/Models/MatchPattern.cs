namespace File.Classify.Models;

/// <summary>
/// 匹配模式
/// </summary>
public enum MatchPattern
{
    /// <summary>
    /// 完全匹配
    /// </summary>
    Exact,

    /// <summary>
    /// 包含
    /// </summary>
    Contains,

    /// <summary>
    /// 以...开头
    /// </summary>
    StartsWith,

    /// <summary>
    /// 以...结尾
    /// </summary>
    EndsWith,

    /// <summary>
    /// 通配符匹配
    /// </summary>
    Wildcard,

    /// <summary>
    /// 正则表达式
    /// </summary>
    Regex,

    /// <summary>
    /// 大于（适用于数值比较）
    /// </summary>
    GreaterThan,

    /// <summary>
    /// 小于（适用于数值比较）
    /// </summary>
    LessThan,

    /// <summary>
    /// 等于（适用于数值比较）
    /// </summary>
    Equal,

    /// <summary>
    /// 区间（适用于数值比较）
    /// </summary>
    Between,
}
