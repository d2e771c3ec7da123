using System.Collections.Generic;

using BravaRex.Common;
using BravaRex.HardwareServices;

namespace BravaRex.HardwareAccessInterfaces
{
    // Major Ironman device interfaces that are used by layers like DeviceAccess and MspCore
    // The use of these interfaces allows the easy replacement of MSR/PCI access
    //  with ACPI hardware access or CPUID.

    // The most basic device that can tune controls
    public interface IHardwareAccessDevice
    {
        // Used to tell us if the harware access details:
        // * to supply a default value
        // * has requirement for real time control
        // * should be registered with the interrupt fanout
        //  in case the algorithm only monitors one device
        bool SuppliesDefaultValue { get; }
        bool IsRealTimeDevice { get; }
        bool PromiscuousListener { get; }

        // Device may be able to write more controls than can be
        // read, since not all controls are on this list, do not
        // assume that all writable controls are here
        IEnumerable<TuningControlData> TuningControls { get; }

        /// <summary>
        /// Callers should check the result for Failure; DontCare means the device reports no
        /// outcome for this write.
        /// </summary>
        WriteResult Write(uint controlId, decimal value);
        /// <summary>
        /// Returns the value in the same decimal units that Write accepts, not a raw hardware
        /// value.
        /// </summary>
        decimal GetTuningControlByID(uint controlID);
    }

    // Pick one of these devices in order to get monitor values
    public interface IHardwareMonitorAccess
    {
        // List of available harware monitors
        IEnumerable<HardwareMonitorData> AvailableMonitors { get; }

        // True when the configured monitors are allowed to be sampled
        bool MonitorsReady { get; }

        // Read one of the hardware monitors
        decimal GetMonitorCurrentValue(uint monitorId);

        /// <summary>
        /// Sampling is expected only between StartMonitors and StopMonitors, while MonitorsReady is
        /// true.
        /// </summary>
        void StartMonitors();
        void StopMonitors();
    }

    public interface IMsrAccess
    {
        /// <summary>
        /// Reads only the bits of the named field, so the result is already shifted down to bit
        /// zero.
        /// </summary>
        ulong ReadMsr(MsrFieldId fieldId);
        /// <summary>
        /// Reads numBits bits starting at bit offset of the register at address.
        /// </summary>
        ulong ReadMsr(ulong address, byte offset, byte numBits);
        ulong ReadMsr(ulong address);
        uint WriteMsr(MsrFieldId fieldId, ulong value);

        // Multicore
        MsrMultiCoreReadOutput ReadMultiCoreMsr(MsrMultiCoreRead input);
        /// <summary>
        /// Affinity selects the cores; each register is presumably combined with andMask and then
        /// dataOrMask, so set andMask to clear the field bits before the new data is applied.
        /// </summary>
        uint WriteMultiCoreMsr(MsrFieldId fieldId, ulong affinity, ulong andMask, ulong dataOrMask);

        // CPU features
        List<uint> ReadCpuInfo(uint infoType);
        List<uint> ReadCpuInfoRetrieve(uint cpuFunctionInfoType, uint cpuSubfunctionInfoType);
        CpuPerCoreIdResults ReadPerCoreCpuInfo(ulong affinity, int infoType, int infoParam);

        // Platform Information
        MsrFieldInfo GetFieldInfo(MsrFieldId id);
        string ReadRawInfo();
        ProcessorFamily GetProcessorFamily();
        ProcessorModel GetProcessorModel();
        ulong GetProcessorPlatformId();
        uint GetProcessorStepping();

        // returns true if existing msr 'field' is legal in this processor
        bool IsMsrValidForThisPlatform(MsrFieldId fieldId);
    }

    // The results of some of the device writes
    public enum WriteResult
    {
        /// <summary>
        /// DontCare is zero, so an uninitialized WriteResult reads as DontCare rather than Success
        /// or Failure.
        /// </summary>
        DontCare = 0,
        Success = 1,
        Failure = 2,
    }
}
