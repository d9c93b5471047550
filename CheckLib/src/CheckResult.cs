/*
 * Holds the data types for one proofreading finding: the wrong text, its position as begin and
 * inclusive end indexes in the checked text, suggested replacements, rule information, error level
 * and action. DeepClone builds a copy that shares no mutable object with the source. ExpandSnippet
 * widens Pos by up to three characters on each side without crossing a line break and stores the
 * wider range and text. GetInsertText splits Wrong around the first suggested word for insert
 * actions.
 */
using System.Collections.Generic;
using System.Linq;

namespace CheckLib;

using System.Text.Json.Serialization;

/// <summary>
/// 通用候选词（缩减版）
/// </summary>
public class SuggestOneWord
{
    /// <summary>
    /// 词
    /// </summary>
    public string? Word { get; set; }

    /// <summary>
    /// 格式
    /// </summary>
    public WORD_FORMAT Format { get; set; } = WORD_FORMAT.TEXT;
}

/// <summary>
/// 通用候选词
/// </summary>
public class SuggestWord
{
    /// <summary>
    /// 词显示
    /// </summary>
    public SuggestOneWord[]? Words { get; set; }

    /// <summary>
    /// 概率
    /// </summary>
    public int? Frequency { get; set; }

    /// <summary>
    /// 显示的提示信息
    /// </summary>
    public string? Message { get; set; }
}

/// <summary>
/// 位置
/// </summary>
public class CheckDataPos
{
    /// <summary>
    /// 开始索引
    /// </summary>
    public int? IndexBegin { get; set; }

    /// <summary>
    /// 结束索引
    /// </summary>
    public int? IndexEnd { get; set; }

    /// <summary>
    /// 拷贝
    /// </summary>
    /// <returns></returns>
    public CheckDataPos Clone()
    {
        // Both fields are nullable ints, so a memberwise copy is already fully independent.
        return (CheckDataPos)this.MemberwiseClone();
    }
}

/// <summary>
/// 规则信息
/// </summary>
public class RuleInfo
{
    public string? ID { get; set; }

    public string? Name { get; set; }

    public string? Description { get; set; }

    public string? ErrorLevel { get; set; }

    public string? Version { get; set; }

    public string? LanguageId { get; set; }
}

/// <summary>
/// 用于后端的检查结果，记录校对结果
/// </summary>
public class CheckResult
{
    /// <summary>
    /// 错误的文本
    /// </summary>
    public string? Wrong { get; set; }

    /// <summary>
    /// 扩展后的错误文本
    /// </summary>
    public string? WrongSnippet { get; set; }

    /// <summary>
    /// 替换词列表
    /// </summary>
    public SuggestWord[]? SuggestList { get; set; }

    /// <summary>
    /// 提示信息
    /// </summary>
    public string? Message { get; set; }

    /// <summary>
    /// 位置
    /// </summary>
    public CheckDataPos? Pos { get; set; }

    /// <summary>
    /// 扩展后的位置
    /// </summary>
    public CheckDataPos? PosSnippet { get; set; }

    /// <summary>
    /// 错误等级
    /// </summary>
    public ErrorLevel ErrorLevel { get; set; }

    /// <summary>
    /// 行动类型
    /// </summary>
    public ActionType ActionType { get; set; } = ActionType.Replace;

    /// <summary>
    /// 规则信息
    /// </summary>
    public RuleInfo? RuleInfo { get; set; }
    
    /// <summary>
    /// 插入位置
    /// </summary>
    public int? IndexInsert { get; set; }

