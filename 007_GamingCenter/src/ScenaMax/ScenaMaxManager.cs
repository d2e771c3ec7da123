/*
 * Drives display color presets by writing 256-entry red, green and blue gamma tables to the
 * desktop device context through GDI and, when the Brightness helper is enabled, by setting panel
 * brightness levels. Init builds the identity, resource-loaded and user-derived ramps once;
 * ApplyScene then picks one by the current scene, and AdjustGamma reacts to brightness changes in
 * the standard scene. Three custom slots, useriso, useriso1 and useriso2, each keep a saved 4x4
 * slider table and an RGB selection in static fields, plus an editable working copy;
 * LastSelectedCustomSetting decides which slot the preview, apply, save and load calls act on.
 * ParseUserSettings and SaveUserSettings move these values to and from machine-level isolated
 * storage as newline-separated text, and the slider lists only get their four rows during Init.
 */
using ScenaMax;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;

namespace GamingCenter.ScenaMax
{
    /// <summary>
    /// Ramps, the desktop DC, the saved custom slots and the working RGB selections are static and
    /// so shared by every instance, while the working slider lists, the user ramp and the scene
    /// fields belong to each instance.
    /// </summary>
    public class ScenaMaxManager
    {
        #region Field

        /// <summary>
        /// The numeric values double as indexes: ALL is row 0 of a slider table and RED, GREEN and
        /// BLUE are rows 1 to 3, and the same ints pick the channel CalculateRamp writes; NONE (-1)
        /// matches no row and makes CalculateRamp fill all three channels.
        /// </summary>
        public enum RGBSelection
        {
            NONE = -1,
            ALL,
            RED,
            GREEN,
            BLUE
        };

        /// <summary>
        /// Stored as its int in the first line of each settings file, starting at 1; ApplyScene
        /// sends every custom variant to the same custom handler, and each _M scene to the handler
        /// of its plain counterpart.
        /// </summary>
        public enum SceneSelection
        {
            STANDARD = 1,
            CINEMA,
            EYECARE,
            GAMING,
            CUSTOM,
            RTS,
            FPS,
            CUSTOM2,
            CUSTOM3,
            CINEMA_M,
            EYECARE_M,
            CUSTOM_M,
        }

        /// <summary>
        /// Screen device context from GetDC(IntPtr.Zero); zero means not yet acquired, and
        /// GetGammaRamp and SetGammaRamp fetch it on demand.
        /// </summary>
        internal static IntPtr DesktopDC = IntPtr.Zero;
        /// <summary>
        /// Filled with an identity table in InitDefaultSetting, then overwritten by the device's
        /// ramp in InitDCAndGammaRamp and used as the starting value of rampCurrent.
        /// </summary>
        internal static GdiAPIs.RAMP RampInit = new GdiAPIs.RAMP(0);
        internal static GdiAPIs.RAMP rampCustom = new GdiAPIs.RAMP(0);
        internal static GdiAPIs.RAMP rampEyeCare = new GdiAPIs.RAMP(0);
        internal static GdiAPIs.RAMP rampGaming = new GdiAPIs.RAMP(0);
        internal static GdiAPIs.RAMP rampLowLight = new GdiAPIs.RAMP(0);
        internal static GdiAPIs.RAMP rampRTS = new GdiAPIs.RAMP(0);
        internal static GdiAPIs.RAMP rampFPS = new GdiAPIs.RAMP(0);
        /// <summary>
        /// Saved RGB selection per custom slot (no suffix for useriso, 1 for useriso1, 2 for
        /// useriso2), read from and written to line three of that slot's file.
        /// </summary>
        internal static RGBSelection savedCustomRGBSelection = RGBSelection.ALL;
        internal static RGBSelection savedCustomRGBSelection1 = RGBSelection.ALL;
        internal static RGBSelection savedCustomRGBSelection2 = RGBSelection.ALL;
        /// <summary>
        /// Saved slider tables per slot: four rows indexed like RGBSelection, each holding gamma,
        /// contrast, brightness and level, with defaults 100, 50, 50, 50 that leave CalculateRamp
        /// close to identity.
        /// </summary>
        internal static List<double[]> savedCustomSliderValue = new List<double[]>();
        internal static List<double[]> savedCustomSliderValue1 = new List<double[]>();
        internal static List<double[]> savedCustomSliderValue2 = new List<double[]>();
        /// <summary>
        /// Slot name that preview, apply, save and ramp rebuilding act on; it has to equal one of
        /// the three file names, otherwise most of the switches below match no case and change
        /// nothing.
        /// </summary>
        internal static string LastSelectedCustomSetting = "useriso";

        private static GdiAPIs.RAMP rampStandard = new GdiAPIs.RAMP(0);
        private static GdiAPIs.RAMP rampCurrent = new GdiAPIs.RAMP(0);

        /// <summary>
        /// Working copies edited by the preview methods and compared against the saved tables;
        /// LoadCustomSetting replaces them with row-by-row copies, so edits never reach the saved
        /// arrays until SaveCustomSetting.
        /// </summary>
        public List<double[]> _sliderValue = new List<double[]>();
        public List<double[]> _sliderValue1 = new List<double[]>();
        public List<double[]> _sliderValue2 = new List<double[]>();
        /// <summary>
        /// Working RGB selection per slot; NONE only until LoadCustomSetting turns it into ALL.
        /// </summary>
        private static RGBSelection _rgbSelection = RGBSelection.NONE;
        private static RGBSelection _rgbSelection2 = RGBSelection.NONE;
        private static RGBSelection _rgbSelection3 = RGBSelection.NONE;
        /// <summary>
        /// Ramp computed from the working slider values; CalculateRamp updates it one channel or
        /// all channels at a time.
        /// </summary>
        private GdiAPIs.RAMP _rampUser = new GdiAPIs.RAMP(0);

