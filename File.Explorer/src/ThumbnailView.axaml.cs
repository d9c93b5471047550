/*
 * A user control that carries a thumbnail size (default 50) and selection and drag-over flags as
 * styled properties, which styles and bindings can read or set. It keeps a typed Model reference
 * matching its DataContext. In the designer it is given a sample folder as its context.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Styling;

namespace File.Explorer;

public partial class ThumbnailView : UserControl
{
    public static readonly StyledProperty<int> ThumbnailSizeProperty =
        AvaloniaProperty.Register<ThumbnailView, int>(nameof(ThumbnailSize),50);

    public int ThumbnailSize
    {
        get => GetValue(ThumbnailSizeProperty);
        set => SetValue(ThumbnailSizeProperty, value);
    }
    
    public static readonly StyledProperty<bool> IsSelectedProperty =
        AvaloniaProperty.Register<ThumbnailView, bool>(nameof(IsSelected), false);

    public bool IsSelected
    {
        get => GetValue(IsSelectedProperty);
        set => SetValue(IsSelectedProperty, value);
    }

    /// <summary>
    /// No default is passed, so the flag starts as false.
    /// </summary>
    public static readonly StyledProperty<bool> IsDragOverProperty =
        AvaloniaProperty.Register<ThumbnailView, bool>(
            nameof(IsDragOver));

    public bool IsDragOver
    {
        get => GetValue(IsDragOverProperty);
        set => SetValue(IsDragOverProperty, value);
    }

    public FileFolderItem Model { get; set; }

    public ThumbnailView()
    {
        // Only in designer:
        if (Design.IsDesignMode)
        {
            Design.SetDataContext(this, new FolderItem(@"C:\Windows"));
        }
        
        // Subscribing before InitializeComponent means a DataContext set while the XAML loads also
        // updates Model.
        this.DataContextChanged += ThumbnailView_DataContextChanged;
        InitializeComponent();
        // The image field is only assigned by InitializeComponent, so this must follow it.
        image.AttachedToVisualTree += ThumbnailView_AttachedToVisualTree;
    }

    private void ThumbnailView_AttachedToVisualTree(object? sender, VisualTreeAttachmentEventArgs e)
    {
    }

    private void ThumbnailView_DataContextChanged(object? sender, EventArgs e)
    {
        // Any DataContext that is not a FileFolderItem, or a null one, leaves Model null.
        this.Model = DataContext as FileFolderItem;
    }
}
