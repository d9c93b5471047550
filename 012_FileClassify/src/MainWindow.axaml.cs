using Avalonia.Controls;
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
            // Set after the XAML loads; the inner view takes its DataContext from
            // MainContentViewModel on this object.
            DataContext = new MainWindowViewModel();
        }
    }
}
