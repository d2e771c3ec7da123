/*
 * Holds the settings for each working, gaming, VR and per-game profile (screen scene, volume,
 * mute, audio effect, theme, overclock and LED mode) and applies them through CtrlHelper,
 * ThemeManager and AudioEffectSetting. The constructor localizes the display strings first,
 * because those strings become the keys of the scene dictionary and the values stored in profiles,
 * and only then builds the dictionary and the three built-in profiles. LoadGamingProfile reads
 * GamingProfile.xml (SettingInfo, ModeList, ProfileList) into those profiles, picks
 * CurrentGProfile and returns the list shown for games; SaveGamingProfile writes them back. The
 * static mode and IsModeOn values are shared by every instance and are rewritten by both the XML
 * and the plain text setting loaders.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using System.Xml;

using GamingCenter.AudioEffect;
using GamingCenter.AudioEffect.APIs;
using GamingCenter.CtrlDaulMonitor.Info;
using GamingCenter.CtrlEZSWAP.Features.GameList;
using GamingCenter.CtrlEZSWAP.Features.OverClocking;
using System.IO;
using GamingCenter.Theme;
using GamingCenter.ScenaMax;
using LEDBarLibrary;
using GamingCenter.MultiLanguage;
using GamingCenter.CtrlEZSWAP.Info;
using AutoUpdateLibrary;
using GamingCenter.Helper;

namespace GamingCenter.CtrlDaulMonitor
{
    /// <summary>
    /// Instance state (profiles, SelectedMode, scene dictionary, theme timer) is per object, while
    /// the display strings, mode, IsModeOn and IsFirstUse are static and shared, so a second
    /// instance re-localizes and overwrites them.
    /// </summary>
    public class ModeFeatures
    {
        public enum FeatureType
        {
            OC,
            VisualEffect,
            AudioEffect,
            Theme,
            Volume,
            Mute,
            LEDBar,
            NahimicVR
        }

        /// <summary>
        /// These literals are only defaults: the constructor replaces most of them with localized
        /// text, and ScenaMaxFPS, ScenaMaxRTS and NahimicOff keep their literal values. Matching in
        /// the scene dictionary and in ConvertToLEDMode is an exact string comparison against
        /// whatever values are current.
        /// </summary>
        public static string ScenaMaxGamingMode = "Gaming";
        public static string ScenaMaxStandardMode = "Standard";
        public static string ScenaMaxCinemaMode = "Cinema";
        public static string ScenaMaxEyecareMode = "Eye Care";
        public static string ScenaMaxPersonalMode = "Personal Setting";
        public static string ScenaMaxFPS = "FPS";
        public static string ScenaMaxRTS = "RPG/RTS";
        public static string ScenaMaxCustomize1 = "Customize 1";
        public static string ScenaMaxCustomize2 = "Customize 2";
        public static string ScenaMaxCustomize3 = "Customize 3";

        /// <summary>
        /// Overclock mode names, localized in the constructor; the chosen string is passed
        /// unchanged to CtrlHelper.SetOC.
        /// </summary>
        public static string OverClockingOC = "OC";
        public static string OverClockingGaming = "Gaming";
        public static string OverClockingSilent = "Silent";

        /// <summary>
        /// Audio effect names, localized in the constructor except NahimicOff, which stays "Off"
        /// and is the audio value of the VR default profile.
        /// </summary>
        public static string NahimicMusicMode = "Music";
        public static string NahimicMovieMode = "Movie";
        public static string NahimicComMode = "Com";
        public static string NahimicGamingMode = "Gaming";
        public static string NahimicShooterMode = "Shooter";
        public static string NahimicStrategyMode = "Strategy";
        public static string NahimicRoleplayMode = "Roleplay";
        public static string NahimicRacingMode = "Racing";
        public static string NahimicOff = "Off";

        /// <summary>
        /// LED mode names, localized in the constructor; ConvertToLEDMode turns a stored name back
        /// into an LEDBarMsg.Mode by comparing against these.
        /// </summary>
        public static string LEDStaticMode = "Static";
        public static string LEDAudioMode = "Audio";
        public static string LEDBreathingMode = "Breathing";
        public static string LEDGradientMode = "Gradient";
        public static string LEDRandomMode = "Random";
        public static string LEDRainbowMode = "Rainbow";
        public static string LEDMeteorMode = "Meteor";
        public static string LEDLightningMode = "Lightning";
        public static string LEDMarqueeMode = "Marquee";
        public static string LEDWaveMode = "Wave";
        public static string LEDFlashingMode = "Flashing";
        public static string LEDDoubleFlashingode = "DoubleFlashing";
        public static string LEDAudioPop = "Pop";
        public static string LEDAudioRap = "Rap";
        public static string LEDAudioJazz = "Jazz";
        public static string LEDAudioPlay = "Play";
        public static string LEDAudioMovie = "Movie";
        public static string LEDStackMode = "WaterDrop";
        public static string LEDUserProfile = "User Profile";

        /// <summary>
        /// Used by SaveCustomProfile and DeleteCustomProfile to update the custom game list
        /// alongside the XML file.
        /// </summary>
        private GamingCenter.CtrlEZSWAP.Features.GameList.Support GProfileFeatures = new GamingCenter.CtrlEZSWAP.Features.GameList.Support();

        public static string DualMode_Working = "working";
        public static string DualMode_Gaming = "gaming";
        /// <summary>
        /// Name of the last used profile. LoadGamingProfile compares it with each profile's
        /// ModeName to choose CurrentGProfile, and its default equals WorkingProfile's ModeName, so
        /// with no stored value the working profile is chosen.
        /// </summary>
        public static string mode = "WorkingMode";
        /// <summary>
        /// Stored both in the per-mode text file and in the XML SettingInfo, and the later load of
        /// the two wins.
        /// </summary>
        public static bool IsModeOn = false;
        /// <summary>
        /// Cleared by LoadUserSetting as soon as a per-mode text file exists, even if its contents
        /// cannot be parsed.
        /// </summary>
        public static bool IsFirstUse = true;
        /// <summary>
        /// Compared with mode in LoadGamingProfile: when they are equal and no supported game is
        /// installed, the default gaming profile is used instead.
        /// </summary>
        public string LastSelectedGame = " ";
        public int LastSelectedIndex = -1;

        public static bool SWOCOnOff = false;
        public static bool NahimicVROnOff = false;
        /// <summary>
        /// Chooses which registry value the scene is read from and written to: Working uses the _W
        /// value, Gaming the _G value, and Custom or VR touch neither.
        /// </summary>
        public ProfileType SelectedMode;
        public enum ProfileType
        {
            Working,
            Gaming,
            Custom,
            VR
        }
        /// <summary>
        /// CurrentGProfile is chosen by LoadGamingProfile and must be set before SaveGamingProfile.
        /// Working, DefaultG and VR are created in the constructor with the names "WorkingMode",
        /// "DefaultGamingMode" and "VRMode", which are their keys in the XML ModeList.
        /// </summary>
        public GamingProfileInfo CurrentGProfile;
        public GamingProfileInfo DefaultGProfile;
        public GamingProfileInfo WorkingProfile;
        public GamingProfileInfo VRProfile;
        public GamingProfileInfo VRTempProfile;
        public GamingProfileInfo TempProfile;

        public enum VRDetectType
        {
            PlugIn,
            PlugOut,
            None
        }
        public VRDetectType VRDetectStatus = ModeFeatures.VRDetectType.None;
        public bool IsRenameProfile;
        public static ProfileType VRTempSelectMode;
        private ThemeManager themeManger;
        private AudioEffectSetting audioEffectSetting;
        /// <summary>
        /// Maps a localized scene name to its SceneSelection. It is filled from
        /// VisualEffectNameList and rebuilt whenever ChangeVisualEffectDictionary switches between
        /// the monitor and non-monitor scene sets.
        /// </summary>
        private Dictionary<string, ScenaMaxManager.SceneSelection> VisualEffectDictionary = new Dictionary<string, ScenaMaxManager.SceneSelection>();
        /// <summary>
        /// The starting list holds the same five scenes as the non-monitor branch of
        /// ChangeVisualEffectDictionary, so a new instance behaves as if no monitor were attached.
        /// </summary>
        private List<ScenaMaxManager.SceneSelection> VisualEffectNameList = new List<ScenaMaxManager.SceneSelection>() { ScenaMaxManager.SceneSelection.CINEMA,ScenaMaxManager.SceneSelection.EYECARE,ScenaMaxManager.SceneSelection.GAMING,
             ScenaMaxManager.SceneSelection.STANDARD,ScenaMaxManager.SceneSelection.CUSTOM};
        /// <summary>
        /// Written by ChangeTheme and read by the timer tick, so the tick applies the latest path
        /// set before it fires.
        /// </summary>
        private string currentThemePath;
        /// <summary>
        /// Selects both the scene set and the Monitor versus ScenaMax registry values. It stays
        /// false until ChangeVisualEffectDictionary(true) is called.
        /// </summary>
        private bool isCurrentWithMonitor;

        public event EventHandler OnAudioEffectProfileChangedEvent;

        public event EventHandler OnAudioEffectGlobalFxChangedEvent;
        #region Init
        /// <summary>
        /// The order is required: the localized strings must exist before InitDictionary uses them
        /// as keys, and before initDefaultProfile, whose VR default stores the localized standard
        /// scene and static LED names.
        /// </summary>
        public ModeFeatures()
        {
            // The timer is one-shot: the tick stops it, so each ChangeTheme call leads to one
            // theme change about a second later.
            changeThemeTimer.Interval = TimeSpan.FromSeconds(1);
            changeThemeTimer.Tick += new EventHandler(changeThemeTimer_Tick);

            initEffectListContent();
            initFeatures();
            InitDictionary();
            initDefaultProfile();

            // Both update handlers only write to the console; the available-files handler expects
            // the sender to be the list of UpdateFile entries.
            GamingCenterWindow.AutoUpdate_OnFilesUpdateAvailable += (sender,e)=> {
                List<UpdateFile> UpdateList = sender as List<UpdateFile>;
                foreach (var item in UpdateList)
                {
                    Console.WriteLine("FilesUpdateAvailable: " + item.LocalPath);
                }
            };
            GamingCenterWindow.AutoUpdate_OnFilesUpdateCompleted += (sender, e) => {
                Console.WriteLine("FilesUpdateCompleted");
            };
        }

        /// <summary>
        /// These profiles hold placeholder settings taken from the current system volume and mute
        /// state until LoadGamingProfile replaces them from the XML ModeList.
        /// </summary>
        private void initDefaultProfile()
        {
            WorkingProfile = GetDefaultGProfile("WorkingMode", false);
            DefaultGProfile = GetDefaultGProfile("DefaultGamingMode", false);
            VRProfile = GetVRDefaultGProfile("VRMode", false);
        }

        /// <summary>
        /// The audio layer's profile and global effect events are forwarded to this class's own
        /// events through the two handlers in the Event region.
        /// </summary>
        private void initFeatures()
        {
            themeManger = new ThemeManager();
            audioEffectSetting = new AudioEffectSetting();
            audioEffectSetting.NAPIs.OnProfileChangedEvent += NAPIs_OnProfileChangedEvent;
            audioEffectSetting.NAPIs.OnGlobalFxChangedEvent += NAPIs_OnGlobalFxChangedEvent;
        }

        /// <summary>
        /// Replaces the static defaults with text from LanguageProvider for the current language.
        /// Scene names, overclock, audio and LED names are all covered here except FPS, RPG/RTS and
        /// the audio Off value.
        /// </summary>
        private void initEffectListContent()
        {
            ScenaMaxGamingMode = LanguageProvider.FindString(LanguageProvider.ResourceType.ScenaMaxGaming);
            ScenaMaxStandardMode = LanguageProvider.FindString(LanguageProvider.ResourceType.ScenaMaxStandard);
            ScenaMaxCinemaMode = LanguageProvider.FindString(LanguageProvider.ResourceType.ScenaMaxCinema);
            ScenaMaxEyecareMode = LanguageProvider.FindString(LanguageProvider.ResourceType.ScenaMaxEyeCare);
            ScenaMaxPersonalMode = LanguageProvider.FindString(LanguageProvider.ResourceType.ScenaMaxPersonalAdjustment);
            ScenaMaxCustomize1 = LanguageProvider.FindString(LanguageProvider.ResourceType.ScenaMaxCustomize1);
            ScenaMaxCustomize2 = LanguageProvider.FindString(LanguageProvider.ResourceType.ScenaMaxCustomize2);
            ScenaMaxCustomize3 = LanguageProvider.FindString(LanguageProvider.ResourceType.ScenaMaxCustomize3);
            OverClockingOC = LanguageProvider.FindString(LanguageProvider.ResourceType.EZSWAPOC_OC);
            OverClockingGaming = LanguageProvider.FindString(LanguageProvider.ResourceType.EZSWAPOC_Gaming);
            OverClockingSilent = LanguageProvider.FindString(LanguageProvider.ResourceType.EZSWAPOC_Silent);
            NahimicGamingMode = LanguageProvider.FindString(LanguageProvider.ResourceType.EZSWAPAudio_Gaming);
            NahimicMusicMode = LanguageProvider.FindString(LanguageProvider.ResourceType.EZSWAPAudio_Music);
            NahimicMovieMode = LanguageProvider.FindString(LanguageProvider.ResourceType.EZSWAPAudio_Movie);
            NahimicComMode = LanguageProvider.FindString(LanguageProvider.ResourceType.EZSWAPAudio_Com);

            NahimicShooterMode = LanguageProvider.FindString(LanguageProvider.ResourceType.EZSWAPAudio_Shooter);
            NahimicStrategyMode = LanguageProvider.FindString(LanguageProvider.ResourceType.EZSWAPAudio_Strategy);
            NahimicRoleplayMode = LanguageProvider.FindString(LanguageProvider.ResourceType.EZSWAPAudio_Roleplay);
            NahimicRacingMode = LanguageProvider.FindString(LanguageProvider.ResourceType.EZSWAPAudio_Racing);

            LEDStaticMode = LanguageProvider.FindString(LanguageProvider.ResourceType.LEDBarModeStatic);
            LEDAudioMode = LanguageProvider.FindString(LanguageProvider.ResourceType.LEDBarModeAudio);
            LEDBreathingMode = LanguageProvider.FindString(LanguageProvider.ResourceType.LEDBarModeBreathing);
            LEDGradientMode = LanguageProvider.FindString(LanguageProvider.ResourceType.LEDBarModeGradient);
            LEDRandomMode = LanguageProvider.FindString(LanguageProvider.ResourceType.EightMysticLightRandom);
            LEDRainbowMode = LanguageProvider.FindString(LanguageProvider.ResourceType.EightMysticLightRainbow);
            LEDMeteorMode = LanguageProvider.FindString(LanguageProvider.ResourceType.EightMysticLightMeteor);
            LEDLightningMode = LanguageProvider.FindString(LanguageProvider.ResourceType.EightMysticLightLightning);
            LEDMarqueeMode = LanguageProvider.FindString(LanguageProvider.ResourceType.EightMysticLightMarquee);
            LEDWaveMode = LanguageProvider.FindString(LanguageProvider.ResourceType.MysticLightWave);
            LEDFlashingMode = LanguageProvider.FindString(LanguageProvider.ResourceType.MysticLightFlashing);
            LEDDoubleFlashingode = LanguageProvider.FindString(LanguageProvider.ResourceType.MysticLightDoubleFlashing);
            LEDAudioPop = LanguageProvider.FindString(LanguageProvider.ResourceType.MysticLightAudioPop);
            LEDAudioRap = LanguageProvider.FindString(LanguageProvider.ResourceType.MysticLightAudioRap);
            LEDAudioJazz = LanguageProvider.FindString(LanguageProvider.ResourceType.MysticLightAudioJazz);
            LEDAudioPlay = LanguageProvider.FindString(LanguageProvider.ResourceType.MysticLightAudioPlay);
            LEDAudioMovie = LanguageProvider.FindString(LanguageProvider.ResourceType.MysticLightAudioMovie);
            LEDStackMode = LanguageProvider.FindString(LanguageProvider.ResourceType.MysticLightStack);
            LEDUserProfile = LanguageProvider.FindString(LanguageProvider.ResourceType.MysticLightUserDefine);
        }

        /// <summary>
        /// CINEMA and CINEMA_M give the same name, as do EYECARE and EYECARE_M. The monitor and
        /// non-monitor lists never contain both of a pair, so the dictionary keys stay distinct.
        /// Any other value, including a registry number outside these cases, gives an empty string.
        /// </summary>
        private string GetVisualModeName(ScenaMaxManager.SceneSelection mode)
        {
            switch (mode)
            {
                case ScenaMaxManager.SceneSelection.STANDARD:
                    return ScenaMaxStandardMode;
                case ScenaMaxManager.SceneSelection.GAMING:
                    return ScenaMaxGamingMode;
                case ScenaMaxManager.SceneSelection.CINEMA:
                    return ScenaMaxCinemaMode;
                case ScenaMaxManager.SceneSelection.EYECARE:
                    return ScenaMaxEyecareMode;
                case ScenaMaxManager.SceneSelection.CUSTOM:
                    return ScenaMaxPersonalMode;
                case ScenaMaxManager.SceneSelection.RTS:
                    return ScenaMaxRTS;
                case ScenaMaxManager.SceneSelection.FPS:
                    return ScenaMaxFPS;
                case ScenaMaxManager.SceneSelection.CUSTOM_M:
                    return ScenaMaxCustomize1;
                case ScenaMaxManager.SceneSelection.CUSTOM2:
                    return ScenaMaxCustomize2;
                case ScenaMaxManager.SceneSelection.CUSTOM3:
                    return ScenaMaxCustomize3;
                case ScenaMaxManager.SceneSelection.EYECARE_M:
                    return ScenaMaxEyecareMode;
                case ScenaMaxManager.SceneSelection.CINEMA_M:
                    return ScenaMaxCinemaMode;
            }
            return string.Empty;
        }

        /// <summary>
        /// Tests the names in a fixed order and returns the first match, so if two localized names
        /// were identical the earlier one would win. A name matching nothing, such as a profile's
        /// empty LED value, gives Off. The Wave name yields Marquee. The argument must not be null;
        /// ApplyLEDMode checks for this.
        /// </summary>
        private LEDBarMsg.Mode ConvertToLEDMode(string mode)
        {
            if (mode.Equals(LEDStaticMode))
            {
                return LEDBarMsg.Mode.Static;
            }
            else if (mode.Equals(LEDBreathingMode))
            {
                return LEDBarMsg.Mode.Breathing;
            }
            else if (mode.Equals(LEDAudioMode))
            {
                return LEDBarMsg.Mode.Audio;
            }
            else if (mode.Equals(LEDGradientMode))
            {
                return LEDBarMsg.Mode.Gradient;
            }
            else if (mode.Equals(LEDLightningMode))
            {
                return LEDBarMsg.Mode.Lightning;
            }
            else if (mode.Equals(LEDMarqueeMode))
            {
                return LEDBarMsg.Mode.Marquee;
            }
            else if (mode.Equals(LEDMeteorMode))
            {
                return LEDBarMsg.Mode.Meteor;
            }
            else if (mode.Equals(LEDRainbowMode))
            {
                return LEDBarMsg.Mode.Rainbow;
            }
            else if (mode.Equals(LEDRandomMode))
            {
                return LEDBarMsg.Mode.Random;
            }
            else if (mode.Equals(LEDFlashingMode))
            {
                return LEDBarMsg.Mode.Flashing;
            }
            else if (mode.Equals(LEDDoubleFlashingode))
            {
                return LEDBarMsg.Mode.DoubleFlashing;
            }
            else if (mode.Equals(LEDStackMode))
            {
                return LEDBarMsg.Mode.Stack;
            }
            else if (mode.Equals(LEDWaveMode))
            {
                return LEDBarMsg.Mode.Marquee;
            }
            else if (mode.Equals(LEDAudioJazz))
            {
                return LEDBarMsg.Mode.AudioJazz;
            }
            else if (mode.Equals(LEDAudioMovie))
            {
                return LEDBarMsg.Mode.AudioMovie;
            }
            else if (mode.Equals(LEDAudioPlay))
            {
                return LEDBarMsg.Mode.AudioPlay;
            }
            else if (mode.Equals(LEDAudioPop))
            {
                return LEDBarMsg.Mode.AudioPop;
            }
            else if (mode.Equals(LEDAudioRap))
            {
                return LEDBarMsg.Mode.AudioRap;
            }
            else if (mode.Equals(LEDUserProfile))
            {
                return LEDBarMsg.Mode.UserPorfile;
            }
            return LEDBarMsg.Mode.Off;
        }

        /// <summary>
        /// ContainsValue skips a SceneSelection already added; a repeated display name would make
        /// Add throw.
        /// </summary>
        private void InitDictionary()
        {
            foreach (var name in VisualEffectNameList)
            {
                if (!VisualEffectDictionary.ContainsValue(name))
                {
                    VisualEffectDictionary.Add(GetVisualModeName(name), name);
                }
            }
        }
        #endregion
        #region Timer
        protected DispatcherTimer changeThemeTimer = new DispatcherTimer(DispatcherPriority.Normal);

        /// <summary>
        /// Stopping first makes the timer fire once per ChangeTheme. The work is wrapped in a Task
        /// that immediately marshals back to the UI dispatcher, so the tick handler returns at once
        /// while the theme change itself still runs on the UI thread.
        /// </summary>
        private void changeThemeTimer_Tick(object sender, EventArgs e)
        {
            changeThemeTimer.Stop();
            Task ChangeThemeTask = new Task(
            () =>
            {

                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (currentThemePath != null)
                    {
                        themeManger.ChnageDesktopTheme(currentThemePath);
                    }
                });
            }
            );
            ChangeThemeTask.Start();
        }
        #endregion

        /// <summary>
        /// Reverses SelectedMode.ToString() as stored in SettingInfo. For example, "VR" gives VR,
        /// and "Working" or any unknown text gives Working.
        /// </summary>
        private ProfileType GetProfileType(string mode)
        {
            switch (mode)
            {
                case "Gaming":
                    return ProfileType.Gaming;
                case "Custom":
                    return ProfileType.Custom;
                case "VR":
                    return ProfileType.VR;
                case "Working":
                default:
                    return ProfileType.Working;
            }
        }
        #region Event

        /// <summary>
        /// Global effect changes are passed on only when NahimicAPIs reports VR support; profile
        /// changes are always passed on.
        /// </summary>
        private void NAPIs_OnGlobalFxChangedEvent(object sender, EventArgs e)
        {
            if (NahimicAPIs.isVRSupport)
            {
                OnAudioEffectGlobalFxChangedEvent.Invoke(sender, e);
            }
        }

        private void NAPIs_OnProfileChangedEvent(object sender, EventArgs e)
        {
            OnAudioEffectProfileChangedEvent.Invoke(sender, e);
        }
        #endregion
        #region API
        /// <summary>
        /// The registry write comes first and can replace the name. If the name is not a dictionary
        /// key (null included) while SelectedMode is Working or Gaming, the indexer throws, the
        /// catch substitutes the stored scene name, and that stored scene is applied instead. For
        /// Custom or VR the name passes through unchanged and is applied only if it is a key.
        /// </summary>
        public void SwitchVisualEffect(string name)
        {
            name = SetScenaMaxModeReg(name);
            if (name != null)
            {
                if (VisualEffectDictionary.ContainsKey(name))
                {
                    CtrlHelper.SetScenaMaxEffect(VisualEffectDictionary[name]);
                }
            }
        }

        /// <summary>
        /// Writes the scene's integer SceneSelection value to the Monitor or ScenaMax registry
        /// value for the working or gaming mode, matching the branch GetCurrentProfileScenaMaxMode
        /// reads. On any failure it returns the name read back from the registry instead.
        /// </summary>
        private string SetScenaMaxModeReg(string name)
        {
            if (isCurrentWithMonitor)
            {
                try
                {
                    if (SelectedMode == ProfileType.Working)
                    {
                        RegistryUtil.SetKeyValue(RegistryUtil.WMIHookSubKeyName, RegistryUtil.MonitorProfileKeyValue_W, (int)VisualEffectDictionary[name]);
                    }
                    else if (SelectedMode == ProfileType.Gaming)
                    {
                        RegistryUtil.SetKeyValue(RegistryUtil.WMIHookSubKeyName, RegistryUtil.MonitorProfileKeyValue_G, (int)VisualEffectDictionary[name]);
                    }
                }
                catch
                {
                    name = GetCurrentProfileScenaMaxMode();
                }
            }
            else
            {
                try
                {
                    if (SelectedMode == ProfileType.Working)
                    {
                        RegistryUtil.SetKeyValue(RegistryUtil.WMIHookSubKeyName, RegistryUtil.ScenaMaxProfileKeyValue_W, (int)VisualEffectDictionary[name]);
                    }
                    else if (SelectedMode == ProfileType.Gaming)
                    {
                        RegistryUtil.SetKeyValue(RegistryUtil.WMIHookSubKeyName, RegistryUtil.ScenaMaxProfileKeyValue_G, (int)VisualEffectDictionary[name]);
                    }
                }
                catch
                {
                    name = GetCurrentProfileScenaMaxMode();
                }
            }

            return name;
        }

        /// <summary>
        /// Rebuilds both the list and the dictionary from scratch, so keys from the previous set
        /// disappear. The monitor set uses the _M, FPS, RTS and CUSTOM2/3 scenes, and the
        /// non-monitor set the five plain scenes.
        /// </summary>
        public void ChangeVisualEffectDictionary(bool isMonitor)
        {
            VisualEffectNameList.Clear();
            VisualEffectDictionary.Clear();
            isCurrentWithMonitor = isMonitor;
            if (isMonitor)
            {
                VisualEffectNameList.Add(ScenaMaxManager.SceneSelection.STANDARD);
                VisualEffectNameList.Add(ScenaMaxManager.SceneSelection.FPS);
                VisualEffectNameList.Add(ScenaMaxManager.SceneSelection.RTS);
                VisualEffectNameList.Add(ScenaMaxManager.SceneSelection.CINEMA_M);
                VisualEffectNameList.Add(ScenaMaxManager.SceneSelection.EYECARE_M);
                VisualEffectNameList.Add(ScenaMaxManager.SceneSelection.CUSTOM_M);
                VisualEffectNameList.Add(ScenaMaxManager.SceneSelection.CUSTOM2);
                VisualEffectNameList.Add(ScenaMaxManager.SceneSelection.CUSTOM3);
            }
            else
            {
                VisualEffectNameList.Add(ScenaMaxManager.SceneSelection.STANDARD);
                VisualEffectNameList.Add(ScenaMaxManager.SceneSelection.GAMING);
                VisualEffectNameList.Add(ScenaMaxManager.SceneSelection.EYECARE);
                VisualEffectNameList.Add(ScenaMaxManager.SceneSelection.CUSTOM);
                VisualEffectNameList.Add(ScenaMaxManager.SceneSelection.CINEMA);
            }

            foreach (var name in VisualEffectNameList)
            {
                if (!VisualEffectDictionary.ContainsValue(name))
                {
                    VisualEffectDictionary.Add(GetVisualModeName(name), name);
                }
            }
        }

        /// <summary>
        /// Returns the display name of the scene stored for the current mode, with 1 as the
        /// fallback when the value is missing or SelectedMode is Custom or VR. Each failed read
        /// resets mode to 1, because the out parameter is assigned by the call even when it fails.
        /// The number goes through GetVisualModeName, so a stored number that is not mapped gives
        /// an empty string.
        /// </summary>
        public string GetCurrentProfileScenaMaxMode()
        {
            int mode = 1;

            if (isCurrentWithMonitor)
            {
                if (SelectedMode == ProfileType.Working)
                {
                    if (!RegistryUtil.TryGetMachineKeyValue(RegistryUtil.WMIHookSubKeyName, RegistryUtil.MonitorProfileKeyValue_W, out mode))
                    {
                        mode = 1;
                    }
                }
                else if (SelectedMode == ProfileType.Gaming)
                {
                    if (!RegistryUtil.TryGetMachineKeyValue(RegistryUtil.WMIHookSubKeyName, RegistryUtil.MonitorProfileKeyValue_G, out mode))
                    {
                        mode = 1;
                    }
                }
            }
            else
            {
                if (SelectedMode == ProfileType.Working)
                {
                    if (!RegistryUtil.TryGetMachineKeyValue(RegistryUtil.WMIHookSubKeyName, RegistryUtil.ScenaMaxProfileKeyValue_W, out mode))
                    {
                        mode = 1;
                    }
                }
                else if (SelectedMode == ProfileType.Gaming)
                {
                    if (!RegistryUtil.TryGetMachineKeyValue(RegistryUtil.WMIHookSubKeyName, RegistryUtil.ScenaMaxProfileKeyValue_G, out mode))
                    {
                        mode = 1;
                    }
                }
            }

            return GetVisualModeName((ScenaMaxManager.SceneSelection)mode);
        }

        /// <summary>
        /// Turns the scene effect off through CtrlHelper without touching the registry values that
        /// SwitchVisualEffect writes.
        /// </summary>
        public void DisableVisualEffect()
        {
            CtrlHelper.DisableScenaMaxEffect();
        }

        /// <summary>
        /// The volume and sound manager calls below pass straight to CtrlHelper and keep no state
        /// here.
        /// </summary>
        public void VolumeSwitch(bool isMute)
        {
            CtrlHelper.SetVolumeMute(isMute);
        }

        public void ChangeVolumeValue(int vol)
        {
            CtrlHelper.SetVolumeValue(vol);
        }

        public bool CheckVolumeAvailable()
        {
            return CtrlHelper.CheckVolumeAvailable();
        }

        public int GetCurrentVolumeValue()
        {
            return CtrlHelper.GetVolumeValue();
        }

        public bool GetCurrentMuteState()
        {
            return CtrlHelper.GetVolumeMuteState();
        }

        public void StartSoundManager()
        {
            CtrlHelper.StartSoundManager();
        }

        public void PauseSoundManager()
        {
            CtrlHelper.PauseSoundManager();
        }

        /// <summary>
        /// Applying is deferred to the timer tick, so a caller on the UI thread returns before the
        /// desktop theme changes.
        /// </summary>
        public void ChangeTheme(string path)
        {
            currentThemePath = path;
            changeThemeTimer.Start();
        }

        public string GetThemeName()
        {
            return themeManger.GetTheme();
        }

        /// <summary>
        /// A null mode is ignored; any other string, including an empty one, is passed to the audio
        /// setting.
        /// </summary>
        public void ApplyAudioEffect(string mode)
        {
            if (mode != null)
            {
                audioEffectSetting.SetAudioEffect(mode);
            }
        }

        public void SwitchNahimicVR(bool vrOnOff)
        {
            audioEffectSetting.SetNahimicVROnOff(vrOnOff);
        }

        public void StopMonitoringNahimicNotifier()
        {
            audioEffectSetting.StopMonitoringNahimicNotifier();
        }
        /// <summary>
        /// The overclock string is passed as stored, so it must match what CtrlHelper.SetOC
        /// expects.
        /// </summary>
        public void ApplyOCMode(string type)
        {
            CtrlHelper.SetOC(type);
        }

        /// <summary>
        /// A stored localized LED name is converted to the LED bar enum; an unrecognized name
        /// switches the bar to Off.
        /// </summary>
        public void ApplyLEDMode(string mode)
        {
            if (mode != null)
            {
                CtrlHelper.SwitchLEDBarMode(ConvertToLEDMode(mode));
            }
        }

        /// <summary>
        /// Passes the state to the overclocking utility only; the static SWOCOnOff field is not
        /// updated here.
        /// </summary>
        public void SetSWOCState(bool state)
        {
            CtrlEZSWAP.Features.OverClocking.Utility.SetSWOCOnOff(state);
        }
        #endregion


        public void Close()
        {
        }

        #region User Setting(ModeSettingWindow)
        /// <summary>
        /// Writes one comma-separated line to DaulMoniterSetting_&lt;ModeName&gt;.txt, overwriting
        /// any earlier file. LED and VR values are not included, and a comma inside any value would
        /// shift every later field on load.
        /// </summary>
        public void SaveUserSetting(UserSettingInfo info)
        {
            string settingPath = AppSetting.SettingFolder + "\\DaulMoniterSetting_" + info.ModeName + ".txt";

            if (!Directory.Exists(AppSetting.SettingFolder))
            {
                Directory.CreateDirectory(AppSetting.SettingFolder);
            }

            string value = "";
            // The field order is scene, mute, volume, mode, IsModeOn, audio, theme, OC, for
            // example "Standard,False,50,WorkingMode,True,Music,,OC"; LoadUserSetting reads the
            // fields back by these positions.
            value += info.Scene + "," + info.VolumeMute.ToString() + "," + info.Volume.ToString() + "," + ModeFeatures.mode + "," + ModeFeatures.IsModeOn.ToString() + "," + info.AudioEffect + "," + info.Theme + "," + info.OCMode;

            using (StreamWriter sw = new StreamWriter(settingPath))
            {
                sw.Write(value);
                sw.Close();
            }
        }

        /// <summary>
        /// Starts from defaults (the localized standard scene and the current system mute and
        /// volume) and overwrites them from the file. Loading also sets the static mode and
        /// IsModeOn, which are shared with the XML profile loader.
        /// </summary>
        public UserSettingInfo LoadUserSetting(string name)
        {
            UserSettingInfo Info = new UserSettingInfo(name, ScenaMaxStandardMode, CtrlHelper.GetVolumeMuteState(), CtrlHelper.GetVolumeValue(), "", "", "", "","");
            string settingPath = AppSetting.SettingFolder + "\\DaulMoniterSetting_" + name + ".txt";
            string value = "";

            if (File.Exists(settingPath))
            {
                using (StreamReader sw = new StreamReader(settingPath))
                {
                    value = sw.ReadToEnd();
                    sw.Close();
                }

                // Content with fewer than two fields is treated as absent, so the defaults are
                // returned unchanged.
                if (!String.IsNullOrWhiteSpace(value) && value.Split(',').Length >= 2)
                {
                    string[] dataList = value.Split(',');

                    // Fields are read in the order they were written. On a FormatException or a
                    // missing field, fields set before it keep their file values and the rest keep
                    // the defaults.
                    try
                    {
                        Info.Scene = dataList[0];
                        Info.VolumeMute = bool.Parse(dataList[1]);
                        Info.Volume = int.Parse(dataList[2]);
                        ModeFeatures.mode = dataList[3];
                        ModeFeatures.IsModeOn = bool.Parse(dataList[4]);
                        Info.AudioEffect = dataList[5];
                        Info.Theme = dataList[6];
                        Info.OCMode = dataList[7];
                    }
                    catch (FormatException)
                    {
                    }
                    catch (IndexOutOfRangeException)
                    {
                    }
                }
                ModeFeatures.IsFirstUse = false;
            }
            return Info;
        }
        #endregion
        #region GamingProfile

        /// <summary>
        /// Makes sure the folder, file and ModeList exist, upserts the three built-in profiles by
        /// name, then updates SettingInfo. The SettingInfo element must already exist; it is
        /// created with a new file or by LoadGamingProfile.
        /// </summary>
        public void SaveGamingProfile()
        {
            XmlDocument xml = new XmlDocument();

            if (!Directory.Exists(AppSetting.APPFolder + "\\GamingProfile"))
            {
                Directory.CreateDirectory(AppSetting.APPFolder + "\\GamingProfile");
            }

            // CreateDefaultXmlFile saves a fresh file; the Load that follows replaces the
            // document's contents with what is on disk.
            if (!File.Exists(AppSetting.APPFolder + "\\GamingProfile\\GamingProfile.xml"))
            {
                CreateDefaultXmlFile(xml);
            }

            xml.Load(AppSetting.APPFolder + "\\GamingProfile\\GamingProfile.xml");

            XmlNode Root = xml.SelectSingleNode("GamingProfile");


            if (Root.SelectSingleNode("ModeList") == null)
            {
                XmlElement Mode = xml.CreateElement("ModeList");
                Root.AppendChild(Mode);
            }

            // The VR profile is added to ModeList here the first time, because the default file
            // holds only the working and default gaming entries.
            InputModeData(WorkingProfile, xml);
            InputModeData(DefaultGProfile, xml);
            InputModeData(VRProfile, xml);


            if (Root.SelectSingleNode("ProfileList") == null)
            {
                XmlElement Profile = xml.CreateElement("ProfileList");
                Root.AppendChild(Profile);
            }

            // CurrentGProfile must be non-null here, which LoadGamingProfile guarantees by falling
            // back to the working profile.
            WriteSettingInfo(xml, "LastUsingProfile", CurrentGProfile.SettingInfo.ModeName);
            WriteSettingInfo(xml, "LastSelectedGame", LastSelectedGame);
            WriteSettingInfo(xml, "SelectedMode", SelectedMode.ToString());
            WriteSettingInfo(xml, "IsModeOn", ModeFeatures.IsModeOn.ToString());
            xml.Save(AppSetting.APPFolder + "\\GamingProfile\\GamingProfile.xml");
        }

        /// <summary>
        /// Upserts a profile into ProfileList: the first element with a matching Name is
        /// overwritten in place, otherwise a new Profile element is appended.
        /// </summary>
        private void InputProfileData(GamingProfileInfo Info, XmlDocument xml)
        {
            XmlElement Root = (XmlElement)xml.SelectSingleNode("GamingProfile").SelectSingleNode("ProfileList");

            bool haveExist = false;
            foreach (XmlElement element in Root.ChildNodes)
            {
                if (Info.SettingInfo.ModeName.Equals(element.GetAttribute("Name")))
                {
                    SetXmlAttribute(element, Info);
                    haveExist = true;
                    break;
                }
            }

            if (!haveExist)
            {
                XmlElement element = xml.CreateElement("Profile");
                SetXmlAttribute(element, Info);
                Root.AppendChild(element);
            }
        }

        /// <summary>
        /// Same upsert as InputProfileData, but against ModeList, which holds the built-in working,
        /// default gaming and VR profiles.
        /// </summary>
        private void InputModeData(GamingProfileInfo Info, XmlDocument xml)
        {
            XmlElement Root = (XmlElement)xml.SelectSingleNode("GamingProfile").SelectSingleNode("ModeList");

            bool haveExist = false;
            foreach (XmlElement element in Root.ChildNodes)
            {
                if (Info.SettingInfo.ModeName.Equals(element.GetAttribute("Name")))
                {
                    SetXmlAttribute(element, Info);
                    haveExist = true;
                    break;
                }
            }

            if (!haveExist)
            {
                XmlElement element = xml.CreateElement("Profile");
                SetXmlAttribute(element, Info);
                Root.AppendChild(element);
            }
        }

        /// <summary>
        /// Every value is stored as a string attribute. The bools come out as "True" or "False",
        /// which Convert.ToBoolean in GetXmlAttribute reads back.
        /// </summary>
        private void SetXmlAttribute(XmlElement element, GamingProfileInfo data)
        {
            element.SetAttribute("Name", data.SettingInfo.ModeName);
            element.SetAttribute("Scene", data.SettingInfo.Scene);
            element.SetAttribute("Mute", data.SettingInfo.VolumeMute.ToString());
            element.SetAttribute("Volume", data.SettingInfo.Volume.ToString());
            element.SetAttribute("Audio", data.SettingInfo.AudioEffect);
            element.SetAttribute("Theme", data.SettingInfo.Theme);
            element.SetAttribute("OC", data.SettingInfo.OCMode);
            element.SetAttribute("LED", data.SettingInfo.LEDMode);
            element.SetAttribute("ModeOn", data.IsOpenMode.ToString());
            element.SetAttribute("EnhanceResource", data.IsEnhanceResourceOn.ToString());
            element.SetAttribute("Custom", data.IsCustomProfile.ToString());
            element.SetAttribute("NahimicVR", data.SettingInfo.NahimicVR.ToString());
        }

        /// <summary>
        /// A missing or malformed attribute makes Convert throw, because GetAttribute returns an
        /// empty string and Convert.ToBoolean("") fails. The whole profile then falls back to
        /// defaults under the given name with IsCustomProfile false. Volume must fit in Int16
        /// (-32768 to 32767).
        /// </summary>
        private GamingProfileInfo GetXmlAttribute(XmlElement element,string name)
        {
            try
            {
                UserSettingInfo settingInfo = new UserSettingInfo(element.GetAttribute("Name"),
                element.GetAttribute("Scene"),
                Convert.ToBoolean(element.GetAttribute("Mute")),
                Convert.ToInt16(element.GetAttribute("Volume")),
                element.GetAttribute("Audio"),
                element.GetAttribute("Theme"),
                element.GetAttribute("OC"),
                element.GetAttribute("LED"),
                element.GetAttribute("NahimicVR"));

                GamingProfileInfo profileInfo = new GamingProfileInfo(settingInfo,
                Convert.ToBoolean(element.GetAttribute("ModeOn")),
                Convert.ToBoolean(element.GetAttribute("EnhanceResource")),
                Convert.ToBoolean(element.GetAttribute("Custom")));

                return profileInfo;
            }
            catch
            {
                return GetDefaultGProfile(name, false);
            }
        }

        /// <summary>
        /// Empty scene, audio, theme, OC, LED and VR values with the current system mute and
        /// volume, and both the mode and resource flags off. An empty LED value later converts to
        /// Off.
        /// </summary>
        private GamingProfileInfo GetDefaultGProfile(string gameName, bool isCustom)
        {
            UserSettingInfo settingInfo = new UserSettingInfo(gameName, "", CtrlHelper.GetVolumeMuteState(), CtrlHelper.GetVolumeValue(), "", "", "", "", "");
            GamingProfileInfo profileInfo = new GamingProfileInfo(settingInfo, false, false, isCustom);
            return profileInfo;
        }

        /// <summary>
        /// Arguments follow the UserSettingInfo order (name, scene, mute, volume, audio, theme, OC,
        /// LED, VR): standard scene, audio "Off", empty theme, OC "True", static LED and VR
        /// "False", with the resource flag on.
        /// </summary>
        private GamingProfileInfo GetVRDefaultGProfile(string gameName, bool isCustom)
        {
            UserSettingInfo settingInfo = new UserSettingInfo(gameName, ModeFeatures.ScenaMaxStandardMode, CtrlHelper.GetVolumeMuteState(), CtrlHelper.GetVolumeValue(), ModeFeatures.NahimicOff, "", "True", ModeFeatures.LEDStaticMode, "False");
            GamingProfileInfo profileInfo = new GamingProfileInfo(settingInfo, false, true, isCustom);
            return profileInfo;
        }

        /// <summary>
        /// Builds the game profile list and sets CurrentGProfile, mode, LastSelectedGame,
        /// SelectedMode and IsModeOn from the file. Supported games come first, then a separator if
        /// there are custom games too, then custom games.
        /// </summary>
        public ObservableCollection<GamingProfileInfo> LoadGamingProfile()
        {
            int haveSupportCount = 0;
            ObservableCollection<GamingProfileInfo> result = new ObservableCollection<GamingProfileInfo>();
            XmlDocument xml = new XmlDocument();

            if (!Directory.Exists(AppSetting.APPFolder + "\\GamingProfile"))
            {
                Directory.CreateDirectory(AppSetting.APPFolder + "\\GamingProfile");
            }

            if (!File.Exists(AppSetting.APPFolder + "\\GamingProfile\\GamingProfile.xml"))
            {
                CreateDefaultXmlFile(xml);
            }

            // If the file cannot be parsed, a default structure is built in memory and saved over
            // it, so the rest of the method always has a GamingProfile root.
            try
            {
                xml.Load(AppSetting.APPFolder + "\\GamingProfile\\GamingProfile.xml");
            }
            catch
            {
                CreateDefaultXmlFile(xml);
            }

            XmlNode Root = xml.SelectSingleNode("GamingProfile");

            // ReadSettingInfo can throw partway, for example when IsModeOn is not "True" or
            // "False". The broken block is then replaced with one built from the current fields,
            // in which LastUsingProfile is always the working profile's name, and read again, so
            // mode ends up as "WorkingMode".
            try
            {
                ReadSettingInfo(xml, Root);
            }
            catch
            {
                XmlNode badSettingInfo = Root.SelectSingleNode("SettingInfo");
                if (badSettingInfo != null)
                {
                    Root.RemoveChild(badSettingInfo);
                }
                CreateSettingInfo(xml, (XmlElement)Root);
                ReadSettingInfo(xml, Root);
            }

            //ModeList
            XmlElement Mode = (XmlElement)Root.SelectSingleNode("ModeList");
            if (Mode != null)
            {
                foreach (XmlNode node in Mode.ChildNodes)
                {
                    XmlElement element = (XmlElement)node;

                    //WorkingProfile
                    if (WorkingProfile.SettingInfo.ModeName.Equals(element.GetAttribute("Name")))
                    {
                        WorkingProfile = GetXmlAttribute(element, element.GetAttribute("Name"));
                        if (mode.Equals(WorkingProfile.SettingInfo.ModeName))
                            CurrentGProfile = WorkingProfile;
                    }
                    //DefaultGProfile
                    else if (DefaultGProfile.SettingInfo.ModeName.Equals(element.GetAttribute("Name")))
                    {
                        DefaultGProfile = GetXmlAttribute(element, element.GetAttribute("Name"));
                        if (mode.Equals(DefaultGProfile.SettingInfo.ModeName))
                            CurrentGProfile = DefaultGProfile;
                    }
                    else if (VRProfile.SettingInfo.ModeName.Equals(element.GetAttribute("Name")))
                    {
                        VRProfile = GetXmlAttribute(element, element.GetAttribute("Name"));
                    }
                }
            }

            //ProfileList
            XmlElement Profile = (XmlElement)Root.SelectSingleNode("ProfileList");
            if (Profile != null)
            {
                foreach (XmlElement element in Profile.ChildNodes)
                {
                    //CustomProfile
                    if (Support.CustomGameDictionary.ContainsValue(element.GetAttribute("Name")))
                    {
                        result.Add(GetXmlAttribute(element, element.GetAttribute("Name")));
                        if (mode.Equals(element.GetAttribute("Name")))
                        {
                            // This parses the element a second time, so CurrentGProfile is a
                            // separate object from the entry in result.
                            CurrentGProfile = GetXmlAttribute(element, element.GetAttribute("Name"));
                        }
                    }
                    //had supported GameProfile
                    else if (Support.GameDictionary.ContainsValue(element.GetAttribute("Name")))
                    {
                        result.Insert(0, GetXmlAttribute(element, element.GetAttribute("Name")));
                        haveSupportCount++;
                        if (mode.Equals(element.GetAttribute("Name")))
                        {
                            CurrentGProfile = GetXmlAttribute(element, element.GetAttribute("Name"));
                        }
                    }
                }
            }

            // When the last selected game is the last used profile but no supported game is
            // installed, the default gaming profile becomes current and mode is reset to its name.
            // Otherwise an unmatched mode leaves the working profile current.
            if (LastSelectedGame.Equals(mode)&&!Support.haveGameSupported())
            {
                CurrentGProfile = DefaultGProfile;
                mode = DefaultGProfile.SettingInfo.ModeName;
            }
            else if (CurrentGProfile == null)
            {
                CurrentGProfile = WorkingProfile;
            }
            
            // Games known to Support but absent from the file get default profiles, custom ones
            // appended at the end and supported ones inserted at the front. GameDictionary also
            // holds the custom games, which is why they are tested against CustomGameDictionary.
            foreach (var data in Support.GameDictionary)
            {
                //support game but not in xml file
                if (result.Where(u => u.SettingInfo.ModeName.Equals(data.Value)).Count() == 0)
                {
                    //custom game
                    if (Support.CustomGameDictionary.ContainsValue(data.Value))
                    {
                        result.Add(GetDefaultGProfile(data.Value, true));
                    }
                    else
                    {
                        result.Insert(0, GetDefaultGProfile(data.Value, false));
                        haveSupportCount++;
                    }
                }
            }
            // The separator is added only when both kinds exist, since GameDictionary counts
            // custom games too. For example, with 3 supported and 2 custom games the counts are 5
            // > 2, so the separator goes in at index 3: three supported, separator, two custom.
            if (Support.CustomGameDictionary.Count > 0&&Support.GameDictionary.Count>Support.CustomGameDictionary.Count)
            {
                GamingProfileInfo separator = GetDefaultGProfile("Separator", false);
                separator.IsSeparator = true;
                result.Insert(haveSupportCount, separator);
                //have Separator
                Support.AddSeparator = true;
            }

            return result;
        }

        /// <summary>
        /// Writes a skeleton with SettingInfo, ModeList holding default working and default gaming
        /// entries, and an empty ProfileList. It reads the built-in profile names, so it relies on
        /// the constructor having run. The document passed in is changed and saved to disk.
        /// </summary>
        private void CreateDefaultXmlFile(XmlDocument xml)
        {
            XmlElement Root = xml.CreateElement("GamingProfile");
            xml.AppendChild(Root);

            CreateSettingInfo(xml, Root);

            //GamingProfileType:WorkingProfile/GamingProfile
            XmlElement Mode = xml.CreateElement("ModeList");
            Root.AppendChild(Mode);

            XmlElement element;
            element = xml.CreateElement("Profile");
            SetXmlAttribute(element, GetDefaultGProfile(WorkingProfile.SettingInfo.ModeName,false));
            Mode.AppendChild(element);

            element = xml.CreateElement("Profile");
            SetXmlAttribute(element, GetDefaultGProfile(DefaultGProfile.SettingInfo.ModeName, false));
            Mode.AppendChild(element);

            //GameProfileType:CustomGameProfile/SupportGameProfile
            XmlElement Profile = xml.CreateElement("ProfileList");
            Root.AppendChild(Profile);

            xml.Save(AppSetting.APPFolder + "\\GamingProfile\\GamingProfile.xml");
        }

        /// <summary>
        /// LastUsingProfile is always written as the working profile's name, whatever mode holds,
        /// so a rebuilt block resumes in the working profile.
        /// </summary>
        private void CreateSettingInfo(XmlDocument xml, XmlElement root)
        {
            XmlElement settingInfo = xml.CreateElement("SettingInfo");
            root.AppendChild(settingInfo);

            SetSettingInfoAttribute(xml, settingInfo, "LastUsingProfile", WorkingProfile.SettingInfo.ModeName);
            SetSettingInfoAttribute(xml, settingInfo, "LastSelectedGame", LastSelectedGame);
            SetSettingInfoAttribute(xml, settingInfo, "SelectedMode", SelectedMode.ToString());
            SetSettingInfoAttribute(xml, settingInfo, "IsModeOn", ModeFeatures.IsModeOn.ToString());
        }

        /// <summary>
        /// Always appends a new Setting element; WriteSettingInfo is the path that updates an
        /// existing name instead of adding a duplicate.
        /// </summary>
        private void SetSettingInfoAttribute(XmlDocument xml, XmlElement settingInfo, string name, string value)
        {
            XmlElement element = xml.CreateElement("Setting");
            element.SetAttribute("Name", name);
            element.SetAttribute("Value", value);
            settingInfo.AppendChild(element);
        }

        /// <summary>
        /// Updates the first Setting with this Name, or appends one. The SettingInfo element must
        /// exist under the GamingProfile root.
        /// </summary>
        private void WriteSettingInfo(XmlDocument xml, string name, string value)
        {
            XmlElement settingInfo = (XmlElement)((XmlElement)xml.SelectSingleNode("GamingProfile")).SelectSingleNode("SettingInfo");
            bool haveExist = false;
            foreach (XmlElement element in settingInfo.ChildNodes)
            {
                if (element.GetAttribute("Name").Equals(name))
                {
                    element.SetAttribute("Value", value);
                    haveExist = true;
                    break;
                }
            }
            if (!haveExist)
            {
                SetSettingInfoAttribute(xml, settingInfo, name, value);
            }
        }

        /// <summary>
        /// A missing SettingInfo block is created from the current fields and saved at once.
        /// Unrecognized setting names are ignored, and Boolean.Parse on IsModeOn throws for
        /// anything but "true" or "false" (any case, surrounding spaces allowed), which triggers
        /// the recovery in LoadGamingProfile.
        /// </summary>
        private void ReadSettingInfo(XmlDocument xml, XmlNode Root)
        {
            XmlElement settingInfo = (XmlElement)Root.SelectSingleNode("SettingInfo");
            
            if (settingInfo == null)
            {
                CreateSettingInfo(xml, (XmlElement)Root);

                xml.Save(AppSetting.APPFolder + "\\GamingProfile\\GamingProfile.xml");
                
                settingInfo = (XmlElement)Root.SelectSingleNode("SettingInfo");
            }

            foreach (XmlElement element in settingInfo.ChildNodes)
            {
                if (element.GetAttribute("Name").Equals("LastUsingProfile"))
                {
                    ModeFeatures.mode = element.GetAttribute("Value");
                }
                else if (element.GetAttribute("Name").Equals("LastSelectedGame"))
                {
                    LastSelectedGame = element.GetAttribute("Value");
                    if (LastSelectedGame == null)
                    {
                        LastSelectedGame = string.Empty;
                    }
                }
                else if (element.GetAttribute("Name").Equals("SelectedMode"))
                {
                    SelectedMode = GetProfileType(element.GetAttribute("Value"));
                }
                else if (element.GetAttribute("Name").Equals("IsModeOn"))
                {
                    IsModeOn = Boolean.Parse(element.GetAttribute("Value"));
                }
            }
        }

        /// <summary>
        /// The new profile is marked custom but is not written to the XML until it is upserted and
        /// saved.
        /// </summary>
        public GamingProfileInfo CreateCustomProfile(string name)
        {
            return GetDefaultGProfile(name, true);
        }

        /// <summary>
        /// Adds a separator to the end of the given list once, when supported games exist and none
        /// has been added yet. The profile itself is not added to gpData here; only the custom game
        /// list is updated through GProfileFeatures.
        /// </summary>
        public void SaveCustomProfile(string name, string path, string executeFileName, ObservableCollection<GamingProfileInfo> gpData)
        {
            if (Support.haveSupportGameExist && !Support.AddSeparator)
            {
                Support.AddSeparator = true;
                GamingProfileInfo separator = GetDefaultGProfile("Separator", false);
                separator.IsSeparator = true;
                gpData.Add(separator);
            }

            GProfileFeatures.SaveCustomGameList(name,path,executeFileName);
        }

        /// <summary>
        /// Removes the game from the custom game list first, then removes its element from
        /// ProfileList and saves the file. Nothing in the XML changes if the file is missing.
        /// </summary>
        public void DeleteCustomProfile(string name, string path, string executeFileName)
        {
            GProfileFeatures.DeleteCustomProfileFromList(name, path, executeFileName);

            if (File.Exists(AppSetting.APPFolder + "\\GamingProfile\\GamingProfile.xml"))
            {
                XmlDocument xml = new XmlDocument();
                xml.Load(AppSetting.APPFolder + "\\GamingProfile\\GamingProfile.xml");

                XmlNode node;

                foreach (XmlNode n in xml.SelectSingleNode("GamingProfile").SelectSingleNode("ProfileList").ChildNodes)
                {
                    node = n;
                    XmlElement element = (XmlElement)node;
                    if (name.Equals(element.GetAttribute("Name")))
                    {
                        xml.SelectSingleNode("GamingProfile").SelectSingleNode("ProfileList").RemoveChild(element);
                    }
                }
                xml.Save(AppSetting.APPFolder + "\\GamingProfile\\GamingProfile.xml");
            }
        }

        /// <summary>
        /// The ModeList counterpart of DeleteCustomProfile, matching elements by their Name
        /// attribute and saving the file afterwards.
        /// </summary>
        public void DeleteCustomMode(string name)
        {
            if (File.Exists(AppSetting.APPFolder + "\\GamingProfile\\GamingProfile.xml"))
            {
                XmlDocument xml = new XmlDocument();
                xml.Load(AppSetting.APPFolder + "\\GamingProfile\\GamingProfile.xml");
                
                XmlNode node;

                foreach (XmlNode n in xml.SelectSingleNode("GamingProfile").SelectSingleNode("ModeList").ChildNodes)
                {
                    node = n;
                    XmlElement element = (XmlElement)node;
                    if (name.Equals(element.GetAttribute("Name")))
                    {
                        xml.SelectSingleNode("GamingProfile").SelectSingleNode("ModeList").RemoveChild(element);
                    }
                }
                xml.Save(AppSetting.APPFolder + "\\GamingProfile\\GamingProfile.xml");
            }
        }

        /// <summary>
        /// Acts only once no custom games remain. It removes the first separator and stops at once,
        /// because enumerating a collection after removing from it would throw. Clearing
        /// AddSeparator lets SaveCustomProfile add a separator again later.
        /// </summary>
        public void DeleteSeparator(ObservableCollection<GamingProfileInfo> gpData)
        {
            try
            {
                if (Support.CustomGameDictionary.Count == 0)
                {
                    foreach (var data in gpData)
                    {
                        if (data.IsSeparator)
                        {
                            gpData.Remove(data);
                            break;
                        }
                    }
                    Support.AddSeparator = false;
                }
            }
            catch(Exception)
            {

            }
        }

        /// <summary>
        /// Returns the stored object itself, so changes made by the caller change the profile that
        /// SaveGamingProfile writes.
        /// </summary>
        public GamingProfileInfo GetVRProfile()
        {
            return VRProfile;
        }

        #endregion
    }
}
