/*
 * Drives Avalonia views headlessly: the rule editor's variable button and save path, a drop on the
 * main window that copies a file through the rule list, the batch view model's scan, select and
 * process cycle, and the custom title-bar buttons. Background work is awaited with WaitFor, which
 * runs the UI thread's queued jobs between short sleeps.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using File.Classify;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using File.Classify.Models;
using File.Classify.ViewModels;
using File.Classify.Views;

namespace Classify.Tests;

public class ViewTests
{
    [AvaloniaFact]
    public void RuleEditorVariableButtonAndSave()
    {
        var rule = new ClassificationRule { Name = "r", TargetPath = "/x" };
        var window = new RuleEditorWindow(rule);
        ClassificationRule saved = null;
        window.RuleSaved += (_, r) => saved = r;
        window.Show();
        // Variable buttons are found by their text. The {Year} button must be enabled before its
        // command adds the variable to the target path.
        var button = window.GetLogicalDescendants().OfType<Button>().First(b => b.Content as string == "{Year}");
        Assert.True(button.IsEffectivelyEnabled);
        button.Command.Execute(button.CommandParameter);
        var vm = (RuleEditorViewModel)window.DataContext;
        // The variable is appended after the existing "/x", not put in place of it.
        Assert.Equal("/x{Year}", vm.TargetPath);
        vm.AddConditionCommand();
        vm.Conditions[0].Value = "pdf";
        window.UpdateLayout();
        // After one condition is added the editor shows three combo boxes. Choosing the second
        // item of the second box is expected to set the new condition's type to FileExtension
        // through its binding.
        var combos = window.GetLogicalDescendants().OfType<ComboBox>().ToList();
        Assert.Equal(3, combos.Count);
        combos[1].SelectedIndex = 1;
        Assert.Equal(ConditionType.FileExtension, vm.Conditions[0].Type);
        vm.SaveCommand();
        // Save writes the edits back into the same rule object given to the constructor, and
        // RuleSaved hands out that object.
        Assert.Same(rule, saved);
        Assert.Equal("/x{Year}", rule.TargetPath);
        Assert.Equal("pdf", Assert.Single(rule.Conditions).Value);
    }

    /// <summary>
    /// Up to 500 rounds of 10 ms, about five seconds. It returns without asserting, so the caller's
    /// own asserts report a timeout.
    /// </summary>
    private static async Task WaitFor(Func<bool> done)
    {
        for (var i = 0; i < 500 && !done(); i++)
        {
            await Task.Delay(10);
            Dispatcher.UIThread.RunJobs();
        }
    }

    private static ClassificationRule CopyTextRule(string target) => new()
    {
        Name = "text", Operation = FileOperationType.Copy, TargetPath = target,
        Conditions = { new MatchCondition { Type = ConditionType.FileExtension, Pattern = MatchPattern.Wildcard, Value = "txt;md" } }
    };

    [AvaloniaFact]
    public async Task DroppedFilesAreClassifiedAndListedOnce()
    {
        var root = Directory.CreateTempSubdirectory("classify-drop").FullName;
        var source = Path.Combine(root, "note.txt");
        System.IO.File.WriteAllText(source, "x");
        var window = new MainWindow();
        var vm = ((MainWindowViewModel)window.DataContext).MainContentViewModel;
        // The default rules are replaced so that only the copy rule can match note.txt.
        vm.Rules.Clear();
        vm.Rules.Add(CopyTextRule(Path.Combine(root, "out")));
        window.Show();

        var data = new DataObject();
        data.Set(DataFormats.Files, new[] { await window.StorageProvider.TryGetFileFromPathAsync(source) });
        window.RaiseEvent(new DragEventArgs(DragDrop.DropEvent, data, window, new Point(), KeyModifiers.None));
        // The test waits on the completed count rather than on the list, so the copy has finished
        // before the file is checked. A single RecentTasks entry shows the drop was listed once.
        await WaitFor(() => vm.CompletedTasksCount == 1);

        var task = Assert.Single(vm.RecentTasks);
        Assert.Equal(ClassificationTaskStatus.Completed, task.Status);
        Assert.True(System.IO.File.Exists(Path.Combine(root, "out", "note.txt")));
        vm.ClearTasksCommand();
        Assert.Empty(vm.RecentTasks);
        Directory.Delete(root, true);
    }

    [AvaloniaFact]
    public async Task BatchScansSelectsAndProcesses()
    {
        var root = Directory.CreateTempSubdirectory("classify-batch").FullName;
        foreach (var name in new[] { "a.txt", "b.md", "c.bin" })
            System.IO.File.WriteAllText(Path.Combine(root, name), name);
        // The rule's "txt;md" wildcard matches two of the three files written here.
        var vm = new BatchProcessViewModel(new[] { CopyTextRule(Path.Combine(root, "out")) }) { SourcePath = root };

        vm.ScanFilesCommand();
        await WaitFor(() => vm.FileItems.Count == 3);
        // Scanning lists all three files but preselects only the two that the rule matches.
        Assert.Equal(2, vm.FileItems.Count(i => i.IsSelected));
        vm.DeselectAllCommand();
        vm.ProcessFilesCommand();
        // With nothing selected, processing does not start and only sets a status message.
        Assert.Equal("没有选择要处理的文件", vm.StatusMessage);
        vm.SelectAllCommand();
        vm.ProcessFilesCommand();
        await WaitFor(() => !vm.IsProcessing);

        // Progress is a percentage, reaching 100.0 once both files are done.
        Assert.Equal((2, 0, 100.0), (vm.SuccessCount, vm.FailureCount, vm.Progress));
        Assert.Equal("处理完成: 成功 2 个，失败 0 个", vm.StatusMessage);
        Assert.Equal(2, Directory.GetFiles(Path.Combine(root, "out")).Length);
        Directory.Delete(root, true);
    }

    [AvaloniaFact]
    public void TitleBarButtonsMinimizeMaximizeAndClose()
    {
        var window = new MainWindow();
        window.Show();
        // Title-bar buttons are picked by their 46-pixel width. In logical order they are
        // minimize, maximize/restore and close.
        var buttons = window.GetLogicalDescendants().OfType<Button>().Where(b => b.Width == 46).ToList();
        var closed = false;
        window.Closed += (_, _) => closed = true;

        buttons[1].RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Assert.Equal(WindowState.Maximized, window.WindowState);
        // Maximize toggles, so a second click restores Normal.
        buttons[1].RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Assert.Equal(WindowState.Normal, window.WindowState);
        buttons[0].RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Assert.Equal(WindowState.Minimized, window.WindowState);
        buttons[2].RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Assert.True(closed);
    }
}

