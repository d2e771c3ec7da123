// Stand-in for the hardware-sensor library's GPU part (OpenHardwareMonitor.Hardware): the members
// 007's GPUInfo calls. With GPUEnabled, Open finds the NVIDIA GPUs that the GPU API (the NvApi
// stand-in here) reports, and each one's "GPU Core" load sensor reads that API's GPU utilisation.
using System.Collections.Generic;
using OCFanKnobLibrary;

namespace OpenHardwareMonitor.Hardware
{
    public enum HardwareType { Mainboard, CPU, RAM, GpuNvidia, GpuAti, HDD }

    public enum SensorType { Voltage, Clock, Temperature, Load, Fan }

    public interface ISensor
    {
        SensorType SensorType { get; }
        string Name { get; }
        float? Value { get; }
    }

    public interface IHardware
    {
        HardwareType HardwareType { get; }
        IHardware[] SubHardware { get; }
        ISensor[] Sensors { get; }
        void Update();
    }

    public class Computer
    {
        readonly List<IHardware> hardware = new List<IHardware>();

        public bool GPUEnabled { get; set; }

        public IHardware[] Hardware => hardware.ToArray();

        public void Open()
        {
            hardware.Clear();
            if (!GPUEnabled || !NvApiLib.Initialize() || NvApiLib.EnumPhysicalGPUs(out uint count) != NvApiLib.NVAPI_OK)
                return;
            for (uint gpu = 0; gpu < count; gpu++)
                hardware.Add(new NvidiaGpu(gpu));
        }

        public void Close()
        {
            hardware.Clear();
        }
    }

    class NvidiaGpu : IHardware, ISensor
    {
        readonly uint index;

        public NvidiaGpu(uint index) { this.index = index; }

        public HardwareType HardwareType => HardwareType.GpuNvidia;
        public IHardware[] SubHardware => new IHardware[0];
        public ISensor[] Sensors => new ISensor[] { this };
        public SensorType SensorType => SensorType.Load;
        public string Name => "GPU Core";
        public float? Value { get; private set; }

        public void Update()
        {
            Value = NvApiLib.GetDynamicPstatesInfo(index, out int load, out _) == NvApiLib.NVAPI_OK ? load : (float?)null;
        }
    }
}
