/*
 * Runs a two-step batch over one folder. A scan lists the folder's files, matches each against the
 * rules and resolves a target path. A process step then turns the selected, matched entries into
 * classification tasks and runs them. FileItems holds the scan results and Tasks holds the current
 * run. ClassificationService reports each finished task through TaskCompleted, and the handler
 * advances the counters and the percentage against Tasks.Count. Processing works only on what the
 * latest scan produced, so a scan must come first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using File.Classify.Models;
using File.Classify.Services;
using System;
using ReactiveUI;
using Avalonia.Threading;
using System.Collections.ObjectModel;
using System.IO;
using FileInfo = File.Classify.Models.FileInfo;

namespace File.Classify.ViewModels;

public class BatchProcessViewModel : ViewModelBase, IDisposable
{
    private readonly ClassificationService _classificationService;
    private readonly FileInfoService _fileInfoService;
    private string _sourcePath = string.Empty;
    private bool _includeSubfolders;
    private bool _isProcessing;
    private double _progress;
    private string _statusMessage = "就绪";
    private int _totalFiles;
    private int _processedFiles;
    private int _successCount;
    private int _failureCount;

    /// <summary>
    /// The incoming rules are copied into a new collection, so later changes to the source sequence
    /// are not seen. The TaskCompleted subscription is what feeds the progress counters during
    /// ProcessFiles.
    /// </summary>
    public BatchProcessViewModel(IEnumerable<ClassificationRule> rules)
    {
        _classificationService = new ClassificationService();
        _fileInfoService = new FileInfoService();

        Rules = new ObservableCollection<ClassificationRule>(rules);
        FileItems = new ObservableCollection<BatchFileItem>();
        Tasks = new ObservableCollection<ClassificationTask>();

        _classificationService.TaskCompleted += OnTaskCompleted;
    }

    public string SourcePath
    {
        get => _sourcePath;
        set => SetProperty(ref _sourcePath, value);
    }

    public bool IncludeSubfolders
    {
        get => _includeSubfolders;
        set => SetProperty(ref _includeSubfolders, value);
    }

    public bool IsProcessing
    {
        get => _isProcessing;
        set => SetProperty(ref _isProcessing, value);
    }

    public double Progress
    {
        get => _progress;
        set => SetProperty(ref _progress, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        set => SetProperty(ref _statusMessage, value);
    }

    public int TotalFiles
    {
        get => _totalFiles;
        set => SetProperty(ref _totalFiles, value);
    }

    public int ProcessedFiles
    {
        get => _processedFiles;
        set => SetProperty(ref _processedFiles, value);
    }

    public int SuccessCount
    {
        get => _successCount;
        set => SetProperty(ref _successCount, value);
    }

    public int FailureCount
    {
        get => _failureCount;
        set => SetProperty(ref _failureCount, value);
    }

    public ObservableCollection<ClassificationRule> Rules { get; }
    public ObservableCollection<BatchFileItem> FileItems { get; }
    public ObservableCollection<ClassificationTask> Tasks { get; }

    public void SelectFolderCommand()
    {
        SelectFolder();
    }

    public async void ScanFilesCommand()
    {
        await ScanFiles();
    }

    /// <summary>
    /// The IsProcessing check drops a second request while a run is active. ProcessFiles sets the
    /// flag itself and clears it in its finally block.
    /// </summary>
    public async void ProcessFilesCommand()
    {
        if (!IsProcessing)
        {
            await ProcessFiles();
        }
    }

    public void ClearFilesCommand()
    {
        ClearFiles();
    }

    public void SelectAllCommand()
    {
        SetAllSelected(true);
    }

    public void DeselectAllCommand()
    {
        SetAllSelected(false);
    }

    /// <summary>
    /// Sets the source to the Downloads folder under the user profile without showing any picker
    /// and without checking that it exists. ScanFiles makes that check.
    /// </summary>
    private void SelectFolder()
    {
        var selectedPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
        SourcePath = selectedPath;
        StatusMessage = "已选择源文件夹";
    }

    /// <summary>
    /// Replaces FileItems with one entry per file in the folder, recursing only when
    /// IncludeSubfolders is set. Matched files start selected and get their target path resolved
    /// now, from the rule's template and the file's data. Unmatched files keep an empty target and
    /// stay unselected. Any exception ends the scan with its message in StatusMessage, keeps the
    /// entries already added and leaves TotalFiles at its old value.
    /// </summary>
    private async Task ScanFiles()
    {
        if (string.IsNullOrWhiteSpace(SourcePath) || !Directory.Exists(SourcePath))
        {
            StatusMessage = "请选择有效的源文件夹";
            return;
        }

        FileItems.Clear();
        StatusMessage = "正在扫描文件...";

        try
        {
            var searchOption = IncludeSubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            var files = Directory.GetFiles(SourcePath, "*.*", searchOption);

            var fileCount = 0;
            foreach (var file in files)
            {
                // A path that disappeared between the listing and this point is skipped, so it is
                // neither listed nor counted.
                if (System.IO.File.Exists(file))
                {
                    var fileInfo = _fileInfoService.CreateFileInfo(file);
                    var matchedRule = _classificationService.TestRuleMatch(file, Rules);

                    var item = new BatchFileItem
                    {
                        FileInfo = fileInfo,
                        MatchedRule = matchedRule,
                        IsSelected = matchedRule != null,
                        TargetPath = matchedRule != null ? 
                            _classificationService.GetVariableSystem().ResolvePath(matchedRule.TargetPath, fileInfo) : 
                            string.Empty
                    };

                    FileItems.Add(item);
                    fileCount++;

                    // On every 100th file the await briefly hands back control so the status text
                    // can be drawn. Between those points the loop does not yield.
                    if (fileCount % 100 == 0)
                    {
                        StatusMessage = $"已扫描 {fileCount} 个文件...";
                        await Task.Delay(1); // 让UI有机会更新
                    }
                }
            }

            TotalFiles = FileItems.Count;
            var matchedCount = FileItems.Count(item => item.MatchedRule != null);
            StatusMessage = $"扫描完成: 共 {TotalFiles} 个文件，{matchedCount} 个匹配规则";
        }
        catch (Exception ex)
        {
            StatusMessage = $"扫描失败: {ex.Message}";
        }
    }

    /// <summary>
    /// Only entries that are both selected and matched become tasks. Each task carries the target
    /// path resolved at scan time and its rule's operation. The counters and Tasks are reset and
    /// Tasks is filled before execution starts, because OnTaskCompleted divides by Tasks.Count.
    /// Progress is forced to 100 in the finally block, even when the run throws.
    /// </summary>
    private async Task ProcessFiles()
    {
        var selectedItems = FileItems.Where(item => item.IsSelected && item.MatchedRule != null).ToList();
        
        if (!selectedItems.Any())
        {
            StatusMessage = "没有选择要处理的文件";
            return;
        }

        IsProcessing = true;
        ProcessedFiles = 0;
        SuccessCount = 0;
        FailureCount = 0;
        Progress = 0;
        Tasks.Clear();

        try
        {
            var totalTasks = selectedItems.Count;
            StatusMessage = $"开始处理 {totalTasks} 个文件...";

            // 创建分类任务
            var tasks = selectedItems.Select(item => new ClassificationTask
            {
                SourceFile = item.FileInfo,
                TargetPath = item.TargetPath,
                Rule = item.MatchedRule!,
                Operation = item.MatchedRule!.Operation,
                Status = ClassificationTaskStatus.Pending
            }).ToList();

            // 添加到UI显示
            foreach (var task in tasks)
            {
                Tasks.Add(task);
            }

            // 执行分类任务
            var result = await _classificationService.ExecuteTasksAsync(tasks);

            // The final message uses the counts returned by the service, not the event-driven
            // counters.
            StatusMessage = $"处理完成: 成功 {result.SuccessCount} 个，失败 {result.FailureCount} 个";
        }
        catch (Exception ex)
        {
            StatusMessage = $"批量处理失败: {ex.Message}";
        }
        finally
        {
            IsProcessing = false;
            Progress = 100;
        }
    }

    /// <summary>
    /// Lists and counters return to an empty state, while SourcePath and IncludeSubfolders are kept
    /// for the next scan.
    /// </summary>
    private void ClearFiles()
    {
        FileItems.Clear();
        Tasks.Clear();
        TotalFiles = 0;
        ProcessedFiles = 0;
        SuccessCount = 0;
        FailureCount = 0;
        Progress = 0;
        StatusMessage = "已清空文件列表";
    }

    /// <summary>
    /// Only matched entries are touched, so unmatched files never become selected through these
    /// commands, and ProcessFiles filters them out as well.
    /// </summary>
    private void SetAllSelected(bool selected)
    {
        foreach (var item in FileItems.Where(item => item.MatchedRule != null))
        {
            item.IsSelected = selected;
        }
        StatusMessage = selected ? "已全选" : "已取消全选";
    }

    /// <summary>
    /// TaskCompleted may arrive off the UI thread, so counters are updated through the dispatcher.
    /// Invoke waits for the update, so all of them land before the final status message.
    /// </summary>
    private void OnTaskCompleted(object? sender, ClassificationTask task)
    {
        // 在UI线程更新进度
        Dispatcher.UIThread.Invoke(() =>
        {
            ProcessedFiles++;
            
            // Statuses other than Completed or Failed still count as processed but fall into
            // neither tally.
            if (task.Status == ClassificationTaskStatus.Completed)
            {
                SuccessCount++;
            }
            else if (task.Status == ClassificationTaskStatus.Failed)
            {
                FailureCount++;
            }

            // Example: with 4 tasks, the third completion sets Progress to 3 / 4 * 100 = 75.
            Progress = (double)ProcessedFiles / Tasks.Count * 100;
            StatusMessage = $"处理中: {ProcessedFiles}/{Tasks.Count} - 成功: {SuccessCount}, 失败: {FailureCount}";
        });
    }

    /// <summary>
    /// Disposes the classification service that the constructor created.
    /// </summary>
    protected void Dispose(bool disposing)
    {
        if (disposing)
        {
            _classificationService?.Dispose();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}

/// <summary>
/// Holds one scanned file with its matched rule and resolved target. Only IsSelected raises change
/// notification, and ScanFiles sets the other properties once in its initializer. StatusText and
/// HasMatch are computed from MatchedRule on each read.
/// </summary>
public class BatchFileItem : ViewModelBase
{
    private bool _isSelected;

    public FileInfo FileInfo { get; set; } = new();

    public string TargetPath { get; set; } = string.Empty;

    public ClassificationRule? MatchedRule { get; set; }

    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }

    public string StatusText => MatchedRule != null ? $"匹配规则: {MatchedRule.Name}" : "无匹配规则";

    public bool HasMatch => MatchedRule != null;
}
