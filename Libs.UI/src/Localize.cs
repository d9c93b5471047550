using Avalonia.Data;
using Avalonia.Data.Converters;
using System;
using System.Globalization;
using System.Resources;

namespace Libs.UI;

/// <summary>
/// Converts enum values to localized strings using a ResourceManager.
/// The resource key format is: {EnumName}_{EnumValue}
/// </summary>
public class EnumToLocalizedStringConverter : IValueConverter
{
    public static readonly EnumToLocalizedStringConverter Instance = new();

    /// <summary>
    /// Gets or sets the ResourceManager to use for localization.
    /// </summary>
    public static ResourceManager? ResourceManager { get; set; }
    
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Null and non-enum values give an empty string.
        if (value == null || value is not Enum enumValue)
            return string.Empty;

        // Build resource key: {EnumName}_{EnumValue}
        var enumType = value.GetType();
        // Only the type name is used, without its namespace, so SortOrder.Descending looks up
        // "SortOrder_Descending". Enums with the same name in different namespaces share keys.
        var resourceKey = $"{enumType.Name}_{enumValue}";

        // Try to get localized string from ResourceManager
        var localizedString = ResourceManager?.GetString(resourceKey, culture);
        // An empty or missing resource, or no ResourceManager at all, falls back to the enum
        // member name.
        if (!string.IsNullOrEmpty(localizedString))
            return localizedString;

        // Fallback: return the enum value as string
        return enumValue.ToString();
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

/// <summary>
/// 将整数转换为布尔值
/// </summary>
public class IntToBooleanConverter : IValueConverter
{
    public static readonly IntToBooleanConverter Instance = new();

    /// <summary>
    /// Without a parameter, int and long values map to value &gt; 0. With a parameter, the value
    /// must equal it: int with int, long with long, or int with a numeric string. For example, 3
    /// with "3" gives true, but a long 3 with "3" gives false. Any other combination gives false.
    /// </summary>
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // 当parameter为空时，检查value是否大于0
        if (parameter == null && value != null)
        {
            switch (value)
            {
                case int intValue:
                    return intValue > 0;
                case long longValue:
                    return longValue > 0;
            }
        }

        // 处理 int 类型的 value 和 parameter
        if (value is int valueInt && parameter is int paramInt)
            return valueInt == paramInt;
            
        // 处理 long 类型的 value 和 parameter  
        if (value is long valueLong && parameter is long paramLong)
            return valueLong == paramLong;
            
        // 处理字符串类型的 parameter
        if (value is int val && parameter is string str && int.TryParse(str, out var param))
            return val == param;
        
        return false;
    }

    /// <summary>
    /// One-way only: the binding source is never updated.
    /// </summary>
    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => BindingOperations.DoNothing;
}

/// <summary>
/// Generic converter that compares the bound enum value with a ConverterParameter
/// and returns true only when they are equal. Use with RadioButton.IsChecked.
/// Example: <RadioButton IsChecked="{Binding SortOrder, Converter={x:Static converters:EnumToBooleanConverter.Instance}, ConverterParameter={x:Static locates:SortOrder.Descending}}"/>
/// </summary>
public class EnumToBooleanConverter : IValueConverter
{
    public static readonly EnumToBooleanConverter Instance = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Boxed enum Equals needs the same enum type and value, so an int parameter never matches.
        // A null value gives null.
        return value == null ? (bool?)null : value.Equals(parameter);
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Only a checked button writes its parameter back. Unchecking returns DoNothing, so a
        // deselected RadioButton never overwrites the source.
        if (value is true)
            return parameter;
        return BindingOperations.DoNothing;
    }
}
