/*
 * User control for one gallery entry: any pointer press on it raises a bubbling ItemSelected
 * routed event so an ancestor can react, and each DataContext change re-reads the context into
 * GalleryItemControlModel.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using System;

namespace ImageViewer;

public partial class GalleryItemControl: UserControl {
    /// <summary>
    /// The CLR event wrapper stores handlers in Avalonia's routed-event system, so ancestors can
    /// also subscribe through ItemSelectedEvent.
    /// </summary>
    public event EventHandler<Avalonia.Interactivity.RoutedEventArgs> ItemSelected {
        add => AddHandler(ItemSelectedEvent, value);
        remove => RemoveHandler(ItemSelectedEvent, value);
    }

    /// <summary>
    /// Registered with ImageBrowserControl as owner type; Bubble routing sends the event from this
    /// control up through its ancestors.
    /// </summary>
    public static readonly Avalonia.Interactivity.RoutedEvent<Avalonia.Interactivity.RoutedEventArgs>
        ItemSelectedEvent =
            Avalonia.Interactivity.RoutedEvent.Register<ImageBrowserControl, Avalonia.Interactivity.RoutedEventArgs>(
                "ItemSelected", Avalonia.Interactivity.RoutingStrategies.Bubble);

    public GalleryItemControlModel GalleryItemControlModel { get; set; }

    private void GalleryItemControl_PointerPressed(object sender, PointerPressedEventArgs e) {
        // The args carry only the routed event; a listener has to take the item from the event
        // source.
        Avalonia.Interactivity.RoutedEventArgs selectEvent = new Avalonia.Interactivity.RoutedEventArgs(
            GalleryItemControl.ItemSelectedEvent);
        RaiseEvent(selectEvent);
    }

    private void GalleryItemControl_DataContextChanged(object sender, EventArgs e) {
        // The as-cast leaves this null when the DataContext is null or of another type.
        this.GalleryItemControlModel = this.DataContext as GalleryItemControlModel;
    }


    public GalleryItemControl() {
        this.InitializeComponent();
        PointerPressed += GalleryItemControl_PointerPressed;
        DataContextChanged += GalleryItemControl_DataContextChanged;
    }
}
