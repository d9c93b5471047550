/*
 * Exercises copy, move and delete tasks end to end against real temporary folders, on the headless
 * Avalonia UI thread. Each test builds files with NewFolder and Write, then starts a task either
 * through CopyTaskListManager.Instance (usually by way of Run) or as a bare FileCopyTask. It pumps
 * dispatcher jobs with WaitFor until the task reaches the wanted state, then checks the disk and
 * the task's counters. Conflict tests put a same-named file at the target and check which content
 * survives each ConflictOperationType. Pause, stop and window tests drive CopyTaskModel commands
 * and check IsUserStop and the completion flags.
 */
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using File.Copy;
using File.Model;

namespace Copy.Tests;

public class CopyTaskTests
{
    /// <summary>
    /// Each call makes a uniquely named folder under the system temp path, so no two tests share
    /// files.
    /// </summary>
    private static string NewFolder()
    {
        // Guid format "N" gives 32 hex digits with no hyphens, which keeps the folder name short.
        var path = Path.Combine(Path.GetTempPath(), "copytests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        return path;
    }

    /// <summary>
    /// Creates any missing parent folders before writing, and returns the path so callers can keep
    /// it in one line. The optional time feeds the conflict tests, which decide on older and newer
    /// files by last-write time.
    /// </summary>
    private static string Write(string path, string text, DateTime? time = null)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        System.IO.File.WriteAllText(path, text);
        // The time is set after the write, because writing the file would otherwise replace it
        // with the current time.
        if (time != null)
            System.IO.File.SetLastWriteTime(path, time.Value);
        return path;
    }

    /// <summary>Runs the UI thread's jobs until the condition holds or ten seconds pass.</summary>
    private static void WaitFor(Func<bool> condition)
    {
        var end = DateTime.Now.AddSeconds(10);
        while (!condition() && DateTime.Now < end)
        {
            // A headless test has no message loop of its own, so work queued to the UI thread only
            // runs when it is pumped here. The short sleep gives background work time between
            // checks.
            Dispatcher.UIThread.RunJobs();
            Thread.Sleep(20);
        }
        // The condition is checked again after the loop, so a ten-second timeout fails the test
        // here instead of letting it carry on with a task that never reached that state.
        Assert.True(condition());
    }

    /// <summary>
    /// Returns only once the task reports IsStoped, so callers can read the disk straight away.
    /// </summary>
    private static CopyTaskModel Run(FileCopyOption option)
    {
        // Replaces any RenameSetting the caller set. Sequential renaming is what yields names such
        // as "a (1).txt" in the conflict cases.
        option.RenameSetting = new RenameSetting { RenameType = RenameType.Sequential };
        var task = CopyTaskListManager.Instance.AddNewCopyTask(option);
        WaitFor(() => task.CopyTask.IsStoped);
        return task;
    }

    [AvaloniaFact]
    public void CopiesATreeOfFilesAndFoldersByteForByte()
    {
        var root = NewFolder();
        var source = Path.Combine(root, "src");
        Write(Path.Combine(source, "a.txt"), "alpha");
        Write(Path.Combine(source, "sub", "deeper", "b.txt"), "beta");
        // 300,000 bytes read through a 4096-byte buffer take 74 reads (73 full, one partial), so
        // chunked copying is exercised. Casting i to byte cycles through 0 to 255, so any offset
        // slip changes the content.
        System.IO.File.WriteAllBytes(Path.Combine(source, "sub", "c.bin"), Enumerable.Range(0, 300_000).Select(i => (byte)i).ToArray());
        // An empty folder holds no file to copy, so its creation at the target is asserted on its
        // own below.
        Directory.CreateDirectory(Path.Combine(source, "empty"));
        var single = Write(Path.Combine(root, "single.txt"), "one");
        var target = Path.Combine(root, "out");

        // A folder source lands beneath target/src, while the single file source lands directly at
        // target/single.txt.
        var task = Run(new FileCopyOption { Source = [source, single], Target = target, BufferSize = 4096 });

        Assert.True(task.CopyTask.IsEverythingDone);
        // Four files: a.txt, b.txt, c.bin and single.txt. The empty folder is not counted.
        Assert.Equal(4, task.CopyTask.FileCountCopied);
        Assert.Equal(0, task.CopyTask.FileCountWithError);
        // Each source file must reappear under target/src at the same relative path, with
        // identical bytes.
        foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            Assert.Equal(System.IO.File.ReadAllBytes(file), System.IO.File.ReadAllBytes(Path.Combine(target, "src", Path.GetRelativePath(source, file))));
        Assert.True(Directory.Exists(Path.Combine(target, "src", "empty")));
        Assert.Equal("one", System.IO.File.ReadAllText(Path.Combine(target, "single.txt")));
        // A copy leaves the source file where it was.
        Assert.True(System.IO.File.Exists(single));
        Assert.Contains(task, CopyTaskListManager.Instance.CopyTaskModels);
        // The finished task stays in CopyTaskModels but must leave CopyingTaskModels. That may
        // happen later, so it is polled rather than asserted at once.
        WaitFor(() => !CopyTaskListManager.Instance.CopyingTaskModels.Contains(task));
    }

