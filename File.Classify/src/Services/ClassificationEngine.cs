/*
 * Picks the first enabled rule whose conditions all hold for a file, and turns a rule's target
 * template into an absolute path. ClassifyFile orders the enabled rules and asks IsRuleMatched
 * about each one. For every condition, GetActualValue reads one file property as a string and
 * passes it to the comparer that the condition's pattern selects. The size and time comparers
 * parse that string back into numbers or dates, and if either side does not parse, the comparison
 * is false before any negation is applied. ResolveTargetPath runs the template through the
 * engine's single VariableSystem, then places a relative result under the file's own folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using File.Classify.Models;
using FileInfo = File.Classify.Models.FileInfo;

namespace File.Classify.Services;

/// <summary>
/// 分类规则引擎，负责根据规则对文件进行分类判定
/// </summary>
public class ClassificationEngine
{
    /// <summary>
    /// Created once per engine in the constructor; ResolveTargetPath and GetVariableSystem share
    /// this same instance.
    /// </summary>
    private readonly VariableSystem _variableSystem;

    public ClassificationEngine()
    {
        _variableSystem = new VariableSystem();
    }

    /// <summary>
    /// 根据规则对文件进行分类
    /// </summary>
    /// <param name="fileInfo">文件信息</param>
    /// <param name="rules">规则列表</param>
    /// <returns>匹配的规则，如果没有匹配则返回null</returns>
    public ClassificationRule? ClassifyFile(FileInfo fileInfo, IEnumerable<ClassificationRule> rules)
    {
        // Lower Priority values are tried first and Name breaks ties. The query is lazy and the
        // loop returns on the first hit, so rules after a match are never evaluated.
        var sortedRules = rules.Where(r => r.IsEnabled)
                             .OrderBy(r => r.Priority)
                             .ThenBy(r => r.Name);

        foreach (var rule in sortedRules)
        {
            if (IsRuleMatched(fileInfo, rule))
            {
                return rule;
            }
        }

        // Null means no enabled rule matched, which includes an empty rule list.
        return null;
    }

    /// <summary>
    /// 检查文件是否匹配指定规则
    /// </summary>
    /// <param name="fileInfo">文件信息</param>
    /// <param name="rule">分类规则</param>
    /// <returns>是否匹配</returns>
    public bool IsRuleMatched(FileInfo fileInfo, ClassificationRule rule)
    {
        // A rule with no conditions never matches rather than matching everything. The IsEnabled
        // check here makes a disabled rule fail even when this public method is called directly.
        // All then ANDs the conditions and stops at the first one that fails.
        if (!rule.IsEnabled || rule.Conditions == null || !rule.Conditions.Any())
        {
            return false;
        }

        // 所有条件都必须匹配（AND逻辑）
        return rule.Conditions.All(condition => IsConditionMatched(fileInfo, condition));
    }

    /// <summary>
    /// 检查文件是否匹配指定条件
    /// </summary>
    /// <param name="fileInfo">文件信息</param>
    /// <param name="condition">匹配条件</param>
    /// <returns>是否匹配</returns>
    private bool IsConditionMatched(FileInfo fileInfo, MatchCondition condition)
    {
        // Every property arrives as a string, including size and dates; the typed comparers below
        // parse it back.
        var actualValue = GetActualValue(fileInfo, condition.Type);
        var expectedValue = condition.Value;

        // An unknown pattern yields false, which Negate then turns into true.
        bool result = condition.Pattern switch
        {
            MatchPattern.Exact => IsExactMatch(actualValue, expectedValue, condition.CaseSensitive),
            MatchPattern.Contains => IsContainsMatch(actualValue, expectedValue, condition.CaseSensitive),
            MatchPattern.StartsWith => IsStartsWithMatch(actualValue, expectedValue, condition.CaseSensitive),
            MatchPattern.EndsWith => IsEndsWithMatch(actualValue, expectedValue, condition.CaseSensitive),
            MatchPattern.Wildcard => IsWildcardMatch(actualValue, expectedValue, condition.CaseSensitive),
            MatchPattern.Regex => IsRegexMatch(actualValue, expectedValue, condition.CaseSensitive),
            MatchPattern.GreaterThan => IsGreaterThanMatch(actualValue, expectedValue, condition.Type),
            MatchPattern.LessThan => IsLessThanMatch(actualValue, expectedValue, condition.Type),
            MatchPattern.Equal => IsEqualMatch(actualValue, expectedValue, condition.Type),
            MatchPattern.Between => IsBetweenMatch(actualValue, expectedValue, condition.Type),
            _ => false
        };

        // Negate is applied after the comparer, so a size or date comparison that failed only
        // because a value did not parse becomes true when negated.
        return condition.Negate ? !result : result;
    }

    /// <summary>
    /// 获取文件的实际值
    /// </summary>
    private string GetActualValue(FileInfo fileInfo, ConditionType type)
    {
        // Extension loses its leading dot, so conditions are written as "pdf" rather than ".pdf".
        // Times are rendered to whole seconds, so later date comparisons never see fractions of a
        // second. An unlisted type compares against an empty string.
        return type switch
        {
            ConditionType.FileName => fileInfo.Name,
            ConditionType.FileExtension => fileInfo.Extension.TrimStart('.'),
            ConditionType.FileSize => fileInfo.Size.ToString(),
            ConditionType.CreationTime => fileInfo.CreationTime.ToString("yyyy-MM-dd HH:mm:ss"),
            ConditionType.ModificationTime => fileInfo.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss"),
            ConditionType.FileAttributes => fileInfo.Attributes.ToString(),
            ConditionType.ContentType => fileInfo.ContentType,
            ConditionType.SourcePath => fileInfo.DirectoryPath,
            _ => string.Empty
        };
    }

    private bool IsExactMatch(string actual, string expected, bool caseSensitive)
    {
        // Unlike the ordinal Contains, StartsWith and EndsWith checks, this overload compares with
        // the current culture, ignoring case when caseSensitive is false.
        return string.Compare(actual, expected, !caseSensitive) == 0;
    }

    private bool IsContainsMatch(string actual, string expected, bool caseSensitive)
    {
        // Ordinal comparison; an empty expected value matches any actual value.
        return actual.Contains(expected, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
    }

    private bool IsStartsWithMatch(string actual, string expected, bool caseSensitive)
    {
        return actual.StartsWith(expected, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
    }

    private bool IsEndsWithMatch(string actual, string expected, bool caseSensitive)
    {
        return actual.EndsWith(expected, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Each ';' piece recurses into the single-pattern path, so an empty piece left by "jpg;"
    /// becomes "^$" and matches only an empty value.
    /// </summary>
    private bool IsWildcardMatch(string actual, string pattern, bool caseSensitive)
    {
        // A ';' list such as "jpg;jpeg;png" matches when any of its patterns does.
        if (pattern.Contains(';'))
            return pattern.Split(';').Any(p => IsWildcardMatch(actual, p, caseSensitive));

        try
        {
            // Escape turns '*' and '?' into \* and \?, which are then swapped for .* and . and
            // anchored at both ends. So "*.txt" becomes ^.*\.txt$ and must match the whole value,
            // not just part of it.
            string regexPattern = "^" + Regex.Escape(pattern)
                .Replace("\\*", ".*")
                .Replace("\\?", ".") + "$";
            var options = caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase;
            return Regex.IsMatch(actual, regexPattern, options);
        }
        catch
        {
            // A pattern that fails to build or match is treated as no match.
            return false;
        }
    }

    private bool IsRegexMatch(string actual, string pattern, bool caseSensitive)
    {
        try
        {
            var options = caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase;
            // Unlike Wildcard, this pattern is not anchored, so "pdf" matches any value containing
            // it. An invalid pattern returns false instead of throwing.
            return Regex.IsMatch(actual, pattern, options);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Sizes and times compare by value. Any other type falls back to an ordinal, case-ignoring
    /// text comparison, where "10" sorts before "9". A null result from the size or date helper
    /// makes &gt; 0, &lt; 0 and == 0 all false.
    /// </summary>
    private bool IsGreaterThanMatch(string actual, string expected, ConditionType type)
    {
        return type switch
        {
            ConditionType.FileSize => CompareFileSize(actual, expected) > 0,
            ConditionType.CreationTime or ConditionType.ModificationTime => CompareDateTime(actual, expected) > 0,
            _ => string.Compare(actual, expected, StringComparison.OrdinalIgnoreCase) > 0
        };
    }

    private bool IsLessThanMatch(string actual, string expected, ConditionType type)
    {
        return type switch
        {
            ConditionType.FileSize => CompareFileSize(actual, expected) < 0,
            ConditionType.CreationTime or ConditionType.ModificationTime => CompareDateTime(actual, expected) < 0,
            _ => string.Compare(actual, expected, StringComparison.OrdinalIgnoreCase) < 0
        };
    }

    /// <summary>
    /// Equal on a time needs the exact second: "2024-03-01" parses as midnight, so it matches only
    /// a file stamped 00:00:00 on that day.
    /// </summary>
    private bool IsEqualMatch(string actual, string expected, ConditionType type)
    {
        return type switch
        {
            ConditionType.FileSize => CompareFileSize(actual, expected) == 0,
            ConditionType.CreationTime or ConditionType.ModificationTime => CompareDateTime(actual, expected) == 0,
            _ => string.Compare(actual, expected, StringComparison.OrdinalIgnoreCase) == 0
        };
    }

    private bool IsBetweenMatch(string actual, string range, ConditionType type)
    {
        // Either '~' or '|' separates the bounds, as in "1MB~10MB", and both bounds are inclusive.
        var parts = range.Split(new[] { '~', '|' });
        // '-' is tried only when the first split does not give exactly two parts. So "100-200"
        // works, but "2024-01-01-2024-12-31" splits into six parts and fails; date ranges need '~'
        // or '|'.
        if (parts.Length != 2) parts = range.Split('-');
        if (parts.Length != 2) return false;

        var minValue = parts[0].Trim();
        var maxValue = parts[1].Trim();

        return type switch
        {
            ConditionType.FileSize => CompareFileSize(actual, minValue) >= 0 && CompareFileSize(actual, maxValue) <= 0,
            ConditionType.CreationTime or ConditionType.ModificationTime =>
                CompareDateTime(actual, minValue) >= 0 && CompareDateTime(actual, maxValue) <= 0,
            _ => string.Compare(actual, minValue, StringComparison.OrdinalIgnoreCase) >= 0 &&
                 string.Compare(actual, maxValue, StringComparison.OrdinalIgnoreCase) <= 0
        };
    }

    /// <summary>
    /// Null when either side does not parse, so every comparison with it is false.
    /// </summary>
    private int? CompareFileSize(string actual, string expected)
    {
        // The actual size must be a plain byte count, while the expected side may carry a unit.
        if (long.TryParse(actual, out long actualSize) && TryParseFileSize(expected, out long expectedSize))
        {
            return actualSize.CompareTo(expectedSize);
        }
        return null;
    }

    /// <summary>
    /// Accepts a plain integer as bytes, or a number with an optional K, M, G or T and an optional
    /// B, using 1024-based units.
    /// </summary>
    private bool TryParseFileSize(string sizeString, out long bytes)
    {
        bytes = 0;
        if (string.IsNullOrWhiteSpace(sizeString))
            return false;

        // Uppercasing lets "kb" and "Kb" reach the same unit arms as "KB".
        sizeString = sizeString.Trim().ToUpper();

        // 直接解析数字（假设为字节）
        if (long.TryParse(sizeString, out bytes))
            return true;

        // 解析带单位的大小
        var match = Regex.Match(sizeString, @"^(\d+(?:\.\d+)?)\s*([KMGT]?B?)$");
        if (!match.Success)
            return false;

        // The invariant culture keeps '.' as the decimal point whatever the current culture is.
        if (!double.TryParse(match.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
            return false;

        string unit = match.Groups[2].Value;
        long multiplier = unit switch
        {
            "B" or "" => 1,
            "KB" or "K" => 1024L,
            "MB" or "M" => 1024L * 1024L,
            "GB" or "G" => 1024L * 1024L * 1024L,
            "TB" or "T" => 1024L * 1024L * 1024L * 1024L,
            _ => 1
        };

        // The cast truncates: "1.5MB" gives 1.5 × 1048576 = 1572864 bytes, and a bare "1.5" gives
        // 1 byte.
        bytes = (long)(value * multiplier);
        return true;
    }

    private int? CompareDateTime(string actual, string expected)
    {
        // Both sides go through DateTime.TryParse with the current culture, so the expected value
        // must be in a form that culture reads.
        if (DateTime.TryParse(actual, out DateTime actualDate) &&
            DateTime.TryParse(expected, out DateTime expectedDate))
        {
            return actualDate.CompareTo(expectedDate);
        }
        return null;
    }

    /// <summary>
    /// 解析目标路径，替换其中的变量
    /// </summary>
    /// <param name="targetPath">目标路径模板</param>
    /// <param name="fileInfo">文件信息</param>
    /// <returns>解析后的路径</returns>
    public string ResolveTargetPath(string targetPath, FileInfo fileInfo)
    {
        // A blank template gives an empty string, not the file's own folder.
        if (string.IsNullOrWhiteSpace(targetPath))
            return string.Empty;

        string resolvedPath = _variableSystem.ResolvePath(targetPath, fileInfo);

        // 确保路径是绝对路径
        if (!Path.IsPathRooted(resolvedPath))
        {
            // A relative result is placed under the file's current folder: "Sorted" for a file in
            // C:\Downloads becomes C:\Downloads\Sorted.
            resolvedPath = Path.Combine(fileInfo.DirectoryPath, resolvedPath);
        }

        // GetFullPath also collapses segments such as "..".
        return Path.GetFullPath(resolvedPath);
    }

    /// <summary>
    /// 获取所有可用变量
    /// </summary>
    /// <returns>变量系统</returns>
    public VariableSystem GetVariableSystem()
    {
        // Returns the engine's own instance, the one ResolveTargetPath uses, rather than a new
        // one.
        return _variableSystem;
    }
}
