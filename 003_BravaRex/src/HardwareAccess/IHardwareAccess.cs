using System;
using System.Collections.Generic;

using BravaRex.Common;

namespace BravaRex.HardwareAccess
{
    // ACPI structure used to pass information about a given control up from the harware
    public class AcpiHardwareControlData
    {
        public uint ControlId { get; set; }
        /// <summary>
        /// Raw hardware value; map it through SupportedValues to get the displayed number.
        /// </summary>
        public uint DefaultBiosValue { get; set; }
        public bool SupportsRealtime { get; set; }
        public bool SupportsDynamicMode { get; set; }
        /// <summary>
        /// Number of decimal places used when showing DisplayValue.
        /// </summary>
        public int Precision { get; set; }
        /// <summary>
        /// Only these settings may be written; HardwareValue is what reaches the firmware,
        /// DisplayValue is what the user sees.
        /// </summary>
        public IEnumerable<AcpiHardwareControlSetting> SupportedValues { get; set; }
    }

    // ACPI structure describing one supported setting of a given control
    public class AcpiHardwareControlSetting
    {
        public uint HardwareValue { get; set; }
        public decimal DisplayValue { get; set; }
    }

    // ACPI Initialization program
    public interface IAcpiHwInit
    {
        IEnumerable<AcpiHardwareControlData> AvailableControls { get; }
        /// <summary>
        /// SmiAddress and SmiPhysicalAddress are kept apart, one as seen by the tool and one as the
        /// physical location.
        /// </summary>
        uint SmiAddress { get; }
        bool BiosSupported { get; }
        uint SmiPhysicalAddress { get; }
    }

    // Monitor details
    public class HardwareMonitorDetail
    {
        public uint Id { get; set; }
        public uint HardwareValue { get; set; }
        /// <summary>
        /// Value is the converted reading of HardwareValue; MinimumValue and MaximumValue track the
        /// range seen while sampling.
        /// </summary>
        public decimal Value { get; set; }
        public decimal MinimumValue { get; set; }
        public decimal MaximumValue { get; set; }
    }

    public interface IHardwareMonitorDebug
    {
        IEnumerable<HardwareMonitorDetail> MonitorDetails { get; }
        TimeSpan SamplingPeriod { get; }

        /// <summary>
        /// Each call takes a fresh sample; SamplingPeriod says how often this is meant to run.
        /// </summary>
        IEnumerable<HardwareMonitorDetail> PerformRead();
    }

    public interface IIccTuningAccess
    {
        IEnumerable<IccClock> SupportedClocks { get; }

        /// <summary>
        /// Value must match a WriteFrequency of the clock's SupportedFrequencies; the result tells
        /// whether the clock took it.
        /// </summary>
        bool WriteClock(uint controlId, decimal value);
    }

    // Represents a single clock
    public class IccClock
    {
        public uint ControlId { get; set; }
        public uint IccClockId { get; set; }
        public decimal CurrentValue { get; set; }
        /// <summary>
        /// The ...ClockValue members hold the raw clock setting, the decimal members the displayed
        /// frequency.
        /// </summary>
        public ulong CurrentClockValue { get; set; }
        public decimal BootValue { get; set; }
        public ulong BootClockValue { get; set; }
        public IEnumerable<IccClockFrequencyMapping> SupportedFrequencies { get; set; }
    }

    // Maps between the displayed frequency, and the actual value that is
    // allowed to be written for a given frequency. Other values (MatchFrequencies) are
    // also possible and will be displayed the same.
    public class IccClockFrequencyMapping
    {
        public decimal DisplayFrequency { get; set; }
        public decimal WriteFrequency { get; set; }

        /// <summary>
        /// A read frequency found in this list is shown as DisplayFrequency, so small hardware
        /// deviations map to one entry.
        /// </summary>
        public IEnumerable<decimal> MatchFrequencies { get; set; }
    }


    // Mailbox section

    // HW Access interface for mailboxes
    public interface IOcMailboxAccess
    {
        bool RatioSupported(MailboxDomain domain);
        bool VoltageOverrideSupported(MailboxDomain domain);
        bool VoltageOffsetSupported(MailboxDomain domain);
        bool VccSupported(MailboxDomain domain);
        bool IccMaxVRSupported(MailboxDomain domain);

        // Checks if one of our known Mailbox fields is valid on the device
        bool IsMailboxValidForThisPlatform(uint mailboxFieldId);

        // Returns the raw value from one of the mailboxes
        uint ReadWholeMailboxValue(uint mailboxFieldId);