    [AvaloniaFact]
    public void MovesFoldersAndFiles()
    {
        var root = NewFolder();
        var source = Path.Combine(root, "src");
        Write(Path.Combine(source, "sub", "b.txt"), "beta");
        var single = Write(Path.Combine(root, "single.txt"), "one");
        var target = Path.Combine(root, "out");

        var task = Run(new FileCopyOption { Source = [source, single], Target = target, Operation = Operation.Move });

        Assert.True(task.CopyTask.IsEverythingDone);
        // After a move, both items exist at the target, and the asserts below require the source
        // folder and the source file to be gone.
        Assert.Equal("beta", System.IO.File.ReadAllText(Path.Combine(target, "src", "sub", "b.txt")));
        Assert.Equal("one", System.IO.File.ReadAllText(Path.Combine(target, "single.txt")));
        Assert.False(Directory.Exists(source));
        Assert.False(System.IO.File.Exists(single));
    }

    [AvaloniaFact]
    public void DeletesFoldersAndFilesWithoutTouchingTheWorkingFolder()
    {
        var root = NewFolder();
        var source = Path.Combine(root, "src");
        Write(Path.Combine(source, "sub", "b.txt"), "beta");
        var single = Write(Path.Combine(root, "single.txt"), "one");

        // A delete is given no Target at all.
        var task = Run(new FileCopyOption { Source = [source, single], Operation = Operation.Delete });

        Assert.True(task.CopyTask.IsEverythingDone);
        Assert.False(Directory.Exists(source));
        Assert.False(System.IO.File.Exists(single));
        // Every top-level entry has an empty Target, showing that the delete never worked out a
        // destination path.
        Assert.All(task.CopyTask.RootEntry.Children, entry => Assert.Equal("", entry.Target));
    }

