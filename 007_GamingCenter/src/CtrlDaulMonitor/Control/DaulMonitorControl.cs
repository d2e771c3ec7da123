/*
 * A WPF user control that turns a mode on or off, picks the Gaming or Working profile and edits
 * each profile's settings: visual effect, audio effect, volume, mute and theme, plus LED mode, OC
 * switch, NahimicVR switch and enhance-resource flag while a VR device is in use. Each handler
 * follows the same path: write the control's value into CurrentGProfile.SettingInfo through
 * SetFeatureValue, apply it through ModeFeatures, then persist all profiles with
 * SaveCurrentSetting. SwitchMode is the hub: it fills the controls from a profile, publishes the
 * mode name, saves, and applies the settings only while the static ModeFeatures.IsModeOn is true.
 * TempProfile and VRTempProfile hold the profile to restore after the mode is switched off or a VR
 * device goes away. init must run once, on Loaded, before any of this, because it loads the
 * profiles that SwitchMode reads.
 */
using System;
using System.Windows;
using System.Threading;
using System.Windows.Controls;
using LEDBarLibrary;
using GamingCenter.CtrlDaulMonitor.Info;
using GamingCenter.CtrlDaulMonitor.ViewModel;
using GamingCenter.CtrlEZSWAP.Info;
using GamingCenter.AudioEffect.APIs;

namespace GamingCenter.CtrlDaulMonitor.Control
{
    /// <summary>
    /// Interaction logic for GamingCenter_DaulMonitorControl.xaml
    /// </summary>
    public partial class DaulMonitorControl : UserControl, GamingCenter.Interface.IControl, GamingCenter.Interface.IEZWAP
    {
        /// <summary>
        /// Mute state shared between the mute buttons, the slider handler and the profile.
        /// SetFeatureValue(Mute) copies it into the profile, and UpdateUI_ModeControl reloads it
        /// from the profile.
        /// </summary>
        private bool isVolumeMute = false;
        /// <summary>
        /// True while UpdateUI_ModeControl is filling the controls from a profile. It stops the
        /// slider's ValueChanged handler from clearing the mute flag just loaded. It is set back to
        /// false only on the non-VR branch.
        /// </summary>
        private bool isModeSwitch = false;
        /// <summary>
        /// Makes init do its work only on the first Loaded event, since a UserControl can be loaded
        /// more than once.
        /// </summary>
        private bool isInitControl = false;        
        /// <summary>
        /// Carries the profile name to ShowEnhanceResourceWindow, because that method is the
        /// parameterless thread entry point started by StartEnhanceResourceThread.
        /// </summary>
        private string pName = string.Empty;

        private DaulMonitroViewModel viewModel;
        private ModeFeatures modeFeatures;
        /// <summary>
        /// Set when the mode is switched on without a VR device. UpdateUI then restores
        /// TempProfile, which its off branch saved before swapping in WorkingProfile, and clears
        /// the flag.
        /// </summary>
        private bool OffByUser = false;
        private bool IsComboboxItemClick = false;

        /// <summary>
        /// Created once and reused. It is shown on a background thread and hidden directly; its
        /// NeverUseFunctionEvent clears a profile's enhance-resource flag.
        /// </summary>
        private GamingCenter.CtrlEZSWAP.Features.EnhanceResources.EnhanceResourcesWindow erWindow;

        private Microsoft.Win32.OpenFileDialog fileDialog;
        private int selectedIndex = 0;

        #region Initialize

        /// <summary>
        /// Only builds the helpers, binds the view model and wires events. Profiles are loaded
        /// later by init on Loaded, so ModeFeatures profile members are not meant to be read from
        /// here.
        /// </summary>
        public DaulMonitorControl()
        {
                InitializeComponent();

                modeFeatures = new ModeFeatures();

                viewModel = new DaulMonitroViewModel();
                this.DataContext = viewModel;

                erWindow = new GamingCenter.CtrlEZSWAP.Features.EnhanceResources.EnhanceResourcesWindow();
                erWindow.NeverUseFunctionEvent += erWindow_NeverUseFuntionEvent;

                modeFeatures.OnAudioEffectProfileChangedEvent += ModeFeatures_OnAudioEffectProfileChangedEvent;
                modeFeatures.OnAudioEffectGlobalFxChangedEvent += ModeFeatures_OnAudioEffectGlobalFxChangedEvent;
            }

        /// <summary>
        /// Resumes the sound manager and re-applies the current profile when the mode is on. It
        /// skips this if SetVRStatus recorded a plug-in or plug-out since the last call. The status
        /// is cleared afterwards, so only the next Select after a VR change skips the re-apply.
        /// </summary>
        public void Select()
        {
            modeFeatures.StartSoundManager();
            if (ModeFeatures.IsModeOn && modeFeatures.VRDetectStatus == ModeFeatures.VRDetectType.None)
            {
                SwitchMode(modeFeatures.CurrentGProfile);
            }
            modeFeatures.VRDetectStatus = ModeFeatures.VRDetectType.None;
        }

        /// <summary>
        /// Pauses the sound manager and persists the profiles, so edits made on this page survive
        /// while another page is shown.
        /// </summary>
        public void Unselect()
        {
            modeFeatures.PauseSoundManager();
            SaveCurrentSetting();
        }

        /// <summary>
        /// Leaves the profiles in a restorable state before the final save. A VR selection is
        /// undone first, which also brings back the pre-VR profile, and then the profile saved in
        /// TempProfile is made current.
        /// </summary>
        public void Close()
        {
            // temporary fix to disable nahimic VR effect during exit
            if (modeFeatures.SelectedMode == ModeFeatures.ProfileType.VR) {
                // UpdateUI_VR(false) restores SelectedMode and CurrentGProfile from the VR temp
                // values and hides the enhance-resource window.
                UpdateUI_VR(false);
            }
            // switch back to normal mode
            if (!modeFeatures.TempProfile.SettingInfo.ModeName.Equals(modeFeatures.WorkingProfile.SettingInfo.ModeName))
            {
                // While the mode is off, UpdateUI stores the real profile in TempProfile and makes
                // WorkingProfile current. Comparing mode names puts the stored profile back as
                // current before saving, unless it is the Working profile itself.
                modeFeatures.CurrentGProfile = modeFeatures.TempProfile;
            }

            SaveCurrentSetting();
            modeFeatures.StopMonitoringNahimicNotifier();
        }

