/*
 * Drives CPU power limits, core ratios and the OS power scheme through the XTU tuning SDK, with
 * one CpuSetting per knob mode grouped inside a CpuConfiguration. The CpuModeManager constructor
 * starts the XTU service, reads basic CPU facts from a CpuStatusMonitor, looks up tuning control
 * IDs by their display names, and derives default minimum and maximum core ratios and a maximum
 * speed. It then calls LoadConfiguration and applies the mode stored in the registry.
 * LoadConfiguration replaces the shared setting list, may adjust those derived ratios, and builds
 * a Custom setting from the default mode when none is saved. If the constructor stops early,
 * LoadConfiguration is not called and the setting list stays empty. GpioHardwareButton holds the
 * coordinates the manager passes to an IIOController to read or toggle a hardware button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Management;
using System.Globalization;
using Intel.Overclocking.SDK;
using Microsoft.Win32;

namespace OCFanKnobLibrary
{
    /// <summary>
    /// One setting group of CPU power.
    /// </summary>
    public class CpuSetting
    {
        /// <summary>
        /// Knob mode of setting.
        /// </summary>
        public CpuKnobMode KnobMode { set; get; }

        /// <summary>
        /// Processor Core IccMax (A)
        /// </summary>
        public double ProcessorCoreIccMax { internal set; get; }

        /// <summary>
        /// Turbo Boost Power Time Window (in Sec)
        /// </summary>
        public double TurboBoostPowerTimeWindow { internal set; get; }

        /// <summary>
        /// Turbo Boost Power Max (W)
        /// </summary>
        public double TurboBoostPowerMax { internal set; get; }

        /// <summary>
        /// Turbo Boost Short Power Max (W)
        /// </summary>
        public double TurboBoostShortPowerMax { internal set; get; }

        /// <summary>
        /// Turbo Boost Short Power Max (default:true)
        /// </summary>
        public bool IsTurboBoostShortPowerMaxEnabled { internal set; get; }

        /// <summary>
        /// Power plan of this KnobMode.
        /// </summary>
        public PowerPlanType PowerPlan { internal set; get; }

        /// <summary>
        /// Active Cores Ratio List (1-8). 0 is skip this CPU core.
        /// Asserted that: ListCount = Physical cores count. 
        /// </summary>
        public List<UInt32> ActiveCoresRatioList { internal set; get; }

        /// <summary>
        /// Stores every power value as given and starts with an empty ratio list. Index i of
        /// ActiveCoresRatioList is later paired with the i-th active-cores control ID the manager
        /// found. A value of 0 at an index means ApplyCpuSetting writes nothing for that slot.
        /// </summary>
        public CpuSetting(CpuKnobMode knobMode, double coreIccMax, double powerTimeWindow, double powerMax, double shortPowerMax, bool isShortPowerMaxEnabled, PowerPlanType powerPlan)
        {
            this.KnobMode = knobMode;
            this.ProcessorCoreIccMax = coreIccMax;
            this.TurboBoostPowerTimeWindow = powerTimeWindow;
            this.TurboBoostPowerMax = powerMax;
            this.TurboBoostShortPowerMax = shortPowerMax;
            this.IsTurboBoostShortPowerMaxEnabled = isShortPowerMaxEnabled;
            this.PowerPlan = powerPlan;
            this.ActiveCoresRatioList = new List<uint>();
        }

        /// <summary>
        /// Defaults to Gaming mode, zero power values, the short power max enabled and the Default
        /// power plan. ApplyCpuSetting only sends power values above 0, so a setting built this way
        /// leaves XTU's current limits unchanged.
        /// </summary>
        public CpuSetting()
        {
            this.KnobMode = CpuKnobMode.Gaming;
            this.ProcessorCoreIccMax = 0;
            this.TurboBoostPowerTimeWindow = 0;
            this.TurboBoostPowerMax = 0;
            this.TurboBoostShortPowerMax = 0;
            this.IsTurboBoostShortPowerMaxEnabled = true;
            this.PowerPlan = PowerPlanType.Default;
            this.ActiveCoresRatioList = new List<uint>();
        }
    }

    /// <summary>
    /// Hardware Button Is Fan Knob Interface device with custom features
    /// in Intel platform RVP.
    /// </summary>
    public class GpioHardwareButton
    {
        /// <summary>
        /// The four Get values are passed, in this order, to
        /// IIOController.GetGpioHardwareButtonState by CpuModeManager.GetHardwareButtonState to
        /// read the button.
        /// </summary>
        public Int16 GetPageOffset { internal set; get; }
        public Int16 GetIndexOffset { internal set; get; }
        public UInt16 GetDataOffset { internal set; get; }
        public UInt16 GetDataVerifyBit { internal set; get; }
        /// <summary>
        /// The four Set values are passed, in this order, to
        /// IIOController.SwitchGpioHardwareButtonState by CpuModeManager.SwitchHardwareButtonState
        /// to toggle the button.
        /// </summary>
        public Int16 SetPageOffset { internal set; get; }
        public Int16 SetIndexOffset { internal set; get; }
        public UInt16 SetDataOffset { internal set; get; }
        public UInt16 SetDataSettingBit { internal set; get; }

        /// <summary>
        /// Copies the read and write coordinates as given, with no range checks.
        /// </summary>
        public GpioHardwareButton(Int16 getPageOffset, Int16 getIndexOffset, UInt16 getDataOffset, UInt16 getDataVerifyBit,
            Int16 setPageOffset, Int16 setIndexOffset, UInt16 setDataOffset, UInt16 setDataSettingBit)
        {
            this.GetPageOffset = getPageOffset;
            this.GetIndexOffset = getIndexOffset;
            this.GetDataOffset = getDataOffset;
            this.GetDataVerifyBit = getDataVerifyBit;
            this.SetPageOffset = setPageOffset;
            this.SetIndexOffset = setIndexOffset;
            this.SetDataOffset = setDataOffset;
            this.SetDataSettingBit = setDataSettingBit;
        }

        /// <summary>
        /// Sets every coordinate to 0. LoadConfiguration treats any non-null HardwareButton as
        /// present, so a configuration holding an instance built here still sets HasHardwareButton
        /// to true.
        /// </summary>
        public GpioHardwareButton()
        {
            this.GetPageOffset = 0;
            this.GetIndexOffset = 0;
            this.GetDataOffset = 0;
            this.GetDataVerifyBit = 0;
            this.SetPageOffset = 0;
            this.SetIndexOffset = 0;
            this.SetDataOffset = 0;
            this.SetDataSettingBit = 0;
        }
    }

    /// <summary>
    /// Configuration of one CPU.
    /// </summary>
    public class CpuConfiguration
    {
        /// <summary>
        /// Model Name of Platform System (original from source):
        /// For Searching.
        /// </summary>
        public string ModelName { internal set; get; }
        public string ChipsetInfo { internal set; get; }

        /// <summary>
        /// Name of Processor Entryin Intel XTU:
        /// For Executing.
        /// </summary>
        public string CpuName { internal set; get; }
        /// <summary>
        /// IO Controller Model Instance
        /// </summary>
        public IIOController IOController { internal set; get; }
        /// <summary>
        /// Check status of Hardware Button for a Knob function.
        /// </summary>
        public GpioHardwareButton HardwareButton { internal set; get; }
        /// <summary>
        /// The Cooler Type for setting other features:
        /// </summary>
        public FanCoolerType CoolerType { internal set; get; }
        /// <summary>
        /// Default Mode:
        /// </summary>
        public CpuKnobMode DefaultKnobMode { internal set; get; }
        /// <summary>
        /// CPU Power Setting List
        /// </summary>
        public List<CpuSetting> SettingList { internal set; get; }

        /// <summary>
        /// DefaultKnobMode is not a parameter and is always Gaming here. LoadConfiguration copies
        /// it into the manager, where it decides which mode's setting seeds Custom and which mode
        /// to use when the registry holds none.
        /// </summary>
        public CpuConfiguration(string modelName, string chipsetInfo, string cpuName,
            IIOController ioController, GpioHardwareButton hardwareButton, FanCoolerType coolerType,
            List<CpuSetting> settingList)
        {
            this.ModelName = modelName;
            this.ChipsetInfo = chipsetInfo;
            this.CpuName = cpuName;
            this.IOController = ioController;
            this.HardwareButton = hardwareButton;
            this.CoolerType = coolerType;
            this.SettingList = settingList;
            DefaultKnobMode = CpuKnobMode.Gaming;
        }

        /// <summary>
        /// An empty configuration. Its null HardwareButton and IOController make
        /// GetHardwareButtonState return false, and its empty SettingList makes LoadConfiguration
        /// mark the CPU as unsupported.
        /// </summary>
        public CpuConfiguration()
        {
            this.ModelName = "";
            this.ChipsetInfo = "";
            this.CpuName = "";
            this.IOController = null;
            this.HardwareButton = null;
            this.CoolerType = FanCoolerType.All;
            this.SettingList = new List<CpuSetting>();
            DefaultKnobMode = CpuKnobMode.Gaming;
        }
    }

    /// <summary>
    /// CPU mode manager:
    /// Interface of power management through Hardware support.
    /// </summary>
    public class CpuModeManager
    {
        /// <summary>
        /// Raised at the end of every LoadConfiguration call, including unsupported ones. The boxed
        /// loadFromXml flag is passed as the sender and the event args are null, so handlers must
        /// cast the sender to bool.
        /// </summary>
        public event EventHandler OnConfigFileLoaded;

        /// <summary>
        /// Set by ApplyKnobMode and, during construction, from the registry value "CpuKnobMode".
        /// ApplyCpuSetting takes its mode as a parameter and does not update this field.
        /// </summary>
        private CpuKnobMode knobMode;
        public CpuKnobMode KnobMode { get { return knobMode; } }

        /// <summary>
        /// Changed only when PowerPlanUtility.SetActivePowerScheme reports success, or by
        /// SetPowerPlan for Custom mode, which records the plan without activating it.
        /// </summary>
        private PowerPlanType currentPowerPlan;
        public PowerPlanType CurrentPowerPlan { get { return currentPowerPlan; } }

        private CpuConfiguration cpuConfig;

        /// <summary>
        /// Starts empty. LoadConfiguration replaces it with the configuration's SettingList
        /// reference, so edits made through the manager also change cpuConfig.SettingList.
        /// </summary>
        private List<CpuSetting> cpuSettingList = new List<CpuSetting>();
        /// <summary>
        /// Tell caller if this cpu is supported.
        /// By inner database or registry.
        /// </summary>
        private bool isSupported;
        /// <summary>
        /// True only when the loaded configuration has at least one setting. It stays false if the
        /// constructor stopped before LoadConfiguration.
        /// </summary>
        public bool IsSupported { get { return isSupported; } }

        private bool isCoreRatioAdjustable;
        public bool IsCoreRatioAdjustable { get { return isCoreRatioAdjustable; } }

        /// <summary>
        /// Only for display.
        /// </summary>
        private string fullName = "";
        public string FullName { get { return fullName; } }

        private int physicalCoreCount;
        public int PhysicalCoreCount { get { return physicalCoreCount; } }

        /// <summary>
        /// Largest nonzero default ratio read from XTU's active-cores controls. LoadConfiguration
        /// raises it to the Overclocking list's maximum when that is larger. It stays 0 when no
        /// ratio could be read.
        /// </summary>
        private int maxCoreRatio;
        public int MaxCoreRatio { get { return maxCoreRatio; } }

        /// <summary>
        /// Set from XTU's defaults only when every default ratio is nonzero. LoadConfiguration
        /// replaces it with the Gaming list's smallest ratio when that value is above 0 and below
        /// maxCoreRatio.
        /// </summary>
        private int minCoreRatio;
        /// <summary>
        /// The deeper conservation setting of cores than power setting.
        /// </summary>
        public int MinCoreRatio { get { return minCoreRatio; } }

        /// <summary>
        /// Derived as ratio times 100, divided by 1000; for example, ratio 48 gives 4.8. The
        /// constructor may instead take XTU's speed control maximum divided by 1000.
        /// </summary>
        private double maxCpuSpeed;
        public double MaxCpuSpeed { get { return maxCpuSpeed; } }

        private bool hasHardwareButton;
        /// <summary>
        /// Status of hardware button state
        /// </summary>
        public bool HasHardwareButton { get { return hasHardwareButton; } }

        /// <summary>
        /// XTU nuget version:
        /// </summary>
        string xtuSdkVersion = "";
        public string XtuSdkVersion { get { return xtuSdkVersion; } }

        /// <summary>
        /// Holds one entry per active-cores control that was found: XTU's maximum for that control,
        /// or 0 when the read failed or the maximum was zero.
        /// </summary>
        private List<uint> defaultActiveCoresRatioList = new List<uint>();

        private CpuKnobMode defaultKnobMode;
        /// <summary>
        /// LoadConfiguration overwrites this from the configuration, so a value set through this
        /// property lasts only until the next load.
        /// </summary>
        public CpuKnobMode DefaultKnobMode { get { return defaultKnobMode; } set { defaultKnobMode = value; } }

        private CpuStatusMonitor statusMonitor;
        public CpuStatusMonitor CpuMonitor { get { return statusMonitor; } }
        private XtuTuning xtuTuning;
        /// <summary>
        /// Active-cores control IDs in ascending core count ("1 Active Core", "2 Active Cores",
        /// ...). Names that were not found are skipped, not stored as 0.
        /// </summary>
        private List<uint> xtuActiveCoresControlIdList = new List<uint>();
        /// <summary>
        /// Per-core control IDs for "Core 0" to "Core 15", in that order, with names that were not
        /// found skipped.
        /// </summary>
        private List<uint> xtuCoreControlIdList = new List<uint>();
        /// <summary>
        /// ApplyCpuSetting writes a power limit only when its control ID is above 0.
        /// </summary>
        private uint xtuPowerMaxControlId;
        private uint xtuShortPowerMaxControlId;
        private uint xtuShortPowerMaxEnableControlId;
        private uint xtuPowerTimeWindowControlId;
        private uint xtuCoreIccMaxControlId;
        private uint xtuMaxCpuSpeedControlId;

        /// <summary>
        /// Running after a successful start. Exception when CPU info or monitoring fails. Otherwise
        /// it holds whatever the last start attempt returned.
        /// </summary>
        public XtuServiceStatus XtuStatus;

        /// <summary>
        /// Each failure path stops the service and returns early. Fields then keep their defaults:
        /// statusMonitor and xtuTuning stay null, and the setting list stays empty.
        /// </summary>
        public CpuModeManager()
        {
            XtuStatus = XtuService.ServiceStatus;
            // Makes at most five start attempts, each passing 5000, and stops as soon as the
            // status is Running. The loop is skipped entirely if the service is already running.
            int retryMax = 5;
            while (XtuStatus != XtuServiceStatus.Running && retryMax > 0)
            {
                XtuStatus = XtuService.StartXtuService(5000);
                retryMax--;
            }

            //assert:
            Log.WriteLine("CpuModeManager.ctor: XTU service is: " + XtuStatus.ToString());
            // If the service is still not running, it is stopped and construction ends. CpuMonitor
            // then returns null.
            if (XtuStatus != XtuServiceStatus.Running)
            {
                XtuService.StopXtuService(5000);
                return;
            }

            statusMonitor = new CpuStatusMonitor();

            isCoreRatioAdjustable = statusMonitor.IsCoreRatioAdjustable;
            fullName = statusMonitor.CpuFullName;
            physicalCoreCount = statusMonitor.CpuPhysicalCoreCount;
            xtuSdkVersion = statusMonitor.XtuSdkVersion;

            //assert:
            Log.WriteLine("CpuModeManager.ctor: CPU basic info:"+fullName + " cores:" + physicalCoreCount.ToString() + " ver:" + xtuSdkVersion);
            // An empty name, a zero core count or an empty SDK version means the monitor could not
            // read the CPU. The status is then marked Exception even though the service had
            // started.
            if (string.IsNullOrWhiteSpace(fullName)
             || physicalCoreCount == 0
             || string.IsNullOrWhiteSpace(xtuSdkVersion))
            {
                XtuService.StopXtuService(5000);
                XtuStatus = XtuServiceStatus.Exception;
                return;
            }

            // After the first read, up to five retries are made, each followed by a one-second
            // sleep. That allows up to six reads and about five seconds of waiting.
            retryMax = 5;
            bool result = statusMonitor.UpdateStatusListValue();
            while (result == false && retryMax>0)
            {
                result = statusMonitor.UpdateStatusListValue();
                System.Threading.Thread.Sleep(1000);
                retryMax--;
            }

            Log.WriteLine("CpuModeManager.ctor: XTU monitoring is ready: " + result.ToString());
            if (result == false)
            {
                XtuService.StopXtuService(5000);
                XtuStatus = XtuServiceStatus.Exception;
                return;
            }

            // Created only after monitoring works. Each power-related control ID is resolved from
            // its display name here, and the IDs are reused by every later apply call.
            xtuTuning = new XtuTuning();

            xtuTuning.FindTuningControlId("Turbo Boost Power Max", out xtuPowerMaxControlId);
            xtuTuning.FindTuningControlId("Turbo Boost Short Power Max", out xtuShortPowerMaxControlId);
            xtuTuning.FindTuningControlId("Turbo Boost Short Power Max Enable", out xtuShortPowerMaxEnableControlId);
            xtuTuning.FindTuningControlId("Turbo Boost Power Time Window", out xtuPowerTimeWindowControlId);
            xtuTuning.FindTuningControlId("Processor Core IccMax", out xtuCoreIccMaxControlId);
            xtuTuning.FindTuningControlId("Max Turbo Boost CPU Speed", out xtuMaxCpuSpeedControlId);

            UInt32 id;
            bool find = false;

            // Slot 0 tries "1 Active Core" and falls back to "Processor Core Ratio" when that
            // lookup fails or gives ID 0. Slots 1 to 15 try "2 Active Cores" to "16 Active Cores".
            // Because misses are skipped, list position i matches i+1 active cores only if every
            // lower name was found.
            for (int count = 0; count < 16; count++)
            {
                if (count == 0)
                {
                    find = xtuTuning.FindTuningControlId("1 Active Core", out id);
                    if (find == false || id == 0)
                        find = xtuTuning.FindTuningControlId("Processor Core Ratio", out id);
                }
                else
                {
                    find = xtuTuning.FindTuningControlId((count + 1).ToString(CultureInfo.InvariantCulture) + " Active Cores", out id);
                }

                if (find && id > 0)
                    xtuActiveCoresControlIdList.Add(id);
            }

            UInt32 id2;
            // Looks up per-core controls "Core 0" to "Core 15" with invariant-culture numbers,
            // keeping only found IDs above 0.
            for (int count = 0; count < 16; count++)
            {
                find = xtuTuning.FindTuningControlId("Core " + count.ToString(CultureInfo.InvariantCulture), out id2);
                if (find && id2 > 0)
                    xtuCoreControlIdList.Add(id2);
            }

            //Max Ratio support:

            bool res = false;
            decimal currentValue, minValue, maxValue;
            String str = "";
            // Records each active-cores control's XTU maximum as its default ratio, with 0 marking
            // a failed read. str collects the values for the log, for example "48,48,46,".
            foreach (uint vID in xtuActiveCoresControlIdList)
            {
                res = xtuTuning.GetTuningControlValue(vID, out currentValue, out minValue, out maxValue);
                if (res && maxValue != decimal.Zero)
                    defaultActiveCoresRatioList.Add((uint)maxValue);
                else
                    defaultActiveCoresRatioList.Add((uint)0);
                str = str + defaultActiveCoresRatioList.Last().ToString() + ",";
            }
            // Zero entries cannot raise the maximum, but any zero blocks the minimum. For example,
            // [48,46,0] sets maxCoreRatio to 48 and leaves minCoreRatio at 0.
            if (defaultActiveCoresRatioList.Count > 0 && defaultActiveCoresRatioList.Max() > 0)
                maxCoreRatio = (int)defaultActiveCoresRatioList.Max();
            if (defaultActiveCoresRatioList.Count > 0 && defaultActiveCoresRatioList.Min() > 0)
                minCoreRatio = (int)defaultActiveCoresRatioList.Min();

            //Max CPU Speed:

            res = xtuTuning.GetTuningControlValue(xtuMaxCpuSpeedControlId, out currentValue, out minValue, out maxValue);
            // The speed control's maximum is used only when it exceeds ratio times 100. For
            // example, with ratio 48 the threshold is 4800: a maximum of 5000 gives 5.0, otherwise
            // the result is 4.8.
            if (res && maxValue > decimal.Zero && maxValue > (decimal)(maxCoreRatio * 100))
                maxCpuSpeed = (double)maxValue / 1000.0;
            else
                maxCpuSpeed = (double)(maxCoreRatio * 100) / 1000.0;

            //assert:

            Log.WriteLine("CpuModeManager.ctor: XTU default active cores ratio=" + str);
            Log.WriteLine("CpuModeManager.ctor: XTU default minCoreRatio=" + minCoreRatio.ToString() + " maxCoreRatio=" + maxCoreRatio.ToString() + " maxCpuSpeed=" + maxCpuSpeed.ToString());

            //Core ratios below the max core ratio are forced up to it:

            LoadConfiguration(false);

            // LoadConfiguration has already run at this point, so maxCoreRatio may include the
            // Overclocking raise. Each per-core control reading below it is set to it one at a
            // time, and IndexOf supplies the control's position for the log.
            foreach (uint vID in xtuCoreControlIdList)
            {
                res = xtuTuning.GetTuningControlValue(vID, out currentValue, out minValue, out maxValue);
                //first log:
                Log.WriteLine("CpuModeManager.ctor: XTU default Core "+ xtuCoreControlIdList.IndexOf(vID) +"="+ currentValue + " result=" + res.ToString());
                // For example, a core reading 45 with maxCoreRatio 48 is set to 48. The pending
                // flag is not used afterwards.
                if (res && currentValue < (decimal)maxCoreRatio)
                {
                    bool pending = false;
                    res = xtuTuning.SetTuningControlValue(vID, (decimal)maxCoreRatio, out pending);
                    //assert:
                    Log.WriteLine("CpuModeManager.ctor: XTU change Core " + xtuCoreControlIdList.IndexOf(vID) + " to " + maxCoreRatio.ToString() + " result=" + res.ToString());
                }
            }

            //Get knob mode from startup:

            Object modeValue = null;
            // Reads the DWord "CpuKnobMode" under path "\\". Any stored integer is cast to the
            // enum as is, and a missing value falls back to the configuration's default mode.
            RegistryUtility.GetOCFanKnobKeyValue("CpuKnobMode", out modeValue, RegistryValueKind.DWord, "\\");
            if (modeValue != null)
                knobMode = (CpuKnobMode)(int)modeValue;
            else
                knobMode = defaultKnobMode;
            Log.WriteLine("CpuModeManager.ctor: startup mode=" + knobMode.ToString());
            // Writes the startup mode's ratios and limits to XTU and switches the power scheme.
            // Unlike ApplyKnobMode, it does not write the mode back to the registry.
            ApplyCpuSetting(knobMode);
        }

        /// <summary>
        /// Load from Xml file, 
        /// or merge more setting for different knob mode from registry.
        /// </summary>
        public void LoadConfiguration(bool isReloadXmlFile = false)
        {
            // loadFromXml is filled by CpuDataProcedure and only reported through
            // OnConfigFileLoaded.
            bool loadFromXml = false;
            cpuConfig = CpuDataProcedure.GetCurrentModelCpuConfig(isReloadXmlFile, out loadFromXml);
            // The manager's list becomes the newly loaded configuration's list, so settings
            // previously edited in memory through the manager are no longer referenced.
            cpuSettingList = cpuConfig.SettingList;

            // isSupported and hasHardwareButton are recomputed on every load, so a reload can
            // change both.
            isSupported = (cpuSettingList.Count > 0);
            hasHardwareButton = (cpuConfig.HardwareButton != null);
            defaultKnobMode = cpuConfig.DefaultKnobMode;

            if (isSupported)
            {
                // The Overclocking list's highest ratio can only raise maxCoreRatio, never lower
                // it. maxCpuSpeed is then recomputed from the ratio whenever an Overclocking
                // setting exists and maxCoreRatio is above 0, replacing any speed-control value.
                // For example, an Overclocking maximum of 52 against XTU's 48 gives ratio 52 and
                // speed 5.2.
                CpuSetting overclockingSetting = cpuSettingList.Find(
                    (CpuSetting set) => set.KnobMode == CpuKnobMode.Overclocking);
                if (overclockingSetting != null)
                {
                    //adjust:
                    if (overclockingSetting.ActiveCoresRatioList.Count > 0)
                        maxCoreRatio = (int)Math.Max(overclockingSetting.ActiveCoresRatioList.Max(), maxCoreRatio);

                    //assert:
                    if (overclockingSetting.ActiveCoresRatioList.Count > 0)
                        Log.WriteLine("CpuModeManager.ctor: active cores ratio max:" + overclockingSetting.ActiveCoresRatioList.Max().ToString());

                    //adjust: Need Max not Min from this each cpu:
                    if (maxCoreRatio > 0)
                    {
                        maxCpuSpeed = (double)(maxCoreRatio * 100) / 1000.0;
                    }
                }

                // For example, Gaming ratios [40,38] with maxCoreRatio 48 set minCoreRatio to 38.
                // A Gaming minimum of 50, or an empty Gaming list, leaves it unchanged.
                CpuSetting gamingSetting = cpuSettingList.Find(
                    (CpuSetting set) => set.KnobMode == CpuKnobMode.Gaming);
                if (gamingSetting != null)
                {
                    int gamingCoreRatio = 0;

                    if (gamingSetting.ActiveCoresRatioList.Count > 0)
                        gamingCoreRatio = (int)gamingSetting.ActiveCoresRatioList.Min();

                    if (gamingSetting.ActiveCoresRatioList.Count > 0)
                        Log.WriteLine("CpuModeManager.ctor: active cores ratio min:" + gamingSetting.ActiveCoresRatioList.Min().ToString());

                    if (gamingCoreRatio > 0 && gamingCoreRatio < maxCoreRatio)
                    {
                        minCoreRatio = gamingCoreRatio;
                    }
                }

                Log.WriteLine("CpuModeManager.ctor: CPU setting minCoreRatio=" + minCoreRatio.ToString() + " maxCoreRatio=" + maxCoreRatio.ToString() + " maxCpuSpeed=" + maxCpuSpeed.ToString());

                //Custom setting: to generate from registry:

                CpuSetting customSetting = cpuSettingList.Find(
                    (CpuSetting data) => data.KnobMode == CpuKnobMode.Custom);

                // When the configuration has no Custom setting, the one saved in the registry is
                // used instead.
                if (customSetting == null)
                    customSetting = CpuDataProcedure.GetCpuSettingFromRegistry(CpuKnobMode.Custom);

                // An empty Custom ratio list is seeded from Overclocking when that is the default
                // mode, and from Gaming otherwise. The power values are copied, but
                // TurboBoostPowerTimeWindow is not.
                if (customSetting.ActiveCoresRatioList.Count == 0)
                {
                    CpuSetting defaultSetting = (defaultKnobMode == CpuKnobMode.Overclocking) 
                        ? overclockingSetting : gamingSetting;

                    if (defaultSetting != null)
                    {
                        customSetting.KnobMode = CpuKnobMode.Custom;
                        customSetting.ProcessorCoreIccMax = defaultSetting.ProcessorCoreIccMax;
                        customSetting.TurboBoostPowerMax = defaultSetting.TurboBoostPowerMax;
                        customSetting.TurboBoostShortPowerMax = defaultSetting.TurboBoostShortPowerMax;
                        customSetting.IsTurboBoostShortPowerMaxEnabled = defaultSetting.IsTurboBoostShortPowerMaxEnabled;
                        // The registry plan is looked up for the manager's knobMode field, not for
                        // Custom. During construction that field has not yet been read from the
                        // registry. A Default result falls back to the source setting's plan.
                        customSetting.PowerPlan = CpuDataProcedure.GetPowerPlanFromRegistry(knobMode);
                        if (customSetting.PowerPlan == PowerPlanType.Default)
                            customSetting.PowerPlan = defaultSetting.PowerPlan;

                        customSetting.ActiveCoresRatioList.Clear();
                        // Ratios are copied only when the source list length equals the physical
                        // core count. ToList makes a separate list, so later Custom edits do not
                        // change the source mode. Only this path saves the seeded setting to the
                        // registry; otherwise Custom stays empty.
                        if (defaultSetting.ActiveCoresRatioList.Count == physicalCoreCount)
                        {
                            customSetting.ActiveCoresRatioList = defaultSetting.ActiveCoresRatioList.ToList<uint>();
                            
                            //assert:
                            Log.WriteLine("CpuModeManager.ctor: Generate default setting for custom mode from " + defaultKnobMode.ToString());

                            CpuDataProcedure.SetCpuSettingToRegistry(customSetting);
                        }
                        else
                        {
                            //assert:
                            Log.WriteLine("CpuModeManager.ctor: ERROR! default active cores ratio can not be assigned from different core count in " + defaultKnobMode.ToString());
                        }
                    }
                    else
                    {
                        //assert:
                        Log.WriteLine("CpuModeManager.ctor: ERROR! default setting can not be assigned from empty data in " + defaultKnobMode.ToString());
                    }
                }

                // Custom is appended only when the list lacks it. A Custom setting from the
                // configuration was edited in place above, so it is never added twice.
                if (cpuSettingList.Find(
                    (CpuSetting data) => data.KnobMode == CpuKnobMode.Custom) == null)
                    cpuSettingList.Add(customSetting);
            }

            // Raised even when the CPU is unsupported.
            if (OnConfigFileLoaded != null)
                OnConfigFileLoaded(((object)loadFromXml), null);
        }

        /// <summary>
        /// Applies the mode first and then persists it, so the registry records the mode even when
        /// nothing in XTU changed.
        /// </summary>
        public void ApplyKnobMode(CpuKnobMode mode)
        {
            this.knobMode = mode;

            ApplyCpuSetting(knobMode);
            RegistryUtility.SetOCFanKnobKeyValue("CpuKnobMode", (int)knobMode, RegistryValueKind.DWord, "\\");
        }

        /// <summary>
        /// Returns the live list entry, or null when the mode has no setting. Changing the returned
        /// object changes the manager's state directly.
        /// </summary>
        public CpuSetting GetCpuSetting(CpuKnobMode knobMode)
        {
            return cpuSettingList.Find(
                (CpuSetting set) => set.KnobMode == knobMode);
        }

        /// <summary>
        /// Matches by KnobMode and copies every field except KnobMode and
        /// TurboBoostPowerTimeWindow. The ratio list is shared by reference with the caller's
        /// object. Nothing is sent to XTU or the registry. An unmatched setting is appended itself.
        /// </summary>
        public void SetCpuSetting(CpuSetting setting)
        {
            //save:
            CpuSetting findSetting = cpuSettingList.Find(
                                (CpuSetting set) => set.KnobMode == setting.KnobMode);
            if (findSetting != null)
            {
                findSetting.ProcessorCoreIccMax = setting.ProcessorCoreIccMax;
                findSetting.TurboBoostPowerMax = setting.TurboBoostPowerMax;
                findSetting.TurboBoostShortPowerMax = setting.TurboBoostShortPowerMax;
                findSetting.IsTurboBoostShortPowerMaxEnabled = setting.IsTurboBoostShortPowerMaxEnabled;
                findSetting.PowerPlan = setting.PowerPlan;
                findSetting.ActiveCoresRatioList = setting.ActiveCoresRatioList;
            }
            else
            {
                cpuSettingList.Add(setting);
            }
        }

        /// <summary>
        /// Falls back to the Gaming setting when the requested mode has none, and sends all values
        /// in one batch call. The power plan is still chosen for the requested mode, not for the
        /// fallback.
        /// </summary>
        public void ApplyCpuSetting(CpuKnobMode knobMode)
        {
            CpuSetting cpuSetting = cpuSettingList.Find(
                (CpuSetting set) => set.KnobMode == knobMode);

            if (cpuSetting == null)
                cpuSetting = cpuSettingList.Find(
                    (CpuSetting set) => set.KnobMode == CpuKnobMode.Gaming);

            if (cpuSetting != null)
            {
                // Every ID added must be distinct, because Dictionary.Add throws ArgumentException
                // on a repeated key.
                Dictionary<UInt32, decimal> setList = new Dictionary<UInt32, decimal>();
                if (cpuSetting.ActiveCoresRatioList.Count > 0)
                {
                    // Per-core controls reading below the highest target ratio are raised to it in
                    // the same batch. For example, targets [48,46,44] and a core reading 45 give
                    // that core 48.
                    uint maxActiveCoresRatio = cpuSetting.ActiveCoresRatioList.Max();

                    //Cores below the max active cores ratio are set to it first:

                    foreach (uint vID in xtuCoreControlIdList)
                    {
                        Decimal currentValue, minValue, maxValue;
                        bool res = xtuTuning.GetTuningControlValue(vID, out currentValue, out minValue, out maxValue);
                        if (res && currentValue < maxActiveCoresRatio)
                            setList.Add(vID, (Decimal)maxActiveCoresRatio);
                    }

                    // Zero entries are skipped. Entries beyond the number of found active-cores
                    // controls are ignored.
                    for (int index = 0; index < cpuSetting.ActiveCoresRatioList.Count; index++)
                    {
                        if (cpuSetting.ActiveCoresRatioList[index] > 0 && index < xtuActiveCoresControlIdList.Count)
                            setList.Add(xtuActiveCoresControlIdList[index], (Decimal)cpuSetting.ActiveCoresRatioList[index]);
                    }
                }

                // Each limit is sent only when its control ID was found and its value is above 0,
                // so zeros keep XTU's current value. The short-power enable flag is not part of
                // this batch.
                if (xtuPowerMaxControlId > 0 && cpuSetting.TurboBoostPowerMax > 0)
                {
                    setList.Add(xtuPowerMaxControlId, (decimal)cpuSetting.TurboBoostPowerMax);
                }
                if (xtuShortPowerMaxControlId > 0 && cpuSetting.TurboBoostShortPowerMax > 0)
                {
                    setList.Add(xtuShortPowerMaxControlId, (decimal)cpuSetting.TurboBoostShortPowerMax);
                }
                if (xtuCoreIccMaxControlId > 0 && cpuSetting.ProcessorCoreIccMax > 0)
                {
                    setList.Add(xtuCoreIccMaxControlId, (decimal)cpuSetting.ProcessorCoreIccMax);
                }
                if (xtuPowerTimeWindowControlId > 0 && cpuSetting.TurboBoostPowerTimeWindow > 0)
                {
                    setList.Add(xtuPowerTimeWindowControlId, (decimal)cpuSetting.TurboBoostPowerTimeWindow);
                }

                // The batch is sent only when it holds at least one value. Neither the return
                // value nor the pending flag affects what follows.
                if (setList.Count > 0)
                {
                    //last:
                    bool pending = false;
                    xtuTuning.SetMultiTuningControlsValue(setList, out pending);
                }
            }

            // Runs even when no setting was found, so a missing mode still changes the power
            // scheme.
            ApplyPowerPlan(knobMode);
        }

        /// <summary>
        /// Gives the same plan choice as ApplyPowerPlan without applying anything. A mode with no
        /// setting and no case below yields Default.
        /// </summary>
        public PowerPlanType GetPowerPlan(CpuKnobMode knobMode)
        {
            PowerPlanType plan = PowerPlanType.Default;
            CpuSetting cpuSetting = cpuSettingList.Find(
                        (CpuSetting set) => set.KnobMode == knobMode);
            if (cpuSetting != null)
            {
                plan = cpuSetting.PowerPlan;
            }
            else
            {
                switch (knobMode)
                {
                    case CpuKnobMode.Overclocking:
                        plan = PowerPlanType.HighPerformance;
                        break;
                    case CpuKnobMode.Gaming:
                        plan = PowerPlanType.Balanced;
                        break;
                    case CpuKnobMode.Silent:
                        plan = PowerPlanType.PowerSaver;
                        break;
                    case CpuKnobMode.Custom:
                        plan = CpuDataProcedure.GetPowerPlanFromRegistry(knobMode);
                        break;
                }

                //assert:
                Log.WriteLine("GetPowerPlan auto: mode=" + knobMode.ToString() + " no CPU setting, use default behavior plan:" + plan.ToString());
            }
            return plan;
        }

        /// <summary>
        /// Need an internal setting involved PowerPlan:
        /// </summary>
        /// <param name="knobMode"></param>
        /// <param name="powerPlan"></param>
        public void SetPowerPlan(CpuKnobMode knobMode, PowerPlanType powerPlan)
        {
            // Only Custom is stored. For any other mode the method changes nothing.
            // currentPowerPlan is updated without activating the scheme, and the plan is also
            // written to the registry.
            if (knobMode == CpuKnobMode.Custom)
            {
                CpuSetting findSetting = cpuSettingList.Find(
                                    (CpuSetting set) => set.KnobMode == knobMode);
                if (findSetting != null)
                {
                    findSetting.PowerPlan = powerPlan;
                }

                currentPowerPlan = powerPlan;
            }

            if (knobMode == CpuKnobMode.Custom)
            {
                CpuDataProcedure.SetPowerPlanToRegistry(knobMode, powerPlan);
            }
             
        }

        /// <summary>
        /// Unlike ApplyCpuSetting, a missing mode does not fall back to the Gaming setting but uses
        /// the fixed mapping below. If SetActivePowerScheme fails, currentPowerPlan keeps its
        /// previous value.
        /// </summary>
        public void ApplyPowerPlan(CpuKnobMode knobMode)
        {
            CpuSetting cpuSetting = cpuSettingList.Find(
                (CpuSetting set) => set.KnobMode == knobMode);

            if (cpuSetting != null)
            {
                bool apply = PowerPlanUtility.SetActivePowerScheme(cpuSetting.PowerPlan);
                if (apply)
                    currentPowerPlan = cpuSetting.PowerPlan;
            }
            else
            {
                PowerPlanType planType = PowerPlanType.Default;
                switch (knobMode)
                {
                    case CpuKnobMode.Overclocking:
                        planType = PowerPlanType.HighPerformance;
                        break;
                    case CpuKnobMode.Gaming:
                        planType = PowerPlanType.Balanced;
                        break;
                    case CpuKnobMode.Silent:
                        planType = PowerPlanType.PowerSaver;
                        break;
                    case CpuKnobMode.Custom:
                        planType = CpuDataProcedure.GetPowerPlanFromRegistry(knobMode);
                        break;
                }

                bool res = PowerPlanUtility.SetActivePowerScheme(planType);
                if (res)
                    currentPowerPlan = planType;

                //assert:                
                Log.WriteLine("ApplyPowerPlan auto: mode=" + knobMode.ToString()
                    +" no CPU setting, use default behavior plan:"+ planType.ToString() 
                    + " res:" + res.ToString());
            }
        }

        /// <summary>
        /// An index inside the list overwrites that entry. Any larger index appends at the end
        /// instead; for example, with 4 entries, index 6 lands at position 4. A negative index
        /// makes the List indexer throw ArgumentOutOfRangeException. Only Custom is saved to the
        /// registry, and nothing reaches XTU until an apply call.
        /// </summary>
        public void SetActiveCoresRatio(CpuKnobMode knobMode, int activeCoresIndex, int activeCoresRatio)
        {
            //save:
            CpuSetting findSetting = cpuSettingList.Find(
                                (CpuSetting set) => set.KnobMode == knobMode);
            if (findSetting != null)
            {
                if (activeCoresIndex < findSetting.ActiveCoresRatioList.Count)
                    findSetting.ActiveCoresRatioList[activeCoresIndex] = (uint)activeCoresRatio;
                else
                    findSetting.ActiveCoresRatioList.Add((uint)activeCoresRatio);
            }

            if (knobMode == CpuKnobMode.Custom && findSetting != null)
                CpuDataProcedure.SetActiveCoresRatioToRegistry(knobMode, findSetting.ActiveCoresRatioList);
        }

        /// <summary>
        /// Overwrites entries pairwise and appends any extra input, keeping stored entries beyond
        /// the input's length. For example, stored [48,46,44,42] with input [50,49] becomes
        /// [50,49,44,42]. Only Custom is saved to the registry.
        /// </summary>
        public void SetActiveCoresRatio(CpuKnobMode knobMode, List<int> activeCoresRatioList)
        {
            //save:
            CpuSetting findSetting = cpuSettingList.Find(
                                (CpuSetting set) => set.KnobMode == knobMode);
            if (findSetting != null)
            {
                for (int index = 0; index < activeCoresRatioList.Count; index++)
                {
                    if (index < findSetting.ActiveCoresRatioList.Count)
                        findSetting.ActiveCoresRatioList[index] = (uint)activeCoresRatioList[index];
                    else
                        findSetting.ActiveCoresRatioList.Add((uint)activeCoresRatioList[index]);
                }
            }

            if (knobMode == CpuKnobMode.Custom && findSetting != null)
                CpuDataProcedure.SetActiveCoresRatioToRegistry(knobMode, findSetting.ActiveCoresRatioList);
        }

        /// <summary>
        /// Apply custom active cores ratio setting to XTU interface.
        /// </summary>
        public void ApplyActiveCoresRatio(CpuKnobMode knobMode)
        {
            // Runs the same ratio steps as ApplyCpuSetting, including the Gaming fallback. It
            // sends no power limits and does not change the power plan.
            CpuSetting cpuSetting = cpuSettingList.Find(
                (CpuSetting set) => set.KnobMode == knobMode);

            if (cpuSetting == null)
                cpuSetting = cpuSettingList.Find(
                    (CpuSetting set) => set.KnobMode == CpuKnobMode.Gaming);

            if (cpuSetting != null)
            {
                Dictionary<UInt32, decimal> setList = new Dictionary<UInt32, decimal>();
                if (cpuSetting.ActiveCoresRatioList.Count > 0)
                {
                    uint maxActiveCoresRatio = cpuSetting.ActiveCoresRatioList.Max();

                    //Cores below the max active cores ratio are set to it first:

                    foreach (uint vID in xtuCoreControlIdList)
                    {
                        Decimal currentValue, minValue, maxValue;
                        bool res = xtuTuning.GetTuningControlValue(vID, out currentValue, out minValue, out maxValue);
                        if (res && currentValue < maxActiveCoresRatio)
                            setList.Add(vID, (Decimal)maxActiveCoresRatio);
                    }

                    for (int index = 0; index < cpuSetting.ActiveCoresRatioList.Count; index++)
                    {
                        if (cpuSetting.ActiveCoresRatioList[index] > 0 && index < xtuActiveCoresControlIdList.Count)
                            setList.Add(xtuActiveCoresControlIdList[index], (Decimal)cpuSetting.ActiveCoresRatioList[index]);
                    }
                }

                if (setList.Count > 0)
                {
                    //last:
                    bool pending = false;
                    xtuTuning.SetMultiTuningControlsValue(setList, out pending);
                }
            }
        }

        /// <summary>
        /// Returns false with activated false when the configuration, button or controller is
        /// missing. Otherwise both the result and activated come from the controller.
        /// </summary>
        public bool GetHardwareButtonState(out bool activated)
        {
            activated = false;

            if(cpuConfig == null || cpuConfig.HardwareButton == null || cpuConfig.IOController == null)
                return false;

            return cpuConfig.IOController.GetGpioHardwareButtonState(
                cpuConfig.HardwareButton.GetPageOffset,
                cpuConfig.HardwareButton.GetIndexOffset,
                cpuConfig.HardwareButton.GetDataOffset,
                cpuConfig.HardwareButton.GetDataVerifyBit, out activated);
        }

        /// <summary>
        /// Requires cpuConfig to be set, which happens in LoadConfiguration. It returns false
        /// without acting when the button or controller is missing.
        /// </summary>
        public bool SwitchHardwareButtonState()
        {
            if (cpuConfig.HardwareButton == null || cpuConfig.IOController == null)
                return false;

            return cpuConfig.IOController.SwitchGpioHardwareButtonState(
                cpuConfig.HardwareButton.SetPageOffset,
                cpuConfig.HardwareButton.SetIndexOffset,
                cpuConfig.HardwareButton.SetDataOffset,
                cpuConfig.HardwareButton.SetDataSettingBit);
        }
    }
}
