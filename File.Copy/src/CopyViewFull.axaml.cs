/*
 * Avalonia user control that creates its own view model and binds it as its data context.
 */
using Avalonia.Controls;

namespace File.Copy;
public partial class CopyViewFull : UserControl {
    public CopyViewFullModel Model { get; set; }

    public CopyViewFull() {
        Model = new();
        DataContext = Model;
        // In the designer previewer, the same model also becomes the design-time data context.
        if (Avalonia.Controls.Design.IsDesignMode)
            Avalonia.Controls.Design.SetDataContext(this, Model);

        InitializeComponent();
    }
}
