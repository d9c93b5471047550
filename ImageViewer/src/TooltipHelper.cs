/*
 * Shows a brief overlay message through one shared ToolTipMessage, which must be assigned to the
 * static property before any call has an effect. Each public entry point forwards to the private
 * overload. On the UI thread, that overload places the control at the center or near the bottom,
 * fills it and makes it opaque. It then starts a one-shot timer that sets the opacity to zero once
 * the interval has passed.
 */
using System;
using Avalonia.Media;
using Avalonia.Threading;
using IconPacks.Avalonia.PhosphorIcons;

namespace ImageViewer;

public static class TooltipHelper
{
    public static ToolTipMessage ToolTipMessage { get; set; }

    private static void ShowTooltipMessage(string message, PackIconPhosphorIconsKind? kind, bool center, TimeSpan interval)
    {
        Dispatcher.UIThread.Invoke(() =>
        {
            var tooltip = ToolTipMessage;
            if (tooltip == null) return;
             
            tooltip.Margin = center ? new Avalonia.Thickness(0) : new Avalonia.Thickness(0, 0, 0, 15);
            tooltip.VerticalAlignment = center ? Avalonia.Layout.VerticalAlignment.Center : Avalonia.Layout.VerticalAlignment.Bottom;

            tooltip.IsVisible = true;
            tooltip.ShowMessage(message, kind);
            tooltip.Opacity = 1;

            // Each call creates its own timer, so with overlapping calls the earliest timer to end
            // hides the newer message too; IsVisible stays true and only the opacity changes.
            var timer = new Avalonia.Threading.DispatcherTimer { Interval = interval };
            timer.Tick += (_, _) =>
            {
                Dispatcher.UIThread.Invoke(() =>
                {
                    var tip = ToolTipMessage;
                    if (tip != null) tip.Opacity = 0;
                });
                timer.Stop();
            };
            timer.Start();
        });
    }

    public static void ShowTooltipMessage(string message, bool center = true, TimeSpan? interval = null)
        => ShowTooltipMessage(message, null, center, interval ?? TimeSpan.FromSeconds(1));

    public static void ShowTooltipBegin()
        => ShowTooltipMessage(null, PackIconPhosphorIconsKind.SkipBack, center: true, TimeSpan.FromSeconds(1));

    public static void ShowTooltipEnd()
        => ShowTooltipMessage(null, PackIconPhosphorIconsKind.SkipForward, center: true, TimeSpan.FromSeconds(1));
     
}
