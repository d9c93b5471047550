/*
 * Two one-way Avalonia binding converters map an integer child count to a display value. A count
 * above zero gives the icon key "Folders" and bold weight. Zero, a negative count or any non-int
 * input gives "FolderSimpleStar" and normal weight.
 */
using Avalonia.Data.Converters;
using Avalonia.Media;
using System;
using System.Globalization;

namespace File.Explorer;

public class ChildCountToIconConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is int count)
        {
            if (count > 0)
            {
                return "Folders";
            }
        }

        return "FolderSimpleStar";
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Bindings that use these converters must be one-way, because any attempt to convert back
        // throws here.
        throw new NotSupportedException();
    }
}

public class ChildCountToFontWeightConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is int count)
        {
            if (count > 0)
            {
                return FontWeight.Bold;
            }
        }

        return FontWeight.Normal;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
