/*
 * A control that draws an IImage stretched to fill its bounds along each axis independently, so
 * the aspect ratio is not kept. Measure and arrange both call CalculateSize, which multiplies the
 * image size by per-axis factors from CalculateScaling. Render reuses the same factors on the
 * final bounds to choose the source and destination rectangles. An unbounded axis borrows the
 * other axis's factor, and a space unbounded on both axes yields the image's natural size.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Automation.Peers;
using Avalonia.Media;
using Avalonia.Metadata;
using Avalonia.Utilities;

namespace ImageViewer
{
    public class ImageBox : Control
    {
        
        /// <summary>
        /// Defines the <see cref="Source"/> property.
        /// </summary>
        public static readonly StyledProperty<IImage?> SourceProperty =
            AvaloniaProperty.Register<ImageBox, IImage?>(nameof(Source));
        
        /// <summary>
        /// Nullable with no default, so an unset offset reads as null.
        /// </summary>
        public static readonly StyledProperty<int?> OffsetXProperty =
            AvaloniaProperty.Register<ImageBox, int?>(nameof(OffsetX));
        
        public static readonly StyledProperty<int?> OffsetYProperty =
            AvaloniaProperty.Register<ImageBox, int?>(nameof(OffsetY));
        
        /// <summary>
        /// The scale properties are not listed in the static constructor, so setting only these
        /// does not by itself re-render or re-measure the control.
        /// </summary>
        public static readonly StyledProperty<double?> ScaleXProperty =
            AvaloniaProperty.Register<ImageBox, double?>(nameof(ScaleX));
        
        public static readonly StyledProperty<double?> ScaleYProperty =
            AvaloniaProperty.Register<ImageBox, double?>(nameof(ScaleY));

        /// <summary>
        /// Gets or sets the control's source image.
        /// </summary>
        [Content]
        public IImage? Source
        {
            get => GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }
        
        public int? OffsetX
        {
            get => GetValue(OffsetXProperty);
            set => SetValue(OffsetXProperty, value);
        }
        
        
        public int? OffsetY
        {
            get => GetValue(OffsetYProperty);
            set => SetValue(OffsetYProperty, value);
        }
        
        
        public double? ScaleX
        {
            get => GetValue(ScaleXProperty);
            set => SetValue(ScaleXProperty, value);
        }
        
        
        public double? ScaleY
        {
            get => GetValue(ScaleYProperty);
            set => SetValue(ScaleYProperty, value);
        }
        
        static ImageBox()
        {
            // A change to any listed property invalidates both the visuals and the layout of the
            // control, so callers need not invalidate it themselves.
            AffectsRender<ImageBox>(SourceProperty, OffsetXProperty, OffsetYProperty);
            AffectsMeasure<ImageBox>(SourceProperty, OffsetXProperty, OffsetYProperty);
        }

        /// <summary>
        /// Renders the control.
        /// </summary>
        /// <param name="context">The drawing context.</param>
        /// 
        public sealed override void Render(DrawingContext context)
        {
            // Nothing is drawn when there is no image or the control has zero width or height.
            if (Source is { } source && Bounds.Width > 0 && Bounds.Height > 0)
            {
                var viewPort = new Rect(Bounds.Size);

                Size sourceSize = source.Size;

                // Bounds are finite here, so the factors are plain per-axis ratios; for example,
                // 400x300 bounds over a 200x100 image give (2, 3).
                var scale = CalculateScaling(Bounds.Size, sourceSize);
                var scaledSize = sourceSize * scale;
                

                // Centers the scaled image in the viewport and clips it to the viewport; because
                // the factors fill the bounds, this is normally the whole control.
                var destRect = viewPort
                    .CenterRect(new Rect(scaledSize))
                    .Intersect(viewPort);

                // Maps the visible destination back into image units by dividing by the same
                // factors, keeping the crop centered; in the example, 400x300 divided by (2, 3) is
                // the full 200x100 image.
                var sourceRect = new Rect(sourceSize)
                    .CenterRect(new Rect(destRect.Size / scale));

                context.DrawImage(source, sourceRect, destRect);
            }
        }

        /// <summary>
        /// Calculates the scaling factors for the given sizes.
        /// </summary>
        /// <param name="destinationSize">The control size.</param>
        /// <param name="sourceSize">The source size.</param>
        /// <returns>The x and y scaling values.</returns>
        private static Vector CalculateScaling(
            Size destinationSize,
            Size sourceSize)
        {
            var isXInfinite = double.IsPositiveInfinity(destinationSize.Width);
            var isYInfinite = double.IsPositiveInfinity(destinationSize.Height);

            // A zero-width or zero-height source gets factor 0 instead of a division by zero,
            // which collapses that axis.
            var scaleX = MathUtilities.IsZero(sourceSize.Width)
                ? 0.0
                : destinationSize.Width / sourceSize.Width;
            var scaleY = MathUtilities.IsZero(sourceSize.Height)
                ? 0.0
                : destinationSize.Height / sourceSize.Height;

            // Infinity marks an unconstrained axis. If both axes are unconstrained, the natural
            // size is kept. If only one is, it copies the other's factor; for example, (infinity,
            // 300) against 200x100 gives (3, 3) and a 600x300 size.
            if (isXInfinite && isYInfinite)
            {
                scaleX = 1.0;
                scaleY = 1.0;
            }
            else if (isXInfinite)
            {
                scaleX = scaleY;
            }
            else if (isYInfinite)
            {
                scaleY = scaleX;
            }

            return new Vector(scaleX, scaleY);
        }

        /// <summary>
        /// Calculates the size of the control given the constraint size and the image size.
        /// </summary>
        /// <param name="destinationSize">The control size.</param>
        /// <param name="sourceSize">The source size.</param>
        /// <returns>The size of the control.</returns>
        public static Size CalculateSize(
            Size destinationSize,
            Size sourceSize)
        {
            // For example, a 400x300 constraint with a 200x100 image returns 400x300, filling the
            // constraint exactly.
            var result = sourceSize * CalculateScaling(destinationSize, sourceSize);
            return result;
        }

        /// <inheritdoc/>
        protected override Size MeasureOverride(Size availableSize)
        {
            try
            {
                return Source is { } source
                    ? CalculateSize(availableSize, source.Size)
                    : new Size();
            }
            catch (Exception exception)
            {
                // Any failure while reading the image size or scaling is written to debug output
                // and measured as an empty size, so layout continues instead of throwing.
                Debug.WriteLine(exception);
                return new Size();
            }
            
        }

        /// <inheritdoc/>
        protected override Size ArrangeOverride(Size finalSize)
        {
            if (Source is { } source)
            {
                var sourceSize = source.Size;
                // Uses the same sizing rule as measure, so for the same constraint the arranged
                // size matches what measure reported; unlike measure, exceptions here are not
                // caught.
                var result = CalculateSize(finalSize, sourceSize);
                return result;
            }

            return new Size();
        }


        protected override AutomationPeer OnCreateAutomationPeer()
        {
            // Exposes the control to accessibility tools as an image through Avalonia's image
            // peer.
            return new ImageAutomationPeer(this);
        }
    }
}
