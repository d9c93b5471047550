/*
 * Main window whose button handlers open the conflict, conflict summary and settings windows, or
 * register a new copy task in the shared task list and then open a window for it.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace File.Copy;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }

    private void OnConflictSummaryWindow(object sender, RoutedEventArgs e)
    {
        var window = new ConflictSummaryWindow();
        window.Show();
    }

    private void OnSettingWindow(object sender, RoutedEventArgs e)
    {
        var window = new SettingWindow();
        // Shown modally with this window as owner, unlike the other windows here, which open
        // independently.
        window.ShowDialog(this);
    }

    private void OnConflictWindow(object sender, RoutedEventArgs e)
    {
        var window = new ConflictWindow();
        window.Show();
    }

    private void OnShowMiniWindow(object sender, RoutedEventArgs e)
    {
        var copyTaskModel = CopyTaskListManager.Instance.AddNewCopyTask(new FileCopyOption()
        {
            Source = new List<string>() { @"D:\调试工具2", @"D:\调试工具" },
            Target = "D:\\temp2"
        });

        // The mini window binds to the task model returned by the shared list through its data
        // context.
        var window = new CopyTaskWindow() { DataContext = copyTaskModel };
        window.Show();
    }

    private void OnShowFullWindow(object sender, RoutedEventArgs e)
    {
        // The returned task is discarded, so the new task is reachable only through the shared
        // task list.
        CopyTaskListManager.Instance.AddNewCopyTask(new FileCopyOption
            {
                Source = new List<string> { @"D:\调试工具2", @"D:\调试工具" },
                Target = "D:\\temp2"
            });

        var window = new CopyWindowFull();
        window.Show();
    }
}
