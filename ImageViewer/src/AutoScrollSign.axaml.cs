/*
 * Code-behind for a Border-derived control whose content is loaded from its XAML.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace ImageViewer;

public partial class AutoScrollSign : Border
{
    public AutoScrollSign()
    {
        InitializeComponent();
    }
    

    
}
