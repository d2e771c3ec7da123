/*
 * Provides a window for setting static LED colours, with one of two layouts chosen in the
 * constructor by chip type. For "Fintek" and "Elmerex_B910" chips, one picker sets a single colour
 * for the whole bar. For other chips, radio buttons pick an LED and the picker edits that LED, or
 * every LED, through the LedNumColor view models. Moving the picker only previews the change in
 * the view models. The colours are written to LEDBarSetting on mouse release, after which the code
 * sets mode 1 and calls MsgSender.Send(1195, 1). Opening the window turns the server static flag
 * on and Window_Closed turns it off.
 */
using LEDBarLibrary;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
namespace GamingCenter.CtrlLEDBar.Control
{
    /// <summary>
    /// StaticLEDSetting.xaml 的互动逻辑
    /// </summary>
    public partial class StaticLEDSetting : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// The XAML binds to this window itself, because the constructor sets DataContext to this,
        /// so LedNumColor and SelectedColor notify it directly.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Holds one entry per stored LED. LoadLedNumber later finds an entry by key minus one, so
        /// the entry for LED n must sit at index n-1.
        /// </summary>
        private ObservableCollection<ViewModel> _lednumcolor;
        public ObservableCollection<ViewModel> LedNumColor
        {
            get { return _lednumcolor; }
            set
            {
                _lednumcolor = value;
                RaisePropertyChanged("LedNumColor");
            }
        }
        private ViewModel _selectedcolor;
        public ViewModel SelectedColor
        {
            get { return _selectedcolor; }
            set
            {
                _selectedcolor = value;
                RaisePropertyChanged("SelectedColor");
            }
        }
        /// <summary>
        /// Holds the key of the LED being edited, stored as text so it can be compared with
        /// RadioButton Tag values. It is empty until Init reads the stored value.
        /// </summary>
        private string Ledselcetion = "";
        private bool LedselectAll;
        public StaticLEDSetting()
        {
            this.InitializeComponent();
            this.DataContext = this;
            if (LEDUtil.GetChipType() == "Fintek" | LEDUtil.GetChipType() == "Elmerex_B910")
            {
                StaticPanel.Visibility = Visibility.Collapsed;
                // Passing true registers the handler for events that are already marked handled,
                // so the save still runs after the picker's slider has handled the mouse release.
                Static_Single_picker.AddHandler(Slider.MouseLeftButtonUpEvent, new MouseButtonEventHandler(Single_picker_MouseLeftButtonUp), true);
                Height = 126;

                Color color;
                // When no colour has been stored, the picker starts on the library default.
                if (!LEDBarSetting.GetSelectedColor(out color))
                    color = LEDBarSetting.GetDefaultColor();

                Static_Single_picker.SelectedColour = color;

                LEDBarSetting.SetMode(1); //STATIC mode
                MsgSender.Send(1195, 1);
            }
            else
            {
                StaticSingleColorPanel.Visibility = Visibility.Collapsed;
                // The collection must exist before Init, because LoadLedNumber reads its Count and
                // adds to it.
                LedNumColor = new ObservableCollection<ViewModel>();
                Static_picker.AddHandler(Slider.MouseLeftButtonUpEvent, new MouseButtonEventHandler(picker_MouseLeftButtonUp), true);
                Init();
            }
            // This call runs for both layouts, and Window_Closed turns the flag off again.
            LEDBarSetting.SetServerLEDStaticEnable(true);
        }
        private void Init()
        {           
            // The list is synced before LoadLedNumber reads it, so the view models are built from
            // the synced contents.
            LEDBarSetting.SyncLEDNumList();
            //leb number list
            LoadLedNumber();

            //Select led index
            Ledselcetion = LEDBarSetting.GetLedNum().ToString();
            LedselectAll = LEDBarSetting.GetLedSelectAll();


            //Select led number
            if (Ledselcetion == "0")
            {
                Led1.IsChecked = true;
            }
            else
            {
                foreach (RadioButton r in StaticPanel.Children.OfType<RadioButton>())
                {
                    RadioButton button = r as RadioButton;
                    if (button != null)
                    {
                        // Every RadioButton in StaticPanel needs a Tag, because Tag.ToString() on
                        // a button without one throws.
                        if (Ledselcetion == button.Tag.ToString())
                        {
                            button.IsChecked = true;
                        }
                    }
                }
            }
            //Set led all check
            if (LedselectAll)
            {
                LEDSetAll.IsChecked = true;
            }

            LEDBarSetting.SetMode(1); //STATIC mode
            MsgSender.Send(1195, 1);
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            // When the window is deactivated it sets Topmost and re-activates itself, so it stays
            // in front and keeps focus after the user clicks elsewhere.
            this.Topmost = true;
            this.Activate();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();

            }
            catch (InvalidOperationException)
            {
                // event does not trigger, when user double clicks - ignore
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs while the picker moves and updates only the view-model brushes, which gives a live
        /// preview. It returns early until an LED has been selected, even when "set all" is
        /// checked.
        /// </summary>
        private void Color_changed(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (SelectedColor == null)
            {
                return;
            }

            var bc = new BrushConverter();
            SolidColorBrush temp;
            // The brush is built from the colour's text form, for example "#FFFF0000" for opaque
            // red.
            temp = (SolidColorBrush)(bc.ConvertFromString(Static_picker.SelectedColour.ToString()));
            if (LEDSetAll.IsChecked == true)
            {
                foreach (var lednum in LedNumColor)
                {
                    lednum.Ledcolor = temp;
                }
            }
            else
            {
                SelectedColor.Ledcolor = temp;
            }
        }

        private void Select_led(object sender, RoutedEventArgs e)
        {
            RadioButton selected = sender as RadioButton;
            // This normally matches one entry. If nothing matches, SelectedColor and Ledselcetion
            // keep their previous values, and that earlier key is what gets stored below.
            foreach (var lednum in LedNumColor.Where(lednum => lednum.Lednumber == selected.Tag.ToString()))
            {
                SelectedColor = lednum;
                Ledselcetion = lednum.Lednumber;
                // The brush text is parsed back into a Color so the picker shows the colour stored
                // for this LED.
                Static_picker.SelectedColour = (Color)ColorConverter.ConvertFromString(lednum.Ledcolor.ToString());

            }
            LEDBarSetting.SetLedNumber(Ledselcetion);

        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Applies the current picker colour to every LED, both in the view and in LEDNumList. It
        /// disables the per-LED buttons so only the shared colour can be edited, then stores the
        /// list, the set-all flag and the shared colour.
        /// </summary>
        private void LEDSetAll_Checked(object sender, RoutedEventArgs e)
        {
            foreach (var lednumcolor in LedNumColor)
            {
                lednumcolor.Ledcolor = (SolidColorBrush)new BrushConverter().ConvertFromString(Static_picker.SelectedColour.ToString());
                LEDBarSetting.LEDNumList[lednumcolor.Lednumber] = Static_picker.SelectedColour.ToString();
            }
            foreach (RadioButton r in StaticPanel.Children.OfType<RadioButton>())
            {
                RadioButton button = r as RadioButton;
                if (button != null)
                {
                    button.IsEnabled = false;
                }
            }
            LEDBarSetting.SaveLEDNumList();
            LEDBarSetting.SetLedSelectAll(true);
            LEDBarSetting.SetSelectedColor(Static_picker.SelectedColour);
            LEDBarSetting.SetMode(1); //STATIC mode
            MsgSender.Send(1195, 1);
        }
        private void LEDSetAll_Unchecked(object sender, RoutedEventArgs e)
        {
            // LedNumColor already has entries at this point, so LoadLedNumber updates their
            // brushes from the stored list instead of adding duplicates.
            LoadLedNumber();
            foreach (RadioButton r in StaticPanel.Children.OfType<RadioButton>())
            {
                RadioButton button = r as RadioButton;
                if (button != null)
                {
                    button.IsEnabled = true;
                }
            }
            foreach (RadioButton r in StaticPanel.Children.OfType<RadioButton>())
            {
                RadioButton button = r as RadioButton;
                if (button != null)
                {
                    if (Ledselcetion == button.Tag.ToString())
                    {
                        // Reselecting the remembered LED restores SelectedColor and sets the
                        // picker to that LED's stored colour. Passing null for the event args
                        // works because Select_led does not read them.
                        Select_led(button, null);
                    }
                }
            }
            LEDBarSetting.SetLedSelectAll(false);
            LEDBarSetting.SetMode(1); //STATIC mode
            MsgSender.Send(1195, 1);
        }
        /// <summary>
        /// Stores the colour when the mouse is released. With "set all" checked, every LED key and
        /// the shared selected colour are written. Otherwise only the key in Ledselcetion is
        /// written.
        /// </summary>
        private void picker_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (LEDSetAll.IsChecked == true)
            {
                foreach (var lednumcolor in LedNumColor)
                {
                    LEDBarSetting.LEDNumList[lednumcolor.Lednumber] = Static_picker.SelectedColour.ToString();
                }
                LEDBarSetting.SetSelectedColor(Static_picker.SelectedColour);
            }
            else
            {
                LEDBarSetting.LEDNumList[Ledselcetion] = Static_picker.SelectedColour.ToString();
            }

            LEDBarSetting.SaveLEDNumList();
            LEDBarSetting.SetMode(1); //STATIC mode
            // The cast truncates the slider position, so a value of 12.7 is stored as 12.
            LEDBarSetting.SetColorBarIndex((int)Static_picker.Value);
            MsgSender.Send(1195, 1);
        }
        /// <summary>
        /// This is the single-colour layout's counterpart to picker_MouseLeftButtonUp. It stores
        /// the one colour and the slider position without touching LEDNumList.
        /// </summary>
        private void Single_picker_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            LEDBarSetting.SetSelectedColor(Static_Single_picker.SelectedColour);
            LEDBarSetting.SetMode(1); //STATIC mode
            LEDBarSetting.SetColorBarIndex((int)Static_Single_picker.Value);
            MsgSender.Send(1195, 1);
        }
        /// <summary>
        /// 初始化LED数组颜色
        /// </summary>
        private void LoadLedNumber()
        {
            // The list is reloaded from storage before it is read. The first call fills
            // LedNumColor and later calls update its entries in place.
            LEDBarSetting.LoadLEDNumList();
            if (LedNumColor.Count > 0)
            {
                foreach (var ledNumList in LEDBarSetting.LEDNumList)
                {
                    // Each key must parse as an integer from 1 to Count. For example, key "3" maps
                    // to index 2, while a non-numeric key throws FormatException and an
                    // out-of-range key throws from the indexer.
                    var number = Convert.ToInt32(ledNumList.Key) - 1;
                    LedNumColor[number].Ledcolor = (SolidColorBrush)new BrushConverter().ConvertFromString(ledNumList.Value);
                }
            }
            else
            {
                foreach (var ledNumList in LEDBarSetting.LEDNumList)
                {
                    // On the first load, the view models are added in the list's enumeration
                    // order, which is the order the index lookup above depends on.
                    ViewModel temp = new ViewModel();
                    temp.Lednumber = ledNumList.Key;
                    temp.Ledcolor = (SolidColorBrush)new BrushConverter().ConvertFromString(ledNumList.Value);
                    LedNumColor.Add(temp);
                }
            }
        }

        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void OnInitialized(object sender, EventArgs e)
        {
            // Places the window at a fixed offset from the main window's top-left corner, so
            // Application.Current.MainWindow must already exist. The single-colour layout uses a
            // larger Top offset, so it sits lower than the per-LED layout.
            Window main = System.Windows.Application.Current.MainWindow;
            if (LEDUtil.GetChipType() == "Fintek" | LEDUtil.GetChipType() == "Elmerex_B910")
            {
                this.Left = main.Left + 497;
                this.Top = main.Top + 308;
            }
            else
            {
                this.Left = main.Left + 497;
                this.Top = main.Top + 151;
            }
        }

        /// <summary>
        /// StaticLEDSetting關閉時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closed(object sender, EventArgs e)
        {
            LEDBarSetting.SetServerLEDStaticEnable(false);
        }


    }
}
