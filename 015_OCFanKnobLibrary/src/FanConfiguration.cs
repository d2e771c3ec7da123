/*
 * Plain settings holder for one machine's fan setup: model and chipset text, CPU and cooler types,
 * the IO controller that talks to the fans, the default knob mode, and lists of GPU settings, fan
 * index groups and fan curves. FanModeManager and FanStatusMonitor receive it from
 * FanDataProcedure and use IOController only after checking that it is not null.
 */
using System.Collections.Generic;

namespace OCFanKnobLibrary
{
    public class FanConfiguration
    {
        public string ModelName { get; set; }

        public string ChipsetInfo { get; set; }

        public FanCpuType CpuType { get; set; }

        public FanCoolerType CoolerType { get; set; }

        public IIOController IOController { get; set; }

        public FanKnobMode DefaultKnobMode { get; set; }

        public List<GpuConfiguration> GpuInfoList { get; set; }

        public List<FanInfo> FanInfoList { get; set; }

        public List<FanCurve> FanCurveList { get; set; }

        /// <summary>
        /// The given fan and curve lists are stored as references, not copied, so later edits
        /// through either side affect both. GpuInfoList always starts empty and DefaultKnobMode
        /// always starts as Gaming.
        /// </summary>
        public FanConfiguration(string modelName, string chipsetName, FanCpuType cpuType, FanCoolerType coolerType, IIOController ioController, List<FanInfo> fanInfoList, List<FanCurve> curveList)
        {
            this.ModelName = modelName;
            this.ChipsetInfo = chipsetName;
            this.CpuType = cpuType;
            this.CoolerType = coolerType;
            this.IOController = ioController;
            this.DefaultKnobMode = FanKnobMode.Gaming;
            this.GpuInfoList = new List<GpuConfiguration>();
            this.FanInfoList = fanInfoList;
            this.FanCurveList = curveList;
        }

        /// <summary>
        /// Empty configuration: blank strings, All for both types, no IO controller and empty
        /// lists, so callers can enumerate lists without null checks.
        /// </summary>
        public FanConfiguration()
        {
            this.ModelName = "";
            this.ChipsetInfo = "";
            this.CpuType = FanCpuType.All;
            this.CoolerType = FanCoolerType.All;
            this.IOController = null;
            this.DefaultKnobMode = FanKnobMode.Gaming;
            this.GpuInfoList = new List<GpuConfiguration>();
            this.FanInfoList = new List<FanInfo>();
            this.FanCurveList = new List<FanCurve>();
        }
    }
}
