/*
 * Shows a hosted viewer in its own window with a file toolbar, and ties the viewer's lifetime to
 * the window: replacing the viewer or closing the window calls Cleanup on it. Esc or Space closes
 * the window.
 */
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Input;
using Libs.UI;
using QuickView.Common;

namespace QuickView;

public partial class QuickViewWindow : NewWindow
{
    #region Fields

    private QuickView.Common.QuickViewer? _quickViewer;

    public QuickView.Common.QuickViewer? QuickViewer
    {
        get => _quickViewer;
        // Cleanup runs only when the old viewer is non-null and differs from the new one, so
        // assigning null also cleans up the old viewer.
        set
        {
            if (_quickViewer != value)
            {
                _quickViewer?.Cleanup();
            }
            _quickViewer = value;
        }
    }

    public Panel ViewerParentControl => quickViewControl.ViewerParentControl;
    #endregion

    #region Initialization

    public QuickViewWindow()
    {
        InitializeComponent();
        // The hosted viewer may not take the keyboard, so the window does, for Esc and Space.
        Opened += (s, e) => quickViewControl.Focus();

        Closing += (s, e) =>
        {
            QuickViewer?.Cleanup();
        };
    }

    #endregion

    public void SetFilePath(string filePath)
    {
        toolbar.FilePath = filePath;
    }

    protected override void UpdateMaximizeButtonIcon()
    {
        base.UpdateMaximizeButtonIcon();

        // Copies the frame's corner radius to the viewer panel and the shared context, so hosted
        // content matches the window's rounded corners.
        if (Libs.UI.Utils.FindDescendant<ContentPresenter>(this, "PART_MainContent") is { } control)
        {
            quickViewControl.CornerRadius = control.CornerRadius;
            QuickViewerManager.Instance.ContextObject.CornerRadius = control.CornerRadius;
        }
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);

        if (e.Key == Key.Escape || e.Key == Key.Space)
        {
            Close();
            e.Handled = true;
        }
    }
}
