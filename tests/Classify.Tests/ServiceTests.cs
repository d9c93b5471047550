/*
 * Runs ClassificationService and ConfigurationService against real files in a temp folder that the
 * constructor creates and Dispose deletes recursively. One test classifies five files by extension
 * and executes the resulting move, copy and rename tasks, checking counts, events and where each
 * file lands. The other round-trips the configuration through update, reload, export, reset and
 * import.
 */
using File.Classify.Models;
using File.Classify.Services;

namespace Classify.Tests;

public class ServiceTests : IDisposable
{
    /// <summary>
    /// A GUID in the folder name keeps test instances apart, since xUnit builds a new instance for
    /// each test.
    /// </summary>
    private readonly string _root = Path.Combine(Path.GetTempPath(), "classify-" + Guid.NewGuid().ToString("N"));

    public ServiceTests() => Directory.CreateDirectory(Path.Combine(_root, "in"));

    public void Dispose() => Directory.Delete(_root, true);

    private string Make(string name)
    {
        var path = Path.Combine(_root, "in", name);
        System.IO.File.WriteAllText(path, name);
        return path;
    }

    private static ClassificationRule Rule(string extension, FileOperationType operation, string target, bool createFolder = true) => new()
    {
        Name = extension, Operation = operation, TargetPath = target, CreateFolder = createFolder,
        Conditions = { new MatchCondition { Type = ConditionType.FileExtension, Pattern = MatchPattern.Exact, Value = extension } }
    };

    [Fact]
    public async Task MovesCopiesAndRenamesIntoCreatedFolders()
    {
        // The log rule points at a folder that does not exist and has CreateFolder off, so its
        // move is the one expected failure. e.bin matches no rule and gets no task, which turns 5
        // files into 4 tasks.
        var rules = new[]
        {
            Rule("jpg", FileOperationType.Move, Path.Combine(_root, "out", "{FileCategory}")),
            Rule("txt", FileOperationType.Copy, Path.Combine(_root, "copies")),
            Rule("md", FileOperationType.Rename, Path.Combine(_root, "renamed", "{Year}_{FileFullName}")),
            Rule("log", FileOperationType.Move, Path.Combine(_root, "missing"), createFolder: false)
        };
        var files = new[] { Make("a.jpg"), Make("b.txt"), Make("c.md"), Make("d.log"), Make("e.bin") };
        var service = new ClassificationService();
        var completed = new List<ClassificationTask>();
        service.TaskCompleted += (_, task) => completed.Add(task);

        var tasks = service.ClassifyFiles(files, rules);
        var result = await service.ExecuteTasksAsync(tasks);

        Assert.Equal(4, tasks.Count);
        // 3 successes (jpg, txt, md) and 1 failure (log). TaskCompleted fires for the failed task
        // too, giving 4 events.
        Assert.Equal((3, 1), (result.SuccessCount, result.FailureCount));
        Assert.Equal(4, completed.Count);
        // For a.jpg, {FileCategory} is expected to expand to Images.
        Assert.True(System.IO.File.Exists(Path.Combine(_root, "out", "Images", "a.jpg")));
        Assert.False(System.IO.File.Exists(files[0]));
        Assert.True(System.IO.File.Exists(Path.Combine(_root, "copies", "b.txt")));
        Assert.True(System.IO.File.Exists(files[1]));
        // In the rename template, {Year} is followed by the file's full name, so c.md becomes the
        // year, an underscore and "c.md".
        Assert.True(System.IO.File.Exists(Path.Combine(_root, "renamed", $"{DateTime.Now.Year}_c.md")));
        var failed = Assert.Single(tasks, t => t.Status == ClassificationTaskStatus.Failed);
        Assert.Equal("log", failed.Rule.Name);
        Assert.NotEmpty(failed.ErrorMessage);
        // The failed move leaves its source file where it was, and the task carries a non-empty
        // error message.
        Assert.True(System.IO.File.Exists(files[3]));
    }

    [Fact]
    public async Task ConfigurationIsSavedLoadedImportedAndExported()
    {
        var configPath = Path.Combine(_root, "config", "config.json");
        var service = new ConfigurationService(configPath);
        // A config path that does not exist yet yields defaults, with automatic classification on.
        Assert.True(service.CurrentConfig.AutoClassificationEnabled);

        await service.UpdateConfigurationAsync(c => { c.ProcessDelay = 250; c.Theme = "Dark"; });
        // Each check reads through a new ConfigurationService on the same path, so it proves what
        // was written to disk, not what is held in memory.
        Assert.Equal("Dark", new ConfigurationService(configPath).CurrentConfig.Theme);

        var exportPath = Path.Combine(_root, "export.json");
        await service.ExportConfigurationAsync(exportPath);
        await service.ResetToDefaultAsync();
        // Reset writes the defaults back, so Theme reads "Auto" again while the export file still
        // holds "Dark" and 250.
        Assert.Equal("Auto", new ConfigurationService(configPath).CurrentConfig.Theme);

        Assert.True(await service.ImportConfigurationAsync(exportPath));
        Assert.Equal(250, new ConfigurationService(configPath).CurrentConfig.ProcessDelay);
        System.IO.File.WriteAllText(exportPath, "not json");
        // Importing text that is not JSON returns false and leaves the current ProcessDelay at
        // 250.
        Assert.False(await service.ImportConfigurationAsync(exportPath));
        Assert.Equal(250, service.CurrentConfig.ProcessDelay);
    }
}
