using System.Linq;
using System.Text.Json.Serialization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform;

namespace Libs.UI;

/// <summary>
/// Handles saving and restoring the last window location.
/// </summary>
public class WindowLocationService
{
    /// <summary>
    /// Handles the main window.
    /// </summary>
    [JsonIgnore]
    public Window? MainWindow { get; set; }

    /// <summary>
    /// Gets or sets the saved x-position of the window.
    /// </summary>
    public int? Left { get; set; }

    /// <summary>
    /// Gets or sets the saved y-position of the window.
    /// </summary>
    public int? Top { get; set; }

    /// <summary>
    /// Gets or sets the width of the window.
    /// </summary>
    public int? Width { get; set; }

    /// <summary>
    /// Gets or sets the height of the window.
    /// </summary>
    public int? Height { get; set; }

    /// <summary>
    /// Gets or sets the current WindowState of the window.
    /// </summary>
    public int? WindowState { get; set; }

    /// <summary>
    /// Restores the position and size to the window.
    /// </summary>
    public void Restore()
    {
        if (MainWindow is null)
        {
            return;
        }

        // Nothing is restored unless all five values were saved.
        if (Left is null || Top is null || Width is null || Height is null || WindowState is null)
        {
            return;
        }
        var position = new PixelPoint(Left.Value, Top.Value);
        // If no current screen's working area contains the saved top-left corner, the window keeps
        // its default placement.
        var screen = FindScreenContainingPositionInWorkingArea(position);
        
        if (screen is null)
        {
            return;
        }

        // Check that the position is not too close to the edge of the working area.
        if (Left.Value > (screen.WorkingArea.X + screen.WorkingArea.Width) - 50 || Top > (screen.WorkingArea.Y + screen.WorkingArea.Height) - 50)
        {
            return;
        }

        // Everything checks out, so we can safely apply these values.
        MainWindow.Position = position;
        MainWindow.Width = Width is not null ? Width.Value : MainWindow.Width;
        MainWindow.Height = Height is not null ? Height.Value : MainWindow.Height;
        MainWindow.WindowState = (Avalonia.Controls.WindowState)WindowState.Value;
    }

    /// <summary>
    /// Updates the saved window position and size.
    /// </summary>
    public void Update()
    {
        if (MainWindow is null)
        {
            return;
        }

        // Only a normal window stores its bounds. When maximized, the last normal bounds are kept,
        // so restoring and then un-maximizing returns to them.
        switch (MainWindow.WindowState)
        {
            case Avalonia.Controls.WindowState.Normal:
                {
                    Left = MainWindow.Position.X;
                    Top = MainWindow.Position.Y;
                    // The cast truncates, so a width of 800.6 is stored as 800.
                    Width = (int)MainWindow.Width;
                    Height = (int)MainWindow.Height;
                    break;
                }

            // A minimized window saves nothing, not even its state.
            case Avalonia.Controls.WindowState.Minimized:
                {
                    return;
                }

            case Avalonia.Controls.WindowState.Maximized:
                {
                    break;
                }

            default:
                {
                    break;
                }
        }

        WindowState = (int)MainWindow.WindowState;
    }

    private Screen? FindScreenContainingPositionInWorkingArea(PixelPoint position)
    {
        // Returns the first matching screen, or null when none matches or MainWindow is null.
        return MainWindow?.Screens.All.Where(screen => screen.WorkingArea.Contains(position)).FirstOrDefault();
    }
}
