/*
 * Opens the batch rename view model in a window and keeps Model in step with the DataContext.
 */
using Avalonia.Controls;
using Utils;

namespace File.Rename;

public partial class BatchRenameWindow : Window
{
  public BatchRenameViewModel? Model { get; set; }
  public bool DialogResult { get; private set; }

  public BatchRenameWindow()
  {
    InitializeComponent();
    DataContextChanged += RenameWindow_DataContextChanged;
  }

  public BatchRenameWindow(BatchRenameViewModel viewModel) : this()
  {
    DataContext = viewModel;
  }

  private void RenameWindow_DataContextChanged(object? sender, EventArgs e)
    => Model = DataContext as BatchRenameViewModel;


  /// <summary>
  /// Returns false without opening a window for a null or empty list, and true otherwise. With a
  /// parent it waits for the modal window to close; without one it returns as soon as the window is
  /// shown.
  /// </summary>
  public static async Task<bool> ShowRenameDialog(Window? parentWindow, List<string> fullPaths)
  {
    if (fullPaths == null || fullPaths.Count == 0)
    {
      return false;
    }

    var model = new BatchRenameViewModel(fullPaths);
    var renameWindow = new BatchRenameWindow(model);
    if (parentWindow != null)
    {
      await renameWindow.ShowDialog(parentWindow);
    }
    else
    {
      renameWindow.Show();
    }
    return true;
  }
}
