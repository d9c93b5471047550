/*
 * Checks the classification engine against one fixed PDF file. Rule builds a one-condition rule
 * and Matches runs IsRuleMatched on Report, so each theory row varies only the condition. One test
 * toggles case sensitivity and negation on a single condition, and the last makes ClassifyFile
 * choose among several rules.
 */
using File.Classify.Models;
using File.Classify.Services;
using FileInfo = File.Classify.Models.FileInfo;

namespace Classify.Tests;

public class EngineTests
{
    /// <summary>
    /// The values are picked for the rows below: 2048 bytes is exactly 2 KB, so "2K" Equal and
    /// "1KB" GreaterThan match while "3KB~1MB" Between does not; the read-only flag and the folder
    /// ending in Downloads serve the attribute and source-path rows.
    /// </summary>
    private static readonly FileInfo Report = new()
    {
        Name = "Report.PDF", NameWithoutExtension = "Report", Extension = ".PDF", Size = 2048,
        CreationTime = new DateTime(2024, 3, 15, 14, 30, 0), LastWriteTime = new DateTime(2024, 6, 1),
        Attributes = FileAttributes.ReadOnly, ContentType = "application/pdf", DirectoryPath = "/home/u/Downloads"
    };

    private static ClassificationRule Rule(string name, int priority, params MatchCondition[] conditions) =>
        new() { Name = name, Priority = priority, Conditions = conditions.ToList() };

    private static bool Matches(MatchCondition condition) =>
        new ClassificationEngine().IsRuleMatched(Report, Rule("r", 1, condition));

    /// <summary>
    /// The stored extension ".PDF" is expected to match "pdf" without its dot or case. A semicolon
    /// list is tried item by item, with ? standing for one character, so "pd?" matches. A malformed
    /// regex "([", an unparsable size "two KB" and unparsable dates "spring~summer" give false
    /// rather than an exception.
    /// </summary>
    [Theory]
    [InlineData(ConditionType.FileName, MatchPattern.StartsWith, "report", true)]
    [InlineData(ConditionType.FileExtension, MatchPattern.Exact, "pdf", true)]
    [InlineData(ConditionType.FileExtension, MatchPattern.Wildcard, "jpg;png;pd?", true)]
    [InlineData(ConditionType.FileExtension, MatchPattern.Wildcard, "jpg;jpeg;png", false)]
    [InlineData(ConditionType.FileSize, MatchPattern.GreaterThan, "1KB", true)]
    [InlineData(ConditionType.FileSize, MatchPattern.Between, "3KB~1MB", false)]
    [InlineData(ConditionType.CreationTime, MatchPattern.Between, "2024-01-01~2024-12-31", true)]
    [InlineData(ConditionType.ModificationTime, MatchPattern.LessThan, "2024-05-01", false)]
    [InlineData(ConditionType.FileAttributes, MatchPattern.Contains, "readonly", true)]
    [InlineData(ConditionType.ContentType, MatchPattern.Regex, "^application/(pdf|zip)$", true)]
    [InlineData(ConditionType.SourcePath, MatchPattern.EndsWith, "Downloads", true)]
    [InlineData(ConditionType.FileName, MatchPattern.Regex, "([", false)]
    [InlineData(ConditionType.FileSize, MatchPattern.Equal, "2K", true)]
    [InlineData(ConditionType.FileSize, MatchPattern.Equal, "two KB", false)]
    [InlineData(ConditionType.ModificationTime, MatchPattern.Between, "spring~summer", false)]
    public void EachConditionTypeMatches(ConditionType type, MatchPattern pattern, string value, bool expected)
    {
        Assert.Equal(expected, Matches(new MatchCondition { Type = type, Pattern = pattern, Value = value }));
    }

    [Fact]
    public void CaseSensitiveAndNegate()
    {
        var condition = new MatchCondition { Type = ConditionType.FileName, Pattern = MatchPattern.Contains, Value = "report" };
        Assert.True(Matches(condition));
        // With case sensitivity on, "report" no longer matches "Report". Negate then turns that
        // false into true.
        condition.CaseSensitive = true;
        Assert.False(Matches(condition));
        condition.Negate = true;
        Assert.True(Matches(condition));
    }

    [Fact]
    public void LowestPriorityEnabledRuleWinsAndEmptyRulesNeverMatch()
    {
        var pdf = new MatchCondition { Type = ConditionType.FileExtension, Pattern = MatchPattern.Exact, Value = "pdf" };
        var rules = new List<ClassificationRule>
        {
            Rule("late", 5, pdf),
            Rule("disabled", 0, pdf),
            Rule("empty", 1),
            Rule("early", 2, pdf)
        };
        // Expected winner is "early". "disabled" has priority 0 but is switched off, and "empty"
        // at 1 has no conditions, so it never matches. Between "early" at 2 and "late" at 5, the
        // lowest priority wins.
        rules[1].IsEnabled = false;

        Assert.Equal("early", new ClassificationEngine().ClassifyFile(Report, rules)?.Name);
    }
}
