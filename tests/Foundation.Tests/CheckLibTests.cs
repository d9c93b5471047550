/*
 * Checks CheckLib's sentence splitting, its wrapping of failed API calls and its saved user
 * settings and input history.
 */
using CheckLib;

namespace Foundation.Tests;

public class CheckLibTests
{
    [Fact]
    public void SplitCheckTextCutsAfterSentenceEndingsThenCommas()
    {
        // With a limit of 6, a chunk ends after a 。 if one fits, otherwise after a comma,
        // otherwise at 6 characters. Empty text yields no chunks.
        Assert.Equal(["abc。", "defgh。", "ij"], Sentence.SplitCheckText("abc。defgh。ij", 6));
        Assert.Equal(["abcd,", "efghij"], Sentence.SplitCheckText("abcd,efghij", 6));
        Assert.Equal(["abcdef", "gh"], Sentence.SplitCheckText("abcdefgh", 6));
        Assert.Empty(Sentence.SplitCheckText("", 6));
    }

    [Fact]
    public void TextAroundTheCaretIsCutAtSentenceEndings()
    {
        // Around the caret, text is cut at the nearest 。 that falls within the limit, or at the
        // limit when there is none.
        Assert.Equal("xy", Sentence.GetTextPrev("abcdefg。xy", 4));
        Assert.Equal("abc。", Sentence.GetTextLast("abc。defg", 6));
        Assert.Equal("abcdef", Sentence.GetTextLast("abcdefgh", 6));
    }

    [Fact]
    public void EachFailedCallKeepsItsOwnMessage()
    {
        // Each failed call gets its own error, carrying its exception's message and the Exception
        // error code.
        var first = CheckApiCall.Call<string>(_ => throw new Exception("first"));
        var second = CheckApiCall.Call<string>(_ => throw new Exception("second"));
        Assert.Equal("first", first.Error.Message);
        Assert.Equal("second", second.Error.Message);
        Assert.Equal(CheckErrorMessage.Exception.ErrorCode, first.Error.ErrorCode);
    }

    [Fact]
    public void ClientConfigManagerSavesAndLoadsSettings()
    {
        // A random setting name keeps this test away from settings saved by other runs.
        var manager = new ClientConfigManager { UserSettingName = "Test" + Guid.NewGuid().ToString("N") };
        manager.SaveUserSetting("window", new Dictionary<string, int> { ["Width"] = 800 });

        Assert.Equal(800, manager.LoadUserSetting<Dictionary<string, int>>("window")!["Width"]);
        Assert.True(System.IO.File.Exists(manager.GetuserSettingPath("window")));
        // A name that was never saved loads as null.
        Assert.Null(manager.LoadUserSetting<Dictionary<string, int>>("missing"));

        var key = "Test" + Guid.NewGuid().ToString("N");
        manager.AddInputHistory(key, "a");
        manager.AddInputHistory(key, "b");
        manager.AddInputHistory(key, "a");
        // Adding "a" a second time does not duplicate it: the history holds a and b once each.
        Assert.Equal(["a", "b"], manager.GetInputHistories(key)!.Select(h => h.Value));
    }
}
