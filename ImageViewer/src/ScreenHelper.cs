/*
 * Reads the size, working area and scaling of a display for a control. GetScreenSize calls
 * GetScreen, which walks up from the control to its Window and asks that window's screens for the
 * one at pixel point (0,0). The bounds, working area and scale of that screen are then copied into
 * a ScreenSize.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.LogicalTree;
using Avalonia.Platform;
using Avalonia.Threading;
using System.Linq;

namespace ImageViewer;

public struct ScreenSize
{
    public int Width { get; set; }
    public int Height { get; set; }
    public int WorkingAreaWidth { get; set; }
    public int WorkingAreaHeight { get; set; }
    public double Scaling { get; set; }

    public ScreenSize(int width, int height, int workingAreaWidth, int workingAreaHeight, double scaling)
    {
        Width = width;
        Height = height;
        WorkingAreaWidth = workingAreaWidth;
        WorkingAreaHeight = workingAreaHeight;
        Scaling = scaling;
    }
}
public static class ScreenHelper
{
    public static ScreenSize GetScreenSize(Control control)
    {
        var screen = GetScreen(control);
        if (screen == null)
        {
            // When no screen is found, the result is a default ScreenSize with all sizes and the
            // scaling at zero.
            return new ScreenSize();
        }
        return new ScreenSize()
        {
            Width = screen.Bounds.Width,
            Height = screen.Bounds.Height,
            WorkingAreaWidth = screen.WorkingArea.Width,
            WorkingAreaHeight = screen.WorkingArea.Height,
            Scaling = screen.Scaling
        };
    }

    public static Screen GetScreen(Control control)
    {
        // The control or one of its logical ancestors must be a Window, otherwise First throws.
        var window = control.GetSelfAndLogicalAncestors().OfType<Window>().First();
        return window.Screens.ScreenFromPoint(new PixelPoint()) as Screen;
    }
}
