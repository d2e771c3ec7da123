namespace BravaRex.HardwareServices
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The I/O control transport to a driver; a result of 0 is success, else the driver's status.
    /// </summary>
    public interface IDriverWrapper
    {
        long DeviceIoControl(uint ioControlCode, out long output);

        long DeviceIoControl(uint ioControlCode, byte[] inBuffer, ref byte[] outBuffer);

        long DeviceIoControl(uint ioControlCode, byte[] inBuffer, uint inBufferSize, ref byte[] outBuffer, uint outBufferSize, ref uint bytesReturned, IntPtr overlapped);
    }

    public interface IMsrService
    {
        string Version { get; }

        List<uint> ReadCpuInfo(uint cpuInfoType);

        List<uint> ReadCpuInfoRetrieve(uint cpuFunctionInfoType, uint cpuSubfunctionInfoType);

        CpuPerCoreIdResults ReadPerCoreCpuInfo(ulong affinity, int infoType, int infoParam);

        ulong ReadRawMsr(ulong address);

        uint WriteRawMsr(ulong address, ulong value);

        MsrMultiCoreReadOutput ReadRawMultiCoreMsr(byte[] input);

        uint WriteRawMultiCoreMsr(uint address, ulong affinity, ulong andMask, ulong dataOrMask);
    }

    public interface IOcMailboxService
    {
        uint ReadMailbox(byte command, byte param1, byte param2);

        uint ReadMultiCoreMailbox(byte command, byte param1, byte param2, ulong affinity);

        uint ReadMailboxForCompletionCode(byte command, byte param1, byte param2);

        uint WriteMailbox(ulong data, byte command, byte param1, byte param2);

        uint WriteMultiCoreMailbox(ulong data, byte command, byte param1, byte param2, ulong affinity);
    }

    public interface IHpetService
    {
        byte[] ReadHpetOffset(HpetOffset offset, uint dataWidthInBytes);

        uint WriteHpetOffset(HpetOffset offset, ulong value, uint dataWidthInBytes);
    }

    public interface IMchBarService
    {
        uint ReadMchBarOffset(MchBarOffset offset, uint dataWidthInBytes);

        uint WriteMchBarOffset(MchBarOffset offset, uint value, uint dataWidthInBytes);
    }

    public interface IPciHardwareService
    {
        ulong ReadPciData(PciAddress address);

        uint WritePciData(PciAddress address, ulong value);
    }

    public interface IWatchdogService : IDisposable
    {
        bool IsEnabled { get; }

        bool IsRunning { get; }

        bool IsPostSupportEnabled { get; }

        bool Failed { get; }

        TimeSpan CurrentCountdownTime { get; }

        TimeSpan MaximumTimeoutPeriod { get; }

        TimeSpan MinimumTimeoutPeriod { get; }

        TimeSpan TimeoutResolution { get; }

        void Clear();

        void Lock();

        void Ping();

        void Start(TimeSpan timeout);

        void StartAtBoot(TimeSpan timeout);

        void Stop();

        void Unlock();
    }

    /// <summary>
    /// The BIOS's ACPI tuning interface.
    /// </summary>
    public interface IAcpiHardwareService
    {
        void GetAvailableControls(out uint errorCode, out byte[] outBuffer);

        void GetSupportedDiscreteValues(uint implementationType, out uint errorCode, out byte[] outBuffer);

        void GetXmpData(uint profileId, out uint errorCode, out byte[] outBuffer);

        uint GetSmiCommandValue();

        void GetSmiPhysicalAddress(out uint errorCode, out uint physicalAddress);

        byte[] Read(uint implementationType, out uint errorCode);

        uint Write(uint implementationType, uint value, out uint errorCode);

        uint GetInterfaceVersion();
    }

    public interface IAcpiHardwareRecording
    {
        IList<AcpiMethodCallRecord> AcpiHardwareRecord { get; }
    }

    public interface IAcpiMonitoringService
    {
        byte[] GetTemperatureSensorData();

        byte[] GetVoltageSensorData();

        byte[] GetFanSensorData();

        uint GetSamplingPeriod();
    }

    public interface IGraphicsDriverService
    {
        event EventHandler Reset;
    }
}
