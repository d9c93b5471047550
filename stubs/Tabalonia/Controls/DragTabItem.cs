// Stand-in for Tabalonia's DragTabItem (the package is not served here): the tab of a TabsControl,
// with a close and a pin button; IsPinnedButton shows the pin as set. The "dragover" class is
// styled by the callers.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;

namespace Tabalonia.Controls;

public class DragTabItem : TabItem
{
    public static readonly StyledProperty<bool> IsPinnedButtonProperty =
        AvaloniaProperty.Register<DragTabItem, bool>(nameof(IsPinnedButton));

    public bool IsPinnedButton
    {
        get => GetValue(IsPinnedButtonProperty);
        set => SetValue(IsPinnedButtonProperty, value);
    }

    protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
    {
        base.OnApplyTemplate(e);
        if (e.NameScope.Find<Button>("PART_CloseButton") is { } closeButton)
            closeButton.Click += (_, args) =>
            {
                args.Handled = true;
                Owner?.CloseItem(this);
            };
        if (e.NameScope.Find<Button>("PART_PinButton") is { } pinButton)
            pinButton.Click += (_, args) =>
            {
                args.Handled = true;
                Owner?.PinItem(this);
            };
    }

    private TabsControl Owner => ItemsControl.ItemsControlFromItemContainer(this) as TabsControl;
}
