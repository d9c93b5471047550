/*
 * Describes one list column: its header text, the item property it binds to, its default width,
 * its alignment and the key it sorts by.
 */
using Avalonia.Layout;
using File.Explorer.Properties;
using File.Model;

namespace File.Explorer;

public class ColumnHeaderInfo
{
    public SortByType SortByType { get; set; }
    public string Text { get; set; } = "";
    public string BindingPath { get; set; } = "";
    public double Width { get; set; } = 120;
    public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Left;
}
