/*
 * Provides a text box control whose Text and Watermark are styled properties, with Text binding
 * two-way by default, plus a flyout menu of template variables. Each time the menu opens,
 * Variable_Opening rebuilds its items from TemplateVariables.GetSupportedVariables(), and clicking
 * an item splices that variable's placeholder into Text at the text box's caret.
 */
using System;
using Avalonia.Controls;
using Avalonia;
using File.Base;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Controls.Primitives;

namespace File.Rename
{
    public partial class TextBoxVariable : UserControl
    {
        /// <summary>
        /// Text binds two-way by default, so edits made in the control, including inserted
        /// placeholders, flow back to a bound source without the binding requesting it.
        /// </summary>
        public static readonly StyledProperty<string> TextProperty =
            AvaloniaProperty.Register<TextBoxVariable, string>(
                nameof(Text),
                defaultBindingMode: Avalonia.Data.BindingMode.TwoWay);

        public static readonly StyledProperty<string?> WatermarkProperty =
            AvaloniaProperty.Register<TextBoxVariable, string?>(
                nameof(Watermark));

        public string Text
        {
            get => GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
        public string Watermark
        {
            get => GetValue(WatermarkProperty);
            set => SetValue(WatermarkProperty, value);
        }

        public TextBoxVariable()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs when the flyout opens and does nothing if the sender is not a MenuFlyout. It clears
        /// the old items first so that repeated openings do not pile up duplicate entries.
        /// </summary>
        private void Variable_Opening(object? sender, EventArgs e)
        {
            if (sender is not MenuFlyout flyout)
                return;

            flyout.Items.Clear();
            foreach (var variable in TemplateVariables.GetSupportedVariables())
            {
                Grid element = new Grid();
                // The fixed 100-pixel first column keeps the variable names aligned, while the
                // star column gives the description and example the remaining width.
                element.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100, GridUnitType.Pixel) });
                element.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                // The title shows the name in single braces and lowercased, so a name Date
                // displays as {date}.
                TextBlock title = new TextBlock()
                {
                    Text = $"{{{variable.Name}}}".ToLower(),
                    FontWeight = FontWeight.Bold
                };

                StackPanel details = new StackPanel() { Orientation = Orientation.Horizontal };
                TextBlock description = new TextBlock()
                {
                    Text = variable.Description,
                    Margin = new Thickness(10, 0, 0, 0)
                };
                // A null example is shown as an empty text block.
                TextBlock example = new TextBlock()
                {
                    Text = variable.Example ?? "",
                    Margin = new Thickness(10, 0, 0, 0),
                    FontWeight = FontWeight.Bold
                };
                details.Children.Add(description);
                details.Children.Add(example);

                Grid.SetColumn(title, 0);
                Grid.SetColumn(details, 1);
                element.Children.Add(title);
                element.Children.Add(details);

                MenuItem mitem = new MenuItem()
                {
                    Header = element
                };
                mitem.Click += (s, e) =>
                {
                    // The caret is read at click time, so the placeholder lands where the cursor
                    // was last left, and a null Text is treated as empty. The five-brace
                    // interpolation yields doubled braces, so Date inserts {{date}} at that index.
                    int index = textBox.CaretIndex;
                    Text = (Text ?? string.Empty).Insert(index, $"{{{{{variable.Name}}}}}".ToLower());
                };

                flyout.Items.Add(mitem);
            }
        }
    }
}
