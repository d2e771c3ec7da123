namespace BravaRex.Common
{
    using System;

    /// <summary>
    /// A tuning control: its value and the range and step it may be set in.
    /// </summary>
    [Serializable]
    public class TuningControlData
    {
        public uint ControlId { get; set; }

        public string Name { get; set; }

        public string Units { get; set; }

        public decimal Value { get; set; }

        public decimal Default { get; set; }

        public decimal Minimum { get; set; }

        public decimal Maximum { get; set; }

        public decimal Step { get; set; }

        public bool RequiresReboot { get; set; }
    }

    /// <summary>
    /// A hardware monitor; its value is read by ControlId.
    /// </summary>
    [Serializable]
    public class HardwareMonitorData
    {
        public uint ControlId { get; set; }

        public uint ControlSubId { get; set; }

        public string Name { get; set; }

        public string Units { get; set; }

        public string FormatString { get; set; }
    }

    /// <summary>
    /// Domains of the overclocking mailbox (its param1).
    /// </summary>
    public enum MailboxDomain : byte
    {
        IACore = 0,
        GT = 1,
        Ring = 2,
        GTUnslice = 3,
        SystemAgent = 4,
    }

    /// <summary>
    /// Commands of the overclocking mailbox: an even command reads, the odd one above it writes.
    /// </summary>
    public enum MailboxCommand : byte
    {
        ReadCapabilities = 0x01,
        ReadVoltageFrequency = 0x10,
        WriteVoltageFrequency = 0x11,
        ReadSvidConfig = 0x12,
        WriteSvidConfig = 0x13,
        ReadMiscConfig = 0x14,
        WriteMiscConfig = 0x15,
        ReadIccMax = 0x16,
        WriteIccMax = 0x17,
        ReadAvxRatioOffset = 0x1A,
        WriteAvxRatioOffset = 0x1B,
    }

    /// <summary>
    /// Where a value stands in the mailbox.
    /// </summary>
    public class MailboxFieldInfo
    {
    }

    public enum ProcessorFamily
    {
        Unknown = 0,
    }

    public enum ProcessorModel
    {
        Unknown = 0,
    }

    /// <summary>
    /// Constants of the processors the service knows.
    /// </summary>
    public class ProcessorInfo
    {
        public class ProcessorInfoEntry
        {
        }
    }

    /// <summary>
    /// Named bit fields of model-specific registers.
    /// </summary>
    public enum MsrFieldId
    {
    }

    public class MsrFieldInfo
    {
    }
}
