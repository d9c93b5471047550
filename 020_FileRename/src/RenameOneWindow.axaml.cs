using Avalonia.Controls;
using Avalonia.Input;
using File.Rename.Properties;

namespace File.Rename;

public partial class RenameOneWindow : Window
{
    public string FullPath
    {
        get => RenameOneView.Model.FullPath;
        set => RenameOneView.Model.FullPath = value;
    }

    public RenameOneWindow()
    {
        InitializeComponent();
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        // Enter closes the window and is marked handled so it goes no further.
        if (e.Key == Key.Enter)
        {
            Close();
            e.Handled = true;
        }
    }
}