        // Use this function to read the completion code
        uint ReadCompletionCode(MailboxCommand command, byte param1, byte param2);

        // Use this function in most cases to get a Mailbox value
        uint ReadMailboxValue(uint mailboxFieldId);

        // This function writes a Mailbox value
        // Return value is a command completion code
        uint WriteMailboxValue(uint mailboxFieldId, uint value);

        // To write a group of values, with the same status code and without
        // intervening reads, use this function
        uint WriteMultiMailboxValues(IList<MailboxWriteValue> writeValues);

        // Read or write cores
        uint ReadMultiCoreMailboxValue(uint mailboxFieldId, ulong affinity);
        /// <summary>
        /// Affinity is a core mask, as in the multi-core register writes; the return is a
        /// completion code.
        /// </summary>
        uint WriteMultiCoreMailboxValue(uint mailboxFieldId, uint value, ulong affinity);

        ////// Mailbox utility functions (for easier display by the UI) //////
        MailboxFieldInfo GetFieldInfo(uint mailboxFieldId);

        ////// Mailbox debug information //////
        // Check for Mailbox commands that are valid on this platform
        bool IsOcMailboxCommandValid(uint mailboxFieldId);
    }

    // This class describes how to write a HW field in a Mailbox
    public class MailboxWriteValue
    {
        public uint FieldId { get; set; }
        /// <summary>
        /// Every value in one group shares a single completion code, so a failure cannot be traced
        /// to one field.
        /// </summary>
        public uint WriteValue { get; set; }
    }


    public interface IPlatformInformation
    {
        // Processor features
        bool IsEngineeringSample { get; }
        bool IsUnlockedPart { get; }
        bool IsTurboCapable { get; }
        bool EistIsEnabled { get; }
        bool TurboIsEnabled { get; }
        bool OverclockingIsEnabled { get; }
        bool IsConfigTdpSupported { get; }
        bool IsMemoryRatioMultiplierSupported { get; }
        bool IsEdRamEnabled { get; }

        ProcessorFamily ProcessorFamily { get; }
        ulong ProcessorPlatformId { get; }
        ProcessorModel ProcessorModel { get; }
        uint NumPhysicalCpuCores { get; }
        uint NumLogicalCpuCores { get; }
        int NumAllowedOCTurboBins { get; }
        uint MaxCoreSupported { get; }

        int MicrocodeUpdate { get; }

        /// <summary>
        /// Settable so that detection done after Initialize can record what it finds.
        /// </summary>
        bool FavoredCoreSupported { get; set; }

        bool HwpEnabled { get; set; }
        bool IsRealTimeMemoryEnabled { get; set; }
        bool IsRealTimeMemoryMMIOEnabled { get; set; }

        bool TVBMsrData { get; set; }

        ProcessorInfo.ProcessorInfoEntry ProcessorConstants { get; }
        /// <summary>
        /// Call before reading the other members; they are filled in here.
        /// </summary>
        void Initialize();
    }

    public interface IWatchdogAccess
    {
        bool WatchdogPresent { get; }
        bool Running { get; }
        /// <summary>
        /// Failed stays meaningful after Running turns false, telling a tripped timer from a normal
        /// stop.
        /// </summary>
        bool Failed { get; }

        void StartWatchdogTimer();
        /// <summary>
        /// Arms the timer for the next boot so a setting that hangs startup can be rolled back.
        /// </summary>
        void StartWatchdogTimerDuringNextBoot();
        /// <summary>
        /// Call once the new settings prove stable, or the watchdog will act.
        /// </summary>
        void DisArmWatchdogTimer();
    }

    public interface IWriteStepping
    {
        // Determines the change as it should be output one step at a time
        IEnumerable<decimal> StepChange(TuningControlData tuningControlData, decimal writeValue);
    }

    /// <summary>
    /// stepSize is only meaningful when the method returns true.
    /// </summary>
    public interface IWriteSteppingConfiguration
    {
        // Tells if a write operation requires stepping
        bool ControlRequiresStepping(uint controlId, out decimal stepSize);
    }

    public interface IXmpDataAccess
    {
        /// <summary>
        /// ControlId uses the same ids as the tuning controls; Value is raw and FormattedValue
        /// applies Precision to it.
        /// </summary>
        IEnumerable<XmpControlData> Profile1Values { get; }
        IEnumerable<XmpControlData> Profile2Values { get; }
    }

    public class XmpControlData
    {
        public uint ControlId { get; set; } // for instance: TargetRamIccMax
        public uint Precision { get; set; }
        public uint Value { get; set; }
        public decimal FormattedValue { get; set; }
    }
}
