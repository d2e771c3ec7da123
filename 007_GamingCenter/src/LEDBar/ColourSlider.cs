using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LEDBar
{
    /// <summary>
    /// A slider over a hue track: its value (0-359) picks the colour; setting a colour moves the
    /// thumb to the nearest hue.
    /// </summary>
    public class ColourSlider : Slider
    {
        public static readonly DependencyProperty SelectedColourProperty = DependencyProperty.Register(
            "SelectedColour", typeof(Color), typeof(ColourSlider),
            new FrameworkPropertyMetadata(Colors.Red, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColourChanged));

        private bool updating;

        public ColourSlider()
        {
            Minimum = 0;
            Maximum = 359;
            IsMoveToPointEnabled = true;
            var track = new LinearGradientBrush { StartPoint = new Point(0, 0.5), EndPoint = new Point(1, 0.5) };
            for (int hue = 0; hue <= 360; hue += 60)
                track.GradientStops.Add(new GradientStop(FromHue(hue), hue / 360.0));
            Background = track;
        }

        public Color SelectedColour
        {
            get { return (Color)GetValue(SelectedColourProperty); }
            set { SetValue(SelectedColourProperty, value); }
        }

        /// <summary>Fully saturated colour of a hue in degrees.</summary>
        public static Color FromHue(double hue)
        {
            double h = (hue % 360) / 60;
            byte x = (byte)Math.Round(255 * (1 - Math.Abs(h % 2 - 1)));
            switch ((int)h)
            {
                case 0: return Color.FromRgb(255, x, 0);
                case 1: return Color.FromRgb(x, 255, 0);
                case 2: return Color.FromRgb(0, 255, x);
                case 3: return Color.FromRgb(0, x, 255);
                case 4: return Color.FromRgb(x, 0, 255);
                default: return Color.FromRgb(255, 0, x);
            }
        }

        protected override void OnValueChanged(double oldValue, double newValue)
        {
            if (!updating)
            {
                updating = true;
                SelectedColour = FromHue(newValue);
                updating = false;
            }
            base.OnValueChanged(oldValue, newValue);
        }

        private static void OnSelectedColourChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var slider = (ColourSlider)d;
            if (slider.updating)
                return;
            var colour = (Color)e.NewValue;
            slider.updating = true;
            slider.Value = Enumerable.Range(0, 360).OrderBy(hue => FromHue(hue).Distance(colour)).First();
            slider.updating = false;
        }
    }
}
