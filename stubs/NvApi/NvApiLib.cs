// Stand-in for NVIDIA's NVAPI as 015 calls it (NvApiLib): a plain model of one GPU with its PCI
// identity, VBIOS, base/boost clocks with the offsets set on them, p-state, utilisation,
// temperature and a cooler in automatic or manual level.
namespace OCFanKnobLibrary
{
    public static class NvApiLib
    {
        public const int NVAPI_OK = 0;
        public const int NVAPI_ERROR = -1;
        public const int NVAPI_API_NOT_INITIALIZED = -4;
        public const int NVAPI_INVALID_ARGUMENT = -5;
        public const int NVAPI_NOT_SUPPORTED = -104;

        public enum ClockType
        {
            Current = 0,
            Base = 1,
            Boost = 2,
        }

        public static bool IsInitialized { get; set; }

        /// <summary>The model: one GPU, its clocks in kHz, temperature in °C, utilisations and fan at duty per cent.</summary>
        public static class Gpu
        {
            public const uint VendorId = 0x10DE, DeviceId = 0x1B80, SubVendorId = 0x1462, SubSystemId = 0x3362;
            public const string Vbios = "86.04.17.00.5A";
            public const int BaseCoreKHz = 1607000, BoostCoreKHz = 1733000, MemoryKHz = 5005000;
            public static int CoreDeltaKHz, MemoryDeltaKHz;
            public static int Temperature = 55;
            public static int Utilization = 30, FrameBufferUtilization = 20;
            public static bool ManualCooler;
            public static uint CoolerLevel = 40;
        }

        public static bool Initialize()
        {
            IsInitialized = true;
            return true;
        }

        public static void UnInitialize() => IsInitialized = false;

        static int Check(uint gpu) => !IsInitialized ? NVAPI_API_NOT_INITIALIZED : gpu != 0 ? NVAPI_INVALID_ARGUMENT : NVAPI_OK;

        public static int EnumPhysicalGPUs(out uint count)
        {
            count = IsInitialized ? 1u : 0u;
            return IsInitialized ? NVAPI_OK : NVAPI_API_NOT_INITIALIZED;
        }

        /// <summary>deviceId is the device and vendor (high and low word), subSystemId the subsystem and its vendor.</summary>
        public static int GetPCIIdentifiers(uint gpu, out uint deviceId, out uint subSystemId)
        {
            deviceId = Gpu.DeviceId << 16 | Gpu.VendorId;
            subSystemId = Gpu.SubSystemId << 16 | Gpu.SubVendorId;
            return Check(gpu);
        }

        public static int GetVbiosVersionString(uint gpu, out string version)
        {
            version = Gpu.Vbios;
            return Check(gpu);
        }

        public static int GetAllClockFrequencies(uint gpu, ClockType type, out uint coreKHz, out uint memoryKHz)
        {
            bool withDelta = type != ClockType.Base;
            coreKHz = (uint)((type == ClockType.Base ? Gpu.BaseCoreKHz : Gpu.BoostCoreKHz) + (withDelta ? Gpu.CoreDeltaKHz : 0));
            memoryKHz = (uint)(Gpu.MemoryKHz + (withDelta ? Gpu.MemoryDeltaKHz : 0));
            return Check(gpu);
        }

        public static int GetCurrentPstate(uint gpu, out int pstate)
        {
            pstate = 0;
            return Check(gpu);
        }

        public static int GetDynamicPstatesInfo(uint gpu, out int gpuUtilization, out int frameBufferUtilization)
        {
            gpuUtilization = Gpu.Utilization;
            frameBufferUtilization = Gpu.FrameBufferUtilization;
            return Check(gpu);
        }

        public static int GetThermalSettings(uint gpu, out int temperature)
        {
            temperature = Gpu.Temperature;
            return Check(gpu);
        }

        /// <summary>The cooler's level (per cent): the set one when manual, else the driver's own from the temperature.</summary>
        public static int GetCoolerLevel(uint gpu, out uint level)
        {
            level = Gpu.ManualCooler ? Gpu.CoolerLevel : (uint)System.Math.Max(30, Gpu.Temperature - 20);
            return Check(gpu);
        }

        public static int GetTachReading(uint gpu, out uint rpm)
        {
            GetCoolerLevel(gpu, out uint level);
            rpm = level * 30;
            return Check(gpu);
        }

        public static int QueryIlluminationSupport(uint gpu, out bool logo, out bool sli)
        {
            logo = true;
            sli = false;
            return Check(gpu);
        }

        public static int SetPStatesInfoGpuFrequencyDelta(uint gpu, int deltaKHz)
        {
            int status = Check(gpu);
            if (status == NVAPI_OK)
                Gpu.CoreDeltaKHz = deltaKHz;
            return status;
        }

        public static int SetPStatesInfoMemFrequencyDelta(uint gpu, int deltaKHz)
        {
            int status = Check(gpu);
            if (status == NVAPI_OK)
                Gpu.MemoryDeltaKHz = deltaKHz;
            return status;
        }

        /// <summary>A manual level (per cent) holds the fan there; automatic hands it back to the driver.</summary>
        public static int SetCoolerLevels(uint gpu, uint cooler, bool manual, uint level)
        {
            int status = cooler != 0 || level > 100 ? NVAPI_INVALID_ARGUMENT : Check(gpu);
            if (status == NVAPI_OK)
            {
                Gpu.ManualCooler = manual;
                Gpu.CoolerLevel = level;
            }
            return status;
        }
    }
}
