/*
 * Supplies the option lists and state that a dual-monitor settings view binds to: ScenaMax visual
 * modes, installed Windows themes with preview images, Nahimic audio profiles, overclocking modes,
 * gaming-mode scopes and LED modes. The constructor fills each list once, choosing entries from
 * hardware and software support checks. GetThemes also records each theme name with its file path
 * in a dictionary that GetThemePath reads later. Every property setter raises PropertyChanged, and
 * ChangeScenaMaxList swaps the visual list when the display target changes. Lists are replaced as
 * whole collections, so views pick up the new instance through the change notification.
 */
using GamingCenter.AudioEffect.APIs;
using GamingCenter.CtrlDaulMonitor.Info;
using GamingCenter.CtrlDaulMonitor.Resource.Helper;
using GamingCenter.CtrlEZSWAP.Features.GameList;
using GamingCenter.CtrlEZSWAP.Info;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System;
using LEDBarLibrary;

namespace GamingCenter.CtrlDaulMonitor.ViewModel
{
    class DaulMonitroViewModel:INotifyPropertyChanged
    {
        /// <summary>
        /// Exposed to the view as an opacity value and starts at 1, fully opaque.
        /// </summary>
        private double controlDisableOpacity = 1;
        private bool controlEnabled;
        private string selectedThemeName;
        /// <summary>
        /// Default two scopes for gaming mode. initGamingModeDefinition cuts this to the first
        /// entry when no game support is found.
        /// </summary>
        private ObservableCollection<string> gamingModeDefinition = new ObservableCollection<string>() { "For all game", "By game" };
        private bool gModeRbtnChecked = true;
        private bool haveGameSupported = true;

        private GamingProfileInfo customProfile;
        private GamingProfileInfo vrProfile;
        private ObservableCollection<string> ocModeList;
        private ObservableCollection<string> audioEffectList;
        private string _audioeffectselect;

        /// <summary>
        /// Maps a theme name (the file name up to its first dot) to the full .theme path. GetThemes
        /// fills it and GetThemePath reads it. The default comparer is case-sensitive, so names
        /// differing only in case are separate keys.
        /// </summary>
        private Dictionary<string, string> ThemeDictionary = new Dictionary<string ,string>();
        private ObservableCollection<ThemeInfo> themeNameList;
        private ObservableCollection<string> visualEffectNameList;
        /// <summary>
        /// Starts as an empty collection. initLEDModeList later replaces it in every case.
        /// </summary>
        private ObservableCollection<string> ledModeList = new ObservableCollection<string>();
        /// <summary>
        /// Builds every option list once. Each init method assigns its property, so the view sees
        /// the final lists when it first binds. Theme loading runs synchronously here, including
        /// one shell thumbnail lookup per theme found.
        /// </summary>
        public DaulMonitroViewModel()
        {
            initVisualEffectNameList();
            initThemeNameList();
            initAudioEffectList();
            initOCEffectList();
            initGamingModeDefinition();
            initLEDModeList();
        }
        #region 屬性
        public bool ControlEnabled
        {
            get
            { return this.controlEnabled; }
            set
            {
                this.controlEnabled = value;
                RaisePropertyChanged("ControlEnabled");
            }
        }

        public double ControlDisableOpacity
        {
            get
            { return this.controlDisableOpacity; }
            set
            {
                this.controlDisableOpacity = value;
                RaisePropertyChanged("ControlDisableOpacity");
            }
        }

        public string SelectedThemeName
        {
            get { return this.selectedThemeName; }
            set
            {
                this.selectedThemeName = value;
                RaisePropertyChanged("SelectedThemeName");
            }
        }

        public ObservableCollection<string> GamingModeDefinition
        {
            get { return this.gamingModeDefinition; }
            set
            {
                this.gamingModeDefinition = value;
                RaisePropertyChanged("GamingModeDefinition");
            }
        }
        public bool GModeRbtnChecked
        {
            get { return this.gModeRbtnChecked; }
            set
            {
                this.gModeRbtnChecked = value;
                RaisePropertyChanged("GModeRbtnChecked");
            }
        }