    /// <summary>
    /// 返回所有属性的新实例
    /// </summary>
    /// <returns></returns>
    public CheckResult DeepClone()
    {
        // Strings and enums are copied as they are. Each reference member is then rebuilt below,
        // so the copy shares no mutable object with the original.
        var result = (CheckResult)this.MemberwiseClone();
        if (this.Pos != null)
            result.Pos = this.Pos.Clone();
        if (this.PosSnippet != null)
            result.PosSnippet = this.PosSnippet.Clone();
        // Each suggestion and word is rebuilt field by field, and a null Words stays null, so new
        // properties on SuggestWord or SuggestOneWord must be added here too.
        if (this.SuggestList != null)
            result.SuggestList = this.SuggestList.Select(s => new SuggestWord
            {
                Words = s.Words?.Select(w => new SuggestOneWord
                {
                    Word = w.Word,
                    Format = w.Format,
                }).ToArray(),
                Frequency = s.Frequency,
                Message = s.Message,
            }).ToArray();
        // RuleInfo is copied property by property, so a property added to RuleInfo is lost in
        // clones unless it is listed here.
        if (this.RuleInfo != null)
            result.RuleInfo = new RuleInfo
            {
                ID = this.RuleInfo.ID,
                Name = this.RuleInfo.Name,
                Description = this.RuleInfo.Description,
                ErrorLevel = this.RuleInfo.ErrorLevel,
                Version = this.RuleInfo.Version,
                LanguageId = this.RuleInfo.LanguageId,
            };

        return result;
    }

    /// <summary>
    /// 计算扩展后的结果
    /// </summary>
    /// <param name="checkContent"></param>
    public void ExpandSnippet(string checkContent)
    {
        // Without a position or text, PosSnippet and WrongSnippet keep their previous values.
        if (this.Pos == null || string.IsNullOrEmpty(checkContent))
            return;

        var indexBegin = this.Pos.IndexBegin;
        var indexEnd = this.Pos.IndexEnd;

        // 找前面的行
        {
            var len = 3;
            // Steps left at most three times and stops at index 0 or before a '\n' or '\r'. A null
            // IndexBegin makes the comparison false, so nothing moves.
            for (var count = 0; count < len && indexBegin > 0 && checkContent[indexBegin.Value - 1] != '\n' && checkContent[indexBegin.Value - 1] != '\r'; count++)
            {
                indexBegin = indexBegin - 1;
            }
        }

        // 找后面的行
        {
            var len = 3;
            // Mirrors the left scan, stopping at the last index (Length - 1) or before a line
            // break. For "abc\ndefghijkl" with Pos 6..7 ("fg"), begin moves to 4 (stopped by '\n'
            // at 3) and end moves to 10.
            for (var count = 0; count < len && indexEnd < checkContent.Length - 1 && checkContent[indexEnd.Value + 1] != '\n' && checkContent[indexEnd.Value + 1] != '\r'; count++)
            {
                indexEnd = indexEnd + 1;
            }
        }

        // Set even when the indexes are null, so callers must still check its fields.
        this.PosSnippet = new CheckDataPos
        {
            IndexBegin = indexBegin,
            IndexEnd = indexEnd,
        };

        if (indexBegin >= 0 && indexEnd >= 0)
            this.WrongSnippet = checkContent[indexBegin.Value..(indexEnd.Value + 1)];
    }

    /// <summary>
    /// 返回3个字符串，第二个为要高亮显示的文字
    /// </summary>
    /// <returns></returns>
    public List<string>? GetInsertText()
    {
        // Any action other than Insert returns null.
        if (this.ActionType == ActionType.Insert)
        {
            // Turns the absolute insert point into an offset within Wrong. The result is null if
            // either index is null.
            var index = this.IndexInsert - this.Pos?.IndexBegin;
            var str = this.SuggestList?.FirstOrDefault()?.Words?.FirstOrDefault()?.Word;
            // For example, Wrong "abcd" at IndexBegin 10, IndexInsert 12 and first word "X" give
            // ["ab", "X", "cd"].
            if (!string.IsNullOrEmpty(this.Wrong) && index != null && !string.IsNullOrEmpty(str))
            {
                var list = new List<string>();
                // The offset must lie between 0 and Wrong.Length, or the range slice throws
                // ArgumentOutOfRangeException.
                list.Add(this.Wrong[..index.Value]);
                list.Add(str);
                list.Add(this.Wrong[index.Value..]);
                return list;
            }

            return null;
        }

        return null;
    }
}