        public bool isHdrEnabled = false;

        private SceneSelection currentScene = SceneSelection.STANDARD;
        private SceneSelection preScene = SceneSelection.STANDARD;
        /// <summary>
        /// Last brightness recorded by AdjustGamma for the standard and custom scenes; zero means
        /// none was recorded, and the restore paths then leave brightness alone.
        /// </summary>
        private int standardBrightness = 0, customBrightness = 0;
        /// <summary>
        /// Read from and written to the fourth line of each settings file; ApplyScene falls back to
        /// the standard scene while it is 0.
        /// </summary>
        public int ScenaMaxEnable = 0;//0 is disable, 1 is enable

        public SceneSelection CurrentScene
        {
            get { return currentScene; }
            set { currentScene = value; }
        }

        public SceneSelection previewScene
        {
            get { return preScene; }
            set { preScene = value; }
        }

        #endregion Field

        #region Common Method
        /// <summary>
        /// Delegates cleanup to AdjustHdr; the gamma ramp currently on screen is not restored here.
        /// </summary>
        public void Close()
        {
            AdjustHdr.ClearUp();
        }
        /// <summary>
        /// Only records the scene; ApplyScene is what puts it on screen.
        /// </summary>
        public void SetScene(SceneSelection scene)
        {
            CurrentScene = scene;
        }
        public void SetPreviewScene(SceneSelection preScene)
        {
            this.previewScene = preScene;
        }
        public void ApplyScene()
        {
            // CurrentScene is saved here and restored at the end, so a disabled feature shows the
            // standard look without losing the scene that SaveUserSettings later persists.
            SceneSelection NotePreScene = CurrentScene;

            if (ScenaMaxEnable == 0)
            {
                CurrentScene = SceneSelection.STANDARD;
            }
            switch (CurrentScene)
            {
                case SceneSelection.STANDARD:
                    EnableStandardScene();
                    break;
                case SceneSelection.CINEMA:
                    EnableCinemaScene();
                    break;
                case SceneSelection.EYECARE:
                    EnableEyeCareScene();
                    break;
                case SceneSelection.GAMING:
                    EnableGamingScene();
                    break;
                case SceneSelection.CUSTOM:
                    EnableCustomScene();
                    break;
                case SceneSelection.RTS:
                    EnableRTSScene();
                    break;
                case SceneSelection.FPS:
                    EnableFPSScene();
                    break;
                // CUSTOM2, CUSTOM3 and CUSTOM_M all apply the single rampCustom table, set in Init
                // and by SaveCustomSetting.
                case SceneSelection.CUSTOM2:
                    EnableCustomScene();
                    break;
                case SceneSelection.CUSTOM3:
                    EnableCustomScene();
                    break;
                case SceneSelection.CINEMA_M:
                    EnableCinemaScene();
                    break;
                case SceneSelection.EYECARE_M:
                    EnableEyeCareScene();
                    break;
                case SceneSelection.CUSTOM_M:
                    EnableCustomScene();
                    break;
            }

            CurrentScene = NotePreScene;
        }

        public void SetHDRGamma()
        {
            AdjustHdr.SetGamma();
        }

        public void AdjustGamma()
        {
            // The device ramp is read first, so rampCurrent follows what is on screen even when no
            // brightness branch runs.
            GetGammaRamp(ref rampCurrent);

            // Both branches run only when the Brightness helper is enabled and GetBrightness
            // returns true.
            if (Brightness.IsEnabled && Brightness.GetBrightness())
            {
                // Reacts only to a real change in level, so repeated calls at the same brightness
                // don't rewrite the ramp.
                if (CurrentScene == SceneSelection.STANDARD && previewScene == SceneSelection.STANDARD 
                    && standardBrightness != Brightness.CurrentBrightness)
                {
                    standardBrightness = Brightness.CurrentBrightness;
                    // Ratio against the last, highest entry of BrightnessLevel: with a top level
                    // of 100 and a current level of 30, 0.3 is below 0.4 and the low-light ramp is
                    // used; at 40 the standard ramp returns.
                    if (((double)standardBrightness / Brightness.BrightnessLevel[Brightness.BrightnessLevel.Length - 1]) < 0.4)
                    {
                        SetGammaRamp(ref rampLowLight);
                    }
                    else
                    {
                        SetGammaRamp(ref rampStandard);
                    }
                    
                }
                // && binds tighter than ||, so this runs for a custom scene with a standard
                // preview, or whenever the custom scene is previewed; it only records the level
                // for EnableCustomScene and PreviewCustomScene to restore.
                if(CurrentScene == SceneSelection.CUSTOM && previewScene == SceneSelection.STANDARD ||
                    previewScene == SceneSelection.CUSTOM)
                {
                    if (customBrightness != Brightness.CurrentBrightness)
                    {
                        customBrightness = Brightness.CurrentBrightness;
                    }
                }
            }
        }

