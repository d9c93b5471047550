/*
 * Hosts the gallery list box and forwards user input to the GalleryControlModel taken from the
 * data context. Wheel, arrow-key and tile-press input become selection calls on that model. When
 * the model's SelectedIndex changes, the matching list container gets keyboard focus. A double tap
 * is passed on to whoever is subscribed to EventHandlerGalleryDoubleTapped.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using System;
using System.Runtime.CompilerServices;

namespace ImageViewer;

public partial class GalleryControl : UserControl
{
    public EventHandler EventHandlerGalleryDoubleTapped { get; set; }

    public GalleryControlModel Model { get; set; }

    public GalleryControl()
    {
        // Subscribed before InitializeComponent, so a data context assigned while the markup loads
        // still sets Model.
        DataContextChanged += GalleryControl_DataContextChanged;
        InitializeComponent();
        // A pressed tile selects its own item.
        AddHandler(GalleryItemControl.ItemSelectedEvent, (s, e) =>
            Model?.SelectContent((e.Source as GalleryItemControl)?.GalleryItemControlModel));
    }

    private void GalleryControl_DataContextChanged(object sender, EventArgs e)
    {
        // A context of any other type leaves Model null, which turns every selection call below
        // into a no-op.
        Model = this.DataContext as GalleryControlModel;
        if (Model != null)
        {
            Model.PropertyChanged += GalleryControlModel_PropertyChanged;
        }
    }

    private void GalleryControlModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(GalleryControlModel.SelectedIndex))
        {
            if (Model?.SelectedIndex >= 0)
            {
                // ContainerFromIndex gives null for an item that has no realized container, so
                // focus only moves to containers the list box has created.
                var listItem = listBox.ContainerFromIndex(Model.SelectedIndex) as ListBoxItem;
                if (listItem != null)
                {
                    listItem.Focus();
                }
            }
        }
    }

    private void ScrollViewer_PointerWheelChanged(object? sender, PointerWheelEventArgs e)
    {
        // A positive delta on either axis steps back. Zero or negative steps forward, e.g. Delta
        // (0, -1) selects the next item.
        if (e.Delta.X > 0 || e.Delta.Y > 0)
        {
            GallerySelectPrev();
        }
        else
        {
            GallerySelectNext();
        }
    }

    private void ListBox_KeyDown(object? sender, Avalonia.Input.KeyEventArgs e)
    {
        if (e.Key == Key.Right || e.Key == Key.Down)
        {
            GallerySelectNext();
            // Marking the key handled stops later handlers on the route from also acting on it.
            e.Handled = true;
        }
        else
            if (e.Key == Key.Left || e.Key == Key.Up)
        {
            GallerySelectPrev();
            e.Handled = true;
        }
    }

    public void GallerySelectNext()
    {
        Model?.SelectNext();
    }

    public void GallerySelectPrev()
    {
        Model?.SelectPrev();
    }

    private void ListBox_DoubleTapped(object? sender, Avalonia.Input.TappedEventArgs e)
    {
        this.EventHandlerGalleryDoubleTapped?.Invoke(this, EventArgs.Empty);
    }
}
