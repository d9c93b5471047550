/*
 * Avalonia user control whose Model property tracks its DataContext, becoming null whenever the
 * DataContext is not a BatchRenameViewModel.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input.Platform;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using File.Rename.Properties;
using IconPacks.Avalonia.PhosphorIcons;
using Libs.UI;

namespace File.Rename;

public partial class BatchRenameView : UserControl
{
    public BatchRenameView()
    {
        // Subscribed before InitializeComponent, so a DataContext set while the XAML loads also
        // updates Model.
        DataContextChanged += RenameView_DataContextChanged;
        InitializeComponent();
    }

    private void RenameView_DataContextChanged(object? sender, EventArgs e)
        => Model = DataContext as BatchRenameViewModel;

    public BatchRenameViewModel? Model { get; set; }
}
