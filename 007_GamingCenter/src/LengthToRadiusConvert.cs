/*
 * Turns a bound length into half that length minus an offset given as the string parameter: value
 * 100.0 with parameter "4" gives 46. A missing value or parameter yields the integer 0. A
 * non-double value or an unparsable parameter throws. The parameter is parsed with the current
 * culture, not the culture argument.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

namespace GamingCenter
{
  class LengthToRadiusConvert : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value != null && !string.IsNullOrEmpty((string)parameter))
      {
        double radius = (double)value;
        double offset = double.Parse((string)parameter);
        return radius / 2 - offset;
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
