/*
 * Lets the user give the LED bar one static colour per LED, or one colour for all LEDs, through a
 * colour picker, radio buttons and a set-all checkbox. Init restores the persisted state, and
 * LoadLedNumber builds the bound ViewModel list from LEDBarSetting.LEDNumList or recolours it.
 * Choosing a radio moves the picker to that LED's colour. Slider changes only recolour the view
 * models; on mouse release the colour strings are written into LEDNumList, saved, mode 1 is set
 * and message 1195 is sent. Checking set-all applies one colour everywhere and disables the
 * radios, and unchecking re-enables them and reselects the remembered LED.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LEDBar;
using LEDBarLibrary;

namespace GamingCenter.CtrlLEDBar.Control
{
    /// <summary>
    /// Interaction logic for StaticSettingControl.xaml
    /// </summary>
    public partial class StaticSettingControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Per-LED view models shown through the DataContext binding; they are created once by
        /// LoadLedNumber and afterwards only recoloured.
        /// </summary>
        private ObservableCollection<ViewModel> _lednumcolor;
        private ViewModel _selectedcolor;
        private bool LedselectAll;

        public ObservableCollection<ViewModel> LedNumColor
        {
            get { return _lednumcolor; }
            set { _lednumcolor = value; RaisePropertyChanged("LedNumColor"); }
        }

        public ViewModel SelectedColor
        {
            get { return _selectedcolor; }
            set { _selectedcolor = value; RaisePropertyChanged("SelectedColor"); }
        }
        /// <summary>
        /// Key of the current LED as text; it must equal a radio Tag and an LEDNumList key, and the
        /// value "0" from GetLedNum makes Init check Led1.
        /// </summary>
        private string Ledselcetion = "";
        public StaticSettingControl()
        {
            InitializeComponent();
            DataContext = this;
            LedNumColor = new ObservableCollection<ViewModel>();
            // Passing true (handledEventsToo) makes the handler run even for mouse-up events
            // already marked handled, and this handler is where colours get persisted.
            Static_picker.AddHandler(MouseLeftButtonUpEvent, new System.Windows.Input.MouseButtonEventHandler(picker_MouseLeftButtonUp), true);
            Init();
            LEDBarSetting.SetServerLEDStaticEnable(true);
        }

        private void Init()
        {
            // Runs before LoadLedNumber, which reloads LEDNumList and fills or recolours the view
            // models from it.
            LEDBarSetting.SyncLEDNumList();
            LoadLedNumber();
            Ledselcetion = LEDBarSetting.GetLedNum().ToString();
            LedselectAll = LEDBarSetting.GetLedSelectAll();
            //handle statc-panel
            if (Ledselcetion == "0")
                Led1.IsChecked = true;
            else
            {
                // Each radio needs a non-null Tag or ToString throws; a stored number matching no
                // Tag leaves every radio unchecked.
                foreach (RadioButton radio in StaticPanel.Children.OfType<RadioButton>())
                {
                    if (radio != null)
                    {
                        if (Ledselcetion == radio.Tag.ToString())
                            radio.IsChecked = true;
                    }
                }
            }
            if (LedselectAll)
            {
                // Detaching the handler while setting IsChecked keeps the restore from running
                // LEDSetAll_Checked, which would rewrite and save every LED colour and resend the
                // message.
                LEDSetAll.Checked -= LEDSetAll_Checked;
                LEDSetAll.IsChecked = true;
                LEDSetAll.Checked += LEDSetAll_Checked;
            }
            else if (LEDSetAll.IsChecked == true)
            {
                // The Unchecked handler is skipped here too, so the radios are re-enabled by hand
                // instead.
                LEDSetAll.Unchecked -= LEDSetAll_Unchecked;
                LEDSetAll.IsChecked = false;
                LEDSetAll.Unchecked += LEDSetAll_Unchecked;
                foreach (RadioButton radio in StaticPanel.Children.OfType<RadioButton>())
                    radio.IsEnabled = true;
            }
        }

        /// <summary>
        /// Live preview while the slider moves: only brushes change and nothing goes to
        /// LEDBarSetting; it does nothing until an LED has been selected.
        /// </summary>
        private void Color_changed(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (SelectedColor == null)
                return;

            var brushConverter = new System.Windows.Media.BrushConverter();
            // Color.ToString yields "#AARRGGBB" text, which BrushConverter parses back into a
            // SolidColorBrush.
            var br = (System.Windows.Media.SolidColorBrush)brushConverter.ConvertFromString(Static_picker.SelectedColour.ToString());
            if (LEDSetAll.IsChecked == true)
            {
                foreach (ViewModel lednum in LedNumColor)
                    lednum.Ledcolor = br;
            }
            else
            {
                SelectedColor.Ledcolor = br;
            }
        }

        /// <summary>
        /// Matches the sender's Tag to a Lednumber; with no match Ledselcetion keeps its old value
        /// but is still stored. LEDSetAll_Unchecked also calls it with a null event argument, which
        /// is unused.
        /// </summary>
        private void Select_led(object sender, RoutedEventArgs e)
        {
            var selected = sender as RadioButton;
            foreach (ViewModel lednum in LedNumColor.Where(lednum => lednum.Lednumber == selected.Tag.ToString()))
            {
                SelectedColor = lednum;
                Ledselcetion = lednum.Lednumber;
                // A SolidColorBrush prints as its colour text, so the round trip gives back the
                // picker's Color.
                Static_picker.SelectedColour = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(lednum.Ledcolor.ToString());
            }

            LEDBarSetting.SetLedNumber(Ledselcetion);
            // The cast truncates the slider value, e.g. 12.7 is stored as 12.
            LEDBarSetting.SetColorBarIndex((int)Static_picker.Value);
        }

        private void LEDSetAll_Checked(object sender, RoutedEventArgs e)
        {
            foreach (ViewModel lednum in LedNumColor)
            {
                lednum.Ledcolor = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFromString(Static_picker.SelectedColour.ToString());
                // LEDNumList is updated before SaveLEDNumList below, so the saved list holds the
                // new colour.
                LEDBarSetting.LEDNumList[lednum.Lednumber] = Static_picker.SelectedColour.ToString();
            }
            //disable other led selets
            foreach (RadioButton radio in StaticPanel.Children.OfType<RadioButton>())
            {
                if (radio != null)
                    radio.IsEnabled = false;
            }
            LEDBarSetting.SaveLEDNumList();
            LEDBarSetting.SetLedSelectAll(true);
            LEDBarSetting.SetSelectedColor(Static_picker.SelectedColour);
            LEDBarSetting.SetMode(1);
            MsgSender.Send(1195, 1);
        }

        private void LEDSetAll_Unchecked(object sender, RoutedEventArgs e)
        {
            // Refreshes the view models from the stored LEDNumList before the radios are enabled
            // again.
            LoadLedNumber();
            //enable led selets
            foreach (RadioButton radio in StaticPanel.Children.OfType<RadioButton>())
            {
                if (radio != null)
                    radio.IsEnabled = true;
            }
            // Reselects the remembered LED, which moves the picker to its colour and stores the
            // number and slider index again.
            foreach (RadioButton radio in StaticPanel.Children.OfType<RadioButton>())
            {
                if (radio != null)
                {
                    if (Ledselcetion == radio.Tag.ToString())
                        this.Select_led(radio, null);
                }
            }
            LEDBarSetting.SetLedSelectAll(false);
            LEDBarSetting.SetMode(1);
            MsgSender.Send(1195, 1);
        }

        private void picker_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // In set-all mode every entry and the selected-colour setting are written; otherwise
            // only the entry under Ledselcetion is.
            if (LEDSetAll.IsChecked == true)
            {
                foreach (ViewModel lednum in LedNumColor)
                    LEDBarSetting.LEDNumList[lednum.Lednumber] = Static_picker.SelectedColour.ToString();
                LEDBarSetting.SetSelectedColor(Static_picker.SelectedColour);
            }
            else
                LEDBarSetting.LEDNumList[Ledselcetion] = Static_picker.SelectedColour.ToString();
            LEDBarSetting.SaveLEDNumList();
            LEDBarSetting.SetMode(1);
            LEDBarSetting.SetColorBarIndex((int)Static_picker.Value);
            MsgSender.Send(1195, 1);
        }

        /// <summary>
        /// The refresh branch assumes the entry with key k is at index k-1, e.g. key "3" updates
        /// LedNumColor[2]. A non-numeric key makes Convert.ToInt32 throw, and a key above Count is
        /// out of range.
        /// </summary>
        private void LoadLedNumber()
        {
            LEDBarSetting.LoadLEDNumList();
            // A non-empty list means it was built before, so the same objects are kept and
            // SelectedColor stays bound to one of them.
            if (LedNumColor.Count > 0)
            {
                foreach (KeyValuePair<string, string> item in LEDBarSetting.LEDNumList)
                {
                    int index = Convert.ToInt32(item.Key) - 1;
                    LedNumColor[index].Ledcolor = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFromString(item.Value);
                }
            }
            else
            {
                foreach (KeyValuePair<string, string> item in LEDBarSetting.LEDNumList)
                {
                    var obj = new ViewModel();
                    obj.Lednumber = item.Key;
                    obj.Ledcolor = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFromString(item.Value);
                    LedNumColor.Add(obj);
                }
            }
        }

        /// <summary>
        /// Rereads the persisted state via Init but does not call SetServerLEDStaticEnable again.
        /// </summary>
        public void SyncLEDStatus()
        {
            Init();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Notifies bindings of a replaced property; with no subscribers it does nothing.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
