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
        // Enter applies the name when Apply is enabled, closes the window and is marked handled so
        // it goes no further (this runs before the default Apply button would see the key).
        if (e.Key == Key.Enter)
        {
            if (RenameOneView.Model.IsApplyEnable)
            {
                RenameOneView.Model.ApplyChanges();
            }
            Close();
            e.Handled = true;
        }
    }
}
