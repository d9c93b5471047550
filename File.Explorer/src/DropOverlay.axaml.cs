/*
 * A window shown during outgoing drags that lists the dragged files. Once loaded, it ORs extra
 * extended window styles into its native handle through Win32. SetFileList forwards paths to the
 * fileImages element declared in the markup. Pressing Escape closes the window.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using System;
using System.Collections.Generic;

namespace File.Explorer;

public partial class DropOverlay : Window
{
    public DropOverlay()
    {
        // Subscribed before InitializeComponent; the styles are applied on Loaded because a native
        // handle is needed.
        this.Loaded += DropOverlay_Loaded;
        InitializeComponent();
    }

    private void DropOverlay_Loaded(object? sender, RoutedEventArgs e)
    {
        SetWinStyle();
    }

    private void SetWinStyle()
    {
        var hwnd = GetTopLevel(this)?.TryGetPlatformHandle()?.Handle;
        // Without a platform handle the window keeps its default styles.
        if (hwnd == null) return;
        var windowHandle = new Vanara.PInvoke.HWND(hwnd.Value);

        // 设置窗口为不活动状态
        var exStyle = (IntPtr)Vanara.PInvoke.User32.GetWindowLong(windowHandle, Vanara.PInvoke.User32.WindowLongFlags.GWL_EXSTYLE);
        // The existing extended styles are kept, and these flags are ORed in.
        exStyle |= (IntPtr)134217896;
        _ = Vanara.PInvoke.User32.SetWindowLong(windowHandle, Vanara.PInvoke.User32.WindowLongFlags.GWL_EXSTYLE, exStyle);
    }

    public void SetFileList(List<string> fileList)
    {
        fileImages.SetFileList(fileList);
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);

        if (e.Key == Key.Escape)
        {
            Close();
            e.Handled = true;
        }
    }
}
