/*
 * Keeps a fractional zoom scale and a whole-percent display value in step, and checks the preset
 * radio button matching the scale. The two constructor observers link the properties: a new Scale
 * writes its rounded percent and refreshes the buttons, and a new percent writes Scale back.
 * OnScaleChanged turns parsed preset strings into Scale.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using System;
using System.Globalization;

namespace Libs.UI
{
    public partial class ZoomControl : UserControl
    {
        public static readonly StyledProperty<double> ScaleProperty =
            AvaloniaProperty.Register<ZoomControl, double>(nameof(Scale), 1.0, defaultBindingMode: BindingMode.TwoWay);
        public static readonly StyledProperty<int?> ScaleToShowProperty =
            AvaloniaProperty.Register<ZoomControl, int?>(nameof(ScaleToShow), 100, defaultBindingMode: BindingMode.TwoWay);

        public double Scale
        {
            get => GetValue(ScaleProperty);
            set => SetValue(ScaleProperty, value);
        }

        public int? ScaleToShow
        {
            get => GetValue(ScaleToShowProperty);
            set => SetValue(ScaleToShowProperty, value);
        }

        public ZoomControl()
        {
            InitializeComponent();

            // The observable also emits the current value on subscribing, so the buttons reflect
            // the default scale right after construction.
            this.GetObservable(ScaleProperty).Subscribe(scale =>
            {
                // The value is rounded to the nearest whole percent. Setting
                // the same value again raises no change, which ends the round trip.
                SetValue(ScaleToShowProperty, (int)Math.Round(scale * 100));
                UpdateRadioButtons(scale);
            });

            this.GetObservable(ScaleToShowProperty).Subscribe(scaleToShow =>
            {
                // A null, zero or negative percent falls back to 10, so this path never drives
                // Scale to zero or below; for example, 0 becomes a scale of 0.1.
                scaleToShow = scaleToShow is null or <= 0 ? 10 : scaleToShow;

                // For example, 150 gives 1.5, whose observer rounds back to 150 and stops.
                SetValue(ScaleProperty, scaleToShow.Value / 100.0);
            });
        }

        private void UpdateRadioButtons(double scale)
        {
            // A button is checked only within 0.001 of its preset, so a scale of 0.75 leaves every
            // button unchecked.
            this.zoom20Percent.IsChecked = Math.Abs(scale - 0.2) < 0.001;
            this.zoom50Percent.IsChecked = Math.Abs(scale - 0.5) < 0.001;
            this.zoom70Percent.IsChecked = Math.Abs(scale - 0.7) < 0.001;
            this.zoom100Percent.IsChecked = Math.Abs(scale - 1.0) < 0.001;
            this.zoom150Percent.IsChecked = Math.Abs(scale - 1.5) < 0.001;
            this.zoom200Percent.IsChecked = Math.Abs(scale - 2.0) < 0.001;
            this.zoom300Percent.IsChecked = Math.Abs(scale - 3.0) < 0.001;
            this.zoom400Percent.IsChecked = Math.Abs(scale - 4.0) < 0.001;
            this.zoom600Percent.IsChecked = Math.Abs(scale - 6.0) < 0.001;
            this.zoom1000Percent.IsChecked = Math.Abs(scale - 10.0) < 0.001;
        }

        public void OnScaleChanged(object parameter)
        {
            // The invariant culture makes "1.5" parse under any UI culture, and unparsable or
            // non-string parameters leave Scale unchanged.
            if (parameter is string scaleString && double.TryParse(scaleString, NumberStyles.Float, CultureInfo.InvariantCulture, out var scale))
            {
                this.Scale = scale;
            }
        }
    }
}
