/*
 * Edits a user-defined LED bar profile: an ordered list of up to 16 modules, each with an LED
 * mode, a duration and colors, that share one 255-unit timeline, plus an "Add Module" placeholder
 * (ModuleNumber 17) at the end. Currnt_Time holds the time still unassigned. Each module's
 * CurrentRunTime is the elapsed time at its end, 255 minus what remains after it. The add, edit
 * and remove handlers recompute numbering, remaining time and the placeholder, then write the
 * profile as XML to a default file that Init reads back at startup. A bound numeric text box with
 * Minimum, Maximum and Value, arrow keys, step buttons and routed events edits a delay value, and
 * two horizontally scrolled lists are kept aligned.
 */
using LEDBarLibrary;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;

namespace GamingCenter.CtrlLEDBar.Control
{
    /// <summary>
    /// UserDefineSettingControl.xaml 的互動邏輯
    /// </summary>
    public partial class UserDefineSettingControl : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Set by Addmode_click and cleared by Additem; SelectModule enables the setting panel only
        /// while this is set and the placeholder is the selected item.
        /// </summary>
        private bool IsAddmodeOn;
        /// <summary>
        /// Set by Edititem; while it is set, Additem recomputes the whole timeline instead of
        /// subtracting from the remaining time, and SettingCurrentItem does nothing.
        /// </summary>
        private bool IsEditmodeOn;
        /// <summary>
        /// Read by LoadDefaultSetting at startup and overwritten by SaveDefaultSetting after every
        /// add, remove and Save; the file dialogs also fall back to it when they return an empty
        /// name.
        /// </summary>
        private string fileName = @"C:\Program Files\WMIHook\WMIHookBtnFn\defaultLEDs.xml";
        /// <summary>
        /// Real modules carry ModuleNumber 1 to 16, equal to their index plus one after
        /// renumbering; a trailing item with ModuleNumber 17 is the placeholder whose Time holds
        /// the remaining time.
        /// </summary>
        private ObservableCollection<Profile_ViewModel> _profileItemlist;
        private Profile_ViewModel _currentitem = new Profile_ViewModel();
        /// <summary>
        /// The LED modes offered for a module, exposed through LedModeList.
        /// </summary>
        private List<LEDBarMsg.Mode> _ledmodelist = new List<LEDBarMsg.Mode>
        {
                LEDBarMsg.Mode.Glint,
                LEDBarMsg.Mode.ColorBreath,
                LEDBarMsg.Mode.SingleColor,
                LEDBarMsg.Mode.ColorStream,
                LEDBarMsg.Mode.BI_colorBreath,
                LEDBarMsg.Mode.RingingBlood,
                LEDBarMsg.Mode.WipeOn,
                LEDBarMsg.Mode.HeartbeatDesign   
        };
        /// <summary>
        /// Both visibility values start collapsed and change only through their notifying
        /// properties.
        /// </summary>
        private Visibility errorImageVisibilty = Visibility.Collapsed;
        private Visibility hintInvalidNameVisiblity = Visibility.Collapsed;
        /// <summary>
        /// Total length of the timeline; the Time values of all modules are cut so that together
        /// they never pass this.
        /// </summary>
        private int MAX_Time = 255;
        /// <summary>
        /// Time left on the timeline after the modules counted so far; for example modules of 25
        /// and 40 leave 255 - 25 - 40 = 190.
        /// </summary>
        private int Currnt_Time;
        /// <summary>
        /// Accepts an optional minus sign followed by digits only; used to filter and check the
        /// delay text box.
        /// </summary>
        private readonly Regex _numMatch;

        /// <summary>
        /// The setter notifies bindings so that a replaced collection is picked up; changes inside
        /// the collection are reported by ObservableCollection itself.
        /// </summary>
        public ObservableCollection<Profile_ViewModel> ProfileItemList
        {
            get => _profileItemlist;
            set
            {
                _profileItemlist = value;                
                RaisePropertyChanged(nameof(ProfileItemList));
            }
        }

        /// <summary>
        /// The module that Additem, Removeitem, SettingCurrentItem and LEDModeSelector_Changed act
        /// on.
        /// </summary>
        public Profile_ViewModel CurrentItem
        {
            get => _currentitem;
            set
            {
                _currentitem = value;
                RaisePropertyChanged(nameof(CurrentItem));
            }
        }

        public List<LEDBarMsg.Mode> LedModeList
        {
            get => _ledmodelist;
            set
            {
                _ledmodelist = value;
                RaisePropertyChanged(nameof(LedModeList));
            }
        }

