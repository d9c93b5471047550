/*
 * Shows the model's picture inside a scroll viewer, or a media player view while a video plays.
 * The picture sits in a border with a scale-then-translate render transform, and that scroll
 * viewer sits in a layout-rotating container. Changes to the model's ImageSource, Scale and
 * RotationAngle drive reset, zoom and rotation. SetSize turns the screen working area or the
 * control's bounds into a fitted box size and writes it back to the model, which the XAML binds to
 * the ImageBox. Wheel input chooses among zooming, scrolling and raising NavLeft/NavRight,
 * depending on the model's settings and the modifier keys. Zoom and pan do nothing until
 * InitializeZoom has set the transforms and the DataContext holds an ImageViewerControlModel.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using Avalonia.Utilities;
using Avalonia.VisualTree;
using ImageLib;
using IconPacks.Avalonia.PhosphorIcons;
using VideoLib;

namespace ImageViewer
{
    public partial class ImageViewerControl : UserControl
    {
        /// <summary>
        /// These four fields are static, so every instance of the control reads and writes the same
        /// transforms and drag points.
        /// </summary>
        private static ScaleTransform _scaleTransform;
        private static TranslateTransform _translateTransform;
        /// <summary>
        /// Pointer position, relative to this control, at the moment a drag starts.
        /// </summary>
        private static Point _start;
        /// <summary>
        /// Translation in effect when the drag started; Pan adds the pointer's movement to it.
        /// </summary>
        private static Point _origin;
        /// <summary>
        /// True from a left-button press on the border until any pointer release there; while set,
        /// Capture ignores new presses.
        /// </summary>
        private bool _captured;
        /// <summary>
        /// Set by every ZoomTo call that gets past its guards, including zooms to exactly 1, and
        /// cleared only by ResetZoom; Pan only works while it is true.
        /// </summary>
        private bool _isZoomed;
        /// <summary>
        /// Width in device-independent units reserved for the vertical scrollbar; GetImageSize
        /// multiplies it by the DPI scaling and subtracts it when scrolling is enabled.
        /// </summary>
        private int ScrollbarSize;

        public ImageViewerControl()
        {
            ScrollbarSize = 22;
            DataContextChanged += ImageViewerControl_DataContextChanged;
            SizeChanged += ImageViewerControl_SizeChanged;
            InitializeComponent();
            InitializeZoom();

            // Tunnel routing lets this handler see the wheel before the scroll viewer inside does,
            // and because it marks the event handled, every wheel action goes through
            // Main_OnPointerWheelChanged.
            AddHandler(PointerWheelChangedEvent, PreviewOnPointerWheelChanged,
                RoutingStrategies.Tunnel, false);
            AddHandler(Gestures.PointerTouchPadGestureMagnifyEvent, TouchMagnifyEvent,
                RoutingStrategies.Bubble, false);
            TooltipHelper.ToolTipMessage = toolTipMessage;
            // Starts at the top of a scrollable image once the control is in the tree.
            Loaded += (_, _) =>
            {
                if (Model?.ZoomSetting.ScrollEnabled ?? false)
                    ImageScrollViewer.ScrollToHome();
            };
            // At construction the DataContext is normally not yet the model, so this call returns
            // early.
            Reset();
        }

        public static readonly StyledProperty<IImage?> SourceProperty =
            AvaloniaProperty.Register<Image, IImage?>(nameof(Source));

        public static readonly StyledProperty<Stretch> StretchProperty =
            AvaloniaProperty.Register<Image, Stretch>(nameof(Stretch), Stretch.Uniform);

        public static readonly StyledProperty<StretchDirection> StretchDirectionProperty =
            AvaloniaProperty.Register<Image, StretchDirection>(nameof(StretchDirection), StretchDirection.Both);

        /// <summary>
        /// Direct routing raises the event only on this control, without bubbling, so listeners
        /// must attach to the control itself.
        /// </summary>
        public static readonly RoutedEvent<RoutedEventArgs> NavRightEvent =
            RoutedEvent.Register<ImageViewerControl, RoutedEventArgs>(nameof(NavRight), RoutingStrategies.Direct);

        public event EventHandler<RoutedEventArgs> NavRight
        {
            add => AddHandler(NavRightEvent, value);
            remove => RemoveHandler(NavRightEvent, value);
        }
        public static readonly RoutedEvent<RoutedEventArgs> NavLeftEvent =
            RoutedEvent.Register<ImageViewerControl, RoutedEventArgs>(nameof(NavLeft), RoutingStrategies.Direct);

        public event EventHandler<RoutedEventArgs> NavLeft
        {
            add => AddHandler(NavLeftEvent, value);
            remove => RemoveHandler(NavLeftEvent, value);
        }

        public IImage? Source
        {
            get => GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public Stretch Stretch
        {
            get => GetValue(StretchProperty);
            set => SetValue(StretchProperty, value);
        }

        public StretchDirection StretchDirection
        {
            get => GetValue(StretchDirectionProperty);
            set => SetValue(StretchDirectionProperty, value);
        }

        /// <summary>
        /// Set only by the DataContext handler; it keeps its previous value when the new
        /// DataContext is null or of another type.
        /// </summary>
        private ImageViewerControlModel? Model { get; set; }

        private void ImageViewerControl_SizeChanged(object? sender, SizeChangedEventArgs e)
        {
            UpdateSize();
        }

        private void UpdateSize()
        {
            // Does nothing until the model has an image; SetSize reads the size in pixels from the
            // source.
            if (Model?.ImageSource != null)
            {
                SetSize(Model.ImageSource.Size.Width, Model.ImageSource.Size.Height, Model.RotationAngle);
            }
        }

        private void ImageViewerControl_DataContextChanged(object? sender, EventArgs e)
        {
            if (DataContext != null)
            {
                // An exact type comparison, so a subclass of ImageViewerControlModel is not picked
                // up.
                if (DataContext?.GetType() == typeof(ImageViewerControlModel))
                {
                    Model = DataContext as ImageViewerControlModel;
                    if (Model != null)
                    {
                        Model.PropertyChanged += ImageViewerControlModel_PropertyChanged;
                    }
                }
            }
        }

        private void ImageViewerControlModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (Model == null)
            {
                return;
            }
            // A new image clears zoom and rotation, refits the box and stops any video playing in
            // the player view, if one has been realised.
            if (e.PropertyName == "ImageSource")
            {
                Reset();
                UpdateSize();
                mediaPlayerCtrl.GetLogicalDescendants().OfType<MediaPlayerView>().FirstOrDefault()?.Stop();
            }
            else if (e.PropertyName == "Scale")
            {
                // No point is passed, so the translation is left as it is and only the scale
                // changes.
                ZoomTo(null, Model.Scale, true);
            }
            else if (e.PropertyName == "RotationAngle")
            {
                // The second argument is ignored by that overload; only the angle is applied.
                Rotate(Model.RotationAngle, true);
            }
        }

        private void TouchMagnifyEvent(object? sender, PointerDeltaEventArgs e)
        {
            // A positive horizontal magnify delta zooms in about the touch position, which is
            // measured relative to this control.
            ZoomTo(e.GetPosition(this), e.Delta.X > 0);
        }

        public void PreviewOnPointerWheelChanged(object? sender, PointerWheelEventArgs e)
        {
            e.Handled = true;
            Main_OnPointerWheelChanged(e);
        }

        private void Main_OnPointerWheelChanged(PointerWheelEventArgs e)
        {
            if (Model == null)
            {
                return;
            }
            // These tests use exact equality, so Ctrl+Shift counts as neither Ctrl nor Shift.
            var ctrlKeyPressed = e.KeyModifiers == KeyModifiers.Control;
            var shiftKeyPressed = e.KeyModifiers == KeyModifiers.Shift;
            // Wheel down (negative Y) means scroll down, next item (NavRight) or zoom out; a zero
            // delta takes the up, NavLeft and zoom-in path.
            var reverse = e.Delta.Y < 0;
            // Navigates when scrolling is off or Shift alone is held; otherwise it scrolls one
            // line while the vertical bar is Visible or Auto, and navigates when the bar is
            // hidden.
            void ScrollOrNavigate()
            {
                if (Model?.ZoomSetting.ScrollEnabled == false || e.KeyModifiers == KeyModifiers.Shift)
                {
                    LoadNextPic();
                    return;
                }
                if (ImageScrollViewer.VerticalScrollBarVisibility is ScrollBarVisibility.Visible or ScrollBarVisibility.Auto)
                {
                    if (reverse)
                    {
                        ImageScrollViewer.LineDown();
                    }
                    else
                    {
                        ImageScrollViewer.LineUp();
                    }
                }
                else
                {
                    LoadNextPic();
                }
            }
            void LoadNextPic()
            {
                if (reverse)
                {
                    var newEventArgs = new RoutedEventArgs(NavRightEvent);
                    RaiseEvent(newEventArgs);
                }
                else
                {
                    var newEventArgs = new RoutedEventArgs(NavLeftEvent);
                    RaiseEvent(newEventArgs);
                }
            }
            // With scrolling enabled and no lone Shift, the wheel never zooms. Ctrl navigates only
            // when Ctrl-zoom is off; otherwise the wheel scrolls, or navigates when there is no
            // vertical bar.
            if (Model.ZoomSetting.ScrollEnabled && !shiftKeyPressed)
            {
                if (ctrlKeyPressed && !Model.ZoomSetting.CtrlZoom)
                {
                    LoadNextPic();
                    return;
                }
                if (ImageScrollViewer.VerticalScrollBarVisibility is ScrollBarVisibility.Visible or ScrollBarVisibility.Auto)
                {
                    if (reverse)
                    {
                        ImageScrollViewer.LineDown();
                    }
                    else
                    {
                        ImageScrollViewer.LineUp();
                    }
                }
                else
                {
                    LoadNextPic();
                }
                return;
            }
            // When scrolling is disabled or Shift alone is held, Ctrl-zoom reserves zooming for
            // Ctrl+wheel; without Ctrl-zoom a plain wheel zooms and Ctrl+wheel goes to
            // ScrollOrNavigate.
            if (Model.ZoomSetting.CtrlZoom)
            {
                if (ctrlKeyPressed)
                {
                    if (reverse)
                    {
                        ZoomOut(e);
                    }
                    else
                    {
                        ZoomIn(e);
                    }
                }
                else
                {
                    ScrollOrNavigate();
                }
            }
            else
            {
                if (ctrlKeyPressed)
                {
                    ScrollOrNavigate();
                }
                else
                {
                    if (reverse)
                    {
                        ZoomOut(e);
                    }
                    else
                    {
                        ZoomIn(e);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the border's transform as scale then translate, so the translation is in unscaled
        /// screen units, and keeps both parts in the static fields the zoom and pan code change.
        /// </summary>
        private void InitializeZoom()
        {
            // Setup Zoom
            ImageZoomBorder.RenderTransform = new TransformGroup
            {
                Children = new Transforms { new ScaleTransform(), new TranslateTransform() }
            };
            _scaleTransform = (ScaleTransform)((TransformGroup)ImageZoomBorder.RenderTransform).Children.First(tr => tr is ScaleTransform);
            _translateTransform = (TranslateTransform)((TransformGroup)ImageZoomBorder.RenderTransform).Children.First(tr => tr is TranslateTransform);
            // Scaling about the top-left corner is what the offset maths in ZoomTo assumes: a
            // content point c appears at c × scale + translation.
            ImageZoomBorder.RenderTransformOrigin = new RelativePoint(0, 0, RelativeUnit.Relative);
        }

        public void ZoomIn(PointerWheelEventArgs e)
        {
            // The pointer position is measured relative to the scroll viewer, whereas ZoomIn()
            // without arguments uses the centre of this control's bounds.
            ZoomTo(e.GetPosition(ImageScrollViewer), true);
        }

        public void ZoomOut(PointerWheelEventArgs e)
        {
            ZoomTo(e.GetPosition(ImageScrollViewer), false);
        }

        public void ZoomIn()
        {
            var point = new Point(Bounds.Width / 2, Bounds.Height / 2);
            ZoomTo(point, true);
        }

        public void ZoomOut()
        {
            var point = new Point(Bounds.Width / 2, Bounds.Height / 2);
            ZoomTo(point, false);
        }

        /// <summary>
        /// Works out the next scale from the current one by adding the model's ZoomSpeed, plus an
        /// extra step that grows with the scale. Example with a speed of 0.3: from 2 the step is
        /// 0.8, giving 2.8; from 5 it is 1.8, giving 6.8.
        /// </summary>
        public void ZoomTo(Point point, bool isZoomIn)
        {
            if (Model == null || _scaleTransform == null)
            {
                return;
            }
            var zoom = _scaleTransform.ScaleX;
            var zoomValue = Model?.ZoomSetting.ZoomSpeed;
            switch (zoom)
            {
                // Zooming in stops only once the scale is already above 14, so a step from 13.9
                // can still reach about 15.7. Zooming out from above 14 falls through to the 1.5
                // extra step.
                case > 14 when isZoomIn:
                    return;
                case > 4:
                    zoomValue += 1.5;
                    break;
                case > 3.2:
                    zoomValue += 1;
                    break;
                case > 1.6:
                    zoomValue += 0.5;
                    break;
            }
            if (isZoomIn == false)
            {
                zoomValue = -zoomValue;
            }
            zoom += zoomValue.GetValueOrDefault();
            // Floors the result at 0.09; for example, zooming out from 0.2 with a step of 0.3
            // would give −0.1 and becomes 0.09.
            zoom = Math.Max(0.09, zoom); // Avoid zoom 0
            // With AvoidZoomingOut, any result below 1 snaps back to the animated reset instead of
            // shrinking the picture.
            if (Model.ZoomSetting.AvoidZoomingOut && zoom < 1)
            {
                ResetZoom(true);
            }
            else
            {
                ZoomTo(point, zoom, true);
            }
        }

        /// <summary>
        /// Applies an absolute scale and, when a point is given, shifts the translation so that the
        /// content under that screen point stays on screen where it was.
        /// </summary>
        public void ZoomTo(Point? point, double zoomValue, bool enableAnimations)
        {
            if (_scaleTransform == null || _translateTransform == null || Model == null)
            {
                return;
            }
            // The 0.25 s transitions are created only when missing, and the unanimated path
            // removes them, so the next animated call builds them again.
            if (enableAnimations)
            {
                _scaleTransform.Transitions ??= new Transitions
                {
                    new DoubleTransition
                    {
                        Property = ScaleTransform.ScaleXProperty,
                        Duration = TimeSpan.FromSeconds(0.25)
                    },
                    new DoubleTransition
                    {
                        Property = ScaleTransform.ScaleYProperty,
                        Duration = TimeSpan.FromSeconds(0.25)
                    }
                };
                _translateTransform.Transitions ??= new Transitions
                {
                    new DoubleTransition
                    {
                        Property = TranslateTransform.XProperty,
                        Duration = TimeSpan.FromSeconds(0.25)
                    },
                    new DoubleTransition
                    {
                        Property = TranslateTransform.YProperty,
                        Duration = TimeSpan.FromSeconds(0.25)
                    }
                };
            }
            else
            {
                _scaleTransform.Transitions = null;
                _translateTransform.Transitions = null;
            }
            if (point != null)
            {
                // Content position under the screen point with the old scale and offset.
                var x = ((point?.X).GetValueOrDefault() - _translateTransform.X) / _scaleTransform.ScaleX;
                var y = ((point?.Y).GetValueOrDefault() - _translateTransform.Y) / _scaleTransform.ScaleY;
                // Example: point 100, old scale 1 and offset 0 give x = 100; at a new scale of 2
                // the offset becomes 100 − 200 = −100, so 100 × 2 − 100 keeps the point at 100.
                // Scales between 0.8 and 1.2 snap the offset to 0, recentring the picture.
                var newX = Math.Abs(zoomValue - 1) > .2 ? (point?.X).GetValueOrDefault() - x * zoomValue : 0f;
                var newY = Math.Abs(zoomValue - 1) > .2 ? (point?.Y).GetValueOrDefault() - y * zoomValue : 0f;
                _translateTransform.X = newX;
                _translateTransform.Y = newY;
            }
            _scaleTransform.ScaleX = zoomValue;
            _scaleTransform.ScaleY = zoomValue;
            // Writes the scale back to the model; its Scale change comes back through the property
            // handler as a zoom without a point.
            Model.Scale = zoomValue;
            _isZoomed = zoomValue != 0;
            if (_isZoomed)
            {
                // The tooltip shows the floored percentage, for example 2.857 shows as 285%.
                TooltipHelper.ShowTooltipMessage($"{Math.Floor(zoomValue * 100)}%");
            }
        }

        /// <summary>
        /// Puts the scale back to 1 and the offset to 0. The model and _isZoomed are updated only
        /// when the DataContext is the model.
        /// </summary>
        public void ResetZoom(bool enableAnimations)
        {
            if (_scaleTransform == null || _translateTransform == null || Model == null)
            {
                return;
            }
            if (enableAnimations)
            {
                _scaleTransform.Transitions ??= new Transitions
                {
                    new DoubleTransition
                    {
                        Property = ScaleTransform.ScaleXProperty,
                        Duration = TimeSpan.FromSeconds(0.25)
                    },
                    new DoubleTransition
                    {
                        Property = ScaleTransform.ScaleYProperty,
                        Duration = TimeSpan.FromSeconds(0.25)
                    }
                };
                _translateTransform.Transitions ??= new Transitions
                {
                    new DoubleTransition
                    {
                        Property = TranslateTransform.XProperty,
                        Duration = TimeSpan.FromSeconds(0.25)
                    },
                    new DoubleTransition
                    {
                        Property = TranslateTransform.YProperty,
                        Duration = TimeSpan.FromSeconds(0.25)
                    }
                };
            }
            else
            {
                _scaleTransform.Transitions = null;
                _translateTransform.Transitions = null;
            }
            _scaleTransform.ScaleX = 1;
            _scaleTransform.ScaleY = 1;
            _translateTransform.X = 0;
            _translateTransform.Y = 0;
            if (DataContext is not ImageViewerControlModel)
            {
                return;
            }
            Model.Scale = 1;
            _isZoomed = false;
        }

        /// <summary>
        /// Clears zoom, without animation and only if a zoom has been applied, and sets rotation
        /// back to 0, both through the model and directly through the layout transform.
        /// </summary>
        public void Reset()
        {
            if (DataContext is not ImageViewerControlModel)
            {
                return;
            }
            if (_isZoomed)
            {
                ResetZoom(false);
            }
            if (Model != null)
            {
                Model.RotationAngle = 0;
                Rotate(0, false);
            }
        }

        /// <summary>
        /// Records where a drag starts. A second press before the release is ignored so that the
        /// first start point is kept.
        /// </summary>
        private void Capture(PointerEventArgs e)
        {
            if (_captured || _translateTransform == null)
            {
                return;
            }
            var mousePos = e.GetCurrentPoint(this);
            var x = mousePos.Position.X;
            var y = mousePos.Position.Y;
            _start = new Point(x, y);
            _origin = new Point(_translateTransform.X, _translateTransform.Y);
            _captured = true;
        }

        /// <summary>
        /// Moves the picture by the pointer's displacement since Capture. Example: start (100,100),
        /// offset at start (−50,0), pointer now (130,90) gives offset (−20,−10).
        /// </summary>
        public void Pan(PointerEventArgs e)
        {
            if (!_captured || _scaleTransform == null || !_isZoomed || _translateTransform == null)
            {
                return;
            }
            var pos = _start - e.GetPosition(this);
            var x = _origin.X - pos.X;
            var y = _origin.Y - pos.Y;
            // Transitions are dropped so that the picture follows the pointer without lag; the
            // next animated zoom recreates them.
            _translateTransform.Transitions = null;
            _translateTransform.X = x;
            _translateTransform.Y = y;

            e.Handled = true;
        }

        /// <summary>
        /// Steps the model angle; the new angle is applied by the RotationAngle branch of the
        /// property handler when the model reports the change.
        /// </summary>
        public void Rotate(bool clockWise)
        {
            if (Model == null || Model?.ImageSource == null)
            {
                return;
            }
            if (RotationHelper.IsValidRotation(Model.RotationAngle))
            {
                var angle = RotationHelper.Rotate(Model.RotationAngle, clockWise);
                // Keeps the angle within 0–270: a result of 360 becomes 0 and −90 becomes 270.
                Model.RotationAngle = angle == 360 ? 0 : angle == -90 ? 270 : angle;
            }
            else
            {
                // An angle that is not a valid step is moved on to the next angle by
                // RotationHelper, always in the clockwise direction.
                Model.RotationAngle = RotationHelper.NextRotationAngle(Model.RotationAngle, true);
            }
        }

        public void Rotate(double rotationAngle, bool clockWise)
        {
            if (Model == null || Model?.ImageSource == null)
            {
                return;
            }
            var rotateTrans = new RotateTransform(rotationAngle);
            // A layout transform, unlike a render transform, changes the measured size, so the
            // scroll viewer and its extents follow the rotated picture.
            ImageLayoutTransformControl.LayoutTransform = rotateTrans;
            // Refits the box for the new angle, since 90 and 270 swap which side limits the fit.
            UpdateSize();
            MainImage.InvalidateVisual();
        }

        /// <summary>
        /// Computes the box size the picture is shown at and stores it, with the pixel size, on the
        /// model, where the XAML binds it to the ImageBox.
        /// </summary>
        public void SetSize(double width, double height, double rotation)
        {
            if (Model == null)
            {
                return;
            }
            // A zero size falls back to the size stored on the model by an earlier call.
            width = width == 0 ? Model.ImageWidth : width;
            height = height == 0 ? Model.ImageHeight : height;
            // Outside a desktop lifetime with a main window, nothing is resized.
            if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
            {
                return;
            }
            if (desktop.MainWindow == null)
            {
                return;
            }
            var sc = ScreenHelper.GetScreenSize(this);
            // Get values
            double minWidth = 0;
            double minHeight = 0;
            double containerWidth = 0;
            double containerHeight = 0;
            minWidth = desktop.MainWindow.MinWidth;
            minHeight = desktop.MainWindow.MinHeight;
            containerWidth = Bounds.Width;
            containerHeight = Bounds.Height;
            if (double.IsNaN(containerWidth) || double.IsNaN(containerHeight))
            {
                return;
            }
            if (double.IsNaN(width) || double.IsNaN(height))
            {
                return;
            }
            // Stretching leaves a 2-unit margin against the working area, and not stretching
            // leaves 45.
            var size = GetImageSize(Model, width, height, sc.WorkingAreaWidth, sc.WorkingAreaHeight,
            minWidth, minHeight, rotation, Model.ImageScaling.StretchImage ? 2 : 45,
            sc.Scaling, containerWidth, containerHeight);
            Model.ImageBoxWidth = size.Width;
            Model.ImageBoxHeight = size.Height;
            Model.ImageWidth = width;
            Model.ImageHeight = height;
        }

        #region EVENTS

        /// <summary>
        /// Returns the unrotated width and height scaled by one ratio, chosen so that the picture,
        /// rotated by the given angle, fits the limits. Example at 0°: a 4000×3000 image with
        /// limits 1800×1000 gives ratios 0.45 and 0.333, so 1333×1000.
        /// </summary>
        private Size GetImageSize(ImageViewerControlModel imageViewerControlModel,
            double width, double height, double monitorWidth, double monitorHeight,
            double monitorMinWidth, double monitorMinHeight, double rotationAngle,
            double padding, double dpiScaling, double containerWidth, double containerHeight)
        {
            // A size that is not positive, or an angle outside 0–360, gives an empty box.
            if (width <= 0 || height <= 0 || rotationAngle > 360 || rotationAngle < 0)
                return new Size(0, 0);
            double w;
            double h;
            // The working area is multiplied by the DPI scaling before the margin is taken off.
            monitorWidth = monitorWidth * dpiScaling - padding;
            monitorHeight = monitorHeight * dpiScaling - padding;
            if (imageViewerControlModel.ZoomSetting.ScrollEnabled)
            {
                // Room for the vertical scrollbar comes off both widths but not the heights.
                monitorWidth -= ScrollbarSize * dpiScaling;
                containerWidth -= ScrollbarSize * dpiScaling;
            }
            double maxWidth;
            double maxHeight;

            // AutoFit fits against the working area, taking the margin off a second time. Without
            // stretching and without scrolling, the natural size caps the limits, so small
            // pictures are never enlarged.
            if (imageViewerControlModel.ImageScaling.AutoFit)
            {
                if (imageViewerControlModel.ZoomSetting.ScrollEnabled)
                {
                    maxWidth = monitorWidth - padding;
                    maxHeight = monitorHeight - padding;
                }
                else
                {
                    maxWidth = imageViewerControlModel.ImageScaling.StretchImage ? monitorWidth - padding : Math.Min(monitorWidth - padding, width);
                    maxHeight = imageViewerControlModel.ImageScaling.StretchImage ? monitorHeight - padding : Math.Min(monitorHeight - padding, height);
                }
            }
            else
            {
                maxWidth = imageViewerControlModel.ImageScaling.StretchImage ? containerWidth : Math.Min(containerWidth, width);
                // Without AutoFit the width limit comes from the control's bounds. With scrolling,
                // the height limit is never below the picture's own height, so the width decides
                // the fit and tall pictures scroll.
                maxHeight = imageViewerControlModel.ZoomSetting.ScrollEnabled ? imageViewerControlModel.ImageScaling.StretchImage ?
                        Math.Max(containerHeight, height) : height :
                    imageViewerControlModel.ImageScaling.StretchImage ? containerHeight : Math.Min(containerHeight, height);
            }

            double ratio;
            switch (rotationAngle)
            {
                case 0:
                case 180:
                    ratio = Math.Min(maxWidth / width, maxHeight / height);
                    break;
                case 90:
                case 270:
                    // For quarter turns the sides swap. Example: the same 4000×3000 image with
                    // limits 1800×1000 at 90° gives min(0.6, 0.25) = 0.25, so 1000×750, which is
                    // shown 750 wide once rotated.
                    ratio = Math.Min(maxWidth / height, maxHeight / width);
                    break;
                default:
                    {
                        // For other angles it fits the rotated bounding box; at 45°, both sides of
                        // the box are (width + height) × 0.707.
                        var rad = (rotationAngle * Math.PI) / 180.0;
                        var wr = Math.Abs(width * Math.Cos(rad)) + Math.Abs(height * Math.Sin(rad));
                        var hr = Math.Abs(width * Math.Sin(rad)) + Math.Abs(height * Math.Cos(rad));
                        ratio = Math.Min(maxWidth / wr, maxHeight / hr);
                        break;
                    }
            }
            h = height * ratio;
            w = width * ratio;
            return new Size(w, h);
        }

        private void ImageScrollViewer_OnScrollChanged(object? sender, ScrollChangedEventArgs e)
        {
            // Marking the scroll change as handled stops it from bubbling past this control.
            e.Handled = true;
        }

        /// <summary>
        /// A double press resets zoom with animation; single presses do nothing here.
        /// </summary>
        private void InputElement_OnPointerPressed(object? sender, PointerPressedEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                ResetZoom(true);
            }
        }

        private void ImageZoomBorder_OnPointerPressed(object? sender, PointerPressedEventArgs e)
        {
            // Only the left button starts a drag or resets on a double-click.
            if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed == false) return;
            if (e.ClickCount == 2)
            {
                ResetZoom(true);
            }
            else
            {
                Pressed(e);
            }
        }

        private void ImageZoomBorder_OnPointerMoved(object? sender, PointerEventArgs e)
        {
            Pan(e);
        }

        private void Pressed(PointerEventArgs e)
        {
            if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed == false) return;
            Capture(e);
        }

        private void ImageZoomBorder_OnPointerReleased(object? sender, PointerReleasedEventArgs e)
        {
            // Any release over the border ends the drag.
            _captured = false;
        }

        public void Rotate90CW()
        {
            if (Model != null)
            {
                Rotate(true);
            }
        }

        public void Rotate90CCW()
        {
            if (Model != null)
            {
                Rotate(false);
            }
        }
        #endregion

        private void Icon_PointerReleased(object? sender, PointerReleasedEventArgs e)
        {
            DoAction();
        }

        /// <summary>
        /// Starts the current video, if the model marks it as one and has a file name. It returns
        /// false when nothing was started.
        /// </summary>
        public bool DoAction()
        {
            if (Model?.IsVideo != true || string.IsNullOrEmpty(Model.FullFileName))
            {
                return false;
            }
            // This flips the bindings so the player is shown and the picture is hidden.
            Model.IsVideoPlaying = true;
            // The play call is queued on the UI thread, so it runs after this input handler has
            // returned.
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                var player = mediaPlayerCtrl.GetLogicalDescendants().OfType<MediaPlayerView>().FirstOrDefault();
                player?.PlayFile(Model.FullFileName);
                // The player lists the folder's media files, so it knows the file for a video.
                player?.UpdateFolderFiles(Model.FullFileName);
            });
            return true;
        }
    }
}
