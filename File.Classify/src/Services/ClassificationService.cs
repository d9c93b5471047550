/*
 * Works in two stages. ClassifyFiles turns each path into a FileInfo through FileInfoService, asks
 * ClassificationEngine for the matching rule and resolves that rule's target template into a
 * Pending task. ExecuteTasksAsync then runs the tasks one by one on a pool thread, updating each
 * task's Status and ErrorMessage in place and raising TaskCompleted after each. The tasks are the
 * only state the two stages share. ErrorOccurred reports files that could not be classified.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using File.Classify.Models;

namespace File.Classify.Services;

/// <summary>
/// 分类服务：用 ClassificationEngine 为文件找出规则、生成任务，并执行移动、复制、重命名或删除
/// </summary>
public class ClassificationService : IDisposable
{
    private readonly ClassificationEngine _engine = new();
    private readonly FileInfoService _fileInfoService = new();

    /// <summary>
    /// 每个任务执行完（成功或失败）后触发
    /// </summary>
    public event EventHandler<ClassificationTask>? TaskCompleted;

    /// <summary>
    /// 任务之外的错误，例如读不到文件信息
    /// </summary>
    public event EventHandler<string>? ErrorOccurred;

    /// <summary>
    /// 为每个匹配到启用规则的文件生成一个待处理任务；不匹配的文件和不存在的路径被跳过
    /// </summary>
    public List<ClassificationTask> ClassifyFiles(string[] filePaths, IEnumerable<ClassificationRule> rules)
    {
        var tasks = new List<ClassificationTask>();
        foreach (var filePath in filePaths)
        {
            // A missing path is skipped quietly, with no ErrorOccurred.
            if (!System.IO.File.Exists(filePath))
                continue;

            // A try around each file means a failure reading one file, for example a denied
            // access, drops only that file and the loop goes on.
            try
            {
                var fileInfo = _fileInfoService.CreateFileInfo(filePath);
                var rule = _engine.ClassifyFile(fileInfo, rules);
                if (rule == null)
                    continue;

                // The target is resolved here, once, so the task carries a concrete path from the
                // time of classification and does not follow later edits to the rule's template.
                tasks.Add(new ClassificationTask
                {
                    SourceFile = fileInfo,
                    TargetPath = _engine.ResolveTargetPath(rule.TargetPath, fileInfo),
                    Rule = rule,
                    Operation = rule.Operation,
                    Status = ClassificationTaskStatus.Pending
                });
            }
            catch (Exception ex)
            {
                ErrorOccurred?.Invoke(this, $"{filePath}: {ex.Message}");
            }
        }
        return tasks;
    }

    /// <summary>
    /// 在后台线程依次执行任务，返回成功与失败的个数；TaskCompleted 也在该线程触发
    /// </summary>
    public Task<(int SuccessCount, int FailureCount)> ExecuteTasksAsync(IEnumerable<ClassificationTask> tasks)
    {
        // ToList enumerates the sequence on the caller's thread, so a lazy query is not run from
        // the pool thread.
        var taskList = tasks.ToList();
        return Task.Run(() => ExecuteTasks(taskList));
    }

    private (int SuccessCount, int FailureCount) ExecuteTasks(List<ClassificationTask> tasks)
    {
        int successCount = 0, failureCount = 0;
        foreach (var task in tasks)
        {
            // Processing is set before the operation, so a reader of the task can tell which task
            // is running.
            task.Status = ClassificationTaskStatus.Processing;
            try
            {
                ExecuteTask(task);
                task.Status = ClassificationTaskStatus.Completed;
                successCount++;
            }
            catch (Exception ex)
            {
                // A failure does not stop the remaining tasks. For example, Copy or Move onto an
                // existing file throws IOException because neither call overwrites, and that task
                // ends Failed with the exception's message.
                task.Status = ClassificationTaskStatus.Failed;
                task.ErrorMessage = ex.Message;
                failureCount++;
            }
            // Raised once per task, after its final status is set, on the pool thread. Handlers
            // that touch the UI have to dispatch to the UI thread.
            TaskCompleted?.Invoke(this, task);
        }
        return (successCount, failureCount);
    }

    /// <summary>
    /// 移动和复制把文件放进目标文件夹并保留文件名；重命名把文件移到目标路径（新名字）；删除不用目标
    /// </summary>
    private static void ExecuteTask(ClassificationTask task)
    {
        var source = task.SourceFile.FullPath;
        switch (task.Operation)
        {
            // Delete returns at once and never reads TargetPath.
            case FileOperationType.Delete:
                System.IO.File.Delete(source);
                return;
            case FileOperationType.Rename:
                // GetDirectoryName gives null for a root path, and the empty string it is replaced
                // with makes EnsureFolder do nothing.
                EnsureFolder(Path.GetDirectoryName(task.TargetPath) ?? string.Empty, task.Rule);
                System.IO.File.Move(source, task.TargetPath);
                return;
        }

        EnsureFolder(task.TargetPath, task.Rule);
        // The source file name is kept: a target of "/sorted/pdf" and a file "a.pdf" give
        // "/sorted/pdf/a.pdf".
        var target = Path.Combine(task.TargetPath, task.SourceFile.Name);
        if (task.Operation == FileOperationType.Copy)
            System.IO.File.Copy(source, target);
        else
            System.IO.File.Move(source, target);
    }

    private static void EnsureFolder(string folder, ClassificationRule rule)
    {
        // An empty folder, which comes from a bare file name, or an existing folder needs nothing.
        // A missing folder on a rule with CreateFolder off throws, and ExecuteTasks records the
        // task as Failed.
        if (folder.Length == 0 || Directory.Exists(folder))
            return;
        if (!rule.CreateFolder)
            throw new DirectoryNotFoundException($"目标文件夹不存在: {folder}");
        Directory.CreateDirectory(folder);
    }

    /// <summary>
    /// 返回文件匹配的规则，没有则为 null
    /// </summary>
    public ClassificationRule? TestRuleMatch(string filePath, IEnumerable<ClassificationRule> rules)
    {
        // Unlike ClassifyFiles, nothing is checked or caught here, so a missing file's exception
        // reaches the caller.
        return _engine.ClassifyFile(_fileInfoService.CreateFileInfo(filePath), rules);
    }

    public VariableSystem GetVariableSystem()
    {
        return _engine.GetVariableSystem();
    }

    /// <summary>
    /// 解除事件订阅
    /// </summary>
    public void Dispose()
    {
        // Setting the events to null drops every subscriber at once; the class holds nothing else
        // to release.
        TaskCompleted = null;
        ErrorOccurred = null;
    }
}
