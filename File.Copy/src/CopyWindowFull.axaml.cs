/*
 * Window that only loads its markup-defined layout when constructed.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace File.Copy;

public partial class CopyWindowFull : Window
{
    public CopyWindowFull()
    {
        InitializeComponent();
    }
}
