/*
 * Hosts the image viewer window. The constructor registers image and video thumbnail handlers,
 * makes a new WindowImageViewerModel the data context, and wires status-bar events to rotation,
 * gallery navigation and full-screen toggling. The gallery row (gridMain row 2) and the
 * information column (gridImage column 2) are sized in two directions: visibility changes from the
 * status-bar model collapse or restore them through UpdateGallerySize and UpdateImageInfoSize, and
 * user resizing writes the new size back into the model through the SizeChanged handlers. Both
 * sizing methods also run on Opened, so the model's sizes apply once the window is shown.
 */
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using System;
using System.Linq;
using Avalonia.VisualTree;
using Avalonia.Input;
using Libs.UI;
using Avalonia;
using Avalonia.Controls;
using Avalonia.LogicalTree;

namespace ImageViewer
{
    public partial class WindowImageViewer : NewWindow
    {
        public WindowImageViewerModel Model { get; set; }
        public WindowImageViewer()
        {
            // The handlers are added to the shared ThumbnailManager instance on every construction
            // of this window, before the model is created.
            var imageThumbnailHandler = new ImageThumbnailHandler();
            File.Base.ThumbnailManager.Instance.AddThumbnailHandler(imageThumbnailHandler);

            var videoThumbnailHandler = new VideoLib.VideoThumbnailHandler();
            File.Base.ThumbnailManager.Instance.AddThumbnailHandler(videoThumbnailHandler);

            // DataContext is set before InitializeComponent so the XAML bindings find the model
            // when the markup loads.
            Model = new WindowImageViewerModel();
            DataContext = Model;
            InitializeComponent();
            this.Opened += WindowImageViewer_Opened;

            Model.ViewerStatusBarModel.PropertyChanged += ViewerStatusBarModel_PropertyChanged;
            Model.ViewerToolBarModel.PropertyChanged += ViewerToolBarModel_PropertyChanged;
            // These minimums are only a starting point; the Update*Size methods reset them to zero
            // when a panel is hidden and restore them when it is shown.
            gridMain.RowDefinitions[2].MinHeight = Model.GalleryMinHeight;
            gridImage.ColumnDefinitions[2].MinWidth = Model.ImageInfoMinWidth;


            Model.ViewerStatusBarModel.Rotate90CWClicked += (s, e) =>
            {
                // The browser control is looked up in the visual tree on each click rather than
                // cached; if none is found, the null-conditional call makes the click do nothing.
                ImageBrowserControl control = this.GetVisualDescendants().OfType<ImageBrowserControl>().FirstOrDefault();
                control?.Rotate90CW();
            };

            Model.ViewerStatusBarModel.Rotate90CCWClicked += (s, e) =>
            {
                ImageBrowserControl control = this.GetVisualDescendants().OfType<ImageBrowserControl>().FirstOrDefault();
                control?.Rotate90CCW();
            };
            Model.ViewerStatusBarModel.NextEvent += (s, e) =>
            {
                Model.GalleryControlModel.SelectNext();
            };

            Model.ViewerStatusBarModel.PrevEvent += (s, e) =>
            {
                Model.GalleryControlModel.SelectPrev();
            };
            Model.ViewerStatusBarModel.FullScreenClicked += (s, e) =>
            {
                // Full screen goes back to Normal, and any other state, Maximized included, goes
                // to FullScreen.
                WindowState = WindowState == WindowState.FullScreen ? WindowState.Normal : WindowState.FullScreen;
            };
        }

