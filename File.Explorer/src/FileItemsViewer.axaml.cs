using Avalonia.Controls;

namespace File.Explorer;

/// <summary>
/// Hosts the file list and its status bar; its DataContext is a FileItemsViewerModel.
/// </summary>
public partial class FileItemsViewer : UserControl
{
    public FileItemsViewer()
    {
        InitializeComponent();
    }

    public void ActivateByTab()
    {
        fileListView.ActivateByTab();
    }
}
