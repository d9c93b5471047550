/*
 * Backs the main content area: it holds the rule list and the recent-task list, turns dropped
 * files into classification tasks through ClassificationService, and keeps the status text and
 * counters in step with both lists. Adding or editing a rule opens a RuleEditorWindow dialog, and
 * the result is applied only when that window's RuleSaved event fires. Batch processing opens a
 * BatchProcessWindow over the same Rules collection. Service events arrive through TaskCompleted
 * and ErrorOccurred and are applied on the UI thread. The counters are stored values, so every
 * method that changes Rules or RecentTasks calls UpdateStatistics afterwards.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using File.Classify.Models;
using File.Classify.Services;
using File.Classify.Views;
using ReactiveUI;

namespace File.Classify.ViewModels;

/// <summary>
/// 主内容区域视图模型
/// </summary>
public class MainContentViewModel : ViewModelBase
{
    /// <summary>
    /// Both services come from the constructor; the parameterless constructor creates new instances
    /// of each, so a view model built that way has services of its own.
    /// </summary>
    private readonly ClassificationService _classificationService;
    private readonly FileInfoService _fileInfoService;

    // 用于属性通知的字段
    private int _totalRulesCount;
    /// <summary>
    /// Like the total above, this and the three task counters are stored copies refreshed only by
    /// UpdateStatistics; changing a rule's IsEnabled or a task's Status elsewhere leaves them stale
    /// until the next call.
    /// </summary>
    private int _enabledRulesCount;
    private int _pendingTasksCount;
    private int _completedTasksCount;
    private int _failedTasksCount;

    // 为了兼容性，添加无参构造函数
    public MainContentViewModel() : this(new ClassificationService(), new FileInfoService())
    {
    }

    /// <summary>
    /// Auto classification starts on, so dropped files are executed straight away unless the user
    /// toggles it off.
    /// </summary>
    private bool _isAutoClassificationEnabled = true;
    private string _statusMessage = "就绪";

    /// <summary>
    /// The collections are created before InitializeDefaultData runs, because that method adds to
    /// Rules and then counts both lists.
    /// </summary>
    public MainContentViewModel(ClassificationService classificationService, FileInfoService fileInfoService)
    {
        _classificationService = classificationService;
        _fileInfoService = fileInfoService;

        Rules = new ObservableCollection<ClassificationRule>();
        RecentTasks = new ObservableCollection<ClassificationTask>();

        // 监听分类服务事件
        _classificationService.TaskCompleted += OnTaskCompleted;
        // No handler is removed anywhere in this class, so the service keeps a reference to this
        // view model for as long as the service lives.
        _classificationService.ErrorOccurred += OnErrorOccurred;

        // 初始化一些默认规则
        InitializeDefaultData();
    }

    /// <summary>
    /// 分类规则集合
    /// </summary>
    public ObservableCollection<ClassificationRule> Rules { get; }

    /// <summary>
    /// 最近的任务集合
    /// </summary>
    public ObservableCollection<ClassificationTask> RecentTasks { get; }

    /// <summary>
    /// 是否自动分类
    /// </summary>
    public bool IsAutoClassificationEnabled
    {
        get => _isAutoClassificationEnabled;
        set => SetProperty(ref _isAutoClassificationEnabled, value);
    }

    /// <summary>
    /// 状态消息
    /// </summary>
    public string StatusMessage
    {
        get => _statusMessage;
        set => SetProperty(ref _statusMessage, value);
    }

    /// <summary>
    /// 总规则数
    /// </summary>
    public int TotalRulesCount
    {
        get => _totalRulesCount;
        set => SetProperty(ref _totalRulesCount, value);
    }

    /// <summary>
    /// 启用规则数
    /// </summary>
    public int EnabledRulesCount
    {
        get => _enabledRulesCount;
        set => SetProperty(ref _enabledRulesCount, value);
    }

    /// <summary>
    /// 待处理任务数
    /// </summary>
    public int PendingTasksCount
    {
        get => _pendingTasksCount;
        set => SetProperty(ref _pendingTasksCount, value);
    }

    /// <summary>
    /// 已完成任务数
    /// </summary>
    public int CompletedTasksCount
    {
        get => _completedTasksCount;
        set => SetProperty(ref _completedTasksCount, value);
    }

    /// <summary>
    /// 失败任务数
    /// </summary>
    public int FailedTasksCount
    {
        get => _failedTasksCount;
        set => SetProperty(ref _failedTasksCount, value);
    }

    /// <summary>
    /// 添加规则命令
    /// </summary>
    public void AddRuleCommand()
    {
        // Each of the six ...Command methods is a thin public entry point for the view that
        // forwards to the private method with the same name minus the suffix.
        AddRule();
    }

    /// <summary>
    /// 编辑规则命令
    /// </summary>
    public void EditRuleCommand(ClassificationRule rule)
    {
        EditRule(rule);
    }

    /// <summary>
    /// 删除规则命令
    /// </summary>
    public void DeleteRuleCommand(ClassificationRule rule)
    {
        DeleteRule(rule);
    }

    /// <summary>
    /// 切换自动分类命令
    /// </summary>
    public void ToggleAutoClassificationCommand()
    {
        ToggleAutoClassification();
    }

    /// <summary>
    /// 清空任务命令
    /// </summary>
    public void ClearTasksCommand()
    {
        ClearTasks();
    }

    /// <summary>
    /// 显示批量处理命令
    /// </summary>
    public void ShowBatchProcessCommand()
    {
        ShowBatchProcess();
    }

    /// <summary>
    /// Seeds two sample rules, images at priority 1 and documents at priority 2. Each has a single
    /// file-extension condition whose value is a semicolon-separated extension list matched with
    /// the Wildcard pattern.
    /// </summary>
    private void InitializeDefaultData()
    {
        // 添加一些示例规则
        var imageRule = new ClassificationRule
        {
            Name = "图片文件分类",
            Description = "将图片文件移动到Pictures文件夹",
            Priority = 1,
            TargetPath = "{Pictures}\\{Year}\\{Month}",
            Conditions = new()
            {
                new()
                {
                    Type = ConditionType.FileExtension,
                    Pattern = MatchPattern.Wildcard,
                    Value = "jpg;jpeg;png;gif;bmp;tiff;webp"
                }
            }
        };

        var documentRule = new ClassificationRule
        {
            Name = "文档文件分类",
            Description = "将文档文件移动到Documents文件夹",
            Priority = 2,
            TargetPath = "{Documents}\\{FileCategory}",
            Conditions = new()
            {
                new()
                {
                    Type = ConditionType.FileExtension,
                    Pattern = MatchPattern.Wildcard,
                    Value = "pdf;doc;docx;txt;rtf;odt"
                }
            }
        };

        Rules.Add(imageRule);
        Rules.Add(documentRule);

        // Called once seeding ends, so TotalRulesCount starts at 2 rather than 0.
        UpdateStatistics();
    }

    /// <summary>
    /// The new rule's priority is one past the current count, so with the two seeded rules it gets
    /// 3. It reaches Rules only from the RuleSaved handler, so nothing is added unless that event
    /// fires.
    /// </summary>
    private void AddRule()
    {
        var newRule = new ClassificationRule
        {
            Name = "新规则",
            Description = "请编辑此规则",
            Priority = Rules.Count + 1,
            TargetPath = "{Documents}\\{FileName}"
        };

        var editor = new RuleEditorWindow(newRule);
        editor.RuleSaved += (sender, savedRule) =>
        {
            Rules.Add(savedRule);
            UpdateStatistics();
            StatusMessage = $"已添加新规则";
        };
        // ShowDialog's returned task is not awaited, so this method returns straight away and the
        // handler above does its work later.
        editor.ShowDialog(GetMainWindow());
    }

    private void EditRule(ClassificationRule rule)
    {
        var editor = new RuleEditorWindow(rule);
        editor.RuleSaved += (sender, savedRule) =>
        {
            // The original rule is looked up again at save time because its position may have
            // changed while the dialog was open. If it is no longer in Rules (index -1), nothing
            // is replaced, but the counters and status are still refreshed.
            var index = Rules.IndexOf(rule);
            if (index >= 0)
            {
                Rules[index] = savedRule;
            }
            UpdateStatistics();
            StatusMessage = $"已保存规则: {savedRule.Name}";
        };
        editor.ShowDialog(GetMainWindow());
    }

    /// <summary>
    /// Deletes with no confirmation; the status message names the rule whether or not Remove found
    /// it in the list.
    /// </summary>
    private void DeleteRule(ClassificationRule rule)
    {
        // 直接删除规则
        Rules.Remove(rule);
        UpdateStatistics();
        StatusMessage = $"已删除规则: {rule.Name}";
    }

    /// <summary>
    /// Only flips the flag; tasks already listed are neither run nor stopped by this.
    /// </summary>
    private void ToggleAutoClassification()
    {
        IsAutoClassificationEnabled = !IsAutoClassificationEnabled;
        StatusMessage = IsAutoClassificationEnabled ? "已启用自动分类" : "已禁用自动分类";
    }

    /// <summary>
    /// Clearing resets the three task counters to zero through UpdateStatistics and leaves the rule
    /// counters as they were.
    /// </summary>
    private void ClearTasks()
    {
        RecentTasks.Clear();
        UpdateStatistics();
        StatusMessage = "已清空任务列表";
    }

    private void ShowBatchProcess()
    {
        // The batch window receives the Rules collection object itself.
        var batchWindow = new BatchProcessWindow(Rules);
        batchWindow.ShowDialog(GetMainWindow());
    }

    /// <summary>
    /// Returns null when there is no current application or the lifetime is not a classic desktop
    /// one; that value is passed straight on as the dialog owner.
    /// </summary>
    private Window? GetMainWindow()
    {
        return (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
    }

    /// <summary>
    /// Rebuilds every counter from scratch by walking both lists. Each increment goes through the
    /// property setter rather than a local total.
    /// </summary>
    private void UpdateStatistics()
    {
        TotalRulesCount = Rules.Count;
        EnabledRulesCount = 0;
        foreach (var r in Rules)
        {
            if (r.IsEnabled)
            {
                EnabledRulesCount++;
            }
        }

        PendingTasksCount = 0;
        CompletedTasksCount = 0;
        FailedTasksCount = 0;
        foreach (ClassificationTask task in RecentTasks)
        {
            switch (task.Status)
            {
                // Processing counts as pending, so statuses [Pending, Processing, Completed,
                // Failed] give counters of 2, 1 and 1. Any other status is not counted at all.
                case ClassificationTaskStatus.Pending:
                case ClassificationTaskStatus.Processing:
                    PendingTasksCount++;
                    break;
                case ClassificationTaskStatus.Completed:
                    CompletedTasksCount++;
                    break;
                case ClassificationTaskStatus.Failed:
                    FailedTasksCount++;
                    break;
            }
        }
    }

    /// <summary>
    /// Asks the service for tasks for the dropped paths against the current rules and lists them at
    /// once. The tasks are executed here only when auto classification is on.
    /// </summary>
    public async Task HandleDroppedFiles(string[] filePaths)
    {
        var tasks = _classificationService.ClassifyFiles(filePaths, Rules);

        // Each task is inserted at the top, which reverses the order: tasks A, B, C end up listed
        // as C, B, A. The 50-entry cap is applied only in OnTaskCompleted, not here.
        foreach (ClassificationTask task in tasks)
        {
            RecentTasks.Insert(0, task);
        }

        if (IsAutoClassificationEnabled)
        {
            await _classificationService.ExecuteTasksAsync(tasks);
        }

        // This runs after the await, so with auto classification on the counters reflect the
        // statuses the tasks have once ExecuteTasksAsync finishes.
        UpdateStatistics();
    }

    /// <summary>
    /// The work is marshalled onto the Avalonia UI thread with InvokeAsync, so RecentTasks and the
    /// bound properties change there whichever thread raised the event. The returned operation is
    /// not awaited.
    /// </summary>
    private void OnTaskCompleted(object? sender, ClassificationTask task)
    {
        Dispatcher.UIThread.InvokeAsync(() =>
        {
            // HandleDroppedFiles has already listed the task: move it to the top instead of
            // listing it twice, which also redraws its new status.
            RecentTasks.Remove(task);
            RecentTasks.Insert(0, task);

            // 限制任务列表大小
            while (RecentTasks.Count > 50)
            {
                // Trims from the end, where the oldest entries sit; with 51 entries after the
                // insert, exactly the bottom one is removed.
                RecentTasks.RemoveAt(RecentTasks.Count - 1);
            }

            UpdateStatistics();

            // Only Completed and Failed change the status text; any other status leaves the
            // previous message in place.
            if (task.Status == ClassificationTaskStatus.Completed)
            {
                StatusMessage = $"已处理文件: {task.SourceFile.Name}";
            }
            else if (task.Status == ClassificationTaskStatus.Failed)
            {
                StatusMessage = $"处理失败: {task.ErrorMessage}";
            }
        });
    }

    /// <summary>
    /// Errors only update the status text, on the UI thread; no task or counter is touched.
    /// </summary>
    private void OnErrorOccurred(object? sender, string errorMessage)
    {
        Dispatcher.UIThread.InvokeAsync(() =>
        {
            StatusMessage = $"错误: {errorMessage}";
        });
    }
}
