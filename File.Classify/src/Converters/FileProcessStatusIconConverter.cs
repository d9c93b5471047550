/*
 * Picks the icon for a status cell. Both the task list, which binds ClassificationTaskStatus, and
 * the batch list, which binds a matched flag, use this converter.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using File.Classify.Models;
using IconPacks.Avalonia.PhosphorIcons;

namespace File.Classify.Converters;

/// <summary>
/// 处理状态转图标：任务状态（ClassificationTaskStatus），或批量列表中是否匹配了规则（bool）
/// </summary>
public class FileProcessStatusIconConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // The bool cases come before the status cases. true and Completed share Check, and false
        // shares Minus with the fallback used for null and other types.
        return value switch
        {
            true => PackIconPhosphorIconsKind.Check,
            false => PackIconPhosphorIconsKind.Minus,
            ClassificationTaskStatus.Pending => PackIconPhosphorIconsKind.Clock,
            ClassificationTaskStatus.Processing => PackIconPhosphorIconsKind.ArrowClockwise,
            ClassificationTaskStatus.Completed => PackIconPhosphorIconsKind.Check,
            ClassificationTaskStatus.Failed => PackIconPhosphorIconsKind.X,
            _ => PackIconPhosphorIconsKind.Minus
        };
    }

    /// <summary>
    /// Used one way only, so nothing is converted back.
    /// </summary>
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
