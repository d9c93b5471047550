/*
 * Avalonia control exposing its data context as a typed Model, kept in sync whenever the context
 * changes.
 */
using Avalonia.Controls;

namespace File.Rename;

public partial class RenameOperation : UserControl
{
    public BatchRenameOperationItem Model { get; set; }
    
    #pragma warning disable CS0618
    public RenameOperation()
    {
        // A context of any other type, or null, sets Model to null rather than keeping the
        // previous item.
        DataContextChanged += (_, _) => Model = DataContext as BatchRenameOperationItem;
        InitializeComponent();
    }
}
