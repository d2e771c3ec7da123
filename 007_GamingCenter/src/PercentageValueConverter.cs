/*
 * Appends a percent sign to any value's ToString, so 42 shows as "42%" and null as "0%".
 * Converting back throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace GamingCenter
{
  class PercentageValueConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value != null)
        return value.ToString() + "%";
      else
        return "0%";
    }
   
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
