// Stand-in for the Phosphor icon pack, which is not served here: an icon control with a Kind and a
// blank picture (an empty geometry) over its Background, sized by its Width and Height, 16 x 16
// when none is set.
using Avalonia;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using Avalonia.Metadata;

[assembly: XmlnsDefinition("https://github.com/MahApps/IconPacks.Avalonia", "IconPacks.Avalonia.PhosphorIcons")]

namespace IconPacks.Avalonia.PhosphorIcons;

public class PackIconPhosphorIcons : TemplatedControl
{
    public static readonly StyledProperty<PackIconPhosphorIconsKind> KindProperty =
        AvaloniaProperty.Register<PackIconPhosphorIcons, PackIconPhosphorIconsKind>(nameof(Kind));

    static PackIconPhosphorIcons()
    {
        WidthProperty.OverrideDefaultValue<PackIconPhosphorIcons>(16);
        HeightProperty.OverrideDefaultValue<PackIconPhosphorIcons>(16);
    }

    public PackIconPhosphorIconsKind Kind
    {
        get => GetValue(KindProperty);
        set => SetValue(KindProperty, value);
    }

    /// <summary>
    /// The icon's outline: blank in this stand-in.
    /// </summary>
    public Geometry Data => new StreamGeometry();

    /// <summary>
    /// Only the Background is drawn, so an icon with one (such as Transparent) takes the pointer.
    /// </summary>
    public override void Render(DrawingContext context)
    {
        if (Background is { } background) context.FillRectangle(background, new Rect(Bounds.Size));
    }
}
