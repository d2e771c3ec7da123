/*
 * Turns an LEDBarMsg.Mode into display text for WPF bindings by looking up string resources in the
 * application's resource dictionaries, so the label follows whatever resources are loaded. A null
 * value, or one whose text is empty, gives an empty string. ConvertBack works on a separate, fixed
 * set of case-sensitive literal keys rather than on the resource text, and falls back to OFF for
 * anything it does not recognise.
 */
using System;
using System.Windows.Data;
using LEDBarLibrary;
namespace GamingCenter.CtrlLEDBar.Control
{
    public class EnumConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Holds the last label produced. A mode that reaches the default case returns this earlier
        /// label, which is null on the first call.
        /// </summary>
        private string _text;
        public string Text { get { return _text; } set { _text = value; } }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                // The empty-text check runs before the cast, so an empty value never reaches it.
                // Any other value must be a boxed LEDBarMsg.Mode, or the cast below throws.
                if (value.ToString() == "")
                {
                    return "";
                }
                else
                {
                    LEDBarMsg.Mode modevalue = (LEDBarMsg.Mode)value;
                    switch (modevalue)
                    {
                        case LEDBarMsg.Mode.AUDIO:
                            // FindResource throws when no resource has this key. The string cast
                            // requires the resource to be a string, and every case below depends
                            // on the same two conditions.
                            Text = (string)System.Windows.Application.Current.FindResource("LEDBarModeAudio");
                            break;
                        case LEDBarMsg.Mode.BREATHING:
                            Text = (string)System.Windows.Application.Current.FindResource("LEDBarModeBreathing");
                            break;
                        case LEDBarMsg.Mode.COLOR:
                            Text = (string)System.Windows.Application.Current.FindResource("MysticLightUserDefineColor");
                            break;
                        case LEDBarMsg.Mode.GRADIENT:
                            Text = (string)System.Windows.Application.Current.FindResource("LEDBarModeGradient");
                            break;                       
                        case LEDBarMsg.Mode.RAINBOW:
                            Text = (string)System.Windows.Application.Current.FindResource("EightMysticLightRainbow");
                            break;

                        case LEDBarMsg.Mode.LIGHTING:
                            Text = (string)System.Windows.Application.Current.FindResource("EightMysticLightLightning");
                            break;
                        case LEDBarMsg.Mode.BREAK_WAVE:
                            Text = (string)System.Windows.Application.Current.FindResource("MysticLightWave");
                            break;
                        case LEDBarMsg.Mode.REMOTE_CONTROL:
                            Text = (string)System.Windows.Application.Current.FindResource("EightMysticLightMeteor");
                            break;
                        case LEDBarMsg.Mode.FLASH:
                            Text = (string)System.Windows.Application.Current.FindResource("MysticLightFlashing");
                            break;
                        case LEDBarMsg.Mode.DOUBLE_FLASH:
                            Text = (string)System.Windows.Application.Current.FindResource("MysticLightDoubleFlashing");
                            break;                                  
                        case LEDBarMsg.Mode.LINER_COLOR:
                            Text = (string)System.Windows.Application.Current.FindResource("MysticLightStack");
                            break;
                        // Modes with no case, such as OFF, leave Text unchanged rather than
                        // clearing it.
                        default:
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
            // A value that is not a string becomes null here. The switch then takes the default
            // branch and the result stays OFF.
            string modevalue = value as string;
            // OFF is the result for any key that no case matches.
            LEDBarMsg.Mode mode = LEDBarMsg.Mode.OFF;
            switch (modevalue)
            {
                // Keys are compared exactly and are case-sensitive, so "audio" or the localized
                // label from Convert gives OFF.
                case "Audio":
                    mode = LEDBarMsg.Mode.AUDIO;
                    break;
                case "Breath":
                    mode = LEDBarMsg.Mode.BREATHING;
                    break;
                case "Color":
                    mode = LEDBarMsg.Mode.COLOR;
                    break;
                case "GradientColor":
                    mode = LEDBarMsg.Mode.GRADIENT;
                    break;               
                case "Ranbow":
                    mode = LEDBarMsg.Mode.RAINBOW;
                    break;
                case "RGB_lightning":
                    mode = LEDBarMsg.Mode.LIGHTING;
                    break;
                case "RGB_Marquee":
                    mode = LEDBarMsg.Mode.BREAK_WAVE;
                    break;
                case "RGB_Meteor_shower":
                    mode = LEDBarMsg.Mode.REMOTE_CONTROL;
                    break;
                case "Flashing":
                    mode = LEDBarMsg.Mode.FLASH;
                    break;
                case "DoubleFlashing":
                    mode = LEDBarMsg.Mode.DOUBLE_FLASH;
                    break;                
                case "WaterDrop":
                    mode = LEDBarMsg.Mode.LINER_COLOR;
                    break;
                default:

                    break;
            }
            return mode;

        }
    }
}