    [AvaloniaFact]
    public void EachChoiceForAllConflictsGivesItsFiles()
    {
        // Only the order of the two times matters: old comes before recent.
        var old = new DateTime(2020, 1, 1);
        var recent = new DateTime(2024, 1, 1);
        // (choice, source text and time, target text and time) -> files in the target folder.
        (string Source, string Target, Dictionary<string, string> Files) Case(ConflictOperationType choice, string sourceText, DateTime sourceTime, string targetText, DateTime targetTime)
        {
            // Each case gets its own folder, with a.txt on both sides, so one case cannot affect
            // another.
            var root = NewFolder();
            var source = Write(Path.Combine(root, "a.txt"), sourceText, sourceTime);
            var target = Path.Combine(root, "out");
            Write(Path.Combine(target, "a.txt"), targetText, targetTime);
            // ConflictOperationForAll gives the same choice to every conflict, so the run can
            // finish without any per-file choice.
            var task = Run(new FileCopyOption { Source = [source], Target = target, ConflictOperationForAll = choice });
            // No choice, including skipping, may be counted as an error.
            Assert.Equal(0, task.CopyTask.FileCountWithError);
            // The result maps each file name in the target folder to its content, so a renamed
            // file shows up as a second entry.
            return (source, target, Directory.GetFiles(target).ToDictionary(Path.GetFileName, System.IO.File.ReadAllText));
        }

        // OverwriteTarget replaces the target even when the target is the newer file.
        Assert.Equal(new Dictionary<string, string> { ["a.txt"] = "new" },
            Case(ConflictOperationType.OverwriteTarget, "new", old, "old file", recent).Files);
        // OverwriteOlderTarget replaces only an older target. In the next case the source is the
        // older file, so "kept" survives.
        Assert.Equal(new Dictionary<string, string> { ["a.txt"] = "new" },
            Case(ConflictOperationType.OverwriteOlderTarget, "new", recent, "old", old).Files);
        Assert.Equal(new Dictionary<string, string> { ["a.txt"] = "kept" },
            Case(ConflictOperationType.OverwriteOlderTarget, "new", old, "kept", recent).Files);
        // OverwriteSmallerTarget compares sizes: "longer" (6 bytes) replaces "short" (5 bytes). In
        // the next case the target is the larger file, so it stays.
        Assert.Equal(new Dictionary<string, string> { ["a.txt"] = "longer" },
            Case(ConflictOperationType.OverwriteSmallerTarget, "longer", old, "short", old).Files);
        Assert.Equal(new Dictionary<string, string> { ["a.txt"] = "longer" },
            Case(ConflictOperationType.OverwriteSmallerTarget, "short", old, "longer", old).Files);
        // RenameSource keeps the target and writes the source as "a (1).txt". RenameTarget does
        // the reverse and moves the target aside.
        Assert.Equal(new Dictionary<string, string> { ["a.txt"] = "old", ["a (1).txt"] = "new" },
            Case(ConflictOperationType.RenameSource, "new", old, "old", old).Files);
        Assert.Equal(new Dictionary<string, string> { ["a.txt"] = "new", ["a (1).txt"] = "old" },
            Case(ConflictOperationType.RenameTarget, "new", old, "old", old).Files);
        // RenameSmaller renames whichever file is smaller, here the 1-byte target "s".
        Assert.Equal(new Dictionary<string, string> { ["a.txt"] = "bigger", ["a (1).txt"] = "s" },
            Case(ConflictOperationType.RenameSmaller, "bigger", old, "s", old).Files);
        // RenameNewer renames the newer file, here the source, and leaves the older target at
        // a.txt.
        Assert.Equal(new Dictionary<string, string> { ["a.txt"] = "old", ["a (1).txt"] = "new" },
            Case(ConflictOperationType.RenameNewer, "new", recent, "old", old).Files);
        // SkipAll leaves the target's content untouched.
        var skipped = Case(ConflictOperationType.SkipAll, "new", old, "old", old);
        Assert.Equal(new Dictionary<string, string> { ["a.txt"] = "old" }, skipped.Files);
    }

    [AvaloniaFact]
    public void AConflictRowShowsWhichFileEachTimeChoiceTouches()
    {
        var root = NewFolder();
        var source = Write(Path.Combine(root, "a.txt"), "new", new DateTime(2024, 1, 1));
        var target = Write(Path.Combine(root, "out", "a.txt"), "old", new DateTime(2020, 1, 1));
        // The row is built straight from a FileCopyEntry with no running task, so only its derived
        // flags and names are under test. The source is the newer of the two files.
        var row = new ConflictFileEntry(new FileCopyEntry { Source = source, Target = target });

        row.ConflictOperationType = ConflictOperationType.OverwriteOlderTarget;
        // With a newer source, OverwriteOlderTarget checks the source side, the file that will be
        // written.
        Assert.True(row.IsSourceChecked);
        Assert.False(row.IsTargetChecked);
        row.ConflictOperationType = ConflictOperationType.RenameOlder;
        // RenameOlder fills only NewTargetName, because the target is the older file. RenameNewer
        // fills only NewSourceName.
        Assert.Equal("", row.NewSourceName);
        Assert.NotEqual("", row.NewTargetName);
        row.ConflictOperationType = ConflictOperationType.RenameNewer;
        Assert.NotEqual("", row.NewSourceName);
        Assert.Equal("", row.NewTargetName);
    }

