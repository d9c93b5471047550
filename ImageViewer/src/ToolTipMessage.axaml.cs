/*
 * Shows either a text message or a Phosphor icon, never both at once. ShowMessage uses non-empty
 * text first, falls back to the icon, and hides both parts when neither is given.
 */
using Avalonia.Controls;
using Avalonia.Media;
using IconPacks.Avalonia.PhosphorIcons;

namespace ImageViewer;

public partial class ToolTipMessage : UserControl
{
    public ToolTipMessage()
    {
        InitializeComponent();
    }

    private void ShowIcon(PackIconPhosphorIconsKind? kind)
    {
        if (!kind.HasValue) return;
        // This icon control is never shown; it only produces the geometry for the chosen kind, and
        // its Data is handed to the PathIcon element.
        PackIconPhosphorIcons pathIcon = new PackIconPhosphorIcons();
        pathIcon.Kind = kind.Value;

        ToolTipMessageText.IsVisible = false;
        PathIcon.IsVisible = true;
        PathIcon.Data = pathIcon.Data;
    }

    private void ShowText(string message)
    {
        ToolTipMessageText.Text = message;
        ToolTipMessageText.IsVisible = true;
        PathIcon.IsVisible = false;
    }

    public void ShowMessage(string message, PackIconPhosphorIconsKind? kind)
    {
        if (!string.IsNullOrEmpty(message))
        {
            ShowText(message);
            return;
        }
        else if (kind.HasValue)
        {
            ShowIcon(kind);
            return;
        }
        ToolTipMessageText.IsVisible = false;
        PathIcon.IsVisible = false;
    }
   
}
