/*
 * Builds the top-level LED bar page: an enable checkbox, an optional remote-LED checkbox, and four
 * tab radio buttons (audio, static, dynamic, user profile) that decide which child panel fills
 * ContentPanel. SyncLEDStatus rebuilds the whole view from LEDBarSetting, and mode changes are
 * saved there and sent as command 1195 through MsgSender. The dynamic and audio children report
 * their mode back through CheckcurrentMode, which keeps CurrentMode current, and the tab handlers
 * pass the mode on through this control's own event. The tab handlers are detached whenever code
 * checks a tab itself, so only user clicks run them.
 */
using GamingCenter.Interface;
using System;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using LEDBarLibrary;
using LEDBarLibrary.LEDRemote;

namespace GamingCenter.CtrlLEDBar.Control
{
    /// <summary>
    /// ElmerexLEDBarControl.xaml 的互動邏輯
    /// </summary>
    public partial class ElmerexLEDBarControl : UserControl, IControl, ILEDBar
    {
        /// <summary>
        /// Same command id that DynamicSettingControl uses; the second argument is either a mode
        /// payload or one of the two remote LED values below.
        /// </summary>
        private const int LedBarCommand = 1195;
        /// <summary>
        /// Payloads sent with LedBarCommand when the remote LED checkbox is turned on or off.
        /// </summary>
        private const int RemoteLedOn = 15;
        private const int RemoteLedOff = 16;

        /// <summary>
        /// Static panel chosen by chip type in InitStaticmodeControl. UpdateUI_StaticSync casts it
        /// back, so both methods must switch on the same chip names.
        /// </summary>
        private FrameworkElement _staticcontorl;
        public FrameworkElement StaticControl { get { return _staticcontorl; } set { _staticcontorl = value; } }
        
        private DynamicSettingControl DynamicControl;
        private AudioSettingControl AudioControl;
        private UserDefineSettingControl UserdefineControl;
        /// <summary>
        /// Set directly by the tab handlers and SwitchMode, and indirectly whenever a child raises
        /// CheckcurrentMode.
        /// </summary>
        private LEDBarMsg.Mode _currentMode;
        public event EventHandler CheckcurrentMode;
        public LEDBarMsg.Mode CurrentMode { get { return _currentMode; } set { _currentMode = value; } }
       
        public ElmerexLEDBarControl()
        {
            InitializeComponent();
            // The child controls must exist before SyncLEDStatus runs, because UpdateUI places one
            // of them in ContentPanel.
            InitControls();
            SyncLEDStatus();
        }

        public void SessionChanged(bool isConnected)
        {
            if (isConnected)
            {
                // Invoke runs the resync on the control's dispatcher thread and waits for it to
                // finish, since WPF elements may only be touched there; a disconnect changes
                // nothing.
                this.Dispatcher.Invoke(() => {
                    SyncLEDStatus();
                });
            }
        }

        public void Select()
        {
            SyncLEDStatus();
        }

        public void Unselect()
        {
        }

        public void Close()
        {
        }

        public void SwitchLEDMode(LEDBarMsg.Mode mode)
        {
            LEDBarSetting.SetLedBarEnable(true);
            SwitchMode(mode);
        }

        private void InitControls()
        {
            InitStaticmodeControl();
            DynamicControl = new DynamicSettingControl();
            AudioControl = new AudioSettingControl();
            UserdefineControl = new UserDefineSettingControl();
            DynamicControl.CheckcurrentMode += DynamicControl_CheckcurrentMode;
            AudioControl.CheckcurrentMode += AudioControl_CheckcurrentMode;
        }

        private void SyncLEDStatus()
        {
            // The tab handlers stay detached while UpdateUI checks a tab, so only
            // Update_ContentPanel does the panel work. On the first call from the constructor
            // nothing is attached yet, so these removals do nothing.
            RemoveLedModeCheckedEvent();
            // Both branches read the saved mode and rebuild the view; they differ only in the
            // enable state shown. With the bar disabled, MainPanel is greyed out but the last
            // mode's tab and panel still appear.
            if (LEDBarSetting.GetLedBarEnable() == false)
            {
                UpdateUI_LEDControl(false);
                CurrentMode = (LEDBarMsg.Mode)LEDBarSetting.GetMode();
                UpdateUI(CurrentMode);
            }
            else
            {
                UpdateUI_LEDControl(true);
                CurrentMode = (LEDBarMsg.Mode)LEDBarSetting.GetMode();
                UpdateUI(CurrentMode);

            }
            UpdateUI_Remote();
            AddLedModeCheckedEvent();
        }

