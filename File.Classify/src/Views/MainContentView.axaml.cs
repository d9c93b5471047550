/*
 * Code-behind that builds this Avalonia control's XAML-declared layout when it is constructed.
 */
using System.IO;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace File.Classify.Views;

/// <summary>
/// 主内容区域视图 - 底部状态栏增强
/// </summary>
public partial class MainContentView : UserControl
{
    public MainContentView()
    {
        // Controls declared in the markup exist only after this call.
        InitializeComponent();
    }
}