    [AvaloniaFact]
    public void PerFileChoicesRunTheWaitingEntriesAgain()
    {
        var root = NewFolder();
        var source = Path.Combine(root, "src");
        Write(Path.Combine(source, "a.txt"), "new a");
        Write(Path.Combine(source, "b.txt"), "new b");
        Write(Path.Combine(source, "c.txt"), "new c");
        var target = Path.Combine(root, "out");
        Write(Path.Combine(target, "src", "a.txt"), "old a");
        // Only a and b already exist at the target. c has no conflict and is copied at once.
        Write(Path.Combine(target, "src", "b.txt"), "old b");

        var task = new FileCopyTask();
        // BeginCopy is not awaited. The discard leaves it running while the test polls its state.
        _ = task.BeginCopy(new FileCopyOption
        {
            Source = [source], Target = target, ConflictOperationForAll = ConflictOperationType.Customize,
            RenameSetting = new RenameSetting { RenameType = RenameType.AppendCustomString, AppendString = "-copy" }
        });
        // The test waits until c is copied and both a and b are held for a decision, while the
        // task itself is still running.
        WaitFor(() => task.WaitUserActionFiles.Count == 2 && task.FileCountCopied == 1);
        Assert.False(task.IsStoped);

        var model = new ConflictViewModel();
        foreach (var entry in task.WaitUserActionFiles)
            model.ConflictFileEntries.Add(new ConflictFileEntry(entry));
        // Every row gets SkipAll, then a.txt alone is switched to RenameSource. Apply and
        // GetFileCopyEntries hand these per-file choices back to the task through UpdateConflict.
        model.SetAll(ConflictOperationType.SkipAll);
        model.ConflictFileEntries.Single(e => e.FileCopyEntry!.Name == "a.txt").ConflictOperationType = ConflictOperationType.RenameSource;
        model.Apply();
        task.UpdateConflict(model.GetFileCopyEntries());

        WaitFor(() => task.IsStoped);
        var files = Directory.GetFiles(Path.Combine(target, "src")).ToDictionary(Path.GetFileName, System.IO.File.ReadAllText);
        // The AppendCustomString setting names the renamed copy a-copy.txt. b keeps its old
        // content, and c was copied before the choice was made.
        Assert.Equal(new Dictionary<string, string> { ["a.txt"] = "old a", ["a-copy.txt"] = "new a", ["b.txt"] = "old b", ["c.txt"] = "new c" }, files);
        // A count of 3 with only two files written shows that the skipped b is counted as well.
        Assert.Equal(3, task.FileCountCopied);
    }

    [AvaloniaFact]
    public void AnEntryLeftAtCustomizeTakesTheLaterChoiceForAll()
    {
        var root = NewFolder();
        var source = Write(Path.Combine(root, "a.txt"), "new");
        var target = Path.Combine(root, "out");
        Write(Path.Combine(target, "a.txt"), "old");
        // The option object is kept so its ConflictOperationForAll can be changed later, and the
        // task sees that change.
        var option = new FileCopyOption { Source = [source], Target = target, ConflictOperationForAll = ConflictOperationType.Customize };
        var task = new FileCopyTask();
        _ = task.BeginCopy(option);
        WaitFor(() => task.WaitUserActionFiles.Count == 1);

        // The entry's own choice is left at Customize. After the option switches to SkipAll,
        // UpdateConflictAll makes the task apply that choice to the entry, so the old target
        // survives.
        task.WaitUserActionFiles.Single().ConflictOperation = ConflictOperationType.Customize;
        option.ConflictOperationForAll = ConflictOperationType.SkipAll;
        task.UpdateConflictAll();

        WaitFor(() => task.IsStoped);
        Assert.Equal("old", System.IO.File.ReadAllText(Path.Combine(target, "a.txt")));
    }

    [AvaloniaFact]
    public void PauseHoldsTheCopyAndResumeFinishesIt()
    {
        var root = NewFolder();
        var source = Write(Path.Combine(root, "a.txt"), "alpha");
        var target = Path.Combine(root, "out");
        var task = CopyTaskListManager.Instance.AddNewCopyTask(new FileCopyOption { Source = [source], Target = target });
        // The task is paused right after it is added, before it can write anything. The button
        // text then reads Resume.
        task.ExecutePause();
        Assert.Equal(File.Copy.Properties.Resource.Resume, task.PauseButtonText);

        var until = DateTime.Now.AddSeconds(2);
        // Used as a two-second wait that keeps pumping the dispatcher, to show that a paused task
        // makes no progress in that time.
        WaitFor(() => DateTime.Now > until);
        Assert.False(task.CopyTask.IsStoped);
        Assert.False(System.IO.File.Exists(Path.Combine(target, "a.txt")));

        // A second ExecutePause resumes the task, which then finishes normally.
        task.ExecutePause();
        WaitFor(() => task.CopyTask.IsStoped);
        Assert.True(task.CopyTask.IsEverythingDone);
        Assert.Equal("alpha", System.IO.File.ReadAllText(Path.Combine(target, "a.txt")));
    }

