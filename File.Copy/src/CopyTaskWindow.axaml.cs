using Avalonia.Controls;

namespace File.Copy;

/// <summary>
/// One task's own window: its DataContext is the CopyTaskModel that CopyTaskView shows.
/// </summary>
public partial class CopyTaskWindow : Window
{
    public CopyTaskWindow()
    {
        InitializeComponent();
    }
}
