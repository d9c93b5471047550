/*
 * Holds one navigation menu entry: its header text, whether it is only a separator, and the filter
 * item it carries.
 */
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using File.Model;
#pragma warning disable CS0618 // Type or member is obsolete

namespace File.Explorer;

public class NavMenuItemInfo
{
    public string Header { get; set; }
    public bool IsSeparator { get; set; }
    public SelectFilterItem SelectFilterItem { get; set; }
}
