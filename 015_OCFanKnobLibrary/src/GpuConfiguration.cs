using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace OCFanKnobLibrary
{
    /// <summary>
    /// The setup of one GPU model: what the knob may change on it and its setting for each mode.
    /// Type "X" takes a fixed fan curve when overclocking, type "M" in the Gaming and Silent modes.
    /// </summary>
    public class GpuConfiguration
    {
        public string VendorId { get; set; } = "";
        public string DeviceId { get; set; } = "";
        public string SubSystemId { get; set; } = "";
        public string SubVendorId { get; set; } = "";
        public string BiosVersion { get; set; } = "";
        public string Type { get; set; } = "";
        public int GpuIndex { get; set; }
        public List<GpuSetting> SettingList { get; set; } = new List<GpuSetting>();
        public bool IsControlLed { get; set; }
        public bool IsControlFan { get; set; }
        public bool IsCoreClockAdjustable { get; set; }
        public bool IsMemoryClockAdjustable { get; set; }
        public bool IsIlluminationLogoEnabled { get; set; }
        public bool IsIlluminationSliEnabled { get; set; }
    }

    /// <summary>
    /// A mode's clock offsets (MHz) and fan curve (°C, duty per cent).
    /// </summary>
    public class GpuSetting
    {
        public GpuKnobMode KnobMode { get; set; }
        public int CoreClock { get; set; }
        public int MemoryClock { get; set; }
        public List<FanCurvePoint> FanPointList { get; set; } = new List<FanCurvePoint>();
        public List<FanCurvePoint> FanFullPointList { get; set; } = new List<FanCurvePoint>();
    }

    /// <summary>
    /// The GPU catalogue, GpuConfig.xml beside the program:
    /// root/GpuConfigList/GpuConfig[@vendorId,@deviceId,@subSystemId,@subVendorId,@biosVersion,@type,
    /// @isControlLed,@isControlFan,@isCoreClockAdjustable,@isMemoryClockAdjustable] with children
    /// GpuSetting[@knobMode,@coreClock,@memoryClock]/FanCurvePoint[@temperature,@duty].
    /// An empty identity attribute matches any GPU.
    /// </summary>
    public static class GpuDataProcedure
    {
        private static string _xmlFilePath = AppDomain.CurrentDomain.BaseDirectory + @"\GpuConfig.xml";
        private static List<GpuConfiguration> _allConfigList = null;

        public static List<GpuConfiguration> GetGpuConfigList(string vendorId, string deviceId, string subSystemId, string subVendorId,
            string biosVersion, bool isReloadXmlFile, out bool isCopyXmlFile)
        {
            isCopyXmlFile = false;
            if (_allConfigList == null || isReloadXmlFile)
            {
                _allConfigList = LoadConfigList();
                isCopyXmlFile = isReloadXmlFile;
            }
            bool Fits(string wanted, string actual) =>
                string.IsNullOrEmpty(wanted) || (actual ?? "").ToUpperInvariant().Contains(wanted.ToUpperInvariant());
            return _allConfigList.Where(c => Fits(c.VendorId, vendorId) && Fits(c.DeviceId, deviceId) && Fits(c.SubSystemId, subSystemId)
                && Fits(c.SubVendorId, subVendorId) && Fits(c.BiosVersion, biosVersion)).ToList();
        }

        static List<GpuConfiguration> LoadConfigList()
        {
            var list = new List<GpuConfiguration>();
            if (!File.Exists(_xmlFilePath))
                return list;
            try
            {
                var doc = new XmlDocument();
                doc.Load(_xmlFilePath);
                foreach (XmlElement element in doc.SelectNodes("root/GpuConfigList/GpuConfig"))
                {
                    var config = new GpuConfiguration
                    {
                        VendorId = element.GetAttribute("vendorId"),
                        DeviceId = element.GetAttribute("deviceId"),
                        SubSystemId = element.GetAttribute("subSystemId"),
                        SubVendorId = element.GetAttribute("subVendorId"),
                        BiosVersion = element.GetAttribute("biosVersion"),
                        Type = element.GetAttribute("type"),
                        IsControlLed = element.GetAttribute("isControlLed") == "true",
                        IsControlFan = element.GetAttribute("isControlFan") == "true",
                        IsCoreClockAdjustable = element.GetAttribute("isCoreClockAdjustable") == "true",
                        IsMemoryClockAdjustable = element.GetAttribute("isMemoryClockAdjustable") == "true",
                    };
                    foreach (XmlElement settingElement in element.SelectNodes("GpuSetting"))
                    {
                        var setting = new GpuSetting
                        {
                            KnobMode = (GpuKnobMode)Enum.Parse(typeof(GpuKnobMode), settingElement.GetAttribute("knobMode")),
                            CoreClock = int.Parse(settingElement.GetAttribute("coreClock")),
                            MemoryClock = int.Parse(settingElement.GetAttribute("memoryClock")),
                        };
                        foreach (XmlElement point in settingElement.SelectNodes("FanCurvePoint"))
                            setting.FanPointList.Add(new FanCurvePoint { Temperature = short.Parse(point.GetAttribute("temperature")), FanDuty = short.Parse(point.GetAttribute("duty")) });
                        config.SettingList.Add(setting);
                    }
                    list.Add(config);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine("GpuDataProcedure: GpuConfig.xml cannot be read: " + ex.Message);
                list.Clear();
            }
            return list;
        }

        /// <summary>
        /// One point for each whole degree from the first point's temperature to the last's, the duty
        /// interpolated in a straight line between the given points.
        /// </summary>
        public static List<FanCurvePoint> CreateFanCurveFromPoints(List<FanCurvePoint> pointList)
        {
            var full = new List<FanCurvePoint>();
            List<FanCurvePoint> points = pointList.OrderBy(p => p.Temperature).ToList();
            for (int i = 0; i + 1 < points.Count; i++)
            {
                FanCurvePoint from = points[i], to = points[i + 1];
                for (int t = from.Temperature; t < to.Temperature; t++)
                    full.Add(new FanCurvePoint { Temperature = (short)t, FanDuty = (short)Math.Round(from.FanDuty + (double)(to.FanDuty - from.FanDuty) * (t - from.Temperature) / (to.Temperature - from.Temperature)) });
            }
            if (points.Count > 0)
                full.Add(points.Last());
            return full;
        }
    }

    /// <summary>
    /// One NVIDIA GPU's identity (upper-case hex) and telemetry: clocks in kHz, temperature in °C,
    /// utilisation and fan duty in per cent, fan speed in rpm.
    /// </summary>
    public class GpuStatusMonitor
    {
        public int GpuIndex { get; private set; }
        public string VendorId { get; private set; } = "";
        public string DeviceId { get; private set; } = "";
        public string SubSystemId { get; private set; } = "";
        public string SubVendorId { get; private set; } = "";
        public string BiosVersion { get; private set; } = "";
        public int CurrentTemperature { get; private set; }
        public int CurrentCoreClock { get; private set; }
        public int CurrentMemoryClock { get; private set; }
        public int BaseCoreClock { get; private set; }
        public int BaseMemoryClock { get; private set; }
        public int BoostCoreClock { get; private set; }
        public int BoostMemoryClock { get; private set; }
        public int CurrentPState { get; private set; }
        public int GpuUtilization { get; private set; }
        public int FrameBufferUtilization { get; private set; }
        public int CurrentFanDuty { get; private set; }
        public int CurrentFanRpm { get; private set; }

        GpuStatusMonitor(int index)
        {
            GpuIndex = index;
            UpdateDeviceInformation();
        }

        /// <summary>
        /// The GPUs NVAPI finds, with their identity; with updateStatus, their telemetry too.
        /// </summary>
        public static List<GpuStatusMonitor> GetAllStatusMonitorList(bool updateStatus = true)
        {
            var list = new List<GpuStatusMonitor>();
            if (!NvApiLib.IsInitialized)
                NvApiLib.IsInitialized = NvApiLib.Initialize();
            if (NvApiLib.EnumPhysicalGPUs(out uint count) != NvApiLib.NVAPI_OK)
                return list;
            for (int i = 0; i < count; i++)
            {
                var monitor = new GpuStatusMonitor(i);
                if (updateStatus)
                    monitor.UpdateAllStatusValue();
                list.Add(monitor);
            }
            return list;
        }

        public void UpdateDeviceInformation()
        {
            uint gpu = (uint)GpuIndex;
            if (NvApiLib.GetPCIIdentifiers(gpu, out uint device, out uint subSystem) == NvApiLib.NVAPI_OK)
            {
                VendorId = (device & 0xFFFF).ToString("X4");
                DeviceId = (device >> 16).ToString("X4");
                SubVendorId = (subSystem & 0xFFFF).ToString("X4");
                SubSystemId = (subSystem >> 16).ToString("X4");
            }
            if (NvApiLib.GetVbiosVersionString(gpu, out string bios) == NvApiLib.NVAPI_OK)
                BiosVersion = bios.ToUpperInvariant();
        }

        public bool UpdateTemperature()
        {
            bool ok = NvApiLib.GetThermalSettings((uint)GpuIndex, out int temperature) == NvApiLib.NVAPI_OK;
            if (ok)
                CurrentTemperature = temperature;
            return ok;
        }

        public void UpdateAllStatusValue()
        {
            uint gpu = (uint)GpuIndex;
            UpdateTemperature();
            if (NvApiLib.GetAllClockFrequencies(gpu, NvApiLib.ClockType.Current, out uint core, out uint memory) == NvApiLib.NVAPI_OK)
            {
                CurrentCoreClock = (int)core;
                CurrentMemoryClock = (int)memory;
            }
            if (NvApiLib.GetAllClockFrequencies(gpu, NvApiLib.ClockType.Base, out core, out memory) == NvApiLib.NVAPI_OK)
            {
                BaseCoreClock = (int)core;
                BaseMemoryClock = (int)memory;
            }
            if (NvApiLib.GetAllClockFrequencies(gpu, NvApiLib.ClockType.Boost, out core, out memory) == NvApiLib.NVAPI_OK)
            {
                BoostCoreClock = (int)core;
                BoostMemoryClock = (int)memory;
            }
            if (NvApiLib.GetCurrentPstate(gpu, out int pstate) == NvApiLib.NVAPI_OK)
                CurrentPState = pstate;
            if (NvApiLib.GetDynamicPstatesInfo(gpu, out int utilization, out int frameBuffer) == NvApiLib.NVAPI_OK)
            {
                GpuUtilization = utilization;
                FrameBufferUtilization = frameBuffer;
            }
            if (NvApiLib.GetCoolerLevel(gpu, out uint level) == NvApiLib.NVAPI_OK)
                CurrentFanDuty = (int)level;
            if (NvApiLib.GetTachReading(gpu, out uint rpm) == NvApiLib.NVAPI_OK)
                CurrentFanRpm = (int)rpm;
        }
    }
}
