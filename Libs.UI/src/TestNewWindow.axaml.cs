/*
 * Test window whose two click handlers each show the same error toast with a fixed message.
 */
using Avalonia.Controls;
using Avalonia.Input;

namespace Libs.UI;

public partial class TestNewWindow : NewWindow
{
    public TestNewWindow()
    {
        InitializeComponent();
    }

    private void ShowMsg_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        ShowErrorToast("测试消息");
    }

    private void MenuItem_Click_1(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        ShowErrorToast("测试消息");
    }
}
