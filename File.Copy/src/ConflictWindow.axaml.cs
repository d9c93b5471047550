/*
 * Dialog window that hosts the conflict view. OK sets IsOK and closes the window, Cancel closes it
 * with IsOK left false, and on opening the height is capped at 600.
 */
using Avalonia.Controls;

namespace File.Copy;

public partial class ConflictWindow : Window
{
    public bool IsOK { get; set; } = false;

    public ConflictWindow()
    {
        InitializeComponent();

        conflictView.OKEvent += (_, _) =>
        {
            IsOK = true;
            Close();
        };

        conflictView.CancelEvent += (_, _) => { Close(); };
    }

    protected override void OnOpened(EventArgs e)
    {
        base.OnOpened(e);

        // Manual sizing is set first so that the fixed height is not replaced by content-based
        // sizing.
        if (Height > 600)
        {
            SizeToContent = SizeToContent.Manual;
            Height = 600;
        }
    }

    protected override void OnResized(WindowResizedEventArgs e)
    {
        base.OnResized(e);

        WindowStartupLocation = WindowStartupLocation.CenterScreen;
    }
}
