/*
 * Code-behind for the toolbar control, which only loads its markup.
 */
using Avalonia.Controls;

namespace ImageViewer;

public partial class ViewerToolBar : UserControl
{
    public ViewerToolBar()
    {
        InitializeComponent();
    }
}
