using System.Windows.Media;

namespace GamingCenter.CtrlLEDBar.Control
{
    /// <summary>The colour picker of a user-define timeline step: a hue slider.</summary>
    public class CustomColorPicker : LEDBar.ColourSlider
    {
        public Color SelectedColor
        {
            get { return SelectedColour; }
            set { SelectedColour = value; }
        }
    }
}
