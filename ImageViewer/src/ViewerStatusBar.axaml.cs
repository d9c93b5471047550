/*
 * Forwards status-bar button clicks to delegates on a ViewerStatusBarModel taken from the
 * DataContext. Each handler invokes its delegate only when both the model and that delegate are
 * non-null.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace ImageViewer
{
    public partial class ViewerStatusBar : UserControl
    {
        private ViewerStatusBarModel Model { get; set; }

        public ViewerStatusBar()
        {
            // Subscribed before InitializeComponent so a DataContext set while loading markup is
            // also captured; a DataContext of any other type sets Model to null, silencing every
            // button.
            DataContextChanged += (_, _) =>
                Model = DataContext as ViewerStatusBarModel;

            InitializeComponent();
        }

        private void FullScreen_Click(object? sender, RoutedEventArgs e)
        {
            Model?.FullScreenClicked?.Invoke(sender, EventArgs.Empty);
        }

        private void Rotate90CW_Click(object? sender, RoutedEventArgs e)
        {
            Model?.Rotate90CWClicked?.Invoke(sender, EventArgs.Empty);
        }

        private void Rotate90CCW_Click(object? sender, RoutedEventArgs e)
        {
            Model?.Rotate90CCWClicked?.Invoke(sender, EventArgs.Empty);
        }

        private void Prev_Click(object? sender, RoutedEventArgs e)
        {
            // Passes this control as sender, whereas the full-screen and rotate handlers pass on
            // the sender they received.
            Model?.PrevEvent?.Invoke(this, EventArgs.Empty);
        }

        private void Next_Click(object? sender, RoutedEventArgs e)
        {
            Model?.NextEvent?.Invoke(this, EventArgs.Empty);
        }
    }
}
