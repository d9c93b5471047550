/*
 * Tests for the file search. LocalSearchTests build a fresh folder tree with SearchTree, set
 * options on a FileSearchModel and run FileSearchManager, then compare the sorted names of the
 * results. FileSearchControlTests put the FileSearch control in a headless window, set its inputs
 * through the visual tree, and start the search with a key press or BeginSearch. They then pump
 * the UI thread until the model reports the search has finished. SearchTree deletes its root on
 * Dispose, so every test holds it in a using declaration.
 */
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using File.Model;
using File.Search;

namespace Search.Tests;

/// <summary>A folder tree made for one test under the temp folder, removed afterwards.</summary>
public sealed class SearchTree : IDisposable
{
    /// <summary>
    /// Each SearchTree makes a new, uniquely named folder under the temp folder when it is
    /// constructed, so one test's files are not seen by another.
    /// </summary>
    public string Root { get; } = Directory.CreateTempSubdirectory("search-").FullName;

    /// <summary>
    /// Writes a file of size zero bytes at relativePath under Root, creating any folders on the
    /// way, and returns its full path. The size exists for the size filters: 2048 bytes is 2 KB.
    /// </summary>
    public string Add(string relativePath, int size = 10)
    {
        var path = Path.Combine(Root, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        System.IO.File.WriteAllBytes(path, new byte[size]);
        return path;
    }

    /// <summary>
    /// The recursive delete also removes the subfolders and links the tests create under Root.
    /// </summary>
    public void Dispose() => Directory.Delete(Root, true);
}

public class LocalSearchTests
{
    /// <summary>
    /// Reduces each result to its file name and sorts the names, so the asserts don't depend on the
    /// order in which the walk finds entries.
    /// </summary>
    private static async Task<string[]> Search(FileSearchModel model)
    {
        var found = await new FileSearchManager(model).SearchAsync();
        return found.Select(i => Path.GetFileName(i.FullPath)).Order().ToArray();
    }

    /// <summary>
    /// Plain "report" finds every name containing it in any case, including the folder "reports",
    /// while summary.txt never matches. Match case keeps only the capitalised name, whole word
    /// keeps only "Report 2024.txt", and the anchored regex keeps only the .md file.
    /// </summary>
    [AvaloniaTheory]
    [InlineData("report", false, false, false, "Report 2024.txt|annual report.pdf|report-old.md|reports")]
    [InlineData("Report", false, true, false, "Report 2024.txt")]
    [InlineData("report", false, false, true, "Report 2024.txt")]
    [InlineData(@"^report.*\.md$", true, false, false, "report-old.md")]
    public async Task Name_plain_regex_match_case_and_whole_word(string text, bool regex, bool matchCase, bool wholeWord, string expected)
    {
        using var tree = new SearchTree();
        tree.Add("Report 2024.txt");
        tree.Add("report-old.md");
        tree.Add("annual report.pdf");
        tree.Add("summary.txt");
        Directory.CreateDirectory(Path.Combine(tree.Root, "reports"));
        var model = new FileSearchModel { SearchPath = tree.Root, SearchTextInPath = text, UseRegex = regex, MatchCase = matchCase, MatchWholeWord = wholeWord };

        // Expected names are split and sorted the same way as the results before comparing.
        Assert.Equal(expected.Split('|').Order(), await Search(model));
    }

    /// <summary>
    /// Extensions form a semicolon list, with or without a dot. A leading "!" excludes an
    /// extension, and the third case shows that a full-width "！" and upper case still exclude both
    /// .log and .md.
    /// </summary>
    [AvaloniaTheory]
    [InlineData("txt;.md", "a.md|a.txt")]
    [InlineData("!log", "a.md|a.txt")]
    [InlineData("！LOG;!md", "a.txt")]
    public async Task Extensions_included_and_excluded(string extensions, string expected)
    {
        using var tree = new SearchTree();
        tree.Add("a.txt");
        tree.Add("a.md");
        tree.Add("a.log");
        var model = new FileSearchModel { SearchPath = tree.Root, SearchTextInPath = "a", FileExtensions = extensions };

        Assert.Equal(expected.Split('|'), await Search(model));
    }

