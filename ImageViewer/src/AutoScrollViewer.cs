using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Threading;

namespace ImageViewer;

/// <summary>
/// A ScrollViewer with middle-click auto scrolling: a middle press where the content can scroll
/// shows an AutoScrollSign at the pointer, and while it shows, the content scrolls along that
/// axis at a speed that grows with the pointer's distance from the sign. The next press ends it.
/// </summary>
public class AutoScrollViewer : ScrollViewer
{
    private AutoScrollSign _sign;
    private Point _origin;
    private Point _pointer;
    private CanScrollDirection _direction;
    private readonly DispatcherTimer _timer;

    protected override Type StyleKeyOverride => typeof(ScrollViewer);

    public bool IsAutoScrolling => _direction != CanScrollDirection.None;

    public AutoScrollViewer()
    {
        _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(20) };
        _timer.Tick += (_, _) => ScrollStep();
    }

    /// <summary>
    /// One axis only: the vertical one when the content is taller than the view, else the
    /// horizontal one when it is wider.
    /// </summary>
    private CanScrollDirection GetCanScrollDirection()
    {
        if (Extent.Height > Viewport.Height)
            return CanScrollDirection.Vertical;
        if (Extent.Width > Viewport.Width)
            return CanScrollDirection.Horizontal;
        return CanScrollDirection.None;
    }

    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        if (IsAutoScrolling)
        {
            StopAutoScroll();
            e.Handled = true;
            return;
        }
        if (e.GetCurrentPoint(this).Properties.IsMiddleButtonPressed)
        {
            var direction = GetCanScrollDirection();
            if (direction != CanScrollDirection.None)
            {
                StartAutoScroll(e.GetPosition(this), direction);
                e.Handled = true;
                return;
            }
        }
        base.OnPointerPressed(e);
    }

    protected override void OnPointerMoved(PointerEventArgs e)
    {
        _pointer = e.GetPosition(this);
        base.OnPointerMoved(e);
    }

    protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
    {
        StopAutoScroll();
        base.OnDetachedFromVisualTree(e);
    }

    private void StartAutoScroll(Point origin, CanScrollDirection direction)
    {
        _origin = _pointer = origin;
        _direction = direction;
        _sign ??= new AutoScrollSign
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top,
            IsHitTestVisible = false
        };
        _sign.Margin = new Thickness(origin.X - 12, origin.Y - 24, 0, 0);
        if (AdornerLayer.GetAdornerLayer(this) is { } layer && !layer.Children.Contains(_sign))
        {
            AdornerLayer.SetAdornedElement(_sign, this);
            layer.Children.Add(_sign);
        }
        _timer.Start();
    }

    private void StopAutoScroll()
    {
        _direction = CanScrollDirection.None;
        _timer.Stop();
        if (_sign?.Parent is Panel panel)
            panel.Children.Remove(_sign);
    }

    /// <summary>
    /// Within 10 px of the sign nothing moves; past that, each tick moves a fifth of the extra
    /// distance, so 60 px below the sign scrolls 10 px per tick.
    /// </summary>
    private void ScrollStep()
    {
        var distance = _direction == CanScrollDirection.Vertical ? _pointer.Y - _origin.Y : _pointer.X - _origin.X;
        if (Math.Abs(distance) <= 10)
            return;
        var step = (distance - Math.Sign(distance) * 10) / 5;
        Offset = _direction == CanScrollDirection.Vertical
            ? Offset.WithY(Math.Clamp(Offset.Y + step, 0, Extent.Height - Viewport.Height))
            : Offset.WithX(Math.Clamp(Offset.X + step, 0, Extent.Width - Viewport.Width));
    }
}
