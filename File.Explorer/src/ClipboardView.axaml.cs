/*
 * Code-behind for a user control whose constructor only loads its XAML layout.
 */
using Avalonia.Controls;

namespace File.Explorer
{
    /// <summary>
    /// 剪切板视图
    /// </summary>
    public partial class ClipboardView : UserControl
    {
        public ClipboardView()
        {
            InitializeComponent();
        }
    }
}
