/*
 * Starts the Avalonia application: it loads the XAML paired with App and, under the classic
 * desktop lifetime, creates MainWindow as the main window before finishing base initialization.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Semi.Avalonia;

namespace File.Classify
{
    /// <summary>
    /// 应用程序类，负责初始化Avalonia应用程序
    /// </summary>
    public class App : Avalonia.Application
    {
        /// <summary>
        /// 初始化应用程序，加载XAML资源
        /// </summary>
        public override void Initialize()
        {
            AvaloniaXamlLoader.Load(this);
        }

        /// <summary>
        /// 框架初始化完成后调用，设置主窗口
        /// </summary>
        public override void OnFrameworkInitializationCompleted()
        {
            if (ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop)
            {
                // Other lifetimes get no window from this method.
                desktop.MainWindow = new MainWindow();
            }

            base.OnFrameworkInitializationCompleted();
        }
    }
}
