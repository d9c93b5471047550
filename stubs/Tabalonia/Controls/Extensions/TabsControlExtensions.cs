// Stand-in for Tabalonia's extensions (the package is not served here).
using Avalonia.Controls.Primitives;

namespace Tabalonia.Controls.Extensions;

public static class TabsControlExtensions
{
    /// <summary>Leaves no tab selected.</summary>
    public static void RemoveAllSelection(this SelectingItemsControl control)
    {
        control.SelectedItem = null;
    }
}