        protected virtual void OnCheckcurrentmode(LEDBarMsg.Mode currentmode)
        {
            if (CheckcurrentMode != null)
                CheckcurrentMode(currentmode, EventArgs.Empty);
        }

        private void AudioControl_CheckcurrentMode(object sender, EventArgs e)
        {
            CurrentMode = (LEDBarMsg.Mode)sender;
        }

        private void DynamicControl_CheckcurrentMode(object sender, EventArgs e)
        {
            CurrentMode = (LEDBarMsg.Mode)sender;
        }

        //停用  On/Off 按鈕事件 
        private void cbEnableLED_Click_1(object sender, RoutedEventArgs e)
        {
            // An indeterminate (null) checkbox counts as off.
            bool ledenable = (cbEnableLED.IsChecked ?? false) == true;
            LEDBarSetting.SetLedBarEnable(ledenable);
            // The resync comes before the send so that the tab and panel show the new enable
            // state. Turning on resends the saved mode; turning off sends the Off payload.
            SyncLEDStatus();
            if (ledenable)
                MsgSender.Send(LedBarCommand, (int)LEDBarMsg.Convert((LEDBarMsg.Mode)LEDBarSetting.GetMode()));
            else
                MsgSender.Send(LedBarCommand, (int)LEDBarMsg.StaticMode.Off);
        }

        private void RbtnProfile_Checked(object sender, RoutedEventArgs e)
        {
            // Clicking Profile while already in User mode skips the save and the send but still
            // shows the panel.
            if (CurrentMode != LEDBarMsg.Mode.User)
            {
                CurrentMode = LEDBarMsg.Mode.User;
                LEDBarSetting.SetMode((int)LEDBarMsg.Mode.User);
                MsgSender.Send(LedBarCommand, (int)LEDBarMsg.Convert(LEDBarMsg.Mode.User));
            }
            ContentPanel.Children.Clear();
            ContentPanel.Children.Add(UserdefineControl);
            OnCheckcurrentmode(CurrentMode);
            // Only the Static tab sets the server static flag to true; every other tab clears it.
            LEDBarSetting.SetServerLEDStaticEnable(false);
        }

        private void RbtnDynamic_Checked(object sender, RoutedEventArgs e)
        {
            // Restores the last dynamic effect that DynamicSettingControl saved. Its SelectMode
            // saves and sends that effect again and, through its event, also updates CurrentMode.
            CurrentMode = (LEDBarMsg.Mode)LEDBarSetting.GetDynamicSettingState();
            DynamicControl.SelectMode(CurrentMode);
            ContentPanel.Children.Clear();
            ContentPanel.Children.Add(DynamicControl);
            OnCheckcurrentmode(CurrentMode);
            LEDBarSetting.SetServerLEDStaticEnable(false);
        }

        private void RbtnStatic_Checked(object sender, RoutedEventArgs e)
        {
            // When the client static flag is set, this tab does nothing at all and the previous
            // panel stays in place.
            if (LEDBarSetting.GetClientLEDStaticEnable() == false)
            {
                if (CurrentMode != LEDBarMsg.Mode.Static)
                {
                    CurrentMode = LEDBarMsg.Mode.Static;
                    LEDBarSetting.SetMode((int)LEDBarMsg.Mode.Static);
                    MsgSender.Send(LedBarCommand, (int)LEDBarMsg.StaticMode.Static);
                }
                // Telling the dynamic child Static unchecks its buttons without sending anything.
                // The static panel is then resynced before it is shown.
                DynamicControl.SelectMode(LEDBarMsg.Mode.Static);
                AudioControl.SelectMode(LEDBarMsg.Mode.Static);
                UpdateUI_StaticSync();
                ContentPanel.Children.Clear();
                ContentPanel.Children.Add(StaticControl);
                OnCheckcurrentmode(CurrentMode);
                LEDBarSetting.SetServerLEDStaticEnable(true);
            }
        }

