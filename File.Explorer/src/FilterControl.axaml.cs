/*
 * Avalonia control that exposes a FileFolderFilter as a styled property, bound two-way by default
 * so the filter flows back to the bound source.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using File.Model;
#pragma warning disable CS0618 // Type or member is obsolete

namespace File.Explorer;

public partial class FilterControl : UserControl
{
    /// <summary>
    /// The default is one filter instance, created at registration and shared by every control left
    /// unset.
    /// </summary>
    public static readonly StyledProperty<FileFolderFilter> FileFolderFilterProperty =
        AvaloniaProperty.Register<FilterControl, FileFolderFilter>(
            nameof(FileFolderFilter), new FileFolderFilter(), defaultBindingMode: BindingMode.TwoWay);

    public FileFolderFilter FileFolderFilter
    {
        get => GetValue(FileFolderFilterProperty);
        set => SetValue(FileFolderFilterProperty, value);
    }

    public FilterControl()
    {
        // Loads the matching XAML layout.
        InitializeComponent();
    }
}