        /// <summary>
        /// Init Scenario Max related method
        /// </summary>
        /// <returns></returns>
        public bool Init()
        {
            // Defaults must come first: they give the saved slider tables their four rows, which
            // ParseUserSettings then overwrites by index.
            InitDefaultSetting();

            ParseUserSettings();

            // A failed brightness init only turns the brightness features off; gamma handling
            // still goes ahead.
            if(!Brightness.InitBrightness()){
                Brightness.IsEnabled = false;
            } 
            
            // Without a device context and its current ramp nothing can be applied, so Init
            // returns false here and leaves the preset ramps unbuilt.
            if (!InitDCAndGammaRamp())
            {
                return false;
            }

            CreateDefaultRamp();

            // rampCurrent starts as the ramp read from the device.
            rampCurrent = RampInit;

            CreateStaticRamp();

            AdjustHdr.InitData();
            CreateDynamicHdrRamp();

            // Rebuilds _rampUser from the saved values of the last selected slot, which the next
            // line makes the custom scene's ramp.
            LoadCustomSetting(LastSelectedCustomSetting);

            rampCustom = _rampUser; //Make sure the custom current setting is same as user setting in txt   
            return true;

        }

        private void InitDefaultSetting()
        {
            for (int i = 0; i < 256; i++)
            {
                // Identity table scaled to 16 bits: entry i maps to (i + 1) * 256 - 1, so 0 gives
                // 255 and 255 gives 65535.
                RampInit.Red[i] = RampInit.Green[i] = RampInit.Blue[i] = (ushort)((i + 1) * 256 - 1);
            }

            for (int i = 0; i < 4; i++)
            {
                // Four rows per slot so the RGBSelection values 0 to 3 can index them.
                savedCustomSliderValue.Add(new double[] { 100, 50, 50, 50 });
                savedCustomSliderValue1.Add(new double[] { 100, 50, 50, 50 });
                savedCustomSliderValue2.Add(new double[] { 100, 50, 50, 50 });
            }
        }

        /// <summary>
        /// Get machine's dc and original gamma ramp
        /// </summary>
        /// <returns></returns>
        private bool InitDCAndGammaRamp()
        {
            // A zero window handle gives the whole-screen DC; failure of either the DC or the ramp
            // read returns false to Init.
            DesktopDC = User32APIs.GetDC(IntPtr.Zero);
            if (DesktopDC == IntPtr.Zero
                || !GdiAPIs.GetDeviceGammaRamp(DesktopDC, ref RampInit))
            {
                return false;
            }

            return true;
        }

        private void ParseUserSettings()
        {
            // Shared by all three reads and overwritten by each; only the fields each read sets
            // matter.
            int sceneselected = 1;
            int rgbselect = 0;

            // One exception, such as a malformed number in any file, ends parsing there: later
            // files are skipped and keep their defaults.
            try
            {
                GetUserSetting(ref sceneselected, ref rgbselect, "useriso");
                GetUserSetting(ref sceneselected, ref rgbselect, "useriso1");
                GetUserSetting(ref sceneselected, ref rgbselect, "useriso2");
            }
            catch (Exception)
            {

            }

        }

        private void GetUserSetting(ref int sceneselected, ref int rgbselect, string name)
        {
            string s = "";
            // Machine-scoped isolated storage, so the values are shared by all users running this
            // assembly.
            IsolatedStorageFile file = IsolatedStorageFile.GetMachineStoreForAssembly();
            // OpenOrCreate turns a missing file into an empty one, which the checks below treat as
            // no settings.
            using (StreamReader reader = new StreamReader(new IsolatedStorageFileStream(name, FileMode.OpenOrCreate, file)))
            {
                if (reader != null)
                {
                    s = reader.ReadToEnd();
                }
            }
            // Expected layout, as written by SetUserSetting: scene, 16 comma-separated slider
            // values, RGB selection, enable flag and last selected slot, one per line; fewer than
            // three lines leaves every field untouched.
            if (!string.IsNullOrWhiteSpace(s)
            && s.Split('\n').Length >= 3)
            {
                string[] strs = s.Split('\n');
                if (int.TryParse(strs[0], out sceneselected))
                {
                    // Each of the three files carries the scene, so the last one that parses
                    // decides CurrentScene; the cast accepts any integer, including values outside
                    // the enum.
                    CurrentScene = (SceneSelection)sceneselected;
                }
                // SetUserSetting ends every value with a comma, so its lines split into 17 fields
                // and pass this check; double.Parse throws on a bad value, which aborts the rest
                // of ParseUserSettings.
                if (!string.IsNullOrWhiteSpace(strs[1])
                    && strs[1].Split(',').Length >= 16)
                {
                    string[] strValue = strs[1].Split(',');
                    // Row j takes fields j * 4 to j * 4 + 3, so row 2 (GREEN) reads fields 8 to
                    // 11.
                    for (int j = 0; j < 4; j++)
                    {
                        switch (name)
                        {
                            case "useriso":
                                savedCustomSliderValue[j][0] = double.Parse(strValue[j * 4], CultureInfo.InvariantCulture);
                                savedCustomSliderValue[j][1] = double.Parse(strValue[j * 4 + 1], CultureInfo.InvariantCulture);
                                savedCustomSliderValue[j][2] = double.Parse(strValue[j * 4 + 2], CultureInfo.InvariantCulture);
                                savedCustomSliderValue[j][3] = double.Parse(strValue[j * 4 + 3], CultureInfo.InvariantCulture);
                                break;
                            case "useriso1":
                                savedCustomSliderValue1[j][0] = double.Parse(strValue[j * 4], CultureInfo.InvariantCulture);
                                savedCustomSliderValue1[j][1] = double.Parse(strValue[j * 4 + 1], CultureInfo.InvariantCulture);
                                savedCustomSliderValue1[j][2] = double.Parse(strValue[j * 4 + 2], CultureInfo.InvariantCulture);
                                savedCustomSliderValue1[j][3] = double.Parse(strValue[j * 4 + 3], CultureInfo.InvariantCulture);
                                break;
                            case "useriso2":
                                savedCustomSliderValue2[j][0] = double.Parse(strValue[j * 4], CultureInfo.InvariantCulture);
                                savedCustomSliderValue2[j][1] = double.Parse(strValue[j * 4 + 1], CultureInfo.InvariantCulture);
                                savedCustomSliderValue2[j][2] = double.Parse(strValue[j * 4 + 2], CultureInfo.InvariantCulture);
                                savedCustomSliderValue2[j][3] = double.Parse(strValue[j * 4 + 3], CultureInfo.InvariantCulture);
                                break;
                        }
                    }
                }
                // Integer parsing allows surrounding whitespace, so a trailing carriage return
                // from Windows line breaks still parses.
                if (int.TryParse(strs[2], out rgbselect))
                {
                    switch (name)
                    {
                        case "useriso":
                            savedCustomRGBSelection = (RGBSelection)rgbselect;
                            break;
                        case "useriso1":
                            savedCustomRGBSelection1 = (RGBSelection)rgbselect;
                            break;
                        case "useriso2":
                            savedCustomRGBSelection2 = (RGBSelection)rgbselect;
                            break;
                    }
                   
                }
                try
                {
                    // A missing or unparsable fourth line turns the feature off.
                    ScenaMaxEnable = int.Parse(strs[3]);
                }
                catch
                {
                    ScenaMaxEnable = 0;
                }
                try
                {
                    // The fifth line holds the last chosen slot; an empty or bare carriage-return
                    // line keeps the current value, and a missing line falls back to useriso.
                    if (!string.IsNullOrEmpty(strs[4])
                        && strs[4] != "\r")
                    {
                        LastSelectedCustomSetting = strs[4];
                    }
                }
                catch
                {
                    LastSelectedCustomSetting = "useriso";
                }
            }

        }

