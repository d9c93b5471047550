using Avalonia;

namespace Libs.UI;

/// <summary>
///     Represents current window various status information
/// </summary>
public class WindowStatus
{
    /// <summary>
    ///     Gets or sets a value indicating whether current window is maximized or not
    /// </summary>
    public bool IsMaximized { get; set; }

    /// <summary>
    ///     Gets or sets current window actual or restore rectangle information
    /// </summary>
    public Rect WindowRect { get; set; } = new(0, 0, 0, 0);
}
