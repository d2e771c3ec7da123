using System;

namespace OCFanKnobLibrary
{
    /// <summary>
    /// The knob modes. The names are written to the registry and the XML files, and the three enums
    /// share them, so one mode is found in the others by its name.
    /// </summary>
    public enum CpuKnobMode
    {
        Gaming = 0,
        Overclocking = 1,
        Silent = 2,
        Custom = 3,
    }

    public enum FanKnobMode
    {
        Gaming = 0,
        Overclocking = 1,
        Silent = 2,
        Custom = 3,
    }

    public enum GpuKnobMode
    {
        Gaming = 0,
        Overclocking = 1,
        Silent = 2,
        Custom = 3,
        Unsupported = 0xFF,
    }

    public enum FanNameType
    {
        Cpu = 0,
        System = 1,
    }

    /// <summary>
    /// A fan channel of the IO controller.
    /// </summary>
    public enum FanIndex
    {
        Fan0,
        Fan1,
        Fan2,
        Fan3,
        Fan4,
        Fan5,
        Fan6,
        Fan7,
    }

    [Flags]
    public enum FanCpuType
    {
        Normal = 1,
        KSeries = 2,
        All = 3,
    }

    [Flags]
    public enum FanCoolerType
    {
        Air = 1,
        Water = 2,
        All = 3,
    }

    /// <summary>
    /// One point of a fan curve: the duty (per cent, or 0-255 at the controller) from a temperature (°C) on.
    /// </summary>
    public struct FanCurvePoint
    {
        public short Temperature;
        public short FanDuty;
    }
}
