/*
 * Shows and changes laptop function-key features (webcam, wireless radio, touch pad, charger,
 * earphone/speaker switch, HDD LED) and the microphone and volume levels, with a FnSettingManager
 * doing the device work. Hardware events arrive through Update as a type and a value, are sorted
 * by UpdateSetting into manager state, and are then drawn by UpdateUI_FnStatus. Volume and
 * microphone notifications from the manager are sent to the UI thread with Dispatcher.Invoke and
 * re-read the device. Slider and button input writes back through the manager. Select and Unselect
 * start and pause the manager, and the interface methods forward to these same paths.
 */
using System;
using System.Diagnostics;
using System.Windows.Controls;
using WMIHookFnLib;
using GamingCenter.MultiLanguage;

using System.Windows;

namespace GamingCenter.Control
{
    /// <summary>
    /// FnSettingControl.xaml 的交互逻辑
    /// </summary>
    public partial class FnSettingControl : UserControl , Interface.IControl , Interface.IFnSettingManager
    {
        /// <summary>
        /// Created along with the control and used by every handler, so all UI state shown here is
        /// read from or written through this one manager instance.
        /// </summary>
        private FnSettingManager FnSettingMnger = new FnSettingManager();

        /// <summary>
        /// InitializeComponent must run first because UpdateUI_Init touches named XAML elements.
        /// The UI is filled from the current device state before the change callbacks are
        /// registered, and the asynchronous device-status request is sent last.
        /// </summary>
        public FnSettingControl()
        {
            this.InitializeComponent();
            this.UpdateUI_Init();
            this.FnSettingMnger.SetVolumeChangedCallback(this.OnVolValueChanged);
            this.FnSettingMnger.SetVolumeDeviceChangedCallback(this.OnVolDeviceChanged);
            this.FnSettingMnger.SetMicValueChangedCallback(this.OnMicValueChanged);
            this.FnSettingMnger.RequestDevStatusAsync();
        }

        /// <summary>
        /// The IntPtr is narrowed to int and then to the enum. Until the manager reports
        /// IsInitialized, only types that need device status start Init, and every other event is
        /// dropped. Any exception is swallowed, including the OverflowException from narrowing an
        /// out-of-range IntPtr on 64-bit, and in that case the UI is left unchanged.
        /// </summary>
        public void Update(IntPtr type, int fnValue)
        {
            try
            {
                WMIHookFnType hookType = (WMIHookFnType)(int)type;
                if (this.FnSettingMnger.IsInitialized)
                {
                    this.UpdateSetting(hookType, fnValue);
                }
                else
                {
                    if (FnSettingManager.IsDevStatusRequired(hookType))
                    {
                        this.Init(hookType, fnValue);
                    }
                }
            }
            catch (Exception ex)
            {
                ;
            }
        }

        /// <summary>
        /// Starts the manager, then enumerates devices again and refreshes the mic and volume, so
        /// the sliders match the hardware each time the control is selected.
        /// </summary>
        public void Select()
        {
            this.FnSettingMnger.Start();
            this.UpdateUI_UpdateSetting();
        }

        public void Unselect()
        {
            this.FnSettingMnger.Pause();
        }

        public void Close()
        {
            this.FnSettingMnger.Close();
        }

        public void ChangeMicValue(int vol)
        {
            this.OnMicValueChanged(vol);
        }

        /// <summary>
        /// The first argument is the on-button flag, so isMute true gives status false, which shows
        /// BtnMicOff.
        /// </summary>
        public void ChangeMicMute(bool isMute)
        {
            this.OnMicSwitch(!isMute, isMute);
        }

        /// <summary>
        /// Mute state 1 means sound on, so this returns true for every other value, including
        /// negative error codes from the manager.
        /// </summary>
        public bool GetVolumeMute()
        {
            return (this.FnSettingMnger.GetVolumeMuteState() != 1);
        }

        public int GetVolumeValue()
        {
            return this.FnSettingMnger.GetVolume();
        }

        public void ChangeVolumeValue(int vol)
        {
            this.OnVolValueChanged(vol);
        }

        public void ChangeVolumeMute(bool isMute)
        {
            this.OnVolSwitch(!isMute,isMute);
        }

