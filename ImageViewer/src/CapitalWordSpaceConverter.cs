/*
 * Avalonia value converter that turns PascalCase-style strings into space-separated words for
 * display while keeping runs of single capitals together; non-string values pass through unchanged
 * in both directions.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace ImageViewer
{
    public class CapitalWordSpaceConverter : IValueConverter
    {
        public object? Convert(object? value, System.Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is string str)
            {
                // 正则：在大写字母前加空格（排除开头), 但保护连续大写
                string spaced = Regex.Replace(str, "(?<!^)([A-Z])", " $1"); // 插入空格
                // Trace: "MyHTTPFile" becomes "My H T T P File" above, then this rejoins it to "My
                // HTTP File"; the F stays apart because a lowercase letter follows it.
                spaced = Regex.Replace(spaced, @"(\b[A-Z]) (?![a-z])(?=[A-Z]\b)", "$1"); // 修复误拆分（如 "H T T P" -> "HTTP"）
                return Regex.Replace(spaced, "\\s+", " ").Trim(); // 压缩多余空格
            }
            return value;
        }

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is string str) return Regex.Replace(str, "\\s+", " ").Trim(); // 仅压缩空格
            return value;
        }
    }
}