        public bool HaveGameSupported
        {
            get { return this.haveGameSupported; }
            set
            {
                this.haveGameSupported = value;
                RaisePropertyChanged("HaveGameSupported");
            }
        }

        public GamingProfileInfo CustomProfile
        {
            get { return this.customProfile; }
            set {
                this.customProfile = value;
                RaisePropertyChanged("CustomProfile");
            }
        }

        public GamingProfileInfo VRProfile
        {
            get { return this.vrProfile; }
            set
            {
                this.vrProfile = value;
                RaisePropertyChanged("VRProfile");
            }
        }


        public ObservableCollection<string> OCModeList
        {
            get { return this.ocModeList; }
            set
            {
                this.ocModeList = value;
                RaisePropertyChanged("OCModeList");
            }
        }

        /// <summary>
        /// Stays null when NahimicAPIs.isSupport is false, because initAudioEffectList assigns it
        /// only in the supported branch.
        /// </summary>
        public ObservableCollection<string> AudioEffectLIst
        {
            get { return this.audioEffectList; }
            set
            {
                this.audioEffectList = value;
                RaisePropertyChanged("AudioEffectLIst");
            }
        }

        public String AudioEffectSelect
        {
            get { return this._audioeffectselect; }
            set
            {
                this._audioeffectselect = value;
                RaisePropertyChanged("AudioEffectSelect");
            }
        }

        public ObservableCollection<ThemeInfo> ThemeNameList
        {
            get { return this.themeNameList; }
            set
            {
                this.themeNameList = value;
                RaisePropertyChanged("ThemeNameList");
            }
        }

        public ObservableCollection<string> VisualEffectNameList
        {
            get { return this.visualEffectNameList; }
            set
            {
                this.visualEffectNameList = value;
                RaisePropertyChanged("VisualEffectNameList");
            }
        }