        public bool CheckVolumeAvailable()
        {
            return this.FnSettingMnger.IsVolumeAvailable();
        }

        /// <summary>
        /// Forwards to Update unchanged, so the same initialization gate applies.
        /// </summary>
        public void UpdataDeviceSetting(IntPtr type, int value)
        {
            this.Update(type, value);
        }

        public void StartManager()
        {
            this.Select();
        }

        public void PauseManager()
        {
            this.Unselect();
        }
        #region FnSettingMnger
        /// <summary>
        /// The manager is initialized by the first device-status event. That event's value is then
        /// applied, and the charger and earphone switch are read straight from the library so their
        /// controls get a state even though no event for them has arrived.
        /// </summary>
        private void Init(WMIHookFnType type, int value)
        {
            this.FnSettingMnger.Init();

            if (FnSettingManager.IsDevStatusRequired(type))
            {
                this.FnSettingMnger.DevStatusUpdated(type);
            }
            this.UpdateSetting(type, value);

            //Init Charger
            this.UpdateSetting(WMIHookFnType.WMIHOOKFN_CHARGER, WMIHookFnLib.SuperCharger.GetChargerStatus());
            //Init Earphone Switch
            this.UpdateSetting(WMIHookFnType.WMIHOOKFN_EARPHONE_SWITCH, WMIHookFnLib.EarphoneSwitch.GetSwitchStatus());
        }

        /// <summary>
        /// For volume, fnValue is ignored and the level and mute state are read again from the
        /// device. For other types, the value is recorded in the manager before the UI update, and
        /// that update returns early for any type the manager reports as unavailable.
        /// </summary>
        private void UpdateSetting(WMIHookFnType type, int fnValue)
        {
            if (type == WMIHookFnType.WMIHOOKFN_VOLUME)
            {
                this.InitVolume();
                return;
            }

            if (this.FnSettingMnger != null)
            {
                if (FnSettingManager.IsDevStatusRequired(type))
                {
                    this.FnSettingMnger.DevStatusUpdated(type);
                }
                this.FnSettingMnger.SetFnAvailable(type, fnValue);
            }
            // fnValue encodes three cases. Example: -1 gives disabled, status true, collapsed. 0
            // gives enabled, visible, with the Off button shown. 1 gives enabled, visible, with
            // the On button shown.
            this.UpdateUI_FnStatus(type, (fnValue >= 0), (fnValue != 0), (fnValue >= 0));
        }

        /// <summary>
        /// curStatus is the state the clicked button stands for. The group is disabled while its
        /// current look is kept, and the opposite state is requested. Only a later UpdateSetting
        /// for this type, with a value of 0 or more, enables the group again.
        /// </summary>
        private void OnFnSwitch(WMIHookFnType fnType, bool curStatus)
        {
            this.UpdateUI_FnStatus(fnType, false, curStatus, true);
            FnSettingManager.FnSwitchStatus(fnType, !curStatus);
        }

        /// <summary>
        /// If the mic is unavailable or its mute state is negative, the slider is disabled at 0
        /// with BtnMicOn shown. Otherwise mute state 1 shows the On button.
        /// </summary>
        private void InitMicrophone()
        {
            if (this.FnSettingMnger.IsMicAvailable())
            {
                this.FnSettingMnger.UpdateMicrophone();
                int muteState = this.FnSettingMnger.GetMicMuteState();
                if (muteState >= 0)
                {
                    this.UpdateUI_Microphone(true, (muteState == 1 ? true : false), this.FnSettingMnger.GetMicrophone());
                    return;
                }
            }
            this.UpdateUI_Microphone(false, true, 0);
        }

        /// <summary>
        /// When the mic is unavailable nothing on screen changes. A failed mute write (negative
        /// result) disables the slider and resets it to 0.
        /// </summary>
        private void OnMicSwitch(bool status, bool isMute)
        {
            if (this.FnSettingMnger.IsMicAvailable())
            {
                if (this.FnSettingMnger.SetMicMuteState(isMute) >= 0)
                {
                    this.UpdateUI_Microphone(true, status, this.FnSettingMnger.GetMicrophone());
                    return;
                }
                this.UpdateUI_Microphone(false, true, 0);
            }
        }

