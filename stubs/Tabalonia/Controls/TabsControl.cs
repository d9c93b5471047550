// Stand-in for Tabalonia's TabsControl (the package is not served here): a TabControl whose tabs are
// DragTabItems with a close and a pin button, and a "+" button that adds the item NewItemFactory makes.
// Its look comes from Tabalonia.Themes.Custom.CustomTheme.
using System.Collections;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;

namespace Tabalonia.Controls;

public class TabsControl : TabControl
{
    public static readonly StyledProperty<bool> ShowDefaultAddButtonProperty =
        AvaloniaProperty.Register<TabsControl, bool>(nameof(ShowDefaultAddButton), true);

    public static readonly StyledProperty<bool> ShowDefaultCloseButtonProperty =
        AvaloniaProperty.Register<TabsControl, bool>(nameof(ShowDefaultCloseButton), true);

    public static readonly StyledProperty<bool> ShowPinButtonProperty =
        AvaloniaProperty.Register<TabsControl, bool>(nameof(ShowPinButton));

    public static readonly StyledProperty<bool> ShowTabBottomLineProperty =
        AvaloniaProperty.Register<TabsControl, bool>(nameof(ShowTabBottomLine), true);

    public static readonly StyledProperty<ICommand> CloseItemCommandProperty =
        AvaloniaProperty.Register<TabsControl, ICommand>(nameof(CloseItemCommand));

    public static readonly StyledProperty<ICommand> PinItemCommandProperty =
        AvaloniaProperty.Register<TabsControl, ICommand>(nameof(PinItemCommand));

    public static readonly StyledProperty<Func<object>> NewItemFactoryProperty =
        AvaloniaProperty.Register<TabsControl, Func<object>>(nameof(NewItemFactory));

    static TabsControl()
    {
        // Two strips can share one selection (RemoveAllSelection), so a strip may have no tab selected.
        SelectionModeProperty.OverrideDefaultValue<TabsControl>(SelectionMode.Single);
    }

    public bool ShowDefaultAddButton
    {
        get => GetValue(ShowDefaultAddButtonProperty);
        set => SetValue(ShowDefaultAddButtonProperty, value);
    }

    public bool ShowDefaultCloseButton
    {
        get => GetValue(ShowDefaultCloseButtonProperty);
        set => SetValue(ShowDefaultCloseButtonProperty, value);
    }

    public bool ShowPinButton
    {
        get => GetValue(ShowPinButtonProperty);
        set => SetValue(ShowPinButtonProperty, value);
    }

    public bool ShowTabBottomLine
    {
        get => GetValue(ShowTabBottomLineProperty);
        set => SetValue(ShowTabBottomLineProperty, value);
    }

    /// <summary>Run by a tab's close button, with the tab (a DragTabItem) as parameter.</summary>
    public ICommand CloseItemCommand
    {
        get => GetValue(CloseItemCommandProperty);
        set => SetValue(CloseItemCommandProperty, value);
    }

    /// <summary>Run by a tab's pin button, with the tab (a DragTabItem) as parameter.</summary>
    public ICommand PinItemCommand
    {
        get => GetValue(PinItemCommandProperty);
        set => SetValue(PinItemCommandProperty, value);
    }

    /// <summary>Makes the item that the "+" button adds.</summary>
    public Func<object> NewItemFactory
    {
        get => GetValue(NewItemFactoryProperty);
        set => SetValue(NewItemFactoryProperty, value);
    }

    protected override Control CreateContainerForItemOverride(object item, int index, object recycleKey) =>
        new DragTabItem();

    protected override bool NeedsContainerOverride(object item, int index, out object recycleKey) =>
        NeedsContainer<DragTabItem>(item, out recycleKey);

    protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
    {
        base.OnApplyTemplate(e);
        if (e.NameScope.Find<Button>("PART_AddButton") is { } addButton)
            addButton.Click += (_, _) => AddItem();
    }

    /// <summary>
    /// Adds the item that NewItemFactory makes, unless the factory already put it in the items,
    /// and selects it.
    /// </summary>
    public void AddItem()
    {
        var item = NewItemFactory?.Invoke();
        if (item == null)
            return;
        if (ItemsSource is IList list && !list.Contains(item))
            list.Add(item);
        SelectedItem = item;
    }

    internal void CloseItem(DragTabItem tab) => Run(CloseItemCommand, tab);

    internal void PinItem(DragTabItem tab) => Run(PinItemCommand, tab);

    private static void Run(ICommand command, object parameter)
    {
        if (command?.CanExecute(parameter) == true)
            command.Execute(parameter);
    }
}