        public void SaveUserSettings()
        {

            // Errors are swallowed, and a failure on one file skips the files after it.
            try
            {
                SetUserSetting("useriso");
                SetUserSetting("useriso1");
                SetUserSetting("useriso2");
            }
            catch (Exception)
            {
            }
        }
        
        private void SetUserSetting(string name)
        {
            string s = "";
            // Every file repeats the scene, the enable flag and the last selected slot; only the
            // slider line and the RGB line differ per slot.
            s += ((int)CurrentScene).ToString() + "\n";
            // Invariant culture matches the invariant parse in GetUserSetting, so the decimal
            // point reads back the same on any locale.
            for (int j = 0; j < 4; j++)
            {
                switch (name)
                {
                    case "useriso":
                        s += savedCustomSliderValue[j][0].ToString(CultureInfo.InvariantCulture) + ",";
                        s += savedCustomSliderValue[j][1].ToString(CultureInfo.InvariantCulture) + ",";
                        s += savedCustomSliderValue[j][2].ToString(CultureInfo.InvariantCulture) + ",";
                        s += savedCustomSliderValue[j][3].ToString(CultureInfo.InvariantCulture) + ",";
                        break;
                    case "useriso1":
                        s += savedCustomSliderValue1[j][0].ToString(CultureInfo.InvariantCulture) + ",";
                        s += savedCustomSliderValue1[j][1].ToString(CultureInfo.InvariantCulture) + ",";
                        s += savedCustomSliderValue1[j][2].ToString(CultureInfo.InvariantCulture) + ",";
                        s += savedCustomSliderValue1[j][3].ToString(CultureInfo.InvariantCulture) + ",";
                        break;
                    case "useriso2":
                        s += savedCustomSliderValue2[j][0].ToString(CultureInfo.InvariantCulture) + ",";
                        s += savedCustomSliderValue2[j][1].ToString(CultureInfo.InvariantCulture) + ",";
                        s += savedCustomSliderValue2[j][2].ToString(CultureInfo.InvariantCulture) + ",";
                        s += savedCustomSliderValue2[j][3].ToString(CultureInfo.InvariantCulture) + ",";
                        break;
                }
            }
            s += "\n";
            switch (name)
            {
                case "useriso":
                    s += ((int)savedCustomRGBSelection).ToString() + "\n";
                    break;
                case "useriso1":
                    s += ((int)savedCustomRGBSelection1).ToString() + "\n";
                    break;
                case "useriso2":
                    s += ((int)savedCustomRGBSelection2).ToString() + "\n";
                    break;
            }
            s += ScenaMaxEnable.ToString() + "\n";
            s += LastSelectedCustomSetting + "\n";

            IsolatedStorageFile file = IsolatedStorageFile.GetMachineStoreForAssembly();
            // FileMode.Create truncates old content; WriteLine adds one more line break after the
            // text, leaving an empty trailing line.
            using (StreamWriter writer = new StreamWriter(new IsolatedStorageFileStream(name, FileMode.Create, file)))
            {
                writer.WriteLine(s);
            }
        }

