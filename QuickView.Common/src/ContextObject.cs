/*
 * Holds the mutable state that a viewer shares with its host: the panel to draw into, an optional
 * corner radius and a window title, each with change notification.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using ReactiveUI;

namespace QuickView.Common;

public class ContextObject : ReactiveObject
{

    private Panel _viewerParentControl;
    private CornerRadius? _cornerRadius;
    private string _windowTitle;

    public Panel ViewerParentControl
    {
        get => _viewerParentControl;
        // RaiseAndSetIfChanged stores the value and raises a change notification only when the new
        // value differs from the old one.
        set => this.RaiseAndSetIfChanged(ref _viewerParentControl, value);
    }

    public CornerRadius? CornerRadius
    {
        get => _cornerRadius;
        set => this.RaiseAndSetIfChanged(ref _cornerRadius, value);
    }

    public string WindowTitle
    {
        get => _windowTitle;
        set => this.RaiseAndSetIfChanged(ref _windowTitle, value);
    }
}
