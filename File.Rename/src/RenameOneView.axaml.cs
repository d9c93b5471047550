/*
 * Binds the view to a new view model and, once loaded, focuses the name box with the base name
 * selected so typing keeps the extension.
 */
using System.IO;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Utils;

namespace File.Rename;

public partial class RenameOneView : UserControl
{
    public RenameOneViewModel Model { get; set; }

    public RenameOneView()
    {
        Model = new RenameOneViewModel();
        DataContext = Model;
        InitializeComponent();

        Loaded += (s, e) =>
        {
            textBoxName.Focus();
            // For "report.txt" this yields "report", so characters 0 to 6 are selected and ".txt"
            // stays unselected.
            string? name = Path.GetFileNameWithoutExtension(textBoxName.Text);
            if (!string.IsNullOrWhiteSpace(name))
            {
                textBoxName.SelectionStart = 0;
                textBoxName.SelectionEnd = name.Length;
            }
            else
            {
                // A name such as ".gitignore" has an empty base name, so the whole text is
                // selected instead.
                textBoxName.SelectAll();
            }
        };
    }
}
