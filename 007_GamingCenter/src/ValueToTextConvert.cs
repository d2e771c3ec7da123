/*
 * Shows a boxed double as whole-number text by casting to int, which truncates toward zero: 3.9
 * gives "3" and -3.9 gives "-3". Null gives "0", and any other boxed type throws when unboxed.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace GamingCenter
{
  class ValueToTextConvert : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value != null)
      {
        var tempValue = (double)value;
        return ((int) tempValue).ToString();
      }
      else
        return "0";
    }
   
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
