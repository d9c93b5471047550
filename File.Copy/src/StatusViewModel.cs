/*
 * Avalonia value converters that turn a FileCopyStatus into a badge's accent brush, symbol text,
 * background brush and foreground brush. Each Convert switches over the known statuses. An unknown
 * status, a non-status value and null all get the same default as None, and a new brush is built
 * on every call. ConvertBack always throws, so these converters suit one-way bindings only.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace File.Copy;

/// <summary>
/// Status to color converter for status badges
/// </summary>
public class StatusToColorConverter : IValueConverter
{
    /// <summary>
    /// The type pattern also rejects null, which drops through to the fallback at the end.
    /// </summary>
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is FileCopyStatus status)
        {
            // Each arm parses its color string on every call. The None color doubles as the
            // default arm.
            return status switch
            {
                FileCopyStatus.None => new SolidColorBrush(Color.Parse("#FFBDBDBD")),
                FileCopyStatus.Copying => new SolidColorBrush(Color.Parse("#FF2196F3")),
                FileCopyStatus.Deleting => new SolidColorBrush(Color.Parse("#FFFF9800")),
                FileCopyStatus.Completed => new SolidColorBrush(Color.Parse("#FF4CAF50")),
                FileCopyStatus.Error => new SolidColorBrush(Color.Parse("#FFF44336")),
                FileCopyStatus.UserAbort => new SolidColorBrush(Color.Parse("#FF9E9E9E")),
                FileCopyStatus.WaitUserAction => new SolidColorBrush(Color.Parse("#FFFF5722")),
                _ => new SolidColorBrush(Color.Parse("#FFBDBDBD"))
            };
        }

        // Reached for null or for any value that is not a FileCopyStatus; it matches the None
        // color.
        return new SolidColorBrush(Color.Parse("#FFBDBDBD"));
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Throwing NotSupportedException means a two-way binding cannot write a brush back into a
        // status.
        throw new NotSupportedException();
    }
}

/// <summary>
/// Status to icon converter for status badges
/// </summary>
public class StatusToIconConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Returns strings rather than brushes, so the binding target receives the symbol as text.
        if (value is FileCopyStatus status)
        {
            // Copying and Deleting share one symbol, so a badge shows them the same way.
            return status switch
            {
                FileCopyStatus.None => "⋯",
                FileCopyStatus.Copying => "⟳",
                FileCopyStatus.Deleting => "⟳",
                FileCopyStatus.Completed => "✓",
                FileCopyStatus.Error => "✗",
                FileCopyStatus.UserAbort => "⊘",
                FileCopyStatus.WaitUserAction => "⚠",
                _ => "?"
            };
        }

        // Non-status input gets the same question mark as the unmatched arm above.
        return "?";
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

/// <summary>
/// Status to background color converter for status badges
/// </summary>
public class StatusToBackgroundConverter : IValueConverter
{
    /// <summary>
    /// Background values per status. Deleting and WaitUserAction use the same value.
    /// </summary>
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is FileCopyStatus status)
        {
            return status switch
            {
                FileCopyStatus.None => new SolidColorBrush(Color.Parse("#FFE0E0E0")),
                FileCopyStatus.Copying => new SolidColorBrush(Color.Parse("#FFE3F2FD")),
                FileCopyStatus.Deleting => new SolidColorBrush(Color.Parse("#FFFFF3E0")),
                FileCopyStatus.Completed => new SolidColorBrush(Color.Parse("#FFE8F5E8")),
                FileCopyStatus.Error => new SolidColorBrush(Color.Parse("#FFFFEBEE")),
                FileCopyStatus.UserAbort => new SolidColorBrush(Color.Parse("#FFF5F5F5")),
                FileCopyStatus.WaitUserAction => new SolidColorBrush(Color.Parse("#FFFFF3E0")),
                _ => new SolidColorBrush(Color.Parse("#FFE0E0E0"))
            };
        }

        // Same as the None background, so unknown input looks like None.
        return new SolidColorBrush(Color.Parse("#FFE0E0E0"));
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

/// <summary>
/// Status to foreground color converter for status badges
/// </summary>
public class StatusToForegroundConverter : IValueConverter
{
    /// <summary>
    /// Text color per status. Deleting and WaitUserAction again share one value, so only the symbol
    /// and the accent brush tell them apart.
    /// </summary>
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is FileCopyStatus status)
        {
            return status switch
            {
                FileCopyStatus.None => new SolidColorBrush(Color.Parse("#FF757575")),
                FileCopyStatus.Copying => new SolidColorBrush(Color.Parse("#FF1976D2")),
                FileCopyStatus.Deleting => new SolidColorBrush(Color.Parse("#FFE65100")),
                FileCopyStatus.Completed => new SolidColorBrush(Color.Parse("#FF388E3C")),
                FileCopyStatus.Error => new SolidColorBrush(Color.Parse("#FFD32F2F")),
                FileCopyStatus.UserAbort => new SolidColorBrush(Color.Parse("#FF616161")),
                FileCopyStatus.WaitUserAction => new SolidColorBrush(Color.Parse("#FFE65100")),
                _ => new SolidColorBrush(Color.Parse("#FF757575"))
            };
        }

        // The fallback equals the None foreground.
        return new SolidColorBrush(Color.Parse("#FF757575"));
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Throws on any write-back, as the other converters in this file do.
        throw new NotSupportedException();
    }
}