        /// <summary>
        /// Pass-through used by outside callers to set the software OC state without touching the
        /// stored profile.
        /// </summary>
        public void ApplyOCSetting(bool ocEnable)
        {
            modeFeatures.SetSWOCState(ocEnable);
        }

        /// <summary>
        /// The order matters. The monitor check first picks the visual-effect dictionary and list,
        /// then profiles are loaded, then unsupported panels are hidden. The VR check may then swap
        /// in VRProfile, and UpdateUI finally applies the on or off state through SwitchMode, which
        /// needs the loaded profiles.
        /// </summary>
        private void init()
        {
                if (!isInitControl)
                {
                    isInitControl = true;
                    CheckMonitorEnable();
                    LoadModeInfo();
                    checkSupportFeatures();
                    CheckVRDeviceEnable();
                    UpdateUI();
                }
        }

        /// <summary>
        /// Hides the audio-effect panels when NahimicAPIs reports no support, so their controls are
        /// never shown.
        /// </summary>
        private void checkSupportFeatures()
        {
            if (!NahimicAPIs.isSupport)
            {
                NahimicPanel.Visibility = Visibility.Collapsed;
            }
            if (!NahimicAPIs.isVRSupport)
            {
                NahimicVRPanel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// VRTempProfile is seeded with the loaded current profile. A later UpdateUI_VR(false) then
        /// has a profile to restore even if no VR detection has stored one yet.
        /// </summary>
        private void LoadModeInfo()
        {
            modeFeatures.LoadGamingProfile();
            modeFeatures.VRTempProfile = modeFeatures.CurrentGProfile;
        }

        /// <summary>
        /// Pushes a profile's stored settings to the effects and hardware. A null info does
        /// nothing, and each string setting is skipped when empty. Volume, mute and theme apply
        /// only outside VR mode. LED and OC apply only when a VR device is enabled and the current
        /// profile has the VR profile's mode name.
        /// </summary>
        private void ApplyUserSetting(UserSettingInfo info)
        {
            if (info != null)
            {
                // set Scene
                if (!info.Scene.Equals(string.Empty))
                {
                    // Dispatcher.Invoke runs the block synchronously on the UI thread, so the
                    // scene is switched before the audio effect below.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        if (modeFeatures.SelectedMode != ModeFeatures.ProfileType.VR)
                        {
                            // Outside VR the stored scene is replaced by the mode ModeFeatures
                            // currently reports, and that value is written back into info.
                            info.Scene = modeFeatures.GetCurrentProfileScenaMaxMode();
                        }
                        modeFeatures.SwitchVisualEffect(info.Scene);                        
                    }));
                }
                // set audio effect
                if (!info.AudioEffect.Equals(string.Empty))
                {
                    modeFeatures.ApplyAudioEffect(info.AudioEffect);
                }

                if (modeFeatures.SelectedMode != ModeFeatures.ProfileType.VR)
                {
                    // set volume
                    modeFeatures.ChangeVolumeValue(info.Volume);
                    // set Volume Mute
                    modeFeatures.VolumeSwitch(info.VolumeMute);
                    // set theme
                    string path = viewModel.GetThemePath(info.Theme);
                    // GetThemePath can return null for a theme name it cannot resolve, and that
                    // theme is then left unchanged.
                    if (path != null)
                    {
                        modeFeatures.ChangeTheme(path);
                    }
                }

                // The VR profile is recognised by equal ModeName, not by reference. The same test
                // guards every VR-only handler below.
                if ((LEDBarSetting.GetVRDeviceEnable()) && (modeFeatures.CurrentGProfile.SettingInfo.ModeName.Equals(modeFeatures.VRProfile.SettingInfo.ModeName)))
                {
                    if (!info.LEDMode.Equals(string.Empty))
                    {
                        modeFeatures.ApplyLEDMode(info.LEDMode);
                    }
                    if (!info.OCMode.Equals(string.Empty))
                    {
                        // OCMode is written by SetFeatureValue as bool.ToString(), giving "True"
                        // or "False", which bool.Parse reads back. Any other text makes bool.Parse
                        // throw.
                        modeFeatures.SetSWOCState(bool.Parse(info.OCMode));
                    }
                }
            }
        }

        /// <summary>
        /// The controls are filled first, which can rewrite info's Scene and Theme. The mode name
        /// is then published and the profiles saved. Settings reach the hardware only when the mode
        /// is on, so with the mode off the controls show the profile but nothing is applied.
        /// </summary>
        private void SwitchMode(GamingProfileInfo info)
        {
            UpdateUI_ModeControl(info);
            ModeFeatures.mode = info.SettingInfo.ModeName;
            SaveCurrentSetting();
            if (ModeFeatures.IsModeOn)
            {
                ApplyUserSetting(info.SettingInfo);
            }
        }

        /// <summary>
        /// Same as SwitchMode but without saving, and it applies the settings whether or not the
        /// mode is on.
        /// </summary>
        private void SwitchMode_ForWidget(GamingProfileInfo info) {
            UpdateUI_ModeControl(info);
            ModeFeatures.mode = info.SettingInfo.ModeName;
            ApplyUserSetting(info.SettingInfo);
        }

        /// <summary>
        /// Persistence point for every handler; all profiles are saved through
        /// ModeFeatures.SaveGamingProfile.
        /// </summary>
        private void SaveCurrentSetting()
        {
            modeFeatures.SaveGamingProfile();
        }

        private void CheckVolumeMute(UserSettingInfo info)
        {
            info.VolumeMute = isVolumeMute;
        }

        /// <summary>
        /// Records the slider value in the profile, then applies it. The cast truncates, so a
        /// slider value of 42.7 is stored and applied as 42.
        /// </summary>
        private void SetModeVolumeValue()
        {
            SetFeatureValue(ModeFeatures.FeatureType.Volume, modeFeatures.CurrentGProfile);
            modeFeatures.ChangeVolumeValue((int)sliderSpeakerFn.Value);
        }