    [AvaloniaFact]
    public void StopEndsTheTaskAndRunAgainCopiesEverything()
    {
        var root = NewFolder();
        var source = Write(Path.Combine(root, "a.txt"), "alpha");
        var target = Path.Combine(root, "out");
        // A stop may leave the file it was on half written, which the run again overwrites.
        var task = CopyTaskListManager.Instance.AddNewCopyTask(new FileCopyOption { Source = [source], Target = target, ConflictOperationForAll = ConflictOperationType.OverwriteTarget });
        // Pausing and then waiting for FileTotalCount to reach 1 holds the task after the source
        // has been counted but before it is copied.
        task.ExecutePause();
        WaitFor(() => task.CopyTask.FileTotalCount == 1);

        // Stopping the paused task ends it as a user stop with nothing copied. The model stays in
        // CopyingTaskModels, so it can still be run again.
        task.ExecuteStop();
        WaitFor(() => task.IsStoped);
        Assert.True(task.CopyTask.IsUserStop);
        Assert.False(task.CopyTask.IsEverythingDone);
        Assert.Equal(0, task.CopyTask.FileCountCopied);
        Assert.NotEqual(FileCopyStatus.Completed, task.CopyTask.RootEntry.Children.Single().Status);
        Assert.Contains(task, CopyTaskListManager.Instance.CopyingTaskModels);

        // Resume, then ExecuteStop on the stopped task. As the test name says, that runs the task
        // again, and this time it completes.
        task.ExecutePause();
        task.ExecuteStop();
        WaitFor(() => task.CopyTask.IsEverythingDone);
        Assert.Equal("alpha", System.IO.File.ReadAllText(Path.Combine(target, "a.txt")));
    }

    [AvaloniaFact]
    public void AStoppedMoveLeavesTheSourceFolderWithItsFiles()
    {
        var root = NewFolder();
        var source = Path.Combine(root, "src");
        var file = Write(Path.Combine(source, "a.txt"), "alpha");
        var task = CopyTaskListManager.Instance.AddNewCopyTask(new FileCopyOption { Source = [source], Target = Path.Combine(root, "out"), Operation = Operation.Move });
        task.ExecutePause();
        WaitFor(() => task.CopyTask.FileTotalCount == 1);

        task.ExecuteStop();
        WaitFor(() => task.IsStoped);
        // Stopping a move before any copy must leave the source file in place with its content.
        Assert.Equal("alpha", System.IO.File.ReadAllText(file));
    }

    [AvaloniaFact]
    public void ChoosingAnotherTaskLeavesItRunningAndClosingItsOwnWindowStopsIt()
    {
        var root = NewFolder();
        var source = Write(Path.Combine(root, "a.txt"), "alpha");
        // Each call adds another paused task for the same file, so neither task finishes while the
        // windows are being tested.
        CopyTaskModel Paused()
        {
            var task = CopyTaskListManager.Instance.AddNewCopyTask(new FileCopyOption { Source = [source], Target = Path.Combine(root, "out") });
            task.ExecutePause();
            return task;
        }
        var first = Paused();
        var second = Paused();
        var view = new CopyViewFull();
        var window = new Avalonia.Controls.Window { Content = view };
        window.Show();
        // Switching CurrentCopyTask from first to second, then closing the window that hosts the
        // shared view, must stop neither task.
        view.Model.CurrentCopyTask = first;
        Dispatcher.UIThread.RunJobs();
        view.Model.CurrentCopyTask = second;
        Dispatcher.UIThread.RunJobs();
        window.Close();
        Dispatcher.UIThread.RunJobs();
        Assert.False(first.CopyTask.IsUserStop);
        Assert.False(second.CopyTask.IsUserStop);

        // A CopyTaskWindow bound to one task does stop that task when it is closed.
        var own = new CopyTaskWindow { DataContext = first };
        own.Show();
        Dispatcher.UIThread.RunJobs();
        own.Close();
        Dispatcher.UIThread.RunJobs();
        Assert.True(first.CopyTask.IsUserStop);
        // second is still paused in the shared manager, so it is stopped here.
        second.Stop();
    }
}
