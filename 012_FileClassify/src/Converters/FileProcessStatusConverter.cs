using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;
using File.Classify.Models;

namespace File.Classify.Converters;

/// <summary>
/// 处理状态转文字；绑定到画刷（如任务图标的底色）时转成状态的颜色
/// </summary>
public class FileProcessStatusConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (typeof(IBrush).IsAssignableFrom(targetType))
        {
            return value switch
            {
                true or ClassificationTaskStatus.Completed => Brushes.MediumSeaGreen,
                ClassificationTaskStatus.Failed => Brushes.IndianRed,
                ClassificationTaskStatus.Processing => Brushes.SteelBlue,
                _ => Brushes.Gray
            };
        }

        return value switch
        {
            true => "已匹配",
            false => "无匹配",
            ClassificationTaskStatus.Pending => "待处理",
            ClassificationTaskStatus.Processing => "处理中",
            ClassificationTaskStatus.Completed => "已完成",
            ClassificationTaskStatus.Failed => "失败",
            ClassificationTaskStatus.Cancelled => "已取消",
            _ => string.Empty
        };
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
