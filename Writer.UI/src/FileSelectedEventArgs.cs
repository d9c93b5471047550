using Avalonia.Interactivity;

namespace Writer.UI;

/// <summary>
/// Raised by the folder panel when a file is double-clicked.
/// </summary>
public class FileSelectedEventArgs : RoutedEventArgs
{
    public FileSelectedEventArgs(RoutedEvent routedEvent) : base(routedEvent)
    {
    }

    public string FullFileName { get; set; }
}
