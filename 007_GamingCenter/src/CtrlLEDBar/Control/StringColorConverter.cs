/*
 * Turns a bound Color into a SolidColorBrush through the colour's text form, for one-way bindings.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
namespace GamingCenter.CtrlLEDBar.Control
{
    public class StringColorConverter : IValueConverter
    {
        private SolidColorBrush _colorset;
        public SolidColorBrush ColorSet { get { return _colorset; } set { _colorset = value; } }
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value skips the conversion and returns the brush kept from the previous call,
            // which is null on first use.
            if (value != null)
            {

                Color color = new Color();
                // The value must be a boxed Color, or this cast throws. The text form it produces,
                // such as "#FF00FF00", is parsed back into a brush on the next line.
                color = (Color)value;
                ColorSet = (SolidColorBrush)new BrushConverter().ConvertFromString(color.ToString());


            }
            return ColorSet;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // ConvertBack returns null, so a brush change does not produce a Color for the source.
            return null;
        }
    }
}
