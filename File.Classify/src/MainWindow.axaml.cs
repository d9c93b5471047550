/*
 * Sets up the main window with a new MainWindowViewModel as its data context. Files dropped onto
 * the window are sent as local paths to that view model's MainContentViewModel. The other handlers
 * back custom title-bar buttons that minimize, toggle maximize, or close the window.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Platform.Storage;
using Avalonia.Interactivity;
using File.Classify.Services;
using File.Classify.ViewModels;
using File.Classify.Views;
using ReactiveUI;
using System.Reactive;

namespace File.Classify
{
    /// <summary>
    /// 主窗口类
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            DataContext = new MainWindowViewModel();
            AddHandler(DragDrop.DropEvent, OnDrop);
        }

        /// <summary>
        /// Files dropped on the window are classified by the rules.
        /// </summary>
        private async void OnDrop(object? sender, DragEventArgs e)
        {
            // GetFiles can return null, which makes paths null; items with no local path give null
            // from TryGetLocalPath and are removed by OfType<string>.
            var paths = e.Data.GetFiles()?.Select(item => item.TryGetLocalPath()).OfType<string>().ToArray();
            if (paths is { Length: > 0 } && DataContext is MainWindowViewModel viewModel)
            {
                await viewModel.MainContentViewModel.HandleDroppedFiles(paths);
            }
        }

        private void MinimizeButton_Click(object? sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void MaximizeButton_Click(object? sender, RoutedEventArgs e)
        {
            // Toggles the state: a maximized window returns to Normal, and any other state becomes
            // Maximized.
            WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        private void CloseButton_Click(object? sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