        /// <summary>
        /// Pre-define all ramp value for accelerate processing speed
        /// </summary>
        public void CreateDefaultRamp()
        {

            // Standard and custom ramps both start as the identity table; Init later replaces
            // rampCustom with the user ramp.
            for (int i = 0; i < 256; i++)
            {
                rampStandard.Red[i] = rampStandard.Green[i] = rampStandard.Blue[i]
                    = rampCustom.Red[i] = rampCustom.Green[i] = rampCustom.Blue[i]
                    = (ushort)((i + 1) * 256 - 1);
            }
            // The low-light table is loaded from a named resource rather than computed.
            SceneDataProvider.ReadResourceRamp(ref rampLowLight, "lowlight");
        }

        public void CreateStaticRamp()
        {
            SceneDataProvider.ReadResourceRamp(ref rampEyeCare, "eyecare");
            // Blue is scaled to 80% after loading, so 65535 becomes 52428.
            for (int i = 0; i < rampEyeCare.Blue.Length; i++)
            {
                rampEyeCare.Blue[i] = (ushort)(rampEyeCare.Blue[i] * 0.8);
            }
            SceneDataProvider.ReadResourceRamp(ref rampGaming, "gaming");
            SceneDataProvider.ReadResourceRamp(ref rampRTS, "RTS");
            SceneDataProvider.ReadResourceRamp(ref rampFPS, "FPS");
        }

        public void CreateDynamicHdrRamp()
        {
            AdjustHdr.InitHdr();
        }

        /// <summary>
        /// Both ramp helpers reacquire the desktop DC when it is zero and return the GDI call's
        /// success flag.
        /// </summary>
        public bool GetGammaRamp(ref GdiAPIs.RAMP ramp)
        {
            if (DesktopDC == IntPtr.Zero)
            {
                DesktopDC = User32APIs.GetDC(IntPtr.Zero);
            }

            return GdiAPIs.GetDeviceGammaRamp(DesktopDC, ref ramp);
        }

        public bool SetGammaRamp(ref GdiAPIs.RAMP ramp)
        {
            if (DesktopDC == IntPtr.Zero)
            {
                DesktopDC = User32APIs.GetDC(IntPtr.Zero);
            }

            return GdiAPIs.SetDeviceGammaRamp(DesktopDC, ref ramp);
        }

        public void ResetFactoryDefault()
        {
            // Sets the standard ramp first; then, if a standard brightness was recorded, restores
            // it and uses the low-light ramp below 40% of the top level, the same test AdjustGamma
            // applies.
            DisableDynamicHdr(); 

            rampCurrent = rampStandard;
            SetGammaRamp(ref rampStandard);
            if (Brightness.IsEnabled && standardBrightness != 0)
            {
                Brightness.SetBrightness(standardBrightness);
                if (((double)standardBrightness / Brightness.BrightnessLevel[Brightness.BrightnessLevel.Length - 1]) < 0.4)
                {
                    rampCurrent = rampLowLight;
                    SetGammaRamp(ref rampLowLight);
                }
            }
        }

        public void EnableDynamicHdr()
        {
            // Only sets the flag; no ramp is written here.
            if (!isHdrEnabled)
            {
                isHdrEnabled = true;
            }
        }

        public void DisableDynamicHdr()
        {
            // AdjustHdr.ResetIndex runs only on the enabled-to-disabled change, so repeated
            // disables, such as EnableStandardScene followed by ResetFactoryDefault, do nothing
            // extra.
            if (isHdrEnabled)
            {
                isHdrEnabled = false;
                AdjustHdr.ResetIndex(); 
            }
        }

        public void EnableStandardScene()
        {
            DisableDynamicHdr(); 
            ResetFactoryDefault(); 
        }

        public void EnableCinemaScene()
        {
            EnableDynamicHdr(); 
            // The cinema scene writes no ramp here, only brightness.
            if (Brightness.IsEnabled)
            {
                // Index (int)(Length * 0.8 - 1): with ten levels that is 7, the eighth level.
                Brightness.SetBrightness(Brightness.BrightnessLevel[(int)(Brightness.BrightnessLevel.Length * 0.8 - 1)]);
            }
        }

        public void EnableEyeCareScene()
        {
            DisableDynamicHdr(); 
            SetGammaRamp(ref rampEyeCare);
            if (Brightness.IsEnabled)
            {
                // With ten levels (int)(10 * 0.5 - 1) is 4, the fifth level; with a single level
                // (int)(-0.5) is 0.
                Brightness.SetBrightness(Brightness.BrightnessLevel[(int)(Brightness.BrightnessLevel.Length * 0.5 - 1)]);
            }
        }

        public void EnableGamingScene()
        {
            DisableDynamicHdr(); 
            SetGammaRamp(ref rampGaming);

            if (Brightness.IsEnabled)
            {
                // The gaming scene uses the highest brightness level.
                Brightness.SetBrightness(Brightness.BrightnessLevel[Brightness.BrightnessLevel.Length - 1]);
            }
        }

        public void EnableCustomScene()
        {
            DisableDynamicHdr(); 
            SetGammaRamp(ref rampCustom);
            // Brightness is restored only if AdjustGamma has recorded one.
            if (Brightness.IsEnabled && customBrightness != 0)
            {
                Brightness.SetBrightness(customBrightness);
            }
        }

        /// <summary>
        /// The RTS and FPS scenes leave brightness unchanged.
        /// </summary>
        public void EnableRTSScene()
        {
            DisableDynamicHdr(); 
            SetGammaRamp(ref rampRTS);
        }

        public void EnableFPSScene()
        {
            DisableDynamicHdr(); 
            SetGammaRamp(ref rampFPS);
        }

