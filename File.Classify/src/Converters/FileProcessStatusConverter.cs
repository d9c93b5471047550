/*
 * Maps a task status to the brush behind its icon; binding in one direction only.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;
using File.Classify.Models;

namespace File.Classify.Converters;

/// <summary>
/// 任务状态转颜色（任务图标的底色）：完成为绿，失败为红，处理中为蓝，其余为灰
/// </summary>
public class FileProcessStatusConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Anything that is not one of the three listed statuses gets gray, including Pending, null
        // and values of other types.
        return value switch
        {
            ClassificationTaskStatus.Completed => Brushes.MediumSeaGreen,
            ClassificationTaskStatus.Failed => Brushes.IndianRed,
            ClassificationTaskStatus.Processing => Brushes.SteelBlue,
            _ => Brushes.Gray
        };
    }

    /// <summary>
    /// Used only from status to brush, so nothing is converted back.
    /// </summary>
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