        private void RbtnAudio_Checked(object sender, RoutedEventArgs e)
        {
            // Restores the saved audio choice and passes it to the audio child before the panel is
            // shown.
            CurrentMode = (LEDBarMsg.Mode)LEDBarSetting.GetAudioSettingState();
            AudioControl.SelectMode(CurrentMode);
            ContentPanel.Children.Clear();
            ContentPanel.Children.Add(AudioControl);
            OnCheckcurrentmode(CurrentMode);
            LEDBarSetting.SetServerLEDStaticEnable(false);
        }

        private void cbRemoteLED_Click(object sender, RoutedEventArgs e)
        {
            // Null counts as off. The choice is saved first, then RemoteLedOn or RemoteLedOff is
            // sent.
            bool rmok = (cbRemoteLED.IsChecked ?? false) == true;
            LEDBarSetting.SetLEDRemoteEnable(rmok);
            if (rmok)
                MsgSender.Send(LedBarCommand, RemoteLedOn);
            else
                MsgSender.Send(LedBarCommand, RemoteLedOff);
        }

        private void UpdateUI_LEDControl(bool isEnable)
        {
            cbEnableLED.IsChecked = isEnable;
            // Disabling MainPanel also disables the elements inside it.
            MainPanel.IsEnabled = isEnable;
        }

        private void Init()
        {}

        private void AddLedModeCheckedEvent()
        {
            RbtnAudio.Checked += RbtnAudio_Checked;
            RbtnStatic.Checked += RbtnStatic_Checked;
            RbtnDynamic.Checked += RbtnDynamic_Checked;
            RbtnProfile.Checked += RbtnProfile_Checked;
        }
        private void RemoveLedModeCheckedEvent()
        {
            RbtnAudio.Checked -= RbtnAudio_Checked;
            RbtnStatic.Checked -= RbtnStatic_Checked;
            RbtnDynamic.Checked -= RbtnDynamic_Checked;
            RbtnProfile.Checked -= RbtnProfile_Checked;
        }
 
        private void SwitchMode(LEDBarMsg.Mode mode)
        {
            // Unlike DynamicSettingControl.SwitchMode, no mode is skipped here, so Static is saved
            // and sent too. For a dynamic mode, UpdateUI then calls DynamicControl.SelectMode,
            // which saves and sends the mode once more.
            CurrentMode = mode;
            LEDBarSetting.SetMode((int)mode);
            MsgSender.Send(LedBarCommand,(int)LEDBarMsg.Convert(mode));
            RemoveLedModeCheckedEvent();
            UpdateUI(mode);
            AddLedModeCheckedEvent();
        }
      
        private void UpdateUI(LEDBarMsg.Mode mode)
        {
            // Picks the tab for the mode's group. For Static, the tab is checked only while the
            // client static flag is clear. Unknown modes check no tab but still reach
            // Update_ContentPanel.
            switch (mode)
            {
                case LEDBarMsg.Mode.None:
                case LEDBarMsg.Mode.On:
                case LEDBarMsg.Mode.Off:
                case LEDBarMsg.Mode.C1:
                case LEDBarMsg.Mode.C2:
                    LEDBarSetting.SetServerLEDStaticEnable(false);
                    RbtnAudio.IsChecked = true;
                    break;
                case LEDBarMsg.Mode.Breathing:
                case LEDBarMsg.Mode.Random:
                case LEDBarMsg.Mode.Rainbow:
                case LEDBarMsg.Mode.Meteor:
                case LEDBarMsg.Mode.Lighting:
                case LEDBarMsg.Mode.Wave:
                case LEDBarMsg.Mode.Stack:
                case LEDBarMsg.Mode.Flashing:
                case LEDBarMsg.Mode.DoubleFlashing:
                    LEDBarSetting.SetServerLEDStaticEnable(false);
                    RbtnDynamic.IsChecked = true;
                    break;
                case LEDBarMsg.Mode.User:
                    LEDBarSetting.SetServerLEDStaticEnable(false);
                    RbtnProfile.IsChecked = true;
                    break;
                case LEDBarMsg.Mode.Static:
                    LEDBarSetting.SetServerLEDStaticEnable(true);
                    if (LEDBarSetting.GetClientLEDStaticEnable() == false)
                    {
                        RbtnStatic.IsChecked = true;
                    }
                    break;
                default:
                    break;
            }
            Update_ContentPanel(mode);
        }