        /// <summary>
        /// Reloads the working values and rebuilds _rampUser for the last selected slot with
        /// isPreview false, so the screen ramp is not changed here.
        /// </summary>
        public void PreviewCustomScene()
        {
            DisableDynamicHdr(); 
            if (Brightness.IsEnabled && customBrightness != 0)
            {
                Brightness.SetBrightness(customBrightness);
            }
            LoadCustomSetting(LastSelectedCustomSetting);
        }

        /// <summary>
        /// Writes the four values into all four rows of the current slot regardless of its RGB
        /// selection, without computing or applying a ramp; an unknown slot name changes nothing.
        /// </summary>
        public void SetPreviewCustomValue(double gamma, double contrast, double brightness, double level)
        {
            switch (LastSelectedCustomSetting)
            {
                case "useriso":
                    _sliderValue[0][0] = _sliderValue[1][0] = _sliderValue[2][0] = _sliderValue[3][0] = gamma;
                    _sliderValue[0][1] = _sliderValue[1][1] = _sliderValue[2][1] = _sliderValue[3][1] = contrast;
                    _sliderValue[0][2] = _sliderValue[1][2] = _sliderValue[2][2] = _sliderValue[3][2] = brightness;
                    _sliderValue[0][3] = _sliderValue[1][3] = _sliderValue[2][3] = _sliderValue[3][3] = level;
                    break;
                case "useriso1":
                    _sliderValue1[0][0] = _sliderValue1[1][0] = _sliderValue1[2][0] = _sliderValue1[3][0] = gamma;
                    _sliderValue1[0][1] = _sliderValue1[1][1] = _sliderValue1[2][1] = _sliderValue1[3][1] = contrast;
                    _sliderValue1[0][2] = _sliderValue1[1][2] = _sliderValue1[2][2] = _sliderValue1[3][2] = brightness;
                    _sliderValue1[0][3] = _sliderValue1[1][3] = _sliderValue1[2][3] = _sliderValue1[3][3] = level;
                    break;
                case "useriso2":
                    _sliderValue2[0][0] = _sliderValue2[1][0] = _sliderValue2[2][0] = _sliderValue2[3][0] = gamma;
                    _sliderValue2[0][1] = _sliderValue2[1][1] = _sliderValue2[2][1] = _sliderValue2[3][1] = contrast;
                    _sliderValue2[0][2] = _sliderValue2[1][2] = _sliderValue2[2][2] = _sliderValue2[3][2] = brightness;
                    _sliderValue2[0][3] = _sliderValue2[1][3] = _sliderValue2[2][3] = _sliderValue2[3][3] = level;
                    break;
            }
        }

        /// <summary>
        /// An unknown slot name falls back to the first slot's selection, in both this setter and
        /// the getter below.
        /// </summary>
        public void SetPreviewCustomSelectionRGB(RGBSelection rgbSelect)
        {
            switch (LastSelectedCustomSetting)
            {
                case "useriso1":
                    _rgbSelection2 = rgbSelect;
                    break;
                case "useriso2":
                    _rgbSelection3 = rgbSelect;
                    break;
                case "useriso":
                default:
                    _rgbSelection = rgbSelect;
                    break;
            }
        }

        public RGBSelection GetPreviewCustomSelectionRGB()
        {
            switch (LastSelectedCustomSetting)
            {
                case "useriso":
                    return _rgbSelection;
                case "useriso1":
                    return _rgbSelection2;
                case "useriso2":
                    return _rgbSelection3;
                default:
                    return _rgbSelection;
            }
        }