        public Visibility ErrorImageVisibilty
        {
            get => errorImageVisibilty;
            set
            {
                errorImageVisibilty = value;
                RaisePropertyChanged(nameof(ErrorImageVisibilty));
            }
        }

        public Visibility HintInvalidNameVisiblity
        {
            get => hintInvalidNameVisiblity;
            set
            {
                hintInvalidNameVisiblity = value;
                RaisePropertyChanged(nameof(HintInvalidNameVisiblity));
            }
        }

        /// <summary>
        /// The collection is created before Init, because Init either fills it from the file or
        /// adds a placeholder to it. Setting DataContext to the control lets the XAML bind to these
        /// properties.
        /// </summary>
        public UserDefineSettingControl()
        {
            this.InitializeComponent();
            ProfileItemList = new ObservableCollection<Profile_ViewModel>();
            this.DataContext = this;
            _numMatch = new Regex("^-?\\d+$");
            Init();
            
        }

        /// <summary>
        /// Disables the setting panel, loads the saved profile or seeds a single placeholder, binds
        /// the shared scrollbar and sets the delay range to 1 to 255.
        /// </summary>
        private void Init()
        {
            UpdateUI(false);

            // LoadDefaultSetting returns false only when the file does not exist; the placeholder
            // then covers the whole timeline, and Additem treats a list holding only it as the
            // first module.
            if (!LoadDefaultSetting()) {
                ProfileItemList.Add(new Profile_ViewModel { ModuleNumber = 17, Time = 25, Startcolor = { SelectedColor = Colors.Red } });
            }
            SyncScrollBar();
            Maximum = 255;
            Minimum = 1;
            DelayTime.Text = "0";
        }

        /// <summary>
        /// The four editing controls are always switched together, so the panel is either fully
        /// editable or fully locked.
        /// </summary>
        private void UpdateUI(bool _status)
        {
            LEDModeSelector.IsEnabled = _status;
            RunningTimeInput.IsEnabled = _status;
            StartColor.IsEnabled = _status;
            BtnApplySetting.IsEnabled = _status;
        }

        #region HIOD value control

