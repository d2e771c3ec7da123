/*
 * Turns an LEDBarMsg.Mode into a fixed English label for one-way WPF bindings, without using any
 * resources. A null value, or one whose text is empty, gives an empty string. A mode with no case
 * gives its enum name, so every non-empty conversion returns text. ConvertBack has no reverse
 * mapping and returns null.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using LEDBarLibrary;
namespace GamingCenter.CtrlLEDBar.Control
{
    public class ModetoStringConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Holds the label from the latest conversion. Every non-empty path assigns it before
        /// returning, so no earlier result is ever returned.
        /// </summary>
        private string _text;
        public string Text { get { return _text; } set { _text = value; } }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                if (value.ToString() == "")
                {
                    return "";
                }
                else
                {
                    // The value must be a boxed LEDBarMsg.Mode, or this cast throws
                    // InvalidCastException.
                    LEDBarMsg.Mode modevalue = (LEDBarMsg.Mode)value;
                    switch (modevalue)
                    {
                        case LEDBarMsg.Mode.AUDIO:
                            Text = "Audio";
                            break;
                        case LEDBarMsg.Mode.BREATHING:
                            Text = "Breathing";
                            break;
                        case LEDBarMsg.Mode.COLOR:
                            Text = "Color";
                            break;
                        case LEDBarMsg.Mode.GRADIENT:
                            Text = "Gradient";
                            break;                                        
                        case LEDBarMsg.Mode.RAINBOW:
                            // The literal "Ranbow", like "Color" above, is the same text
                            // EnumConverter.ConvertBack maps back to its mode.
                            Text = "Ranbow";
                            break;
                        case LEDBarMsg.Mode.LIGHTING:
                            Text = "Lightning";
                            break;                      
                        case LEDBarMsg.Mode.BREAK_WAVE:
                            Text = "Wave";
                            break;                      
                        case LEDBarMsg.Mode.REMOTE_CONTROL:
                            Text = "Meteor";
                            break;                
                        case LEDBarMsg.Mode.FLASH:
                            Text = "Flashing";
                            break;
                        case LEDBarMsg.Mode.DOUBLE_FLASH:
                            Text = "Double Flashing";
                            break;                        
                        case LEDBarMsg.Mode.LINER_COLOR:
                            Text = "Stack";
                            break;
                        
                        // Modes without a case, such as OFF, return the mode's enum name.
                        default:
                            Text = modevalue.ToString();
                            break;
                    }
                    return Text;
                }
            }
            else
            {
                return "";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returning null means a two-way binding gets no mode back from the label.
            return null;
        }
    }
}
