/*
 * One file's work item, created Pending by ClassificationService.ClassifyFiles with TargetPath
 * already resolved.
 */
using System;

namespace File.Classify.Models;

/// <summary>
/// 分类任务：一个文件按匹配的规则执行的一次操作
/// </summary>
public class ClassificationTask
{
    public FileInfo SourceFile { get; set; } = new();

    /// <summary>
    /// 目标文件夹；重命名时为新的文件路径
    /// </summary>
    public string TargetPath { get; set; } = string.Empty;

    public ClassificationRule Rule { get; set; } = new();

    public FileOperationType Operation { get; set; }

    /// <summary>
    /// Moves through Pending, Processing, then Completed or Failed. ErrorMessage is filled only on
    /// Failed.
    /// </summary>
    public ClassificationTaskStatus Status { get; set; }

    public string ErrorMessage { get; set; } = string.Empty;

    public DateTime CreatedTime { get; set; } = DateTime.Now;
}