        /// <summary>
        /// Records isVolumeMute in the profile before applying it, so the stored and applied states
        /// match.
        /// </summary>
        private void SetModeVolumeMute()
        {
            SetFeatureValue(ModeFeatures.FeatureType.Mute, modeFeatures.CurrentGProfile);
            modeFeatures.VolumeSwitch(isVolumeMute);
        }

        /// <summary>
        /// A null path is ignored, which leaves the current theme as it is.
        /// </summary>
        private void ApplyTheme(string path)
        {
            if (path != null)
            {
                modeFeatures.ChangeTheme(path);
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Only the detected case is handled here. With no VR device the normal panels stay as laid
        /// out.
        /// </summary>
        private void CheckVRDeviceEnable()
        {
            if (LEDBarSetting.GetVRDeviceEnable()) {
                UpdateUI_VR(true);
            }
        }

        /// <summary>
        /// The value stored is the static SWOCOnOff, not the list's selection, so this only
        /// re-saves the current switch state.
        /// </summary>
        private void OCModelist_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
                if (ModeFeatures.IsModeOn)
                {
                    SetFeatureValue(ModeFeatures.FeatureType.OC, modeFeatures.CurrentGProfile);
                    SaveCurrentSetting();

                }
        }

        /// <summary>
        /// A null selection returns early, because SetFeatureValue would call ToString on it. The
        /// effect is applied before it is recorded and saved.
        /// </summary>
        private void AudioEffectlist_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
                if (ModeFeatures.IsModeOn)
                {
                    if (AudioEffectlist.SelectedItem == null)
                    {
                        return;
                    }

                    modeFeatures.ApplyAudioEffect(AudioEffectlist.SelectedItem.ToString());
                    SetFeatureValue(ModeFeatures.FeatureType.AudioEffect, modeFeatures.CurrentGProfile);
                    SaveCurrentSetting();
                }
        }

        /// <summary>
        /// The preview is cleared first, so a failed preview load leaves it empty rather than
        /// showing the previous theme. Errors from the preview helper are swallowed, and the theme
        /// is still recorded and applied.
        /// </summary>
        private void ThemeList_SelectionChanged(object sender, SelectionChangedEventArgs e) {
                if (ModeFeatures.IsModeOn)
                {
                    ThemePreview.Source = null;
                    ThemeInfo themeSelection = ThemeList.SelectedItem as ThemeInfo;

                    if (themeSelection == null)
                    {
                        return;
                    }

                    try
                    {
                        ThemePreview.Source = Resource.Helper.WinAPICodePackHelper.GetFilePreviewImage(viewModel.GetThemePath(themeSelection.ThemeName));
                    }
                    catch
                    {
                        ThemePreview.Source = null;
                    }

                    SetFeatureValue(ModeFeatures.FeatureType.Theme, modeFeatures.CurrentGProfile);
                    ApplyTheme(viewModel.GetThemePath(themeSelection.ThemeName));
                    SaveCurrentSetting();
                }
        }
        #region ScenaMax

        /// <summary>
        /// Records the selected scene before switching to it. A null selection returns before
        /// SetFeatureValue can dereference it.
        /// </summary>
        private void VisualEffectlist_Selected(object sender, SelectionChangedEventArgs e)
        {
                if (ModeFeatures.IsModeOn)
                {
                    if (VisualEffectlist.SelectedItem == null)
                    {
                        return;
                    }
                    SetFeatureValue(ModeFeatures.FeatureType.VisualEffect, modeFeatures.CurrentGProfile);
                    modeFeatures.SwitchVisualEffect(VisualEffectlist.SelectedItem.ToString());
                    SaveCurrentSetting();
                }
        }
        #endregion