        public ObservableCollection<string> LEDModeList
        {
            get { return this.ledModeList; }
            set
            {
                this.ledModeList = value;
                RaisePropertyChanged("LEDModeList");
            }
        }
        #endregion
        //遊戲清單
        private void initGamingModeDefinition()
        {
            // When Support.haveGameSupported() returns false, only "For all game" is offered and
            // HaveGameSupported turns false. Otherwise the two-entry default and true flag stay as
            // initialised.
            if(!Support.haveGameSupported())
            {
                GamingModeDefinition = new ObservableCollection<string>() { "For all game" };
                this.HaveGameSupported = false;
            }
        }
        private void initVisualEffectNameList()
        {
           // The same five entries that ChangeScenaMaxList(false) restores.
           ObservableCollection<string> visualeffectlist = new ObservableCollection<string>() {
               ModeFeatures.ScenaMaxStandardMode,
               ModeFeatures.ScenaMaxGamingMode,
               ModeFeatures.ScenaMaxCinemaMode,
               ModeFeatures.ScenaMaxEyecareMode,
               ModeFeatures.ScenaMaxPersonalMode
            };
            VisualEffectNameList = visualeffectlist;
        }
        //Theme Effect
        private void initThemeNameList()
        {
            GetThemes();
        }
        //Audio Effect
        private void initAudioEffectList()
        {
            // Each Nahimic3 profile name is compared in upper case, so "Music" and "MUSIC" both
            // map to the music label. Unrecognised profiles are dropped. Order follows
            // NahimicAPIs.Nahimic3Profiles, and a repeated profile adds its label twice.
            if (NahimicAPIs.isSupport)
            {
                ObservableCollection<string> list = new ObservableCollection<string>();
                foreach (var profile in NahimicAPIs.Nahimic3Profiles)
                {
                    switch (profile.ToUpperInvariant())
                    {
                        case "MUSIC":
                            list.Add(ModeFeatures.NahimicMusicMode);
                            break;
                        case "MOVIE":
                            list.Add(ModeFeatures.NahimicMovieMode);
                            break;
                        case "COMMUNICATION":
                            list.Add(ModeFeatures.NahimicComMode);
                            break;
                        case "GAMING":
                            list.Add(ModeFeatures.NahimicGamingMode);
                            break;
                        default: break;
                    }

                }
                AudioEffectLIst = list;
            }
        }
        //OC Effect
        private void initOCEffectList()
        {
            // Fixed list of three overclocking modes, set regardless of hardware.
            ObservableCollection<string> list = new ObservableCollection<string>()
            {
                ModeFeatures.OverClockingOC,
                ModeFeatures.OverClockingGaming,
                ModeFeatures.OverClockingSilent
            };
            OCModeList = list;
        }
        //讀取主題包
        private void GetThemes()
        {
            // System themes live under the Windows directory's resources folder. User themes are
            // under local application data.
            string themeDir = Environment.GetEnvironmentVariable("windir") + @"\resources";
            string UserthemeDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Microsoft\Windows\Themes";

            ObservableCollection<ThemeInfo> list = new ObservableCollection<ThemeInfo>();

            // User themes are scanned first. A user theme whose name matches a system theme
            // therefore keeps its entry, and the system file is skipped.
            if (Directory.Exists(UserthemeDir)) {
                DirectoryInfo folder = new DirectoryInfo(UserthemeDir);
                
                // AllDirectories includes subfolders. The dictionary check keeps only the first
                // file found for each name.
                foreach (FileInfo file in folder.GetFiles("*.theme", SearchOption.AllDirectories))
                {
                    // The key is the text before the first dot. For example, "aero.theme" gives
                    // "aero", while "my.dark.theme" and "my.light.theme" both give "my", so only
                    // the first one found is listed.
                    string[] fileName = file.Name.Split('.');
                    if(!ThemeDictionary.ContainsKey(fileName[0]))
                    {
                        ThemeDictionary.Add(fileName[0], file.FullName);
                        // Each new theme costs one shell thumbnail lookup. The image is null if
                        // that lookup throws.
                        list.Add(new ThemeInfo(fileName[0], WinAPICodePackHelper.GetFilePreviewImage(file.FullName)));
                    }
                }
            }
            if (Directory.Exists(themeDir))
            {
                DirectoryInfo folder = new DirectoryInfo(themeDir);
                foreach (FileInfo file in folder.GetFiles("*.theme", SearchOption.AllDirectories))
                {
                    string[] fileName = file.Name.Split('.');
                    // Same first-wins rule as the user folder, now also against every user theme
                    // already recorded.
                    if (!ThemeDictionary.ContainsKey(fileName[0]))
                    {
                        ThemeDictionary.Add(fileName[0], file.FullName);
                        list.Add(new ThemeInfo(fileName[0], WinAPICodePackHelper.GetFilePreviewImage(file.FullName)));
                    }
                }
            }
            // Assigned once after both scans, so the view receives the complete list in one
            // notification.
            ThemeNameList = list;
        }

