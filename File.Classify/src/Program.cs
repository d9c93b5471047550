/*
 * Chooses between console modes and the desktop UI. When the first argument is --standalone,
 * --demo or --test, the matching demo or test runs and Main returns without starting Avalonia. Any
 * other argument, or none, starts the classic desktop lifetime with all arguments passed through.
 */
using Avalonia;
using System;
using File.Classify.Standalone;

namespace File.Classify
{
    // 程序入口点类
    // 这是应用程序的启动类，Avalonia会从这里开始初始化
    internal class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            // 检查命令行参数
            if (args.Length > 0 && args[0] == "--standalone")
            {
                // 运行独立演示
                StandaloneDemo.RunDemo();
                // Returning here keeps the UI from starting after a console run; only args[0] is
                // inspected.
                return;
            }
            else if (args.Length > 0 && args[0] == "--demo")
            {
                // 运行核心功能演示
                CoreDemo.RunDemo();
                return;
            }
            else if (args.Length > 0 && args[0] == "--test")
            {
                // 运行简化测试
                SimpleTest.RunAllTests();
                return;
            }

            // 正常的Avalonia UI启动
            BuildAvaloniaApp()
                .StartWithClassicDesktopLifetime(args);
        }

        // 构建Avalonia应用程序
        // 这个方法配置应用程序的基本设置，包括：
        // 1. 应用程序实例
        // 2. 平台检测（Windows/macOS/Linux）
        // 3. 字体设置
        // 4. 日志记录
        public static AppBuilder BuildAvaloniaApp()
            => AppBuilder.Configure<App>()
                .UsePlatformDetect()
                .WithInterFont()
                .LogToTrace();
    }
}
