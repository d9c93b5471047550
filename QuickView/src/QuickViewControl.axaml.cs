/*
 * Wraps the viewer panel declared in markup and exposes it so viewers can place content inside.
 */
using Avalonia.Controls;

namespace QuickView;

public partial class QuickViewControl : UserControl
{
    #region Initialization

    public Panel ViewerParentControl { get; set; }

    public QuickViewControl()
    {
        InitializeComponent();
        ViewerParentControl = panelViewer;
    }

    #endregion
}