        /// <summary>
        /// Returns the path recorded by GetThemes for the exact, case-sensitive name, or null when
        /// the name is unknown. A null name makes Dictionary.ContainsKey throw
        /// ArgumentNullException.
        /// </summary>
        public string GetThemePath(string name)
        {
            if(!ThemeDictionary.ContainsKey(name))
                return null;
            return ThemeDictionary[name];
        }
		/// <summary>
		/// Chooses LED effect labels by hardware. LEDUtil.IsSupport is checked first, then MCU
		/// support split by chip type and model name. For example, IsSupport gives four modes. An
		/// MCU with a "Fintek" chip gets eight modes. Models "B912" and "B909" get sixteen. Any
		/// other MCU model gets a different set of eight.
		/// </summary>
		private void initLEDModeList()
        {
            // This empty list is what remains when neither support check passes.
            ObservableCollection<string> list = new ObservableCollection<string>();
            if (LEDUtil.IsSupport())
            {                
                list = new ObservableCollection<string>()
                {
                     ModeFeatures.LEDStaticMode,
                     ModeFeatures.LEDBreathingMode,
                     ModeFeatures.LEDAudioMode,
                     ModeFeatures.LEDGradientMode
                };
            }
            else if (LEDUtil.IsSupportMCU())
            {
                // Chip type is tested before the model name, so a Fintek chip on a B912 or B909
                // still gets the Fintek list.
                if (LEDUtil.GetChipType()== "Fintek")
				{
					list = new ObservableCollection<string>()
					{
						ModeFeatures.LEDStaticMode,
						ModeFeatures.LEDBreathingMode,
						ModeFeatures.LEDAudioMode,
						ModeFeatures.LEDLightningMode,
						ModeFeatures.LEDMarqueeMode,
						ModeFeatures.LEDMeteorMode,
						ModeFeatures.LEDGradientMode,
						ModeFeatures.LEDRandomMode,
					};
				}
				else if (AppSetting.CurrentModeName.Equals("B912") |
					 AppSetting.CurrentModeName.Equals("B909") )
				{
					// Reached when the model name exactly equals "B912" or "B909". Both Equals
					// calls run because the operator is a single |.
					list = new ObservableCollection<string>()
					{
						ModeFeatures.LEDStaticMode,
						ModeFeatures.LEDBreathingMode,
						ModeFeatures.LEDLightningMode,
						ModeFeatures.LEDWaveMode,
						ModeFeatures.LEDFlashingMode,
						ModeFeatures.LEDDoubleFlashingode,
						ModeFeatures.LEDMeteorMode,
						ModeFeatures.LEDRandomMode,						
						ModeFeatures.LEDStackMode,
						ModeFeatures.LEDRainbowMode,
						ModeFeatures.LEDAudioJazz,
						ModeFeatures.LEDAudioMovie,
						ModeFeatures.LEDAudioPlay,
						ModeFeatures.LEDAudioPop,
						ModeFeatures.LEDAudioRap,
						ModeFeatures.LEDUserProfile
					};
				}
				else
				{
					// Fallback for every other MCU model.
					list = new ObservableCollection<string>()
					{
						 ModeFeatures.LEDStaticMode,
						 ModeFeatures.LEDBreathingMode,
						 ModeFeatures.LEDAudioMode,
						 ModeFeatures.LEDLightningMode,
						 ModeFeatures.LEDMarqueeMode,
						 ModeFeatures.LEDMeteorMode,
						 ModeFeatures.LEDRainbowMode,
						 ModeFeatures.LEDRandomMode,
					};
				}
            }
            // Always assigned, even when empty, so the view gets a fresh collection and a change
            // notification.
            LEDModeList = list;
        }
        /// <summary>
        /// true selects the eight monitor-specific modes, including FPS, RTS and three custom
        /// slots. false restores the five defaults built by initVisualEffectNameList.
        /// </summary>
        public void ChangeScenaMaxList(bool isMonitor)
        {
            // Clear empties the old instance first, so any view still holding that collection sees
            // it empty before the new one is assigned.
            VisualEffectNameList.Clear();
            ObservableCollection<string> visualeffectlist;
            if (isMonitor)
            {
               visualeffectlist = new ObservableCollection<string>() {
                   ModeFeatures.ScenaMaxStandardMode,
                   ModeFeatures.ScenaMaxFPS,
                   ModeFeatures.ScenaMaxRTS,
                   ModeFeatures.ScenaMaxEyecareMode,
                   ModeFeatures.ScenaMaxCinemaMode,
                   ModeFeatures.ScenaMaxCustomize1,
                   ModeFeatures.ScenaMaxCustomize2,
                   ModeFeatures.ScenaMaxCustomize3
                };
            }
            else
            {
                visualeffectlist = new ObservableCollection<string>() {
                   ModeFeatures.ScenaMaxStandardMode,
                   ModeFeatures.ScenaMaxGamingMode,
                   ModeFeatures.ScenaMaxCinemaMode,
                   ModeFeatures.ScenaMaxEyecareMode,
                   ModeFeatures.ScenaMaxPersonalMode
                };
            }
            // Replacing the collection raises PropertyChanged, which lets bindings switch to the
            // new list.
            VisualEffectNameList = visualeffectlist;
        }

        // VM 實作INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            // Guards against the case where no view has subscribed yet, as during the
            // constructor's init calls.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
