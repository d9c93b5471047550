/*
 * Searches a control's visual tree depth-first and returns the first descendant of type T,
 * filtered by Name when a name is given.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.VisualTree;


namespace Libs.UI
{
    public static class Utils
    {
        public static T? FindDescendant<T>(Control parent, string name) where T : class
        {
            if (parent is Visual v)
                foreach (var child in v.GetVisualChildren())
                {
                    // A null or empty name accepts any T. Each child is tested before its own
                    // subtree, so the first match in visual order wins.
                    if (child is T t)
                    {
                        if (string.IsNullOrEmpty(name))
                            return t;
                        else if (child.Name == name)
                            return t;
                    }

                    // Only Control children are searched recursively; visuals that are not
                    // controls are tested but their subtrees are skipped.
                    if (child is Control c)
                    {
                        var descendant = FindDescendant<T>(c, name);
                        if (descendant != null)
                            return descendant;
                    }
                }

            return null;
        }
    }
}
