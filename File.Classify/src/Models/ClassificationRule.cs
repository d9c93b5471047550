/*
 * One rule as plain data. Operation decides how TargetPath is used, and CreateFolder decides what
 * happens when the folder it names does not exist.
 */
using System;
using System.Collections.Generic;

namespace File.Classify.Models;

/// <summary>
/// 分类规则：所有条件都满足时，对文件执行操作到目标路径
/// </summary>
public class ClassificationRule
{
    public string Name { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// 优先级，数值小者先匹配
    /// </summary>
    public int Priority { get; set; }

    /// <summary>
    /// 目标路径模板，可含 {变量}
    /// </summary>
    public string TargetPath { get; set; } = string.Empty;

    public bool IsEnabled { get; set; } = true;

    public List<MatchCondition> Conditions { get; set; } = new();

    /// <summary>
    /// 目标文件夹不存在时是否创建
    /// </summary>
    public bool CreateFolder { get; set; } = true;

    /// <summary>
    /// ClassificationService.ExecuteTask reads TargetPath as a folder for Move and Copy and as the
    /// full new path for Rename. It ignores TargetPath for Delete.
    /// </summary>
    public FileOperationType Operation { get; set; }

    public DateTime ModifiedAt { get; set; } = DateTime.Now;
}
