/*
 * Avalonia binding converter that shows a long byte count as size text through
 * FileUtils.GetFileSizeString. Any other value, null included, displays "0 B", and converting back
 * throws.
 */
using Avalonia.Data.Converters;
using File.Model;
using System;
using System.Globalization;

namespace File.Base;

public class FileSizeConverter : IValueConverter
{
    public static FileSizeConverter Instance { get; } = new FileSizeConverter();

    public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value is long size)
        {
            return FileUtils.GetFileSizeString(size);
        }
        return "0 B";
    }

    public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