        /// <summary>
        /// Manager callback, possibly raised off the UI thread. Dispatcher.Invoke blocks until
        /// InitMicrophone has run on the UI thread.
        /// </summary>
        private void OnMicValueChanged()
        {
            this.Dispatcher.Invoke( () => 
            { 
                this.InitMicrophone();
            });
        }

        /// <summary>
        /// Values equal to the device's current level are skipped, so no write happens.
        /// SetMicrophone returns the mute state, and a negative result disables the slider. An
        /// exception is swallowed, which leaves the slider where the user put it.
        /// </summary>
        private void OnMicValueChanged(int newMicValue)
        {
            if (newMicValue != this.FnSettingMnger.GetMicrophone()
                    && this.FnSettingMnger.IsMicAvailable())
            {
                try
                {
                    int muteState = this.FnSettingMnger.SetMicrophone(newMicValue);
                    if (muteState >= 0)
                    {
                        this.UpdateUI_Microphone(true, (muteState == 1 ? true : false), newMicValue);
                    }
                    else
                    {
                        this.UpdateUI_Microphone(false, true, 0);
                    }
                }
                catch
                {
                    //do nothing...
                }
            }
        }

        /// <summary>
        /// Steps down by one and stops at 0. Example: 57 gives 56, and 0 or any negative value
        /// gives 0.
        /// </summary>
        private void OnMicDecreased(int curValue)
        {
            if (curValue <= 0)
            {
                curValue = 0;
            }
            else
            {
                curValue -= 1;
            }

            this.OnMicValueChanged(curValue);
        }

        /// <summary>
        /// Steps up by one and stops at 100. Example: 57 gives 58, and 100 stays 100.
        /// </summary>
        private void OnMicIncreased(int curValue)
        {
            if ((curValue + 1) > 100)
            {
                curValue = 100;
            }
            else
            {
                curValue += 1;
            }

            this.OnMicValueChanged(curValue);
        }

        /// <summary>
        /// Same steps as InitMicrophone, except that on failure the slider keeps the manager's
        /// current volume instead of 0.
        /// </summary>
        private void InitVolume()
        {
            if (this.FnSettingMnger.IsVolumeAvailable())
            {
                this.FnSettingMnger.UpdateVolume();
                int muteState = this.FnSettingMnger.GetVolumeMuteState();
                if (muteState >= 0)
                {
                    this.UpdateUI_Volume(true, (muteState == 1 ? true : false), this.FnSettingMnger.GetVolume());
                    return;
                }
            }
            this.UpdateUI_Volume(false, true, this.FnSettingMnger.GetVolume());
        }