        private void ViewerToolBarModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewerToolBarModel.Name))
            {
                this.Title = Model.ViewerToolBarModel.Name;
            }
        }

        private void WindowImageViewer_Opened(object? sender, EventArgs e)
        {
            // Both sizes are applied here as well as on visibility changes, because the grids only
            // have their final layout once the window is open.
            UpdateImageInfoSize();
            UpdateGallerySize();
            // The gallery control is searched in the logical tree only once, on opening; if it is
            // absent, double-tap handling is never hooked up.
            var g = galleryContentControl.GetLogicalDescendants().OfType<GalleryControl>().FirstOrDefault();
            if (g != null)
            {
                g.EventHandlerGalleryDoubleTapped += (s, a) =>
                {
                    ImageBrowserControl imageBrowserControl = galleryImageBrowserControl.GetVisualDescendants().OfType<ImageBrowserControl>().FirstOrDefault();
                    imageBrowserControl?.DoAction();
                };
            }
        }

        /// <summary>
        /// Setting FullFileName on the model passes the path to every child model and points the
        /// gallery at the file's folder.
        /// </summary>
        public void ShowImage(string fullPath)
        {
            Model.FullFileName = fullPath;
        }

        private void ImageViewerControl_NavLeft(object? sender, RoutedEventArgs e)
        {
            Model.GalleryControlModel.SelectPrev();
        }

        private void ImageViewerControl_NavRight(object? sender, RoutedEventArgs e)
        {
            Model.GalleryControlModel.SelectNext();
        }

        private void ViewerStatusBarModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Each branch returns after handling, because one change matches at most one property
            // name.
            if (e.PropertyName == nameof(Model.ViewerStatusBarModel.GalleryVisible))
            {
                UpdateGallerySize();
                return;
            }
            if (e.PropertyName == nameof(Model.ViewerStatusBarModel.IsImageInformationVisible))
            {
                UpdateImageInfoSize();
                return;
            }
            if (e.PropertyName == nameof(Model.ViewerStatusBarModel.Scale))
            {
                // If the browser control or its Model does not exist yet, the new scale is dropped
                // and not applied later.
                ImageBrowserControl control = this.GetVisualDescendants().OfType<ImageBrowserControl>().FirstOrDefault();
                if (control != null && control.Model != null)
                {
                    control.Model.ImageViewerControlModel.Scale = Model.ViewerStatusBarModel.ImageSetting.Scale;
                }
            }
        }

        private void GalleryControl_SizeChanged(object? sender, Avalonia.Controls.SizeChangedEventArgs e)
        {
            // Size events before load are ignored, so layout passes during startup don't overwrite
            // the stored GalleryHeight.
            if (!this.IsLoaded) return;
            // The double row height is truncated to int. For example, 137.6 becomes 137, so the
            // next event compares 137.6 with 137 and writes 137 again.
            if (gridMain.RowDefinitions[2].Height.Value != Model.GalleryHeight)
            {
                Model.GalleryHeight = (int)gridMain.RowDefinitions[2].Height.Value;
            }
        }

        private void UpdateGallerySize()
        {
            // When hidden, MinHeight must be cleared along with Height; otherwise the row would
            // stay at least GalleryMinHeight (50) tall.
            if (Model.ViewerStatusBarModel.ImageSetting.GalleryVisible)
            {
                gridMain.RowDefinitions[2].Height = new GridLength(Model.GalleryHeight);
                gridMain.RowDefinitions[2].MinHeight = Model.GalleryMinHeight;
            }
            else
            {
                gridMain.RowDefinitions[2].Height = new GridLength(0);
                gridMain.RowDefinitions[2].MinHeight = 0;
            }
        }

        private void ImageInfo_SizeChanged(object? sender, Avalonia.Controls.SizeChangedEventArgs e)
        {
            if (!this.IsLoaded) return;
            // This works like GalleryControl_SizeChanged: it only runs after load, and the width
            // is truncated to int before it is stored.
            if (gridImage.ColumnDefinitions[2].Width.Value != Model.ImageInfoWidth)
            {
                Model.ImageInfoWidth = (int)gridImage.ColumnDefinitions[2].Width.Value;
            }
        }

        private void UpdateImageInfoSize()
        {
            // Clearing MinWidth together with Width lets the column collapse fully instead of
            // keeping ImageInfoMinWidth (100).
            if (Model.ViewerStatusBarModel.ImageSetting.IsImageInformationVisible)
            {
                gridImage.ColumnDefinitions[2].Width = new GridLength(Model.ImageInfoWidth);
                gridImage.ColumnDefinitions[2].MinWidth = Model.ImageInfoMinWidth;
            }
            else
            {
                gridImage.ColumnDefinitions[2].Width = new GridLength(0);
                gridImage.ColumnDefinitions[2].MinWidth = 0;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // The base handler runs first. Then Escape or Space closes the window and marks the
            // key as handled.
            base.OnKeyDown(e);
            if (e.Key == Key.Escape || e.Key == Key.Space)
            {
                Close();
                e.Handled = true;
            }
        }
    }
}
