/*
 * Sorts an integer binding value into one of five steps, 0 to 4, for a one-way WPF binding. The
 * result is kept in the Timesize property, so a null value or one outside 0–255 returns the step
 * stored by the previous conversion (0 on first use).
 */
using System;
using System.Windows.Data;

namespace GamingCenter.CtrlLEDBar.Control
{
    public class ComparsionConverter : System.Windows.Data.IValueConverter
    {
        private int _timesize;
        public int Timesize
        {
            get { return _timesize; }
            set { _timesize = value; }
        }
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                int speedvalue = (int)value;
                // Each branch takes one range, with the lower bound exclusive after the first one.
                // For example, 50 fails 0–10 and 11–40, matches 41–80 and gives 2, while 129 gives
                // 4.
                if (speedvalue >= 0 & speedvalue <= 10)
                {
                    Timesize = 0;
                }
                else if (speedvalue > 10 & speedvalue <= 40)
                {
                    Timesize = 1;
                }
                else if (speedvalue > 40 & speedvalue <= 80)
                {
                    Timesize = 2;
                }
                else if (speedvalue > 80 & speedvalue <= 128)
                {
                    Timesize = 3;
                }
                else if (speedvalue > 128 & speedvalue <= 255)
                {
                    Timesize = 4;
                }
            }
            return Timesize;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // There is no reverse mapping, so a binding with this converter works only in the
            // source-to-target direction.
            throw new NotSupportedException();
        }
    }
}
