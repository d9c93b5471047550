/*
 * Shows one image file from an ImageBrowserControlModel and turns clicks and pointer moves near
 * the left or right edges into NavLeft and NavRight events. Setting a model as DataContext, or
 * changing its FullFileName afterwards, calls LoadFile. LoadFile pushes the path into the nested
 * ImageViewerControlModel, loads the bitmap on a worker thread and applies it on the UI thread
 * only if that path is still current. Rotation and DoAction are passed to the first
 * ImageViewerControl found below this control.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media.Imaging;
using Avalonia.VisualTree;
using ImageLib;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Utils;

namespace ImageViewer
{
    public partial class ImageBrowserControl : UserControl
    {
        /// <summary>
        /// Wraps the routed NavRightEvent as a CLR event so handlers can be attached with ordinary
        /// += syntax.
        /// </summary>
        public event EventHandler<RoutedEventArgs> NavRight
        {
            add => AddHandler(NavRightEvent, value);
            remove => RemoveHandler(NavRightEvent, value);
        }
        public event EventHandler<RoutedEventArgs> NavLeft
        {
            add => AddHandler(NavLeftEvent, value);
            remove => RemoveHandler(NavLeftEvent, value);
        }

        /// <summary>
        /// Direct routing means the event is delivered only to handlers on this control itself and
        /// does not bubble to ancestors.
        /// </summary>
        public static readonly RoutedEvent<RoutedEventArgs> NavRightEvent =
            RoutedEvent.Register<ImageBrowserControl, RoutedEventArgs>(nameof(NavRight), RoutingStrategies.Direct);

        public static readonly RoutedEvent<RoutedEventArgs> NavLeftEvent =
            RoutedEvent.Register<ImageBrowserControl, RoutedEventArgs>(nameof(NavLeft), RoutingStrategies.Direct);

        public ImageBrowserControlModel? Model { get; set; }
        /// <summary>
        /// Replaced on each load so a newer LoadFile can cancel the one still running.
        /// </summary>
        private CancellationTokenSource _cancellationToken = new ();

        public ImageBrowserControl()
        {
            // Subscribing before InitializeComponent means a DataContext set while the XAML is
            // being initialized still reaches the handler.
            DataContextChanged += ImageBrowserControl_DataContextChanged;
            this.InitializeComponent();
        }

        public void Rotate90CW()
        {
            // Searches the visual tree, so this does nothing until the inner viewer has been
            // attached and rendered.
            var imageViewer = this.GetVisualDescendants()
                .OfType<ImageViewerControl>()
                .FirstOrDefault();

            imageViewer?.Rotate90CW();
        }

        public void Rotate90CCW()
        {
            var imageViewer = this.GetVisualDescendants()
                .OfType<ImageViewerControl>()
                .FirstOrDefault();
                
            imageViewer?.Rotate90CCW();
        }

        private void ImageBrowserControl_DataContextChanged(object? sender, EventArgs e)
        {
            // The `as` cast leaves Model null for any other DataContext type, and every handler
            // below then returns early.
            this.Model = DataContext as ImageBrowserControlModel;
            if (Model is not null)
            {
                Model.PropertyChanged += Model_PropertyChanged;
                LoadFile(Model.FullFileName);
            }
        }

        private void Model_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            var model = Model;
            if (model is null)
            {
                return;
            }

            if (e.PropertyName == nameof(model.FullFileName))
            {
                LoadFile(model.FullFileName);
            }
        }

        /// <summary>
        /// The left and right nav flags are cleared only when the pointer position, taken relative
        /// to this control, falls outside Bounds.
        /// </summary>
        private void NavButtons_PointerExited(object? sender, PointerEventArgs e)
        {
            var model = Model;
            if (model is null)
            {
                return;
            }

            var position = e.GetPosition(this);
            if (Bounds.Contains(position))
            {
                return;
            }

            model.LeftNavVisible = false;
            model.RightNavVisible = false;
        }

        private void NavButtons_PointerMoved(object? sender, PointerEventArgs e)
        {
            var model = Model;
            if (model is null)
            {
                return;
            }

            var position = e.GetPosition(this);
            // Each edge zone is 50 units wide. For example, with a width of 800, X = 20 shows only
            // the left button, X = 780 (above 750) shows only the right one, and X = 400 hides
            // both.
            if (position.X < 50)
            {
                model.LeftNavVisible = true;
                model.RightNavVisible = false;
            }
            else if (position.X > Bounds.Width - 50)
            {
                model.LeftNavVisible = false;
                model.RightNavVisible = true;
            }
            else
            {
                model.LeftNavVisible = false;
                model.RightNavVisible = false;
            }
        }

        /// <summary>
        /// Re-raises navigation requests from the inner viewer as this control's own events, so
        /// outside code subscribes in one place.
        /// </summary>
        private void ImageViewerControl_NavLeft(object? sender, RoutedEventArgs e)
        {
            var navLeftEventArgs = new RoutedEventArgs(NavLeftEvent);
            this.RaiseEvent(navLeftEventArgs);
        }

        private void ImageViewerControl_NavRight(object? sender, RoutedEventArgs e)
        {
            var navRightEventArgs = new RoutedEventArgs(NavRightEvent);
            this.RaiseEvent(navRightEventArgs);
        }

        private void Left_Click(object? sender, RoutedEventArgs e)
        {
            var navLeftEventArgs = new RoutedEventArgs(NavLeftEvent);
            this.RaiseEvent(navLeftEventArgs);
        }
        private void Right_Click(object? sender, RoutedEventArgs e)
        {
            var navRightEventArgs = new RoutedEventArgs(NavRightEvent);
            this.RaiseEvent(navRightEventArgs);
        }

        private void LoadFile(string fullFileName)
        {
            var model = Model;
            if (model is not null)
            {
                // The path and the cleared image are set before the existence check, so a missing
                // file leaves an empty viewer that shows the new name.
                model.ImageViewerControlModel.FullFileName = fullFileName;
                model.ImageViewerControlModel.ImageSource = null;
                if (string.IsNullOrEmpty(fullFileName) || System.IO.File.Exists(fullFileName) == false)
                {
                    return;
                }

                model.ImageViewerControlModel.IsLoading = true;
                // Cancelling the previous source stops an earlier load that has not finished
                // before the new one starts.
                _cancellationToken.Cancel();
                _cancellationToken = new CancellationTokenSource();
                _ = Task.Run(async () =>
                {
                    try
                    {
                        var cancellationToken = _cancellationToken;
                        // This captured path is compared on the UI thread so that a slow load of
                        // an older file cannot overwrite a newer selection.
                        var fullFileNameTemp = fullFileName;
                        var bitmap = await ImageHelper.LoadBitmapAsync(fullFileName, cancellationToken.Token);

                        //如果没有大图, 就取缩略图
                        bitmap ??= model.GetGalleryControlModel?.GetGalleryItemControlModel(fullFileName)?.ThumbImage;
                        if (bitmap is not null)
                        {
                            Dispatcher.UIThread.Invoke(() =>
                            {
                                if (fullFileNameTemp == model.ImageViewerControlModel.FullFileName)
                                {
                                    model.ImageViewerControlModel.ImageSource = bitmap;
                                }
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        // Cancellation and load failures end up here, and the exception is logged
                        // rather than allowed to escape the background task.
                        Logger.Error(ex);
                    }

                    // This runs after both success and failure, so the loading indicator is always
                    // cleared once this attempt ends.
                    Dispatcher.UIThread.Invoke(() => model.ImageViewerControlModel.IsLoading = false);
                });
            }
        }

        public void DoAction()
        {
            // Unlike the rotate methods, this searches the logical tree under imageViewParent
            // instead of the visual tree under this control.
            var c = imageViewParent.GetLogicalDescendants()
                .OfType<ImageViewerControl>()
                .FirstOrDefault();
            c?.DoAction();
        }
    }
}