        /// <summary>
        /// The mute-on button is shown, which marks the unmuted state, and the new volume is
        /// recorded and applied. Unless the controls are being filled from a profile, moving the
        /// slider also clears mute. During a profile fill, isModeSwitch keeps the loaded mute flag.
        /// </summary>
        private void sliderMicFn_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (ModeFeatures.IsModeOn)
            {
                if (modeFeatures.CheckVolumeAvailable())
                {
                    BtnMuteOn.Visibility = Visibility.Visible;
                    BtnMuteOff.Visibility = Visibility.Collapsed;
                    SetModeVolumeValue();
                    if (!isModeSwitch)
                    {
                        isVolumeMute = false;
                        SetModeVolumeMute();
                    }
                    SaveCurrentSetting();
                }
            }
        }

        /// <summary>
        /// BtnMuteOn is visible while unmuted, so clicking it mutes. The buttons swap even when
        /// CheckVolumeAvailable is false, but the state is then neither changed nor saved.
        /// </summary>
        private void BtnMuteOn_Click(object sender, RoutedEventArgs e)
        {
            if (ModeFeatures.IsModeOn)
            {
                BtnMuteOff.Visibility = Visibility.Visible;
                BtnMuteOn.Visibility = Visibility.Collapsed;
                if (modeFeatures.CheckVolumeAvailable())
                {
                    isVolumeMute = true;
                    SetModeVolumeMute();
                    SaveCurrentSetting();
                }
            }
        }

        /// <summary>
        /// Reverse of BtnMuteOn_Click: shows the unmuted button and clears mute, again only
        /// changing state when volume is available.
        /// </summary>
        private void BtnMuteOff_Click(object sender, RoutedEventArgs e)
        {
            if (ModeFeatures.IsModeOn)
            {
                BtnMuteOff.Visibility = Visibility.Collapsed;
                BtnMuteOn.Visibility = Visibility.Visible;
                if (modeFeatures.CheckVolumeAvailable())
                {
                    isVolumeMute = false;
                    SetModeVolumeMute();
                    SaveCurrentSetting();
                }
            }
        }

        /// <summary>
        /// UpdateUI shows this button while the mode is on, so clicking it turns the mode off. The
        /// save here stores IsModeOn false, and UpdateUI then swaps to the Working profile when no
        /// VR device is enabled.
        /// </summary>
        private void BtnDualModeEnable_Click(object sender, RoutedEventArgs e)
        {
            OffByUser = false;
            ModeFeatures.IsModeOn = false;
            SaveCurrentSetting();
            UpdateUI();
            ThemePreview.Opacity = 0.3;
        }

        /// <summary>
        /// UpdateUI shows this button while the mode is off, so clicking it turns the mode on.
        /// OffByUser is set only without a VR device, because only then did the off branch store a
        /// profile in TempProfile that UpdateUI now restores.
        /// </summary>
        private void BtnDualModeDisable_Click(object sender, RoutedEventArgs e)
        {
            if (!LEDBarSetting.GetVRDeviceEnable())
            {
                OffByUser = true;
            }
            ModeFeatures.IsModeOn = true;
            ThemePreview.Opacity = 1;
            UpdateUI();
        }

        /// <summary>
        /// Re-runs UpdateUI, which re-applies the current profile through SwitchMode when the mode
        /// is on.
        /// </summary>
        private void ApplyBtn_Click(object sender, RoutedEventArgs e)
        {
            UpdateUI();
        }

        /// <summary>
        /// Gaming uses DefaultGProfile. SwitchMode fills, saves and, when on, applies it.
        /// </summary>
        private void GamingRadioButton_Click_1(object sender, RoutedEventArgs e)
        {            
            modeFeatures.SelectedMode = ModeFeatures.ProfileType.Gaming;
            modeFeatures.CurrentGProfile = modeFeatures.DefaultGProfile;
            SwitchMode(modeFeatures.CurrentGProfile);
        }

        /// <summary>
        /// Working uses WorkingProfile. This is the same profile the off state falls back to.
        /// </summary>
        private void WorkingRadioButton_Click_1(object sender, RoutedEventArgs e)
        {
            modeFeatures.SelectedMode = ModeFeatures.ProfileType.Working;
            modeFeatures.CurrentGProfile = modeFeatures.WorkingProfile;
            SwitchMode(modeFeatures.CurrentGProfile);
        }

        /// <summary>
        /// LED changes apply only while a VR device is enabled and the VR profile is current.
        /// Otherwise the selection changes on screen but is neither applied nor saved.
        /// </summary>
        private void LEDBarModelist_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
                if (ModeFeatures.IsModeOn)
                {
                    if (LEDBarModelist.SelectedItem == null)
                    {
                        return;
                    }

                    if ((LEDBarSetting.GetVRDeviceEnable()) && (modeFeatures.CurrentGProfile.SettingInfo.ModeName.Equals(modeFeatures.VRProfile.SettingInfo.ModeName)))
                    {
                        modeFeatures.ApplyLEDMode(LEDBarModelist.SelectedItem.ToString());
                        SetFeatureValue(ModeFeatures.FeatureType.LEDBar, modeFeatures.CurrentGProfile);
                        SaveCurrentSetting();
                    }

                }
        }

        /// <summary>
        /// The On button is visible while OC is enabled, so clicking it turns OC off. SWOCOnOff is
        /// set before SetFeatureValue because that method stores the static value.
        /// </summary>
        private void OCSWBtnOn_Click(object sender, RoutedEventArgs e)
        {
            if (ModeFeatures.IsModeOn)
            {
                if ((LEDBarSetting.GetVRDeviceEnable()) && (modeFeatures.CurrentGProfile.SettingInfo.ModeName.Equals(modeFeatures.VRProfile.SettingInfo.ModeName)))
                {
                    OCSWBtnOff.Visibility = Visibility.Visible;
                    OCSWBtnOn.Visibility = Visibility.Collapsed;
                    ModeFeatures.SWOCOnOff = false;
                    modeFeatures.SetSWOCState(false);
                    SetFeatureValue(ModeFeatures.FeatureType.OC, modeFeatures.CurrentGProfile);
                    SaveCurrentSetting();
                }
            }
        }

        /// <summary>
        /// Reverse of OCSWBtnOn_Click: enables OC, with the same VR-profile guard and the same
        /// static-before-store order.
        /// </summary>
        private void OCSWBtnOff_Click(object sender, RoutedEventArgs e)
        {
            if (ModeFeatures.IsModeOn)
            {
                if ((LEDBarSetting.GetVRDeviceEnable()) && (modeFeatures.CurrentGProfile.SettingInfo.ModeName.Equals(modeFeatures.VRProfile.SettingInfo.ModeName)))
                {
                    OCSWBtnOff.Visibility = Visibility.Collapsed;
                    OCSWBtnOn.Visibility = Visibility.Visible;
                    ModeFeatures.SWOCOnOff = true;
                    modeFeatures.SetSWOCState(true);
                    SetFeatureValue(ModeFeatures.FeatureType.OC, modeFeatures.CurrentGProfile);
                    SaveCurrentSetting();
                }
            }
        }

        /// <summary>
        /// The On button is visible while NahimicVR is enabled, so clicking it switches the effect
        /// off. The static flag is set first because SetFeatureValue stores it.
        /// </summary>
        private void NahimicVRBtnOn_Click(object sender, RoutedEventArgs e)
        {
            if (ModeFeatures.IsModeOn)
            {
                if ((LEDBarSetting.GetVRDeviceEnable()) && (modeFeatures.CurrentGProfile.SettingInfo.ModeName.Equals(modeFeatures.VRProfile.SettingInfo.ModeName)))
                {
                    NahimicVRBtnOn.Visibility = Visibility.Collapsed;
                    NahimicVRBtnOff.Visibility = Visibility.Visible;
                    ModeFeatures.NahimicVROnOff = false;
                    modeFeatures.SwitchNahimicVR(false);
                    SetFeatureValue(ModeFeatures.FeatureType.NahimicVR, modeFeatures.CurrentGProfile);
                    SaveCurrentSetting();
                }
            }
        }

        /// <summary>
        /// Reverse of NahimicVRBtnOn_Click: switches the effect on and records "True" in the VR
        /// profile.
        /// </summary>
        private void NahimicVRBtnOff_Click(object sender, RoutedEventArgs e)
        {
            if (ModeFeatures.IsModeOn)
            {
                if ((LEDBarSetting.GetVRDeviceEnable()) && (modeFeatures.CurrentGProfile.SettingInfo.ModeName.Equals(modeFeatures.VRProfile.SettingInfo.ModeName)))
                {
                    NahimicVRBtnOn.Visibility = Visibility.Visible;
                    NahimicVRBtnOff.Visibility = Visibility.Collapsed;
                    ModeFeatures.NahimicVROnOff = true;
                    modeFeatures.SwitchNahimicVR(true);
                    SetFeatureValue(ModeFeatures.FeatureType.NahimicVR, modeFeatures.CurrentGProfile);
                    SaveCurrentSetting();
                }
            }
        }
        #endregion

        #region UISetting
        /// <summary>
        /// Example: with Gaming selected, the user turns the mode off. The off branch stores the
        /// Gaming profile in TempProfile and loads Working without applying it. Turning the mode on
        /// sets OffByUser, and the on branch restores Gaming and applies it through SwitchMode.
        /// When VR is selected, the Working radio button is checked, because only Gaming gets its
        /// own check.
        /// </summary>
        private void UpdateUI()
        {
            UpdateUI_LayoutSetting();

            if (ModeFeatures.IsModeOn)
            {
                BtnDualModeDisable.Visibility = Visibility.Collapsed;
                BtnDualModeEnable.Visibility = Visibility.Visible;
                SettingModePanel.IsEnabled = true;
                viewModel.ControlEnabled = true;

                // resume to last game mode
                if (OffByUser)
                {
                    modeFeatures.CurrentGProfile = modeFeatures.TempProfile;
                    OffByUser = false;
                }

                // With the mode on, SwitchMode also applies the profile's settings through
                // ApplyUserSetting.
                SwitchMode(modeFeatures.CurrentGProfile);

                //Update Radio Button
                if (modeFeatures.SelectedMode == ModeFeatures.ProfileType.Gaming)
                {
                    GamingRadioButton.IsChecked = true;
                }
                else
                {
                    WorkingRadioButton.IsChecked = true;
                }
                viewModel.ControlDisableOpacity = 1;
            }
            else
            {
                WorkingRadioButton.IsChecked = true;
                BtnDualModeDisable.Visibility = Visibility.Visible;
                BtnDualModeEnable.Visibility = Visibility.Collapsed;
                    // With a VR device enabled the current profile is kept, so VR settings stay in
                    // place while the controls are disabled.
                    if (!LEDBarSetting.GetVRDeviceEnable())
                    {
                        // store current mode, change mode to normal mode
                        modeFeatures.TempProfile = modeFeatures.CurrentGProfile;
                        modeFeatures.CurrentGProfile = modeFeatures.WorkingProfile;
                        // IsModeOn is already false here, so SwitchMode only fills the controls
                        // and saves; nothing is applied.
                        SwitchMode(modeFeatures.CurrentGProfile);
                    }

                SettingModePanel.IsEnabled = false;
                viewModel.ControlEnabled = false;
                viewModel.ControlDisableOpacity = 0.3;
            }
        }

        /// <summary>
        /// Runs synchronously on the UI thread. isModeSwitch is raised first so that setting the
        /// slider does not clear mute. Setting SelectedItem here fires the selection handlers, and
        /// when the mode is on they record and save the values again. A stored value missing from
        /// its list leaves that list with no selection; an empty value selects the first item.
        /// </summary>
        private void UpdateUI_ModeControl(GamingProfileInfo info)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                isModeSwitch = true;
                // The texts are cleared so that a stored value not found in the list below shows
                // as blank instead of the previous profile's value.
                VisualEffectlist.Text = "";
                AudioEffectlist.Text = "";

                // The stored scene is always overwritten with the mode ModeFeatures currently
                // reports, also in VR.
                info.SettingInfo.Scene = modeFeatures.GetCurrentProfileScenaMaxMode();                
                if (modeFeatures.SelectedMode != ModeFeatures.ProfileType.VR)
                {
                    if (viewModel.VisualEffectNameList.Contains(info.SettingInfo.Scene))
                    {
                        VisualEffectlist.SelectedItem = info.SettingInfo.Scene;
                    }
                    else if (info.SettingInfo.Scene.Equals(string.Empty))
                    {
                        VisualEffectlist.SelectedIndex = 0;
                    }
                }

                // A known audio effect is selected in every mode. Otherwise the first item is used
                // outside VR when the list is not empty, and in VR the cleared text is left.
                if (viewModel.AudioEffectLIst.Contains(info.SettingInfo.AudioEffect))
                {
                    AudioEffectlist.SelectedItem = info.SettingInfo.AudioEffect;
                }
                else if (modeFeatures.SelectedMode != ModeFeatures.ProfileType.VR)
                {
                    if (AudioEffectlist.Items.Count > 0)
                    {
                        AudioEffectlist.SelectedIndex = 0;
                    }
                }

                if (modeFeatures.SelectedMode == ModeFeatures.ProfileType.VR)
                {
                    if (viewModel.LEDModeList.Contains(info.SettingInfo.LEDMode))
                    {
                        LEDBarModelist.SelectedItem = info.SettingInfo.LEDMode;
                    }
                    else if (info.SettingInfo.LEDMode.Equals(string.Empty))
                    {
                        LEDBarModelist.SelectedIndex = 0;
                    }

                }

                // The OC buttons change only in VR mode. A value bool.Parse cannot read is
                // swallowed, which leaves the buttons as they were.
                if (!(info.SettingInfo.OCMode.Equals(string.Empty)))
                {
                    try
                    {
                        if (modeFeatures.SelectedMode == ModeFeatures.ProfileType.VR)
                        {
                            if (bool.Parse(info.SettingInfo.OCMode))
                            {
                                OCSWBtnOff.Visibility = Visibility.Collapsed;
                                OCSWBtnOn.Visibility = Visibility.Visible;
                            }
                            else if (!(bool.Parse(info.SettingInfo.OCMode)))
                            {
                                OCSWBtnOff.Visibility = Visibility.Visible;
                                OCSWBtnOn.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                    catch { }
                }

                if (!(info.SettingInfo.NahimicVR.Equals(string.Empty)))
                {
                    try
                    {
                        if (modeFeatures.SelectedMode == ModeFeatures.ProfileType.VR)
                        {
                            if (bool.Parse(info.SettingInfo.NahimicVR))
                            {
                                NahimicVRBtnOff.Visibility = Visibility.Collapsed;
                                NahimicVRBtnOn.Visibility = Visibility.Visible;
                                // Besides the buttons, this switches the VR audio effect itself,
                                // whether or not the mode is on.
                                modeFeatures.SwitchNahimicVR(true);
                            }
                            else if (!(bool.Parse(info.SettingInfo.NahimicVR)))
                            {
                                NahimicVRBtnOff.Visibility = Visibility.Visible;
                                NahimicVRBtnOn.Visibility = Visibility.Collapsed;
                                modeFeatures.SwitchNahimicVR(false);
                            }
                        }
                    }
                    catch { }
                }

                // Volume, mute and theme are VR-hidden panels, so they are only loaded outside VR.
                if (modeFeatures.SelectedMode != ModeFeatures.ProfileType.VR)
                {
                    //voluem
                    sliderSpeakerFn.Value = info.SettingInfo.Volume;
                    //mute
                    isVolumeMute = info.SettingInfo.VolumeMute;
                    isModeSwitch = false;
                    //theme                
                    if (info.SettingInfo.Theme.Equals(string.Empty))
                    {
                        ThemeList.Text = modeFeatures.GetThemeName();
                        info.SettingInfo.Theme = ThemeList.Text;
                    }
                    else
                    {
                        ThemeList.Text = info.SettingInfo.Theme;
                    }
                    CheckThemePreviewImage(info.SettingInfo);

                    //check mute button
                    if (isVolumeMute)
                    {
                        BtnMuteOff.Visibility = Visibility.Visible;
                        BtnMuteOn.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        BtnMuteOff.Visibility = Visibility.Collapsed;
                        BtnMuteOn.Visibility = Visibility.Visible;
                    }
                }

                // With a VR device, every panel takes EnhanceRePanel's width and the
                // enhance-resource panel is shown. If NahimicAPIs.isSupport is false, all of them,
                // including EnhanceRePanel, are set to 198 instead. Without a VR device the panels
                // are 198 wide and the enhance panel is hidden.
                if (LEDBarSetting.GetVRDeviceEnable())
                {
                    NahimicVRPanel.Width = EnhanceRePanel.Width;
                    NahimicPanel.Width = EnhanceRePanel.Width;
                    ScenaMaxPanel.Width = EnhanceRePanel.Width;
                    WallpaperPanel.Width = EnhanceRePanel.Width;
                    VolumnPanel.Width = EnhanceRePanel.Width;
                    OCSWPanel.Width = EnhanceRePanel.Width;
                    LEDBarPanel.Width = EnhanceRePanel.Width;
                    EnhanceRePanel.Visibility = Visibility.Visible;
                    if (!NahimicAPIs.isSupport)
                    {
                        NahimicVRPanel.Width = 198;
                        NahimicPanel.Width = 198;
                        ScenaMaxPanel.Width = 198;
                        WallpaperPanel.Width = 198;
                        VolumnPanel.Width = 198;
                        EnhanceRePanel.Width = 198;
                        OCSWPanel.Width = 198;
                        LEDBarPanel.Width = 198;
                    }


                    // The Off button is shown while the flag is false, matching the click handlers
                    // where clicking Off turns the flag on.
                    if (!info.IsEnhanceResourceOn)
                    {
                        EnhanceReBtnOff.Visibility = Visibility.Visible;
                        EnhanceReBtnOn.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        EnhanceReBtnOff.Visibility = Visibility.Collapsed;
                        EnhanceReBtnOn.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    NahimicVRPanel.Width = 198;
                    NahimicPanel.Width = 198;
                    ScenaMaxPanel.Width = 198;
                    WallpaperPanel.Width = 198;
                    VolumnPanel.Width = 198;
                    OCSWPanel.Width = 198;
                    LEDBarPanel.Width = 198;

                    EnhanceRePanel.Visibility = Visibility.Collapsed;
                }
            }));
        }

        private void UpdateUI_LayoutSetting()
        {
            string val = MultiLanguage.SettingProvider.FindString(MultiLanguage.SettingProvider.Setting.EZSWAPModeButtonHeight);
            if (!val.Equals(string.Empty))
            {
                double num = Convert.ToDouble(val);
                WorkingRadioButton.Height = num;
                GamingRadioButton.Height = num;
                val = string.Empty;
            }
            val = MultiLanguage.SettingProvider.FindString(MultiLanguage.SettingProvider.Setting.EZSWAPModeButtonWidth);
            if (!val.Equals(string.Empty))
            {
                double num = Convert.ToDouble(val);
                WorkingRadioButton.Tag = num;
                GamingRadioButton.Tag = num;
            }
            val = MultiLanguage.SettingProvider.FindString(MultiLanguage.SettingProvider.Setting.EZSWAPVolumnMuteTopMarge);
            if (!val.Equals(string.Empty))
            {
                double num = Convert.ToDouble(val);
                // Only the top margin comes from the setting; the left offset stays fixed at 117.
                MuteText.Margin = new Thickness(117, num, 0, 0);
            }
        }

        /// <summary>
        /// The preview is cleared first, so an unknown theme (null path) shows no image instead of
        /// the previous one.
        /// </summary>
        private void CheckThemePreviewImage(UserSettingInfo info)
        {
            ThemePreview.Source = null;
            if ((viewModel.GetThemePath(info.Theme) != null))
            {
                ThemePreview.Source = Resource.Helper.WinAPICodePackHelper.GetFilePreviewImage(viewModel.GetThemePath(info.Theme));                
            }
        }

        /// <summary>
        /// The event passes the profile name as sender, so sender must be a string. "COMMUNICATION"
        /// in any case is shown as the AudioType.Com name; any other name is shown as given.
        /// SetFeatureValue then reads AudioEffectlist.SelectedItem, so the stored value is whatever
        /// the list shows at that moment.
        /// </summary>
        private void ModeFeatures_OnAudioEffectProfileChangedEvent(object sender, EventArgs e)
        {
            string profileName = sender as string;
            string temp = profileName.ToUpperInvariant();
            if (temp == "COMMUNICATION")
            {
                viewModel.AudioEffectSelect = AudioType.Com.ToString();
            }
            else
            {
                viewModel.AudioEffectSelect = profileName;
            }
            SetFeatureValue(ModeFeatures.FeatureType.AudioEffect, modeFeatures.CurrentGProfile);
            SaveCurrentSetting();
        }

        /// <summary>
        /// The event passes the new on or off state as a boxed bool in sender. Anything else is
        /// treated as off. The buttons, the static flag and the stored profile are updated to
        /// match.
        /// </summary>
        private void ModeFeatures_OnAudioEffectGlobalFxChangedEvent(object sender, EventArgs e)
        {
            bool isGFXon = false;
            if (sender is bool)
            {
                isGFXon = (bool)sender;
            }
            if (isGFXon)
            {
                NahimicVRBtnOn.Visibility = Visibility.Visible;
                NahimicVRBtnOff.Visibility = Visibility.Collapsed;
            }
            else
            {
                NahimicVRBtnOn.Visibility = Visibility.Collapsed;
                NahimicVRBtnOff.Visibility = Visibility.Visible;
            }
            ModeFeatures.NahimicVROnOff = isGFXon;
            SetFeatureValue(ModeFeatures.FeatureType.NahimicVR, modeFeatures.CurrentGProfile);
            SaveCurrentSetting();
        }
        #endregion

        /// <summary>
        /// Deferred to Loaded so the named XAML elements exist; isInitControl limits it to the
        /// first load.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            init();
        }

        /// <summary>
        /// Copies one value from a control, a field or a static flag into the given profile. The
        /// VisualEffect, AudioEffect, Theme and LEDBar cases dereference the current selection, so
        /// callers must make sure it is not null. For Theme with Gaming selected, the name is also
        /// written to DefaultGProfile.
        /// </summary>
        private void SetFeatureValue(ModeFeatures.FeatureType fType, GamingProfileInfo Info)
        {
            switch (fType)
            {
                case ModeFeatures.FeatureType.OC:
                    Info.SettingInfo.OCMode = ModeFeatures.SWOCOnOff.ToString();
                    break;
                case ModeFeatures.FeatureType.VisualEffect:
                    Info.SettingInfo.Scene = VisualEffectlist.SelectedItem.ToString();
                    break;
                case ModeFeatures.FeatureType.AudioEffect:
                    Info.SettingInfo.AudioEffect = AudioEffectlist.SelectedItem.ToString();
                    break;
                case ModeFeatures.FeatureType.Volume:
                    Info.SettingInfo.Volume = (int)sliderSpeakerFn.Value;
                    break;
                case ModeFeatures.FeatureType.Mute:
                    Info.SettingInfo.VolumeMute = isVolumeMute;
                    break;
                case ModeFeatures.FeatureType.Theme:
                    ThemeInfo themeSelection = ThemeList.SelectedItem as ThemeInfo;
                    Info.SettingInfo.Theme = themeSelection.ThemeName;
                    if (modeFeatures.SelectedMode == ModeFeatures.ProfileType.Gaming)
                    {
                        modeFeatures.DefaultGProfile.SettingInfo.Theme = themeSelection.ThemeName;
                    }
                    break;
                case ModeFeatures.FeatureType.LEDBar:
                    Info.SettingInfo.LEDMode = LEDBarModelist.SelectedItem.ToString();
                    break;
                case ModeFeatures.FeatureType.NahimicVR:
                    Info.SettingInfo.NahimicVR = ModeFeatures.NahimicVROnOff.ToString();
                    break;
            }
        }

        private void GamingModeDefList_DropDownClosed(object sender, EventArgs e)
        {
        }

        private void GamingProfileList_DropDownClosed(object sender, EventArgs e)
        {
        }

        private void ItemCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            IsComboboxItemClick = false;
        }

        private void UpdateUI_GamingProfileList()
        {
        }

        #region GameMode
        private void DefaultGameModeRbtn_Click(object sender, RoutedEventArgs e)
        {
        }

        private void DefaultGameModeRbtn_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void ByGameModeRbtn_Checked(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// The On button is visible while the flag is set, so clicking it clears it. Only the flag
        /// is saved; an open enhance-resource window is not hidden here.
        /// </summary>
        private void EnhanceReBtnOn_Click(object sender, RoutedEventArgs e)
        {
            EnhanceReBtnOff.Visibility = Visibility.Visible;
            EnhanceReBtnOn.Visibility = Visibility.Collapsed;
            modeFeatures.CurrentGProfile.IsEnhanceResourceOn = false;
            SaveCurrentSetting();
        }

        /// <summary>
        /// Sets the flag and saves. The window itself is started only by UpdateUI_VR when the VR
        /// profile has the flag and the mode is on.
        /// </summary>
        private void EnhanceReBtnOff_Click(object sender, RoutedEventArgs e)
        {
            EnhanceReBtnOff.Visibility = Visibility.Collapsed;
            EnhanceReBtnOn.Visibility = Visibility.Visible;
            modeFeatures.CurrentGProfile.IsEnhanceResourceOn = true;
            SaveCurrentSetting();
        }



        #region EnhanceResource
        private void ShowEnhanceResourceWindow()
        {
            erWindow.ShowWindow(pName);
        }

        /// <summary>
        /// The name goes through pName because the thread entry takes no argument. A background
        /// thread does not keep the process alive at exit.
        /// </summary>
        private void StartEnhanceResourceThread(string name)
        {
            pName = name;
            Thread workerThread = new Thread(ShowEnhanceResourceWindow);
            workerThread.IsBackground = true;
            workerThread.Start();
        }

        private void HideEnhanceResourceWindow()
        {
            erWindow.HideWindow();
        }

        /// <summary>
        /// Hides on the calling thread; no thread is started.
        /// </summary>
        private void HideEnhanceResourceThread()
        {
            HideEnhanceResourceWindow();
        }

        /// <summary>
        /// sender carries the profile name. For the current profile the flag is cleared and
        /// SwitchMode refreshes the controls and saves. For the default profile only the flag
        /// changes, and it is saved with the next save. A non-string sender gives null, which
        /// matches neither name, so nothing happens.
        /// </summary>
        void erWindow_NeverUseFuntionEvent(object sender, EventArgs e)
        {
            string name = sender as string;
            if (modeFeatures.CurrentGProfile.SettingInfo.ModeName.Equals(name))
            {
                modeFeatures.CurrentGProfile.IsEnhanceResourceOn = false;
                SwitchMode(modeFeatures.CurrentGProfile);
            }
            else if (modeFeatures.DefaultGProfile.SettingInfo.ModeName.Equals(name))
            {
                modeFeatures.DefaultGProfile.IsEnhanceResourceOn = false;
            }
        }
        #endregion

        #region custom mode file selection
        private void AddProfileBtn_Click(object sender, RoutedEventArgs e)
        {

        }

        private void DeleteCustomBtn_Click(object sender, RoutedEventArgs e)
        {
        }
        #endregion
        /// <summary>
        /// Entering VR stores the selected mode and current profile, makes VRProfile current and
        /// swaps the panels. OC, LED and NahimicVR panels appear only when supported. The visual
        /// effect is pinned to the standard mode and locked, and audio is set to off. Leaving VR
        /// restores the stored mode and profile, hides the enhance window and unlocks the lists. In
        /// both cases SwitchMode then loads the resulting profile.
        /// </summary>
        public void UpdateUI_VR(bool isDetected)
        {
            if (isDetected)
            {
                ModeFeatures.VRTempSelectMode = modeFeatures.SelectedMode;
                modeFeatures.SelectedMode = ModeFeatures.ProfileType.VR;
                WallpaperPanel.Visibility = Visibility.Collapsed;
                VolumnPanel.Visibility = Visibility.Collapsed;
                SwitchModePanel.Visibility = Visibility.Collapsed;
                if (CtrlContext.OCFanKnobControl_IsCpuOCSupported)
                {
                    OCSWPanel.Visibility = Visibility.Visible;
                }
                if ((LEDUtil.IsSupport()) || (LEDUtil.IsSupportMCU()))
                {
                    LEDBarPanel.Visibility = Visibility.Visible;
                }

                VisualEffectlist.Visibility = Visibility.Collapsed;
                AudioEffectlist.Visibility = Visibility.Visible;
                VRScenaMaxMode.Visibility = Visibility.Collapsed;
                VRNahimicMode.Visibility = Visibility.Collapsed;
                if (NahimicAPIs.isVRSupport)
                {
                    NahimicVRPanel.Visibility = Visibility.Visible;
                }
                ScenaMaxPanel.Visibility = Visibility.Collapsed;

                modeFeatures.VRTempProfile = modeFeatures.CurrentGProfile;
                modeFeatures.CurrentGProfile = modeFeatures.VRProfile;
                if (modeFeatures.VRProfile.IsEnhanceResourceOn && ModeFeatures.IsModeOn)
                {
                    StartEnhanceResourceThread(modeFeatures.CurrentGProfile.SettingInfo.ModeName);
                }

                // CurrentGProfile is already VRProfile here, so when the mode is on the selection
                // handler records these values into the VR profile.
                VisualEffectlist.SelectedItem = ModeFeatures.ScenaMaxStandardMode;
                VisualEffectlist.IsEnabled = false;
                AudioEffectlist.SelectedItem = ModeFeatures.NahimicOff;
            }
            else if (isDetected == false)
            {
                modeFeatures.SelectedMode = ModeFeatures.VRTempSelectMode;
                WallpaperPanel.Visibility = Visibility.Visible;
                VolumnPanel.Visibility = Visibility.Visible;
                SwitchModePanel.Visibility = Visibility.Visible;
                OCSWPanel.Visibility = Visibility.Collapsed;
                LEDBarPanel.Visibility = Visibility.Collapsed;

                VisualEffectlist.Visibility = Visibility.Visible;
                AudioEffectlist.Visibility = Visibility.Visible;
                VRScenaMaxMode.Visibility = Visibility.Collapsed;
                VRNahimicMode.Visibility = Visibility.Collapsed;
                NahimicVRPanel.Visibility = Visibility.Collapsed;
                ScenaMaxPanel.Visibility = Visibility.Visible;

                modeFeatures.CurrentGProfile = modeFeatures.VRTempProfile;
                HideEnhanceResourceThread();
                VisualEffectlist.IsEnabled = true;
                AudioEffectlist.IsEnabled = true;
            }

            // The panel is enabled while SwitchMode loads the profile and disabled afterwards when
            // the mode is off, so its final state follows IsModeOn.
            SettingModePanel.IsEnabled = true;
            SwitchMode(modeFeatures.CurrentGProfile);

            if (!ModeFeatures.IsModeOn)
            {
                SettingModePanel.IsEnabled = false;
            }
        }


        /// <summary>
        /// Only records the event. Select reads it to skip its own re-apply once and then resets it
        /// to None.
        /// </summary>
        public void SetVRStatus(bool isPlugIn)
        {
            if (isPlugIn)
            {
                modeFeatures.VRDetectStatus = ModeFeatures.VRDetectType.PlugIn;
            }
            else
            {
                modeFeatures.VRDetectStatus = ModeFeatures.VRDetectType.PlugOut;
            }
        }

        /// <summary>
        /// Chooses the monitor or non-monitor visual-effect set at startup, before profiles are
        /// loaded.
        /// </summary>
        private void CheckMonitorEnable()
        {
            if (LEDBarSetting.GetMonitorEnable())
            {
                UpdateUI_Monitor(true);
            }
            else {
                UpdateUI_Monitor(false);
            }
        }

        /// <summary>
        /// The dictionary and the view-model list are swapped before reselecting, so the current
        /// ScenaMax mode is looked up in the new list. When the mode is on, setting SelectedItem
        /// fires VisualEffectlist_Selected, which records, applies and saves it.
        /// </summary>
        public void UpdateUI_Monitor(bool isMonitor)
        {
            modeFeatures.ChangeVisualEffectDictionary(isMonitor);
            viewModel.ChangeScenaMaxList(isMonitor);
            VisualEffectlist.SelectedItem = modeFeatures.GetCurrentProfileScenaMaxMode();
        }

    }
}