        /// <summary>
        /// The change callback is cleared around the mute write, so that write's notification does
        /// not re-run InitVolume. The UI is redrawn only for a strictly positive result, while the
        /// mic path also accepts 0.
        /// </summary>
        private void OnVolSwitch(bool status, bool isMute)
        {
            if (this.FnSettingMnger.IsVolumeAvailable())
            {
                try
                {
                    this.FnSettingMnger.ClearVolumeChangedCallback();
                    int rc = this.FnSettingMnger.SetVolumeMuteState(isMute);
                    this.FnSettingMnger.SetVolumeChangedCallback(this.OnVolValueChanged);
                    if (rc > 0)
                    {
                        this.UpdateUI_Volume(true, status, this.FnSettingMnger.GetVolume());
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Device-change callback from the manager. It runs InitVolume on the UI thread and waits
        /// for it to finish.
        /// </summary>
        private void OnVolDeviceChanged()
        {
            Dispatcher.Invoke( () => 
                {
                    this.InitVolume();
                });
        }

        /// <summary>
        /// Level-change callback from the manager, sent to the UI thread in the same way as the
        /// device-change callback.
        /// </summary>
        private void OnVolValueChanged()
        {
            Dispatcher.Invoke(() => 
            {
                this.InitVolume();
            });
        }

        /// <summary>
        /// The callback is suspended around SetVolume in the same way as OnVolSwitch. The slider is
        /// set to the requested value rather than read back, and the returned mute state sets the
        /// on/off buttons.
        /// </summary>
        private void OnVolValueChanged(int newValue)
        {
            if (newValue != this.FnSettingMnger.GetVolume()
                    && this.FnSettingMnger.IsVolumeAvailable())
            {
                try
                {
                    this.FnSettingMnger.ClearVolumeChangedCallback();
                    int muteState = this.FnSettingMnger.SetVolume(newValue);
                    this.FnSettingMnger.SetVolumeChangedCallback(this.OnVolValueChanged);
                    this.UpdateUI_Volume(true, (muteState == 1 ? true : false), newValue);
                }
                catch
                {
                    //do nothing...
                }
            }
        }
        #endregion
        #region End
        /// <summary>
        /// Clamped at 0 in the same way as OnMicDecreased. Example: 1 gives 0.
        /// </summary>
        private void OnVolDecreased(int curValue)
        {
            if (curValue <= 0)
            {
                curValue = 0;
            }
            else
            {
                curValue -= 1;
            }

            this.OnVolValueChanged(curValue);
        }

        /// <summary>
        /// Clamped at 100 in the same way as OnMicIncreased. Example: 99 gives 100, and 100 stays
        /// 100.
        /// </summary>
        private void OnVolIncreased(int curValue)
        {
            if ((curValue + 1) > 100)
            {
                curValue = 100;
            }
            else
            {
                curValue += 1;
            }

            this.OnVolValueChanged(curValue);
        }
        #endregion
        #region UpdateUI Auto

        /// <summary>
        /// Runs from the constructor before any callbacks exist. Device state is read first, then
        /// language-specific sizes are applied.
        /// </summary>
        private void UpdateUI_Init()
        {
            this.InitMicrophone();
            this.InitVolume();
            this.UpdateUI_Culture();
            this.UpdateUI_CultureSetting();
            this.UpdateUI_LayoutSetting();
        }

        /// <summary>
        /// InitDevices runs before the reads, so a device added or removed while the control was
        /// hidden is picked up.
        /// </summary>
        private void UpdateUI_UpdateSetting()
        {
            this.FnSettingMnger.InitDevices();
            this.InitMicrophone();
            this.InitVolume();
        }
        #endregion
        #region UpdateUI_Culture
        private void UpdateUI_Culture()
        {
            //Culture ResourceStringDictionary
            try
            {
                string s1 = GamingCenter.MultiLanguage.LanguageProvider.FindString(GamingCenter.MultiLanguage.LanguageProvider.ResourceType.DevSettingSpeaker);
                string s2 = GamingCenter.MultiLanguage.LanguageProvider.FindString(GamingCenter.MultiLanguage.LanguageProvider.ResourceType.DevSettingEarphone);
            }
            catch (Exception e)
            {
            }
        }

        private void UpdateUI_CultureSetting()
        {
            if (GamingCenter.MultiLanguage.SettingProvider.IsDefaultSetting)
            {
                return;
            }

            //MicMute..TopMargin
            try
            {
                String s = GamingCenter.MultiLanguage.SettingProvider.FindString(SettingProvider.Setting.SettingMicMuteTopMargin);
                if (!s.Equals(String.Empty))
                {
                    double d = Convert.ToDouble(s);
                }
            }
            catch (Exception e)
            {
            }
            //VolMute..TopMargin
            try
            {
                String s = GamingCenter.MultiLanguage.SettingProvider.FindString(SettingProvider.Setting.SettingVolMuteTopMargin);
                if (!s.Equals(String.Empty))
                {
                    double d = Convert.ToDouble(s);
                }
            }
            catch (Exception e)
            {
            }

            try
            {
                String s = GamingCenter.MultiLanguage.SettingProvider.FindString(SettingProvider.Setting.SettingVolTopMargin);
                if (!s.Equals(String.Empty))
                {
                    double d = Convert.ToDouble(s);
                }
            }
            catch (Exception e)
            {
            }
          
            //Headset Fonstsize
            try
            {
                // One font size is shared by the earphone switch On and Off buttons.
                String s = GamingCenter.MultiLanguage.SettingProvider.FindString(SettingProvider.Setting.SettingHeadsetFontSize);
                if (!s.Equals(String.Empty))
                {
                    double d = Convert.ToDouble(s);
                    BtnEarphoneSwitchFnOn.FontSize = d;
                    BtnEarphoneSwitchFnOff.FontSize = d;
                }
            }
            catch (Exception e)
            {
            }
        }
        #endregion
        #region UpdateUI_Setting
        /// <summary>
        /// isVisible shows or collapses the whole group, isEnable allows clicks, and status picks
        /// which button of the On/Off pair is shown. Types not listed, such as volume, change
        /// nothing here.
        /// </summary>
        private void UpdateUI_FnStatus(WMIHookFnType type, bool isEnable, bool status, bool isVisible)
        {
            if (!this.FnSettingMnger.IsFnAvailable(type))
            {
                return;
            }

            Visibility vis_eg = (isVisible ? Visibility.Visible : Visibility.Collapsed);
            Visibility vis_status = (status ? Visibility.Visible : Visibility.Collapsed);
            Visibility vis_nstatus = (status ? Visibility.Collapsed : Visibility.Visible);

            switch (type)
            {
                case WMIHookFnType.WMIHOOKFN_CAMERA:
                    {
                        gdWebcam.Visibility = vis_eg;
                        gdWebcam.IsEnabled = isEnable;

                        BtnWebcamOn.Visibility = vis_status;
                        BtnWebcamOff.Visibility = vis_nstatus;
                    }
                    break;
                case WMIHookFnType.WMIHOOKFN_WIRELESS_RADIO:
                    {
                        gdWireless.Visibility = vis_eg;
                        gdWireless.IsEnabled = isEnable;

                        BtnWirelessOn.Visibility = vis_status;
                        BtnWirelessOff.Visibility = vis_nstatus;
                    }
                    break;
                case WMIHookFnType.WMIHOOKFN_TOUCH_PAD:
                    {
                        gdTouch.Visibility = vis_eg;
                        gdTouch.IsEnabled = isEnable;

                        BtnTouchOn.Visibility = vis_status;
                        BtnTouchOff.Visibility = vis_nstatus;
                    }
                    break;
                case WMIHookFnType.WMIHOOKFN_CHARGER:
                    {
                        gdCharger.Visibility = vis_eg;
                        gdCharger.IsEnabled = isEnable;

                        BtnChargerOn.Visibility = vis_status;
                        BtnChargerOff.Visibility = vis_nstatus;
                    }
                    break;
                case WMIHookFnType.WMIHOOKFN_EARPHONE_SWITCH:
                    {
                        gdEarphoneSwitch.Visibility = vis_eg;
                        gdEarphoneSwitch.IsEnabled = isEnable;

                        BtnEarphoneSwitchFnOn.Visibility = vis_status;
                        BtnEarphoneSwitchFnOff.Visibility = vis_nstatus;
                        // The earphone switch also swaps its caption: the earphone text goes with
                        // the On state and the speaker text with the Off state.
                        BtnEarphoneText.Visibility = vis_status;
                        BtnSpeakerText.Visibility = vis_nstatus;
                    }
                    break;
            }
        }

        /// <summary>
        /// The ValueChanged handler is detached while Value is set. Without this, the programmatic
        /// refresh would raise sliderMicFn_ValueChanged_1 and write the value back to the device.
        /// </summary>
        private void UpdateUI_Microphone(bool isEnable, bool status, int value)
        {
            this.sliderMicFn.IsEnabled = isEnable;

            this.BtnMicOn.Visibility = (status ? Visibility.Visible : Visibility.Collapsed);
            this.BtnMicOff.Visibility = (status ? Visibility.Collapsed : Visibility.Visible);

            this.sliderMicFn.ValueChanged -= sliderMicFn_ValueChanged_1;
            this.sliderMicFn.Value = (double)value;
            this.sliderMicFn.ValueChanged += sliderMicFn_ValueChanged_1;
        }

        /// <summary>
        /// Detaches its handler in the same way as UpdateUI_Microphone, so that refreshing from the
        /// device does not call SetVolume again.
        /// </summary>
        private void UpdateUI_Volume(bool isEnable, bool status, int value)
        {
            this.sliderVolFn.IsEnabled = isEnable;

            this.BtnVolOn.Visibility = (status ? Visibility.Visible : Visibility.Collapsed);
            this.BtnVolOff.Visibility = (status ? Visibility.Collapsed : Visibility.Visible);

            this.sliderVolFn.ValueChanged -= sliderVolFn_ValueChanged_1;
            this.sliderVolFn.Value = (double)value;
           this.sliderVolFn.ValueChanged += sliderVolFn_ValueChanged_1;
        }

        //call OnFnSwitch when BtnSwitch clicked!!!

        #endregion
        #region UpdateUI_LayoutSetting
        private void UpdateUI_LayoutSetting()
        {
            String s = GamingCenter.MultiLanguage.SettingProvider.FindString(SettingProvider.Setting.DeviceSettingBtnHeight);
            if (!s.Equals(String.Empty))
            {
                double d = Convert.ToDouble(s);
                this.gdWireless.Height = d;
                this.gdTouch.Height = d;
                this.gdCharger.Height = d;
                this.gdWebcam.Height = d;
           }

            s = GamingCenter.MultiLanguage.SettingProvider.FindString(SettingProvider.Setting.DeviceSettingBtnFontSize);
            if (!s.Equals(String.Empty))
            {
                double d = Convert.ToDouble(s);
                this.wirelessText.FontSize = d;
                this.touchText.FontSize = d;
                this.chargerText.FontSize = d;
                this.webcamText.FontSize = d;                
                this.BtnEarphoneText.FontSize = d;
                this.BtnSpeakerText.FontSize = d;
            }

            s = GamingCenter.MultiLanguage.SettingProvider.FindString(SettingProvider.Setting.DeviceSettingEarphoneButtonHeight);
            if (!s.Equals(String.Empty))
            {
                double d = Convert.ToDouble(s);
                this.gdEarphoneSwitch.Height = d;
                // The caption area takes the height left under the switch button. Example: group
                // 80 with button 30 gives 50.
                this.EarphoneTextGrid.Height = this.gdEarphoneSwitch.Height - this.BtnEarphoneSwitchFnOn.Height;
            }

            // The HDD LED group appears only when the manager reports support. Its buttons use
            // Hidden, which keeps their layout space, where the other groups use Collapsed.
            if (this.FnSettingMnger.CheckHDDLEDSupported())
            {
                this.gdHDDLED.Visibility = Visibility.Visible;
                if (this.FnSettingMnger.CheckHDDLEDEnabled())
                {
                    this.BtnHDDLEDOn.Visibility = Visibility.Visible;
                    this.BtnHDDLEDOff.Visibility = Visibility.Hidden;
                }
                else
                {
                    this.BtnHDDLEDOn.Visibility = Visibility.Hidden;
                    this.BtnHDDLEDOff.Visibility = Visibility.Visible;
                }

            }

        }
        #endregion
        #region  FnSetting EventHandle

        /// <summary>
        /// Each button passes the state it shows. Clicking an On button passes true, and OnFnSwitch
        /// then requests off.
        /// </summary>
        private void BtnWebcamOn_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            this.OnFnSwitch(WMIHookFnType.WMIHOOKFN_CAMERA, true);
        }

        private void BtnWebcamOff_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            this.OnFnSwitch(WMIHookFnType.WMIHOOKFN_CAMERA, false);

        }

        private void BtnWirelessOn_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            this.OnFnSwitch(WMIHookFnType.WMIHOOKFN_WIRELESS_RADIO, true);

        }

        private void BtnWirelessOff_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            this.OnFnSwitch(WMIHookFnType.WMIHOOKFN_WIRELESS_RADIO, false);

        }

