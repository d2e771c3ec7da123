/*
 * Defines two bindable models that raise PropertyChanged from every setter, even when the new
 * value equals the old one. ViewModel pairs an LED number string with its brush. StaticLEDSetting
 * fills a collection of these from the stored LED colour list and edits the brushes as the picker
 * moves. Profile_ViewModel groups a selected mode, start and stop colour pickers and several
 * integer values, each of which notifies bindings under its own property name.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace GamingCenter.CtrlLEDBar.Control
{
    /// <summary>
    /// Lednumber is a string and not an integer, because StaticLEDSetting compares it with
    /// RadioButton Tag text and uses it as the key of the stored LED colour list.
    /// </summary>
    public class ViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string _lednumber;
        public string Lednumber
        {
            get { return _lednumber; }
            set
            {
                _lednumber = value;
                RaisePropertyChanged("Lednumber");
            }
        }
        private SolidColorBrush _ledcolor;
        public SolidColorBrush Ledcolor
        {
            get { return _ledcolor; }
            set
            {
                _ledcolor = value;
                RaisePropertyChanged("Ledcolor");
            }
        }

        /// <summary>
        /// When no binding has subscribed, the event is null and the notification is skipped.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }


    public class Profile_ViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string led_mode;
        public string LED_Mode
        {
            get { return led_mode; }
            set
            {
                led_mode = value;
                RaisePropertyChanged("LED_Mode");
            }
        }
        private LEDBarLibrary.LEDBarMsg.Mode _selected_mode;
        public LEDBarLibrary.LEDBarMsg.Mode Selected_Mode
        {
            get { return _selected_mode; }
            set
            {
                _selected_mode = value;
                RaisePropertyChanged("Selected_Mode");
            }
        }
        /// <summary>
        /// The start and stop pickers are created with the object, so a fresh instance exposes
        /// non-null pickers until a caller assigns null.
        /// </summary>
        private CustomColorPicker _startcolor = new CustomColorPicker();
        public CustomColorPicker Startcolor
        {
            get { return _startcolor; }
            set { _startcolor = value; RaisePropertyChanged("Startcolor"); }
        }
        private CustomColorPicker _stopcolor = new CustomColorPicker();
        public CustomColorPicker Stopcolor
        {
            get { return _stopcolor; }
            set { _stopcolor = value; RaisePropertyChanged("Stopcolor"); }
        }

        private int _time;
        public int Time
        { get { return _time; } set { _time = value; RaisePropertyChanged("Time"); } }

        private int _current_run_time;
        public int CurrentRunTime
        { get { return _current_run_time; } set { _current_run_time = value; RaisePropertyChanged("CurrentRunTime"); } }


        private int _moduleumber;

        public int ModuleNumber
        {
            get { return _moduleumber; }
            set { _moduleumber = value; RaisePropertyChanged("ModuleNumber"); }
        }

        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

}
