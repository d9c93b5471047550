/*
 * Names which single scroll axis applies, if any.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;

namespace ImageViewer;
internal enum CanScrollDirection
{
    /// <summary>
    /// Being zero, None is the default value.
    /// </summary>
    None,
    Vertical,
    Horizontal
}