    [AvaloniaFact]
    public async Task Size_range_is_read_with_its_units()
    {
        using var tree = new SearchTree();
        tree.Add("small.bin", 100);
        tree.Add("middle.bin", 2048);
        tree.Add("large.bin", 5000);
        // The minimum is 1 KB, which is 1024 bytes, and the maximum is 3000 bytes. So 100 bytes is
        // too small, 5000 is too large, and only middle.bin at 2048 passes.
        var model = new FileSearchModel
        {
            SearchPath = tree.Root, SearchTextInPath = ".bin",
            MinFileSize = 1, MinFileSizeUnit = FileSizeUnit.KB,
            MaxFileSize = 3000, MaxFileSizeUnit = FileSizeUnit.Byte,
        };

        Assert.Equal(["middle.bin"], await Search(model));

        // Raising the maximum to 1 MB lets large.bin (5000 bytes) in, while small.bin stays under
        // the 1024-byte minimum.
        model.MaxFileSize = 1;
        model.MaxFileSizeUnit = FileSizeUnit.MB;
        Assert.Equal(["large.bin", "middle.bin"], await Search(model));
    }

    [AvaloniaFact]
    public async Task Modified_date_quick_range_and_to_date()
    {
        using var tree = new SearchTree();
        tree.Add("new.txt");
        // old.txt is dated ten days back, and new.txt keeps today's write time.
        System.IO.File.SetLastWriteTime(tree.Add("old.txt"), DateTime.Now.AddDays(-10));
        var model = new FileSearchModel { SearchPath = tree.Root, SearchTextInPath = ".txt" };

        // The "1w" quick range sets DateFrom to within a week, which excludes the ten-day-old
        // file.
        model.SetDateRange("1w");
        Assert.Equal(["new.txt"], await Search(model));

        // With no lower bound and an upper bound of yesterday, only the back-dated file remains.
        model.DateFrom = null;
        model.DateTo = DateTime.Today.AddDays(-1);
        Assert.Equal(["old.txt"], await Search(model));
    }

    [AvaloniaFact]
    public async Task Hidden_files_only_when_asked()
    {
        using var tree = new SearchTree();
        tree.Add("notes.txt");
        // The dot-named file counts as hidden here and is left out until IncludeHiddenFiles is
        // set.
        tree.Add(".notes.txt");
        var model = new FileSearchModel { SearchPath = tree.Root, SearchTextInPath = "notes" };

        Assert.Equal(["notes.txt"], await Search(model));

        model.IncludeHiddenFiles = true;
        Assert.Equal([".notes.txt", "notes.txt"], await Search(model));
    }

    [AvaloniaFact]
    public async Task Subfolders_off_searches_the_top_folder_only()
    {
        using var tree = new SearchTree();
        tree.Add("top.txt");
        tree.Add(Path.Combine("sub", "deep.txt"));
        // A link back up is listed but not walked into, so each file is found once.
        Directory.CreateSymbolicLink(Path.Combine(tree.Root, "sub", "up"), "..");
        var model = new FileSearchModel { SearchPath = tree.Root, SearchTextInPath = ".txt", IncludeFolders = false };

        // WaitAsync bounds the run, so a walk that cycles through the link fails after 30 seconds
        // instead of hanging.
        Assert.Equal(["deep.txt", "top.txt"], await Search(model).WaitAsync(TimeSpan.FromSeconds(30)));

        // With subfolders off, sub/deep.txt is no longer reached.
        model.SearchInSubfolders = false;
        Assert.Equal(["top.txt"], await Search(model));
    }

    [AvaloniaFact]
    public async Task Stop_ends_the_walk_at_the_next_entry_though_nothing_more_matches()
    {
        using var tree = new SearchTree();
        tree.Add("match.txt");
        for (var i = 0; i < 500; i++)
        {
            tree.Add(Path.Combine("more", $"other{i}.txt"));
        }
        using var stop = new CancellationTokenSource();
        // Uses FileSearchTaskLocal directly so its SearchedFilesCount can be read. The match
        // handler cancels on the first match, and none of the 500 files under "more" match after
        // that.
        var task = new FileSearchTaskLocal(new FileSearchModel { SearchPath = tree.Root, SearchTextInPath = "match" });
        task.MatchFileEvent += (s, e) => stop.Cancel();

        Assert.Single(await task.SearchAsync(stop.Token));
        // Fewer than ten entries counted in total means the walk stopped soon after the cancel,
        // not after visiting all 500 other files.
        Assert.True(task.SearchedFilesCount < 10, $"{task.SearchedFilesCount} entries looked at after the stop");
    }

    [AvaloniaFact]
    public async Task Everything_asked_but_not_available_runs_the_local_search()
    {
        using var tree = new SearchTree();
        tree.Add("found.txt");
        // Asks for the Everything backend. Where it isn't available, the manager still returns the
        // local walk's result.
        var model = new FileSearchModel { SearchPath = tree.Root, SearchTextInPath = "found", SearchType = SearchType.Everything };

        Assert.Equal(["found.txt"], await Search(model));
    }
}

public class FileSearchControlTests
{
    /// <summary>
    /// Polls up to 500 times, 10 ms apart (about 5 seconds), running the UI thread's jobs each time
    /// so work posted to it takes effect. It returns silently on timeout, leaving the caller's
    /// asserts to fail.
    /// </summary>
    private static async Task Until(Func<bool> done)
    {
        for (var i = 0; i < 500 && !done(); i++)
        {
            await Task.Delay(10);
            Dispatcher.UIThread.RunJobs();
        }
    }