        /// <summary>
        /// Exact double comparison over all 16 values of the current slot; any difference reports a
        /// change, and an unknown slot name reports none.
        /// </summary>
        public bool IsPreviewCustomSettingModified()
        {
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    switch (LastSelectedCustomSetting)
                    {
                        case "useriso":
                            if (_sliderValue[i][j] != savedCustomSliderValue[i][j])
                            {
                                return true;
                            }
                            break;
                        case "useriso1":
                            if (_sliderValue1[i][j] != savedCustomSliderValue1[i][j])
                            {
                                return true;
                            }
                            break;
                        case "useriso2":
                            if (_sliderValue2[i][j] != savedCustomSliderValue2[i][j])
                            {
                                return true;
                            }
                            break;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// With ALL the values go to every row, with one channel only to the row of that enum's
        /// number (GREEN, 2, writes row 2), and with NONE no row changes; the ramp is then computed
        /// and put on screen at once.
        /// </summary>
        public void ApplyPreviewCustomSetting(double gamma, double contrast, double brightness, double level)
        {
            switch (LastSelectedCustomSetting)
            {
                case "useriso":
                    if (_rgbSelection == RGBSelection.ALL)
                    {
                        _sliderValue[0][0] = _sliderValue[1][0] = _sliderValue[2][0] = _sliderValue[3][0] = gamma;
                        _sliderValue[0][1] = _sliderValue[1][1] = _sliderValue[2][1] = _sliderValue[3][1] = contrast;
                        _sliderValue[0][2] = _sliderValue[1][2] = _sliderValue[2][2] = _sliderValue[3][2] = brightness;
                        _sliderValue[0][3] = _sliderValue[1][3] = _sliderValue[2][3] = _sliderValue[3][3] = level;
                    }
                    else if (_rgbSelection != RGBSelection.NONE)
                    {
                        _sliderValue[(int)_rgbSelection][0] = gamma;
                        _sliderValue[(int)_rgbSelection][1] = contrast;
                        _sliderValue[(int)_rgbSelection][2] = brightness;
                        _sliderValue[(int)_rgbSelection][3] = level;
                    }

                    // NONE passes -1, which falls to CalculateRamp's default branch and rewrites
                    // all three channels.
                    CalculateRamp(ref _rampUser, gamma, contrast, brightness, level, (int)_rgbSelection, true);
                    break;
                case "useriso1":
                    if (_rgbSelection2 == RGBSelection.ALL)
                    {
                        _sliderValue1[0][0] = _sliderValue1[1][0] = _sliderValue1[2][0] = _sliderValue1[3][0] = gamma;
                        _sliderValue1[0][1] = _sliderValue1[1][1] = _sliderValue1[2][1] = _sliderValue1[3][1] = contrast;
                        _sliderValue1[0][2] = _sliderValue1[1][2] = _sliderValue1[2][2] = _sliderValue1[3][2] = brightness;
                        _sliderValue1[0][3] = _sliderValue1[1][3] = _sliderValue1[2][3] = _sliderValue1[3][3] = level;
                    }
                    else if (_rgbSelection2 != RGBSelection.NONE)
                    {
                        _sliderValue1[(int)_rgbSelection2][0] = gamma;
                        _sliderValue1[(int)_rgbSelection2][1] = contrast;
                        _sliderValue1[(int)_rgbSelection2][2] = brightness;
                        _sliderValue1[(int)_rgbSelection2][3] = level;
                    }
                    CalculateRamp(ref _rampUser, gamma, contrast, brightness, level, (int)_rgbSelection2, true);
                    break;
                case "useriso2":
                    if (_rgbSelection3 == RGBSelection.ALL)
                    {
                        _sliderValue2[0][0] = _sliderValue2[1][0] = _sliderValue2[2][0] = _sliderValue2[3][0] = gamma;
                        _sliderValue2[0][1] = _sliderValue2[1][1] = _sliderValue2[2][1] = _sliderValue2[3][1] = contrast;
                        _sliderValue2[0][2] = _sliderValue2[1][2] = _sliderValue2[2][2] = _sliderValue2[3][2] = brightness;
                        _sliderValue2[0][3] = _sliderValue2[1][3] = _sliderValue2[2][3] = _sliderValue2[3][3] = level;
                    }
                    else if (_rgbSelection3 != RGBSelection.NONE)
                    {
                        _sliderValue2[(int)_rgbSelection3][0] = gamma;
                        _sliderValue2[(int)_rgbSelection3][1] = contrast;
                        _sliderValue2[(int)_rgbSelection3][2] = brightness;
                        _sliderValue2[(int)_rgbSelection3][3] = level;
                    }
                    CalculateRamp(ref _rampUser, gamma, contrast, brightness, level, (int)_rgbSelection3, true);
                    break;
            }
        }

        public void SaveCustomSetting()
        {
            // Makes the previewed user ramp the custom scene's ramp, then snapshots the working
            // rows of the current slot into fresh arrays; nothing reaches disk until
            // SaveUserSettings.
            rampCustom = _rampUser; //Reset rampCustom original saved data.
            switch (LastSelectedCustomSetting)
            {
                case "useriso":
                    savedCustomSliderValue = new List<double[]>();
                    foreach (var iso in _sliderValue)
                    {
                        double[] isoArray = { iso[0], iso[1], iso[2], iso[3] };
                        savedCustomSliderValue.Add(isoArray);
                    }
                    break;
                case "useriso1":
                    savedCustomSliderValue1 = new List<double[]>();
                    foreach (var iso in _sliderValue1)
                    {
                        double[] isoArray = { iso[0], iso[1], iso[2], iso[3] };
                        savedCustomSliderValue1.Add(isoArray);
                    }
                    break;
                case "useriso2":
                    savedCustomSliderValue2 = new List<double[]>();
                    foreach (var iso in _sliderValue2)
                    {
                        double[] isoArray = { iso[0], iso[1], iso[2], iso[3] };
                        savedCustomSliderValue2.Add(isoArray);
                    }
                    break;
            } 
            // All three RGB selections are copied, not only the current slot's.
            savedCustomRGBSelection = _rgbSelection;
            savedCustomRGBSelection1 = _rgbSelection2;
            savedCustomRGBSelection2 = _rgbSelection3;
        }

        /// <summary>
        /// Copies rows from the slot named by the argument but rebuilds _rampUser from the slot in
        /// LastSelectedCustomSetting; both callers here pass that same name.
        /// </summary>
        public void LoadCustomSetting(string name)
        {
            switch (name)
            {
                case "useriso":
                    _sliderValue = new List<double[]>();
                    foreach (var iso in savedCustomSliderValue)
                    {
                        double[] isoArray = { iso[0], iso[1], iso[2], iso[3] };
                        _sliderValue.Add(isoArray);
                    }
                    break;
                case "useriso1":
                    _sliderValue1 = new List<double[]>();
                    foreach (var iso in savedCustomSliderValue1)
                    {
                        double[] isoArray = { iso[0], iso[1], iso[2], iso[3] };
                        _sliderValue1.Add(isoArray);
                    }
                    break;
                case "useriso2":
                    _sliderValue2 = new List<double[]>();
                    foreach (var iso in savedCustomSliderValue2)
                    {
                        double[] isoArray = { iso[0], iso[1], iso[2], iso[3] };
                        _sliderValue2.Add(isoArray);
                    }
                    break;
            } 
            // All three working RGB selections are reset from the saved ones, dropping unsaved
            // selection changes in every slot.
            _rgbSelection = savedCustomRGBSelection;
            _rgbSelection2 = savedCustomRGBSelection1;
            _rgbSelection3 = savedCustomRGBSelection2;
            // Only rows 1 to 3 feed the ramp, one channel each; row 0 can be left out because an
            // ALL edit writes the same values into every row.
            switch (LastSelectedCustomSetting)
            {
                case "useriso":
                    CalculateRamp(ref _rampUser, _sliderValue[1][0], _sliderValue[1][1],
                                                    _sliderValue[1][2], _sliderValue[1][3], 1, false);
                    CalculateRamp(ref _rampUser, _sliderValue[2][0], _sliderValue[2][1],
                                                    _sliderValue[2][2], _sliderValue[2][3], 2, false);
                    CalculateRamp(ref _rampUser, _sliderValue[3][0], _sliderValue[3][1],
                                                    _sliderValue[3][2], _sliderValue[3][3], 3, false);
                    break;
                case "useriso1":
                    CalculateRamp(ref _rampUser, _sliderValue1[1][0], _sliderValue1[1][1],
                                                    _sliderValue1[1][2], _sliderValue1[1][3], 1, false);
                    CalculateRamp(ref _rampUser, _sliderValue1[2][0], _sliderValue1[2][1],
                                                    _sliderValue1[2][2], _sliderValue1[2][3], 2, false);
                    CalculateRamp(ref _rampUser, _sliderValue1[3][0], _sliderValue1[3][1],
                                                    _sliderValue1[3][2], _sliderValue1[3][3], 3, false);
                    break;
                case "useriso2":
                    CalculateRamp(ref _rampUser, _sliderValue2[1][0], _sliderValue2[1][1],
                                                    _sliderValue2[1][2], _sliderValue2[1][3], 1, false);
                    CalculateRamp(ref _rampUser, _sliderValue2[2][0], _sliderValue2[2][1],
                                                    _sliderValue2[2][2], _sliderValue2[2][3], 2, false);
                    CalculateRamp(ref _rampUser, _sliderValue2[3][0], _sliderValue2[3][1],
                                                    _sliderValue2[3][2], _sliderValue2[3][3], 3, false);
                    break;
            }
            // NONE becomes ALL only after the ramp is rebuilt, so later edits apply to every
            // channel.
            if (_rgbSelection == RGBSelection.NONE)
            {
                _rgbSelection = RGBSelection.ALL;
            }
            if (_rgbSelection2 == RGBSelection.NONE)
            {
                _rgbSelection2 = RGBSelection.ALL;
            }
            if (_rgbSelection3 == RGBSelection.NONE)
            {
                _rgbSelection3 = RGBSelection.ALL;
            }
        }

        /// <summary>
        /// Turns slider values into a 16-bit table; rgb 1, 2 or 3 writes only red, green or blue,
        /// and any other value writes all three.
        /// </summary>
        private void CalculateRamp(ref GdiAPIs.RAMP ramp, double gamma,
            double contrast, double brightness, double level, int rgb, bool isPreview)
        {
            double result;

            // A gamma slider of 100 gives exponent 1; brightness becomes an offset in ramp units,
            // so 60 adds 1 + 0.1 * 65535 = 6554.5, and contrast and level become factors around 1,
            // so 60 gives 1.1.
            gamma = gamma / 100;
            brightness = 1 + ((brightness - 50) / 100) * ushort.MaxValue;

            contrast = 1 + ((contrast - 50) / 100);
            level = 1 + ((level - 50) / 100);

            for (int i = 0; i < 256; i++)
            {
                // With the defaults (100, 50, 50, 50) at i = 255: 65280 raised to exponent 1 stays
                // put, plus 0.5 gives 65280.5, contrast 1 leaves it, brightness adds 1 to 65281.5,
                // level 1 keeps it, and the cast stores 65281.
                result = i * 256;
                result = Math.Pow(result / ushort.MaxValue, 1 / gamma) * ushort.MaxValue + 0.5;

                // Contrast stretches values about mid-scale before brightness shifts them and
                // level scales them.
                result = ((result / ushort.MaxValue - 0.5) * contrast + 0.5) * ushort.MaxValue;
                result = result + brightness;
                result *= level;

                switch (rgb)
                {
                    case 1:
                        // Clamping to 0..65535 before the cast keeps negative or overflowing
                        // results from wrapping; the cast then drops the fraction.
                        ramp.Red[i] = (ushort)Math.Min(ushort.MaxValue, Math.Max(0, result));
                        break;
                    case 2:
                        ramp.Green[i] = (ushort)Math.Min(ushort.MaxValue, Math.Max(0, result));
                        break;
                    case 3:
                        ramp.Blue[i] = (ushort)Math.Min(ushort.MaxValue, Math.Max(0, result));
                        break;
                    default:
                        ramp.Red[i] = ramp.Green[i] = ramp.Blue[i]
                            = (ushort)Math.Min(ushort.MaxValue, Math.Max(0, result));
                        break;
                }
            }

            // Only preview calls put the table on screen; rebuilds from LoadCustomSetting just
            // update the ramp.
            if (isPreview)
            {
                GdiAPIs.SetDeviceGammaRamp(DesktopDC, ref ramp);
            }

        }
        #endregion

    }
}
