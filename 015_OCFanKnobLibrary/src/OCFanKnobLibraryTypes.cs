/*
 * Declares enums for power plans, silent-fan commands and service state, plus an interop struct
 * matching the fixed header of Win32 POWERBROADCAST_SETTING.
 */
using System;
using System.Runtime.InteropServices;

namespace OCFanKnobLibrary
{
    public enum PowerPlanType
    {
        Default,
        Balanced,
        HighPerformance,
        PowerSaver,
    }

    public enum SilentFanCommandType
    {
        ResetToDefault = 54,
        OCTurnOff = 65,
        SilentFanQuit = 55,
        NothingToDo = 153,
        MonitoringFanStatus = 66,
    }

    public enum XtuServiceStatus
    {
        None,
        Running,
        Stopped,
        WaitPending,
        NotExists,
        Exception,
    }

    /// <summary>
    /// The 16-byte GUID and 4-byte length give 20 bytes under Pack 4. The native data bytes that
    /// follow DataLength are not declared here.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct POWERBROADCAST_SETTING
    {
        public Guid PowerSetting;
        public uint DataLength;
    }
}
