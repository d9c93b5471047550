/*
 * Code-behind for a user control whose only logic is loading its XAML-declared content.
 */
namespace File.Explorer;

using System.IO;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using ImageViewer;
using VideoLib;

public partial class FilePreview : UserControl
{
    public FilePreview()
    {
        InitializeComponent();
    }
}
