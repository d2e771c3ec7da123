/*
 * Manages NVIDIA GPUs through NvApiLib: it finds status monitors, loads one XML configuration per
 * GPU, and applies a knob mode by setting clock offsets and a fixed fan level for the current
 * temperature. Custom mode uses whichever preset is stored as customSettingMode. Both modes
 * persist in the registry and are restored on construction. UnInitialize restores default clocks
 * and fan control before unloading NVAPI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;

namespace OCFanKnobLibrary
{
    public class GpuModeManager
    {
        public event EventHandler OnConfigFileLoaded;

        public bool IsMonitorExisted
        {
            get { return this.monitorList.Count > 0; }
        }

        public bool IsSupported
        {
            get { return this.configList.Count > 0; }
        }

        public bool IsFanAdjustable
        {
            get
            {
                return this.configList.Where(gpu => gpu.IsControlFan).Count() > 0;
            }
        }

        public bool IsClockAdjustable
        {
            get
            {
                return this.configList.Where(gpu => (gpu.IsCoreClockAdjustable || gpu.IsMemoryClockAdjustable)).Count() > 0;
            }
        }

        public bool IsIlluminationAdjustable
        {
            get
            {
                return this.configList.Where(gpu => (gpu.IsIlluminationLogoEnabled || gpu.IsIlluminationSliEnabled)).Count() > 0;
            }
        }

        public GpuKnobMode KnobMode
        {
            get
            {
                return this.knobMode;
            }
        }

        public GpuKnobMode CustomSettingMode
        {
            get
            {
                return this.customSettingMode;
            }
        }

        private List<GpuStatusMonitor> monitorList = new List<GpuStatusMonitor>();

        private List<GpuConfiguration> configList = new List<GpuConfiguration>();

        private GpuKnobMode knobMode;

        private GpuKnobMode customSettingMode;

        private string mainDisplayName = "";
        /// <summary>
        /// Static, so the 500 ms throttle in SetDefinedFanCurve is shared by every instance.
        /// </summary>
        private static DateTime _updateTimeStamp;

        public GpuModeManager()
        {
            // NVAPI is initialised once per process through the shared flag; monitors can be
            // listed only after that.
            if(!NvApiLib.IsInitialized)
            {
                NvApiLib.IsInitialized = NvApiLib.Initialize();
            }

            monitorList = GpuStatusMonitor.GetAllStatusMonitorList();

            // With no GPU monitor the configuration is not loaded and no mode is applied, so
            // IsSupported stays false and knobMode keeps its default value.
            if(this.monitorList.Count == 0)
            {
                return;
            }

            this.LoadConfiguration();

            mainDisplayName = Screen.PrimaryScreen.DeviceName;

            object knobObj = null;
            RegistryUtility.GetOCFanKnobKeyValue("GpuKnobMode", out knobObj, RegistryValueKind.DWord, "\\");

            if (knobObj != null)
            {
                knobMode = (GpuKnobMode)(int)knobObj;
            }

            knobObj = null;
            RegistryUtility.GetOCFanKnobKeyValue("GpuKnobCustomSettingMode", out knobObj, RegistryValueKind.DWord, "\\");
            if (knobObj != null)
            {
                customSettingMode = (GpuKnobMode)(int)knobObj;
            }

            ApplyKnobMode(knobMode);
        }

        public void LoadConfiguration(bool isReloadXmlFile = false)
        {
            bool isCopyXmlFile = false;

            this.configList.Clear();

            foreach (GpuStatusMonitor monitor in this.monitorList)
            {
                monitor.UpdateDeviceInformation();

                List<GpuConfiguration> list = GpuDataProcedure.GetGpuConfigList(monitor.VendorId, monitor.DeviceId, monitor.SubSystemId,
                                                                                monitor.SubVendorId, monitor.BiosVersion, isReloadXmlFile, out isCopyXmlFile);
                // Only the first GPU may trigger an XML reload; later GPUs reuse the result.
                // isCopyXmlFile reports the last call only.
                isReloadXmlFile = false;
                if (list.Count > 0)
                {
                    // Only the first matching configuration is used, tagged with this monitor's
                    // GPU index so NVAPI calls reach the right card.
                    GpuConfiguration config = list.First();

                    config.GpuIndex = monitor.GpuIndex;

                    foreach (GpuSetting setting in config.SettingList)
                    {
                        // Full point lists are built once at load time, because SetDefinedFanCurve
                        // looks for a point whose temperature equals the current reading exactly.
                        setting.FanFullPointList = GpuDataProcedure.CreateFanCurveFromPoints(setting.FanPointList);
                    }

                    if (config.IsControlLed)
                    {
                        bool isLogoSli, isSliSupported;

                        // Illumination flags are changed only when the query returns NVAPI_OK;
                        // otherwise the XML values stay.
                        int status = NvApiLib.QueryIlluminationSupport((uint)config.GpuIndex, out isLogoSli, out isSliSupported);
                        if (status == NvApiLib.NVAPI_OK)
                        {
                            config.IsIlluminationLogoEnabled = isLogoSli;
                            config.IsIlluminationSliEnabled = isSliSupported;
                        }
                    }
                    this.configList.Add(config);
                }
            }

            if (OnConfigFileLoaded != null)
            {
                this.OnConfigFileLoaded(isCopyXmlFile, null);
            }
        }

        /// <summary>
        /// Resets only what each GPU's configuration allows changing: clock offsets go to 0 and the
        /// fan goes back to default control, then NVAPI is unloaded.
        /// </summary>
        public void UnInitialize()
        {
            foreach (GpuConfiguration config in this.configList)
            {
                if (config.IsCoreClockAdjustable)
                {
                    NvApiLib.SetPStatesInfoGpuFrequencyDelta((uint)config.GpuIndex, 0);
                }
                if (config.IsMemoryClockAdjustable)
                {
                    NvApiLib.SetPStatesInfoMemFrequencyDelta((uint)config.GpuIndex, 0);
                }
                if (config.IsControlFan)
                {
                    NvApiLib.SetCoolerLevels((uint)config.GpuIndex, (uint)0, false, 0);
                }
            }
            if (NvApiLib.IsInitialized)
            {
                NvApiLib.UnInitialize();
            }
        }

        #region New Knob Mode Manager

        /// <summary>
        /// Refreshes every monitor and returns the internal list itself, not a copy.
        /// </summary>
        public List<GpuStatusMonitor> UpdateStatusMonitorListValue()
        {
            mainDisplayName = Screen.PrimaryScreen.DeviceName;
            foreach (GpuStatusMonitor monitor in this.monitorList)
            {
                monitor.UpdateAllStatusValue();
            }
            return this.monitorList;
        }

        public void ApplyKnobMode(GpuKnobMode mode)
        {
            this.knobMode = mode;
            
            // Clocks are set before the fan. The fan step may be skipped by its 500 ms throttle
            // while the registry write below still runs.
            SetDefinedClock(this.knobMode);
            SetDefinedFanCurve(this.knobMode);

            RegistryUtility.SetOCFanKnobKeyValue("GpuKnobMode", (object)this.knobMode, RegistryValueKind.DWord, "\\");
        }

        public void ChangeCustomSettingMode(GpuKnobMode settingMode)
        {
            this.customSettingMode = settingMode;
            // A new preset takes effect at once only while Custom is active; otherwise it is just
            // stored for later.
            if (this.knobMode == GpuKnobMode.Custom)
            {
                ApplyKnobMode(knobMode);
            }

            RegistryUtility.SetOCFanKnobKeyValue("GpuKnobCustomSettingMode", (object)this.customSettingMode, RegistryValueKind.DWord, "\\");
        }

        private void SetDefinedClock(GpuKnobMode knobMode)
        {
            // Custom is resolved to the stored preset, so settings are looked up as Gaming, Silent
            // and so on, never as Custom.
            GpuKnobMode currentMode = (knobMode == GpuKnobMode.Custom ? this.customSettingMode : knobMode);

            foreach (GpuConfiguration config in this.configList)
            {
                GpuSetting setting = config.SettingList.Find(set => (set.KnobMode == currentMode));
                if (setting != null)
                {
                    if (config.IsCoreClockAdjustable)
                    {
                        // XML clock values are multiplied by 1000 before being sent; example: 100
                        // becomes 100000.
                        NvApiLib.SetPStatesInfoGpuFrequencyDelta((uint)config.GpuIndex, setting.CoreClock * 1000);
                    }
                    if (config.IsMemoryClockAdjustable)
                    {
                        NvApiLib.SetPStatesInfoMemFrequencyDelta((uint)config.GpuIndex, setting.MemoryClock * 1000);
                    }
                }
                else
                {
                    // With no setting for the mode both offsets go back to 0, whatever the
                    // adjustability flags say.
                    NvApiLib.SetPStatesInfoGpuFrequencyDelta((uint)config.GpuIndex, 0);
                    NvApiLib.SetPStatesInfoMemFrequencyDelta((uint)config.GpuIndex, 0);
                }
            }
        }

        public void SetDefinedFanCurve(GpuKnobMode knobMode)
        {
            // Calls within 500 ms of the last completed run return at once; the timestamp is
            // updated only when the body runs.
            if (DateTime.Now - _updateTimeStamp < TimeSpan.FromMilliseconds(500))
            {
                return;
            }

            GpuKnobMode currentMode = (knobMode == GpuKnobMode.Custom ? this.customSettingMode : knobMode);

            foreach (GpuConfiguration config in this.configList)
            {
                if (config.IsControlFan)
                {
                    bool isResetFan = true;

                    // A fixed fan level is used only for these pairs: Overclocking on type "X",
                    // and Gaming or Silent on type "M". For example, Gaming on type "X" falls
                    // through to the reset below.
                    if (currentMode == GpuKnobMode.Overclocking && config.Type.Equals("X") ||
                        currentMode == GpuKnobMode.Gaming && config.Type.Equals("M") ||
                        currentMode == GpuKnobMode.Silent && config.Type.Equals("M"))
                    {

                        List<FanCurvePoint> list = new List<FanCurvePoint>();

                        if (currentMode != GpuKnobMode.Silent)
                        {
                            list = GetFanFullPointList(config, currentMode);
                        }
                        else
                        {
                            // Silent falls back to the Gaming curve when it has no points of its
                            // own.
                            List<FanCurvePoint> list1 = GetFanFullPointList(config, GpuKnobMode.Silent);
                            if (list1.Count > 0)
                            {
                                list = list1;
                            }
                            else
                            {
                                List<FanCurvePoint> list2 = GetFanFullPointList(config, GpuKnobMode.Gaming);
                                if (list2.Count > 0)
                                {
                                    list = list2;
                                }
                            }
                        }

                        if (list.Count > 0)
                        {
                            GpuStatusMonitor statusMonitor = this.monitorList.Find(gpu => (gpu.GpuIndex == config.GpuIndex));
                            if (statusMonitor != null && statusMonitor.UpdateTemperature())
                            {
                                // The point is chosen by exact temperature match with the current
                                // GPU reading.
                                FanCurvePoint point = list.Find(p => p.Temperature == statusMonitor.CurrentTemperature);
                                if (point.FanDuty > 0)
                                {
                                    isResetFan = false;

                                    // A positive duty sets a manual cooler level; a zero duty
                                    // leaves isResetFan true.
                                    NvApiLib.SetCoolerLevels((uint)config.GpuIndex, (uint)0, true, (uint)point.FanDuty);
                                }
                            }
                        }
                    }

                    // Every path that sets no level hands the fan back to default control.
                    if (isResetFan)
                    {
                        NvApiLib.SetCoolerLevels((uint)config.GpuIndex, (uint)0, false, 0);
                    }
                }
            }

            _updateTimeStamp = DateTime.Now;
        }

        private static List<FanCurvePoint> GetFanFullPointList(GpuConfiguration config, GpuKnobMode mode)
        {
            GpuSetting setting = config.SettingList.Find(set => (set.KnobMode == mode));
            // An empty list means no setting for the mode; callers treat that as no curve.
            return setting != null ? setting.FanFullPointList : new List<FanCurvePoint>();
        }

        #endregion
    }
}
