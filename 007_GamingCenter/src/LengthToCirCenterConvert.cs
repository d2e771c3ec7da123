/*
 * Turns a length into the centre of a circle that fits it; for example, 100.0 gives Point(50, 50).
 * The value must be a boxed double. Null gives the integer 0 rather than a Point. Conversion is
 * one-way only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace GamingCenter
{
  class LengthToCirCenterConvert : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value != null)
      {
        double radius = (double)value / 2;
        return new Point(radius, radius);
      }
      else
        return 0;
    }
   
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
