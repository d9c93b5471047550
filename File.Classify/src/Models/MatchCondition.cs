/*
 * Plain data for one test on a file; a rule keeps a list of these in Conditions.
 */
namespace File.Classify.Models;

/// <summary>
/// 匹配条件：文件的某项数据（Type）按模式（Pattern）与值（Value）比较
/// </summary>
public class MatchCondition
{
    public ConditionType Type { get; set; }

    public MatchPattern Pattern { get; set; }

    public string Value { get; set; } = string.Empty;

    public bool CaseSensitive { get; set; }

    /// <summary>
    /// 取反
    /// </summary>
    public bool Negate { get; set; }
}