        private void BtnTouchOn_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            this.OnFnSwitch(WMIHookFnType.WMIHOOKFN_TOUCH_PAD, true);

        }

        private void BtnTouchOff_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            this.OnFnSwitch(WMIHookFnType.WMIHOOKFN_TOUCH_PAD, false);

        }

        private void BtnChargerOn_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            this.OnFnSwitch(WMIHookFnType.WMIHOOKFN_CHARGER, true);

        }

        private void BtnChargerOff_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            this.OnFnSwitch(WMIHookFnType.WMIHOOKFN_CHARGER, false);

        }

        private void BtnEarphoneSwitchFnOn_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            this.OnFnSwitch(WMIHookFnType.WMIHOOKFN_EARPHONE_SWITCH, true);

        }

        private void BtnEarphoneSwitchFnOff_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            this.OnFnSwitch(WMIHookFnType.WMIHOOKFN_EARPHONE_SWITCH, false);

        }

        /// <summary>
        /// Clicking the shown On button turns the LED off. The buttons swap at once, without
        /// reading the result back from the manager.
        /// </summary>
        private void BtnHDDLEDOn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.FnSettingMnger.SetHDDLEDEnabled(false);
            this.BtnHDDLEDOn.Visibility = Visibility.Hidden;
            this.BtnHDDLEDOff.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Turns the LED on and swaps the buttons the same way, without any check of the result.
        /// </summary>
        private void BtnHDDLEDOff_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.FnSettingMnger.SetHDDLEDEnabled(true);
            this.BtnHDDLEDOn.Visibility = Visibility.Visible;
            this.BtnHDDLEDOff.Visibility = Visibility.Hidden;
        }
        #endregion
        #region FnSetting EventHandle

        /// <summary>
        /// BtnMicOn is shown while sound is on, so clicking it mutes: status false, isMute true.
        /// </summary>
        private void BtnMicOn_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            this.OnMicSwitch(false, true);
        }

        private void BtnMicOff_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            this.OnMicSwitch(true, false);
        }

        /// <summary>
        /// Starts from the slider value, which the cast truncates toward zero. Example: 42.7 gives
        /// 42, then 41.
        /// </summary>
        private void BtnMicDec_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            this.OnMicDecreased((int)this.sliderMicFn.Value);
        }

        private void BtnMicInc_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            this.OnMicIncreased((int)this.sliderMicFn.Value);
        }

        /// <summary>
        /// Clicking the shown volume On button mutes, the same pairing as the mic buttons.
        /// </summary>
        private void BtnVolOn_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            this.OnVolSwitch(false, true);
        }

        private void BtnVolOff_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            this.OnVolSwitch(true, false);
        }

        /// <summary>
        /// Reads the level from the slider, not the device, and casts it to int in the same way as
        /// the mic step handlers.
        /// </summary>
        private void BtnVolDec_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            this.OnVolDecreased((int)this.sliderVolFn.Value);
        }

        private void BtnVolInc_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            this.OnVolIncreased((int)this.sliderVolFn.Value);
        }

        /// <summary>
        /// Raised only by user or other non-refresh changes, because UpdateUI_Microphone detaches
        /// this handler while it sets the value.
        /// </summary>
        private void sliderMicFn_ValueChanged_1(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            this.OnMicValueChanged((int)this.sliderMicFn.Value);
        }

        /// <summary>
        /// Same gating as the mic slider. A value equal to the current device volume is not
        /// written.
        /// </summary>
        private void sliderVolFn_ValueChanged_1(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            this.OnVolValueChanged((int)this.sliderVolFn.Value);
        }

        /// <summary>
        /// The speaker buttons mirror the earphone pair: the speaker Off button sends curStatus
        /// true, like the earphone On button.
        /// </summary>
        private void BtnSpeakerSwitchFnOff_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            this.OnFnSwitch(WMIHookFnType.WMIHOOKFN_EARPHONE_SWITCH, true);
        }

        private void BtnSpeakerSwitchFnOn_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            this.OnFnSwitch(WMIHookFnType.WMIHOOKFN_EARPHONE_SWITCH, false);
        }

        /// <summary>
        /// Makes the same call as BtnEarphoneSwitchFnOff_Click_1. It is a second handler name for
        /// the same action.
        /// </summary>
        private void BtnEarphoneSwitchFnOff_Click_2(object sender, System.Windows.RoutedEventArgs e)
        {
            this.OnFnSwitch(WMIHookFnType.WMIHOOKFN_EARPHONE_SWITCH, false);
        }

        private void BtnEarphoneSwitchFnOn_Click_2(object sender, System.Windows.RoutedEventArgs e)
        {
            this.OnFnSwitch(WMIHookFnType.WMIHOOKFN_EARPHONE_SWITCH, true);
        }
        #endregion
    }
}
