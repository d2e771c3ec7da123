namespace BravaRex.HardwareServices
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Functions of the tuning driver beside the MSR ones.
    /// </summary>
    public enum BiosDriverServices : uint
    {
        HpetRead = 0x913,
        HpetWrite = 0x914,
    }

    public enum HpetOffset
    {
        HPET_ID,
        HPET_GENERAL_CONFIGURATION,
        HPET_MAIN_CTR,
    }

    public enum MchBarOffset
    {
        SystemAgentTempTarget,
    }

    public struct PciAddress
    {
        public byte Bus;
        public byte Device;
        public byte Function;
        public ushort Offset;

        public override string ToString() => string.Format("{0:X2}:{1:X2}.{2:X} +{3:X}", Bus, Device, Function, Offset);
    }

    public enum AcpiMethodCallType
    {
        GetAvailableControls,
        GetSupportedDiscreteValues,
        GetXmpData,
        GetSmiCommandValue,
        GetSmiPhysicalAddress,
        Read,
        Write,
        GetInterfaceVersion,
    }

    /// <summary>
    /// One call through the ACPI hardware service, as the recorder keeps it.
    /// </summary>
    public class AcpiMethodCallRecord
    {
        public AcpiMethodCallType MethodCall { get; set; }

        public DateTime TimeStamp { get; set; }

        public uint ImplementationType { get; set; }

        public uint ProfileType { get; set; }

        public uint WriteValue { get; set; }

        public byte[] ReturnValue { get; set; }

        public uint ErrorCode { get; set; }

        public long StatusCode { get; set; }

        public Exception ExceptionThrown { get; set; }
    }

    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    public struct HpetOffsetWrite
    {
        [FieldOffset(0)]
        public uint BaseWithOffset;

        [FieldOffset(4)]
        public uint WriteLength;

        [FieldOffset(8)]
        public ulong WriteData;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CpuIdReadRetrieve
    {
        public uint FunctionInfoType;
        public uint SubfunctionInfoType;
        public uint CpuInfo0;
        public uint CpuInfo1;
        public uint CpuInfo2;
        public uint CpuInfo3;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CpuPerCoreIdRead
    {
        public ulong Affinity;
        public int InfoType;
        public int InfoParam;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MsrRead
    {
        public uint RegisterId;
        public ulong MsrByteRead;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MsrReadOutput
    {
        public ulong MsrByteResult;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MsrWrite
    {
        public uint RegisterId;
        public ulong MsrByteWrite;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MsrMultiCoreWrite
    {
        public uint Address;
        public ulong Affinity;
        public ulong AndMask;
        public ulong OrMask;
    }

    /// <summary>
    /// The request of a multi-core MSR read: the register on each core of the affinity.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MsrMultiCoreRead
    {
        public uint Address;
        public ulong Affinity;
    }

    [Serializable]
    public class MsrMultiCoreReadOutput
    {
        public ulong TickCount;
        public ulong TimeStamp;
        public ulong Affinity;
        public ulong[][] MsrData;
    }

    public struct CpuPerCoreInfo
    {
        public int CpuInfo0;
        public int CpuInfo1;
        public int CpuInfo2;
        public int CpuInfo3;
    }

    public class CpuPerCoreIdResults
    {
        public ulong Affinity;
        public CpuPerCoreInfo[] CpuInfo;
    }
}