        private void Update_ContentPanel(LEDBarMsg.Mode mode)
        {
            // The panel is cleared first, so a case that adds nothing (Static with the client flag
            // set, or an unknown mode) leaves it empty.
            ContentPanel.Children.Clear();
            switch (mode)
            {
                case LEDBarMsg.Mode.None:
                case LEDBarMsg.Mode.On:
                case LEDBarMsg.Mode.Off:
                case LEDBarMsg.Mode.C1:
                case LEDBarMsg.Mode.C2:
                    // Children apply the mode only while the bar is enabled, so a disabled bar
                    // shows the panel without sending anything.
                    if (LEDBarSetting.GetLedBarEnable())
                        AudioControl.SelectMode(mode);
                    ContentPanel.Children.Add(AudioControl);
                    break;
                case LEDBarMsg.Mode.Breathing:
                case LEDBarMsg.Mode.Random:
                case LEDBarMsg.Mode.Rainbow:
                case LEDBarMsg.Mode.Meteor:
                case LEDBarMsg.Mode.Lighting:
                case LEDBarMsg.Mode.Wave:
                case LEDBarMsg.Mode.Stack:
                case LEDBarMsg.Mode.Flashing:
                case LEDBarMsg.Mode.DoubleFlashing:
                    if (LEDBarSetting.GetLedBarEnable())
                        DynamicControl.SelectMode(mode);
                    ContentPanel.Children.Add(DynamicControl);
                    break;
                case LEDBarMsg.Mode.User:
                    if (LEDBarSetting.GetLedBarEnable())
                    {
                        // User and Static have no child control to apply them, so the mode is
                        // saved and its command sent here.
                        LEDBarSetting.SetMode((int)LEDBarMsg.Mode.User);
                        MsgSender.Send(LedBarCommand, (int)LEDBarMsg.StaticMode.User);
                    }
                    ContentPanel.Children.Add(UserdefineControl);
                    break;
                case LEDBarMsg.Mode.Static:
                    if (LEDBarSetting.GetClientLEDStaticEnable() == false)
                    {
                        if (LEDBarSetting.GetLedBarEnable())
                        {
                            LEDBarSetting.SetMode((int)LEDBarMsg.Mode.Static);
                            MsgSender.Send(LedBarCommand, (int)LEDBarMsg.StaticMode.Static);
                        }
                        ContentPanel.Children.Add(StaticControl);
                    }
                    break;
                default:
                    break;
            }
        }

        private void UpdateUI_Remote()
        {
            // Only makes the remote controls visible; on an unsupported model their visibility
            // stays as the markup set it.
            if (LEDRemoteFactory.CheckModelSupported())
            {
                cbRemoteLED.Visibility = Visibility.Visible;
                lbRemote.Visibility = Visibility.Visible;
                cbRemoteLED.IsChecked = LEDBarSetting.GetLEDRemoteEnable();
            }
        }

        private FrameworkElement InitStaticmodeControl()
        {
            // Example: chip type Elmerex_B909 gets StaticSettingControl_B909, while Elmerex_R5F104
            // and any other value get StaticSettingControl.
            switch (LEDUtil.GetChipType())
            {
                case "Elmerex_B909":
                    _staticcontorl = new StaticSettingControl_B909();
                    break;
                case "Elmerex_R5F104":
                    _staticcontorl = new StaticSettingControl();
                    break;
                default:
                    _staticcontorl = new StaticSettingControl();
                    break;
            }

            return _staticcontorl;
        }

        private void UpdateUI_StaticSync()
        {
            // These cases must match the types created in InitStaticmodeControl, or the cast
            // throws InvalidCastException.
            switch (LEDUtil.GetChipType())
            {
                case "Elmerex_B909":
                    ((StaticSettingControl_B909)StaticControl).SyncLEDStatus();
                    break;
                case "Elmerex_R5F104":
                    ((StaticSettingControl)StaticControl).SyncLEDStatus();
                    break;
                default:
                    ((StaticSettingControl)StaticControl).SyncLEDStatus();
                    break;
            }

        }

    }

}