        /// <summary>
        /// Default range is 0 to 255, but Init raises Minimum to 1.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
          "Maximum", typeof(int),
          typeof(UserDefineSettingControl),
          new UIPropertyMetadata(255));
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
          "Minimum", typeof(int),
          typeof(UserDefineSettingControl),
          new UIPropertyMetadata(0));

        /// <summary>
        /// The change callback writes the new number into the DelayTime text box, so setting Value
        /// in code or through a binding updates the display.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(int),
          typeof(UserDefineSettingControl), new PropertyMetadata(0, OnSomeValuePropertyChanged));

        private static void OnSomeValuePropertyChanged(
          DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            // Called when Value is changed on SomeControl
            (target as UserDefineSettingControl).DelayTime.Text = e.NewValue.ToString();
        }

        public int Maximum
        {
            get => (int)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        public int Minimum
        {
            get => (int)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        /// <summary>
        /// The setter writes the text before storing the value, so the text is refreshed even when
        /// the value does not change and no change callback runs.
        /// </summary>
        public int Value
        {
            get => (int)GetValue(ValueProperty);
            set
            {
                DelayTime.Text = value.ToString();
                SetValue(ValueProperty, value);
            }
        }

        #endregion

        #region WmiHook PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for one named property if any handler is attached.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        /// <summary>
        /// Runs after a module is added outside edit mode. When the new module is number 16 and
        /// time remains, the placeholder that Additem just appended is removed and adding is
        /// disabled, which caps the profile at 16 modules. It then stores the elapsed time, for
        /// example 65 when 190 remain.
        /// </summary>
        private void SettingCurrentItem() {
            if (!IsEditmodeOn) {
                if(CurrentItem.ModuleNumber == 16 && Currnt_Time > 0) {
                    ProfileItemList.RemoveAt(ProfileItemList.Count - 1);
                    BtnAddmode.IsEnabled = false;
                }
                CurrentItem.CurrentRunTime = CalculateTimeline(Currnt_Time);
            }
        }

        /// <summary>
        /// Builds the placeholder: ModuleNumber 17, label "Add Module", a default Time of 25 and a
        /// red start color.
        /// </summary>
        private void AddEmptyItem() {
            Profile_ViewModel _empty = new Profile_ViewModel();
            _empty.LED_Mode = "Add Module";
            _empty.Time = 25;
            _empty.ModuleNumber = 17;
            _empty.Startcolor.SelectedColor = Colors.Red;
            ProfileItemList.Add(_empty);
        }

        /// <summary>
        /// Turns remaining time into elapsed time: 255 - 190 = 65.
        /// </summary>
        private int CalculateTimeline(int time) {
            return MAX_Time - time;
        }

        /// <summary>
        /// Used after an edit. Walks the list in order, renumbers each real module by position,
        /// subtracts its Time from the remaining time and cuts a Time that would overrun. For
        /// example, with 30 left a module of 50 becomes 30, and every later module becomes 0. The
        /// placeholder gets the remaining time, or the full 255 when it is alone.
        /// </summary>
        private void UpdateTimeline() {
            foreach (Profile_ViewModel item in ProfileItemList)
            {
                if (item.ModuleNumber < 17) {
                    //update module number
                    item.ModuleNumber = ProfileItemList.IndexOf(item) + 1;
                  
                    //update current time
                    if (item.ModuleNumber == 1)
                    {
                        Currnt_Time = MAX_Time - item.Time;
                        // Current_Time  = 0
                        if (Currnt_Time <= 0)
                        {
                            item.Time = MAX_Time;
                            Currnt_Time = 0;
                        }
                    }
                    else {
                        int _currnt = Currnt_Time - item.Time;
                        if (_currnt <= 0) {
                            item.Time = Currnt_Time;
                            Currnt_Time = 0;
                        } else {
                            Currnt_Time = _currnt;
                        }                        
                    }
                  
                    item.CurrentRunTime = CalculateTimeline(Currnt_Time);

                } else if(item.ModuleNumber == 17) {
                    // A placeholder that is the only item offers the full timeline; otherwise it
                    // offers what the real modules before it left.
                    if (ProfileItemList.Count == 1)
                    {
                        item.Time = MAX_Time;
                    }
                    else {
                        item.Time = Currnt_Time;
                    }
                }
            }

            //Calculate current time to update empty module
            if (Currnt_Time > 0 & ProfileItemList[ProfileItemList.Count - 1].ModuleNumber < 16) {
                AddEmptyItem();
                BtnAddmode.IsEnabled = true;
            } else if (Currnt_Time > 0 & ProfileItemList[ProfileItemList.Count - 1].ModuleNumber > 16)
            {
                BtnAddmode.IsEnabled = true;
            }
            else if (Currnt_Time == 0) {               
                   
                    // Removal runs backwards from the end and stops at the first item whose Time
                    // is above 0, so only the zero-length tail is dropped, including the
                    // placeholder, which got Time 0.
                    for (int i = ProfileItemList.Count - 1; ProfileItemList[i].Time <= 0; i--)
                    {
                        if (ProfileItemList[i].Time <= 0)
                        {
                            ProfileItemList.RemoveAt(i);
                        }
                    }
                    BtnAddmode.IsEnabled = false;                
            }
            else {
                if (ProfileItemList[ProfileItemList.Count - 1].Time <= 0) {
                    ProfileItemList.RemoveAt(ProfileItemList.Count - 1);
                }                
            }
        }

        /// <summary>
        /// Binds ScrollAll to the ScrollViewer inside UserdefinList; ScrollAll_Scroll then copies
        /// that offset to the timeline list.
        /// </summary>
        private void SyncScrollBar() {
            ScrollViewer scrollUserDefineList = GetDescendantByType(UserdefinList, typeof(ScrollViewer)) as ScrollViewer;
            ScrollViewer _scrollTimeLineList = GetDescendantByType(TimelineList, typeof(ScrollViewer)) as ScrollViewer;
            ScrollAll.BoundScrollViewer = scrollUserDefineList;
        }

        /// <summary>
        /// Writes root UserDefineSetting, then the profile name as the Name attribute of
        /// UserDefineName/Module, then one UserDefineList/Module element per real module. The loop
        /// stops at the first item numbered above 16, so the trailing placeholder is never saved.
        /// The file is overwritten each time.
        /// </summary>
        private void SaveDefaultSetting()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("UserDefineSetting");
            doc.AppendChild(root);

            XmlElement user_define = doc.CreateElement("UserDefineName");
            root.AppendChild(user_define);

            XmlElement user_define_name = doc.CreateElement("Module");
            user_define_name.SetAttribute("Name", UserDefineName.Text);
            user_define.AppendChild(user_define_name);

            XmlElement user_list = doc.CreateElement("UserDefineList");
            root.AppendChild(user_list);

            foreach (Profile_ViewModel item in ProfileItemList)
            {
                //Prevent saving empty module
                if (item.ModuleNumber > 16) {
                    break;                    
                }
                XmlElement user_define_list = doc.CreateElement("Module");
                user_define_list.SetAttribute("Number", item.ModuleNumber.ToString());
                user_define_list.SetAttribute("LEDMode", item.Selected_Mode.ToString());
                user_define_list.SetAttribute("Time", item.Time.ToString());
                user_define_list.SetAttribute("CurrentRunTime", item.CurrentRunTime.ToString());
                user_define_list.SetAttribute("StartColor", item.Startcolor.SelectedColor.ToString());
                user_define_list.SetAttribute("StopColor", item.Stopcolor.SelectedColor.ToString());
                user_list.AppendChild(user_define_list);
            }
            doc.Save(fileName);
        }

        /// <summary>
        /// Returns false only when the default file is missing; otherwise it rebuilds the list from
        /// the file and returns true. The name is read as the first attribute of the first child
        /// under UserDefineName, which is the Name attribute written by SaveDefaultSetting.
        /// </summary>
        private bool LoadDefaultSetting()
        {
            if (File.Exists(fileName))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(fileName);
                XmlNode root = doc.SelectSingleNode("UserDefineSetting");

                XmlElement user_define_name = (XmlElement)root.SelectSingleNode("UserDefineName");
                UserDefineName.Text = user_define_name.ChildNodes[0].Attributes[0].Value.ToString();

                XmlNode user_define_list = root.SelectSingleNode("UserDefineList");

                if (user_define_list != null)
                {                   
                    ProfileItemList.Clear();
                    foreach (XmlElement item in user_define_list.ChildNodes)
                    {
                        Profile_ViewModel profile_item = new Profile_ViewModel();
                        EnumConverter _enum = new EnumConverter();

                        profile_item.ModuleNumber = Convert.ToInt32(item.GetAttribute("Number").ToString());
                        profile_item.LED_Mode = item.GetAttribute("LEDMode").ToString();
                        // The mode is read back from the text written by Selected_Mode.ToString();
                        // LED_Mode keeps the raw text for display.
                        profile_item.Selected_Mode = (LEDBarMsg.Mode)_enum.ConvertBack(item.GetAttribute("LEDMode").ToString(), null, null, null);
                        profile_item.Time = Convert.ToInt32(item.GetAttribute("Time").ToString());
                        profile_item.CurrentRunTime = Convert.ToInt32(item.GetAttribute("CurrentRunTime").ToString());                        
                        profile_item.Startcolor.SelectedColor = (Color)ColorConverter.ConvertFromString(item.GetAttribute("StartColor").ToString());
                        profile_item.Stopcolor.SelectedColor = (Color)ColorConverter.ConvertFromString(item.GetAttribute("StopColor").ToString());
                        ProfileItemList.Add(profile_item);                        
                    }
                } 
                // default profile
                if (user_define_list.ChildNodes.Count == 0) {
                    Currnt_Time = MAX_Time;
                    AddEmptyItem();
                    BtnAddmode.IsEnabled = true;
                } // has Profile 
                else if (ProfileItemList[ProfileItemList.Count - 1].CurrentRunTime < MAX_Time)
                {
                    // Module number < 16
                    if (ProfileItemList[ProfileItemList.Count - 1].ModuleNumber < 16)
                    {
                        Currnt_Time = CalculateTimeline(ProfileItemList[ProfileItemList.Count - 1].CurrentRunTime);
                        AddEmptyItem();
                    }
                    else {
                        BtnAddmode.IsEnabled = false;
                    }                    
                }
                else 
                {
                    BtnAddmode.IsEnabled = false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Depth-first search for the first visual whose runtime type equals type exactly, so a
        /// subclass does not match. ApplyTemplate is called on each FrameworkElement so that its
        /// template children, such as a ListView's inner ScrollViewer, exist even before layout.
        /// Returns null when nothing matches.
        /// </summary>
        public Visual GetDescendantByType(Visual element, Type type)
        {
            if (element == null) return null;
            if (element.GetType() == type) return element;
            Visual foundElement = null;
            if (element is FrameworkElement)
                (element as FrameworkElement).ApplyTemplate();
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                Visual visual = VisualTreeHelper.GetChild(element, i) as Visual;
                foundElement = GetDescendantByType(visual, type);
                if (foundElement != null)
                    break;
            }
            return foundElement;
        }

        /// <summary>
        /// Puts Minimum back when it is positive, otherwise "0", and selects the text so the next
        /// keystroke replaces it.
        /// </summary>
        private void ResetText(TextBox tb)
        {
            tb.Text = 0 < Minimum ? Minimum.ToString() : "0";
            tb.SelectAll();
        }

        /// <summary>
        /// Confirms the add or edit of CurrentItem. In edit mode the whole timeline is recomputed.
        /// When the list holds only the placeholder, this is the first module and the remaining
        /// time starts from 255. Otherwise the remaining time is reduced by the module's Time. In
        /// both non-edit branches the module's Time is cut if it would overrun, and ModuleNumber is
        /// set to the list count, the number of the last position. For example, with 100 left a
        /// Time of 40 leaves 60 and appends a new placeholder, while a Time of 120 becomes 100,
        /// leaves 0 and disables adding.
        /// </summary>
        private void Additem(object sender, RoutedEventArgs e)
        {            
                int _currnt = Currnt_Time;
                if (IsEditmodeOn) {
                    UpdateTimeline();
                } else if (ProfileItemList.Count == 1 & ProfileItemList[0].ModuleNumber == 17) {
                    Currnt_Time = MAX_Time - CurrentItem.Time;
                    // Current_Time < 0
                    if (Currnt_Time <= 0)
                    {
                        CurrentItem.Time = MAX_Time;
                        CurrentItem.ModuleNumber = ProfileItemList.Count;
                        Currnt_Time = 0;
                        BtnAddmode.IsEnabled = false;
                    }
                    else {
                        CurrentItem.ModuleNumber = ProfileItemList.Count;
                        AddEmptyItem();
                        BtnAddmode.IsEnabled = true;
                    } 
                }
                else {
                    //Normal mode
                    _currnt = Currnt_Time - CurrentItem.Time;
                    // Current_Time <0
                    if (_currnt <= 0)
                    {
                        CurrentItem.Time = Currnt_Time;
                        CurrentItem.ModuleNumber = ProfileItemList.Count;
                        Currnt_Time = 0;
                        BtnAddmode.IsEnabled = false;
                    }
                    else {
                        Currnt_Time = _currnt;
                        CurrentItem.ModuleNumber = ProfileItemList.Count;
                        AddEmptyItem();
                        BtnAddmode.IsEnabled = true;
                    } 
                }
                //Calculate current time to update setting panel
                SettingCurrentItem();
            // Both modes end here, the panel is locked again, and the profile is saved to the
            // default file after every confirmation.
            IsAddmodeOn = false;
            IsEditmodeOn = false;
            
            //disabled setting
            UpdateUI(false);
            //update UserDefine config
            SaveDefaultSetting();
        }

        /// <summary>
        /// Removes CurrentItem and makes sure a placeholder ends the list, also when the
        /// placeholder itself was removed. It then renumbers the modules and recomputes the
        /// remaining time and CurrentRunTime in order, as UpdateTimeline does, but without cutting
        /// module Times. For example, with modules of 100, 100 and 55, removing the first leaves
        /// 155 and then 100, and the placeholder gets Time 100.
        /// </summary>
        private void Removeitem(object sender, RoutedEventArgs e)
        {
            ProfileItemList.Remove(CurrentItem);

            if (ProfileItemList.Count == 0)
            {
                AddEmptyItem();
                BtnAddmode.IsEnabled = true;
            }

            if (ProfileItemList[ProfileItemList.Count - 1].ModuleNumber != 17) {
                AddEmptyItem();
                BtnAddmode.IsEnabled = true;
            }

            foreach (Profile_ViewModel item in ProfileItemList)
            {
                if (item.ModuleNumber < 17)
                {
                    //update module number
                    item.ModuleNumber = ProfileItemList.IndexOf(item) + 1;

                    //update current time
                    if (item.ModuleNumber == 1)
                    {
                        Currnt_Time = MAX_Time - item.Time;
                    }
                    else
                    {
                        int _currnt = Currnt_Time - item.Time;
                        if (_currnt <= 0)
                        {                            
                            Currnt_Time = 0;
                        }
                        else
                        {
                            Currnt_Time = _currnt;
                        }
                    }

                    item.CurrentRunTime = CalculateTimeline(Currnt_Time);

                }
                else if (item.ModuleNumber == 17)
                {
                    if (ProfileItemList.Count == 1)
                    {
                        item.Time = MAX_Time;
                    }
                    else
                    {
                        item.Time = Currnt_Time;
                    }
                }
            }
            SaveDefaultSetting();
        }
    
        /// <summary>
        /// Opens the setting panel for the last list item, which is the placeholder. It resets the
        /// placeholder's Time to 25, selects its container, sets the mode selector to index 2,
        /// blocks a second add and sets IsAddmodeOn so that SelectModule keeps the panel enabled.
        /// </summary>
        private void Addmode_click(object sender, RoutedEventArgs e)
        {
            int _index = UserdefinList.Items.Count - 1;
            ProfileItemList[_index].Time = 25;
            if (_index < 0) {
                AddEmptyItem();
                _index = 0;
            }

            object _item = UserdefinList.Items[_index];

            ListViewItem myListViewItem =
                UserdefinList.ItemContainerGenerator.ContainerFromItem(_item) as ListViewItem;
                        
            UserdefinList.UnselectAll();
            myListViewItem.IsSelected = true;            
            BtnAddmode.IsEnabled = false;
            LEDModeSelector.SelectedIndex = 2;
            IsAddmodeOn = true;
            UpdateUI(true);

        }

        /// <summary>
        /// Builds the same XML as SaveDefaultSetting, placeholder excluded, then asks for a target
        /// file, offering the profile name as the default file name. Cancelling discards the
        /// document, and an empty returned name writes to the default file.
        /// </summary>
        private void SaveSetting(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.DefaultExt = ".xml";
            dlg.Filter = "*XML Files (*.xml)|*.xml";
            dlg.FileName = UserDefineName.Text;
            XmlDocument doc = new XmlDocument();

            XmlElement root = doc.CreateElement("UserDefineSetting");
            doc.AppendChild(root);

            XmlElement user_define = doc.CreateElement("UserDefineName");
            root.AppendChild(user_define);

            XmlElement user_define_name = doc.CreateElement("Module");
            user_define_name.SetAttribute("Name", UserDefineName.Text);
            user_define.AppendChild(user_define_name);

            XmlElement user_list = doc.CreateElement("UserDefineList");
            root.AppendChild(user_list);

            foreach(Profile_ViewModel item in ProfileItemList)
            {
                //Prevent saving empty module
                if (item.ModuleNumber > 16)
                {
                    break;
                }

                XmlElement user_define_list = doc.CreateElement("Module");
                user_define_list.SetAttribute("Number", item.ModuleNumber.ToString());
                user_define_list.SetAttribute("LEDMode", item.Selected_Mode.ToString());
                user_define_list.SetAttribute("Time", item.Time.ToString());
                user_define_list.SetAttribute("CurrentRunTime", item.CurrentRunTime.ToString());
                user_define_list.SetAttribute("StartColor", item.Startcolor.SelectedColor.ToString());
                user_define_list.SetAttribute("StopColor", item.Stopcolor.SelectedColor.ToString());
                user_list.AppendChild(user_define_list);

            }

            var _result = dlg.ShowDialog();

            if (_result == true)
            {
                // Save document
                string _filename = dlg.FileName;
                if (_filename == "")
                {
                    doc.Save(fileName);
                    return;
                }

                doc.Save(_filename);
            }
        }

        /// <summary>
        /// Parses the chosen file as LoadDefaultSetting does and rebuilds the list. Here the
        /// placeholder and remaining-time logic runs only when a UserDefineList element exists, and
        /// adding is enabled when a placeholder is appended; 255 equals MAX_Time.
        /// </summary>
        private void LoadSetting(object sender, RoutedEventArgs e)
        {
            XmlDocument doc = new XmlDocument();
            OpenFileDialog _openFileDialog = new OpenFileDialog();
            _openFileDialog.DefaultExt = ".xml";
            _openFileDialog.Filter = "XML Files (*.xml)|*.xml";

            if (_openFileDialog.ShowDialog() == true)
            {
                string _filename = _openFileDialog.FileName;
                if (_filename == "")
                {
                    doc.Load(fileName);
                }
                else
                {
                    doc.Load(_filename);
                }

                XmlNode root = doc.SelectSingleNode("UserDefineSetting");

                XmlElement user_define_name = (XmlElement)root.SelectSingleNode("UserDefineName");
                UserDefineName.Text = user_define_name.ChildNodes[0].Attributes[0].Value.ToString();

                XmlNode user_define_list = root.SelectSingleNode("UserDefineList");

                if (user_define_list != null)
                {
                    ProfileItemList.Clear();
                    foreach (XmlElement item in user_define_list.ChildNodes)
                    {
                        Profile_ViewModel profile_item = new Profile_ViewModel();
                        EnumConverter _enum = new EnumConverter();

                        profile_item.ModuleNumber = Convert.ToInt32(item.GetAttribute("Number").ToString());
                        profile_item.LED_Mode = item.GetAttribute("LEDMode").ToString();
                        profile_item.Selected_Mode = (LEDBarMsg.Mode)_enum.ConvertBack(item.GetAttribute("LEDMode").ToString(), null, null, null);
                        profile_item.Time = Convert.ToInt32(item.GetAttribute("Time").ToString());
                        profile_item.CurrentRunTime = Convert.ToInt32(item.GetAttribute("CurrentRunTime").ToString());
                        profile_item.Startcolor.SelectedColor = (Color)ColorConverter.ConvertFromString(item.GetAttribute("StartColor").ToString());
                        profile_item.Stopcolor.SelectedColor = (Color)ColorConverter.ConvertFromString(item.GetAttribute("StopColor").ToString());
                        ProfileItemList.Add(profile_item);
                    }

                    // default profile
                    if (ProfileItemList.Count == 0)
                    {
                        Currnt_Time = MAX_Time;
                        AddEmptyItem();
                        BtnAddmode.IsEnabled = true;
                    }
                    // has Profile 
                    else if (ProfileItemList[ProfileItemList.Count - 1].CurrentRunTime < 255)
                    {
                        // Module number < 16
                        if (ProfileItemList[ProfileItemList.Count - 1].ModuleNumber < 16)
                        {
                            Currnt_Time = CalculateTimeline(ProfileItemList[ProfileItemList.Count - 1].CurrentRunTime);
                            BtnAddmode.IsEnabled = true;
                            AddEmptyItem();                            
                        }
                        else
                        {
                            BtnAddmode.IsEnabled = false;
                        }                        
                    }
                    else
                    {
                        BtnAddmode.IsEnabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Enters edit mode for the current module, blocks adding and unlocks the panel. It calls
        /// the mode handler with null arguments to apply the start-color rule for the module's
        /// current mode; that handler does not read its arguments.
        /// </summary>
        private void Edititem(object sender, RoutedEventArgs e)
        {
            IsEditmodeOn = true;
            BtnAddmode.IsEnabled = false;            
            UpdateUI(true);
            LEDModeSelector_Changed(sender,null);
        }

        /// <summary>
        /// Persists the profile to the default file first, then passes fixed codes to
        /// LEDBarSetting.SetMode and MsgSender.Send, the latter with the converted SavedLEDs mode.
        /// </summary>
        private void Save(object sender, RoutedEventArgs e)
        {
            SaveDefaultSetting();
            LEDBarSetting.SetMode(19);
            MsgSender.Send(1195, (int)LEDBarMsg.Convert(LEDBarMsg.Mode.SavedLEDs));
        }

        /// <summary>
        /// Copies the module list's horizontal offset to the timeline list so the two stay in step;
        /// both ScrollViewers are looked up again on each event.
        /// </summary>
        private void ScrollAll_Scroll(object sender, System.Windows.Controls.Primitives.ScrollEventArgs e)
        {
            ScrollViewer srcoll_userdefineList = GetDescendantByType(UserdefinList, typeof(ScrollViewer)) as ScrollViewer;
            ScrollViewer _scrollTimeLineList = GetDescendantByType(TimelineList, typeof(ScrollViewer)) as ScrollViewer;
            _scrollTimeLineList.ScrollToHorizontalOffset(srcoll_userdefineList.HorizontalOffset);
        }

        /// <summary>
        /// Returns on deselection. It scrolls both lists to their selections, then decides the
        /// panel state. The panel stays open only when the placeholder is selected in add mode.
        /// Leaving edit mode re-enables Add when a placeholder ends the list, and any other
        /// selection leaves edit mode and locks the panel. Exceptions from these checks are
        /// discarded.
        /// </summary>
        private void SelectModule(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (UserdefinList.SelectedItem == null) {
                return;
            }            

            UserdefinList.ScrollIntoView(UserdefinList.SelectedItem);
            TimelineList.ScrollIntoView(TimelineList.SelectedItem);          

            object _module_add = UserdefinList.Items[UserdefinList.Items.Count - 1];

            try
            {
                if (UserdefinList.SelectedItem.Equals(_module_add) & IsAddmodeOn)
                {
                    UpdateUI(true);

                }
                else if (IsEditmodeOn & ProfileItemList[ProfileItemList.Count - 1].ModuleNumber == 17)
                {
                    BtnAddmode.IsEnabled = true;
                    IsEditmodeOn = false;
                    UpdateUI(false);
                }
                else
                {
                    IsEditmodeOn = false;
                    UpdateUI(false);
                }
            }
            catch { }
        }

        /// <summary>
        /// Turns the vertical wheel into horizontal scrolling of both lists; a forward notch with
        /// Delta 120 moves the offset 120 to the left. The event is marked handled so the list does
        /// not also scroll itself.
        /// </summary>
        private void UserdefinList_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scrollViewer = GetDescendantByType(sender as FrameworkElement, typeof(ScrollViewer)) as ScrollViewer;
            ScrollViewer srcoll_userdefineList = GetDescendantByType(UserdefinList, typeof(ScrollViewer)) as ScrollViewer;
            ScrollViewer _scrollTimeLineList = GetDescendantByType(TimelineList, typeof(ScrollViewer)) as ScrollViewer;
            srcoll_userdefineList.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - e.Delta);
            _scrollTimeLineList.ScrollToHorizontalOffset(srcoll_userdefineList.HorizontalOffset - e.Delta);
            e.Handled = true;
        }

        /// <summary>
        /// Checks the text as it would be after inserting the typed characters at the caret: "-"
        /// typed before "5" gives "-5" and is accepted, while "a" typed after "12" gives "12a" and
        /// is rejected.
        /// </summary>
        private void value_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            string _text = tb.Text.Insert(tb.CaretIndex, e.Text);
            e.Handled = !_numMatch.IsMatch(_text);
        }

        /// <summary>
        /// Text that is not an integer, or that matches the pattern but overflows int such as
        /// "99999999999", is reset to Minimum. The value is then clamped. For example "300" becomes
        /// 255, and the Value setter rewrites the text, which runs this handler again with a valid
        /// value.
        /// </summary>
        private void value_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = (TextBox)sender;

            if (!_numMatch.IsMatch(tb.Text) || !int.TryParse(tb.Text, out _))
            {
                ResetText(tb);
            }

            Value = Convert.ToInt32(tb.Text);

            if (Value < Minimum)
                Value = Minimum;
            if (Value > Maximum)
                Value = Maximum;

            RaiseEvent(new RoutedEventArgs(ValueChangedEvent));
        }

        /// <summary>
        /// Up and Down step the value by one within Minimum and Maximum and raise the matching
        /// routed event; at a limit nothing happens.
        /// </summary>
        private void value_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.IsDown && e.Key == Key.Up && Value < Maximum)
            {
                Value++;
                RaiseEvent(new RoutedEventArgs(IncreaseClickedEvent));
            }
            else if (e.IsDown && e.Key == Key.Down && Value > Minimum)
            {
                Value--;
                RaiseEvent(new RoutedEventArgs(DecreaseClickedEvent));
            }
        }

        /// <summary>
        /// The buttons follow the same rule as the arrow keys: one step within range, and an event
        /// only when the value actually changed.
        /// </summary>
        private void Increase_Click(object sender, RoutedEventArgs e)
        {
            if (Value < Maximum)
            {
                Value++;
                RaiseEvent(new RoutedEventArgs(IncreaseClickedEvent));
            }
        }
        private void Decrease_Click(object sender, RoutedEventArgs e)
        {
            if (Value > Minimum)
            {
                Value--;
                RaiseEvent(new RoutedEventArgs(DecreaseClickedEvent));
            }
        }

        /// <summary>
        /// Double-clicking a real module opens it for editing; the placeholder is ignored.
        /// </summary>
        private void UserdefinList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (CurrentItem.ModuleNumber == 17) {
                return;
            }
            Edititem(sender,null);
        }

        /// <summary>
        /// ColorStream and BI_colorBreath lock the start color picker; every other mode unlocks it.
        /// The null check covers calls made before a module is current.
        /// </summary>
        private void LEDModeSelector_Changed(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (CurrentItem == null) {
                return;
            }

            switch (CurrentItem.Selected_Mode)
            {                   
                case LEDBarMsg.Mode.ColorStream:
                    StartColor.IsEnabled = false;
                    break;
                case LEDBarMsg.Mode.BI_colorBreath:
                    StartColor.IsEnabled = false;
                    break;
                default:
                    StartColor.IsEnabled = true;
                    break;
            }
        }

        /// <summary>
        /// The three routed events bubble up from this control; ValueChanged is raised after each
        /// text change, the other two after each step.
        /// </summary>
        private static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(UserDefineSettingControl));
        private static readonly RoutedEvent IncreaseClickedEvent = EventManager.RegisterRoutedEvent("IncreaseClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(UserDefineSettingControl));
        private static readonly RoutedEvent DecreaseClickedEvent = EventManager.RegisterRoutedEvent("DecreaseClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(UserDefineSettingControl));


        /// <summary>
        /// CLR wrappers so handlers can be attached to the step events from code or XAML.
        /// </summary>
        public event RoutedEventHandler IncreaseClicked
        {
            add { AddHandler(IncreaseClickedEvent, value); }
            remove { RemoveHandler(IncreaseClickedEvent, value); }
        }
        public event RoutedEventHandler DecreaseClicked
        {
            add { AddHandler(DecreaseClickedEvent, value); }
            remove { RemoveHandler(DecreaseClickedEvent, value); }
        }
    }
}