    [AvaloniaFact]
    public async Task Enter_searches_with_the_options_set_in_the_control_and_lists_the_results()
    {
        using var tree = new SearchTree();
        tree.Add("keep.txt", 2048);
        tree.Add("small.txt", 10);
        tree.Add("keep.log", 2048);
        var control = new FileSearch();
        var window = new Window { Content = control, Width = 1200, Height = 800 };
        window.Show();
        control.Model.SearchPath = tree.Root;

        var boxes = control.GetVisualDescendants().OfType<TextBox>().ToList();
        // The search box is found by its Name, and the extensions box by its resource watermark.
        boxes.Single(b => b.Name == "txtSearchInPath").Text = "keep";
        boxes.Single(b => b.Watermark == File.Search.Properties.Resource.FileSearch_ExtensionsWatermark).Text = "!log";
        // The first NumericUpDown and ComboBox are taken to be the minimum size and its unit,
        // which the assert below confirms against the model. The index cast relies on the combo's
        // items following the FileSizeUnit order.
        control.GetVisualDescendants().OfType<NumericUpDown>().First().Value = 1;
        control.GetVisualDescendants().OfType<ComboBox>().First().SelectedIndex = (int)FileSizeUnit.KB;
        Assert.Equal(("!log", 1L, FileSizeUnit.KB), (control.Model.FileExtensions, control.Model.MinFileSize, control.Model.MinFileSizeUnit));
        var pastYear = control.GetVisualDescendants().OfType<Button>().Single(b => Equals(b.Content, File.Search.Properties.Resource.FileSearch_PastYear));
        // Runs the Past year button's command with its own parameter. The date picker must then
        // show the same DateFrom, more than 300 days back.
        pastYear.Command!.Execute(pastYear.CommandParameter);
        Assert.Equal(control.Model.DateFrom, control.GetVisualDescendants().OfType<Ursa.Controls.DateTimePicker>().First().SelectedDate);
        Assert.True(control.Model.DateFrom < DateTime.Now.AddDays(-300));

        // Enter is only handled with the search box focused; the loop then waits for IsSearching
        // to drop.
        boxes.Single(b => b.Name == "txtSearchInPath").Focus();
        window.KeyPressQwerty(PhysicalKey.Enter, RawInputModifiers.None);
        await Until(() => !control.Model.IsSearching);

        // Only keep.txt remains: small.txt is under 1 KB, and keep.log is excluded by "!log".
        var results = control.Model.FileItemsViewerModel!.FileListViewModel.FolderRootItem.Children;
        Assert.Equal(["keep.txt"], results.Select(r => Path.GetFileName(r.FullPath)));
        Assert.Equal(1, control.Model.TotalResults);
        // The count label is the resource format filled with 1.
        Assert.Contains(control.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == string.Format(File.Search.Properties.Resource.FileSearch_ResultsFound, 1));
        // The results' list has the folder column beside the name.
        var columns = control.GetVisualDescendants().OfType<DataGrid>().Single().Columns;
        Assert.Equal(File.Explorer.Properties.Resource.Header_ParentFullFileName, columns[1].Header);
        window.Close();
    }

    [AvaloniaFact]
    public async Task Search_pressed_again_stops_the_running_search()
    {
        using var tree = new SearchTree();
        for (var i = 0; i < 200; i++)
        {
            tree.Add($"match{i}.txt");
        }
        var control = new FileSearch();
        var window = new Window { Content = control };
        window.Show();
        control.Model.SearchPath = tree.Root;
        control.Model.SearchTextInPath = "match";

        // The first BeginSearch is not awaited, so the search is still running while the button
        // reads Stop. The second call stops it, and the loop waits for the first task to complete.
        var search = control.BeginSearch();
        Assert.True(control.Model.IsSearching);
        Assert.Equal(File.Search.Properties.Resource.FileSearch_Stop, control.Model.SearchButtonText);
        await control.BeginSearch();
        await Until(() => search.IsCompleted);

        Assert.False(control.Model.IsSearching);
        Assert.Equal(File.Search.Properties.Resource.FileSearch_Search, control.Model.SearchButtonText);
        // Fewer than all 200 matches shows the stop cut the walk short.
        Assert.True(control.Model.TotalResults < 200);
        window.Close();
    }
}
