/*
 * Defines uint command codes whose hex layout encodes their area. 0x1 to 0x7 are common codes.
 * 0x1xx, 0x2xx and 0x3xx are CPU, fan and GPU change notifications. 0x1xxx, 0x2xxx and 0x3xxx are
 * CPU, fan and GPU queries and settings. Every Set code equals its matching Get code plus 0x100,
 * so SetCpuPowerPlan 0x1109 pairs with GetCpuPowerPlan 0x1009. Because the enum is backed by uint,
 * a raw 32-bit value casts to it without any range check.
 */
namespace OCFanKnobLibrary
{
    public enum OCFanKnobCommand : uint
    {
        AddUIWindowHandle = 0x1,
        HardwareButtonPressed = 0x2,
        MessageFormHandle = 0x3,
        ReloadConfigFile = 0x4,
        ConfigFileLoaded = 0x5,
        InitializePropertiesChanged = 0x6,
        GetExceptionLevel = 0x7,

        /// <summary>
        /// The hundreds digit picks the area (1 CPU, 2 fan, 3 GPU), and low byte 0x01 marks a
        /// knob-mode change in each area.
        /// </summary>
        CpuKnobModeChanged = 0x101,
        CpuActiveCoresRatioChanged = 0x102,
        CpuPowerPlanChanged = 0x103,

        FanKnobModeChanged = 0x201,
        FanCurvePointChanged = 0x202,

        GpuKnobModeChanged = 0x301,
        GpuCustomSettingModeChanged = 0x302,

        GetCpuKnobMode = 0x1001,
        GetCpuMonitorEnabled = 0x1002,
        GetCpuPhysicalCoreCount = 0x1003,
        GetCpuMaxCoreRatio = 0x1004,
        GetCpuMinCoreRatio = 0x1005,
        GetCpuMaxCpuSpeed = 0x1006,
        GetCpuIsSupported = 0x1007,
        GetCpuIsCoreRatioAdjustable = 0x1008,
        GetCpuPowerPlan = 0x1009,
        GetCpuPackageStatus = 0x1011,
        GetCpuCoreStatus = 0x1012,
        GetCpuActiveCoreCount = 0x1013,
        GetCpuReferenceClockFrequency = 0x1014,
        GetCpuProcessorCacheFrequency = 0x1015,
        GetCpuMemoryFrequency = 0x1016,
        GetCpuMaxCoreFrequency = 0x1017,
        GetCpuDefaultKnobMode = 0x1018,
        /// <summary>
        /// These five codes step by 0x10, from 0x10A0 to 0x10E0, instead of by 1.
        /// </summary>
        GetCpuCoreUtilization = 0x10A0,
        GetCpuCoreTemperature = 0x10B0,
        GetCpuCoreVoltage = 0x10C0,
        GetCpuCoreFrequency = 0x10D0,
        GetCpuActiveCoresRatio = 0x10E0,
        /// <summary>
        /// Set codes sit at 0x11xx, which is the Get code with bit 0x100 added, for example 0x10E0
        /// becomes 0x11E0.
        /// </summary>
        SetCpuKnobMode = 0x1101,
        SetCpuMonitorEnabled = 0x1102,
        SetCpuPowerPlan = 0x1109,
        SetCpuActiveCoresRatio = 0x11E0,

        GetFanKnobMode = 0x2001,
        GetFanMonitorEnabled = 0x2002,
        GetFanNameType = 0x2003,
        GetFanIsCpuFanSupported = 0x2004,
        GetFanIsSystemFanSupported = 0x2005,
        GetFanLowestDuty = 0x2006,
        GetFanStatus = 0x2007,
        GetFanCurvePointCount = 0x2008,
        GetFanDefaultKnobMode = 0x2009,
        GetFanCriticalPoint = 0x2011,
        GetFanTemperatureTolerance = 0x2012,
        GetFanCurvePoint = 0x20E0,
        SetFanKnobMode = 0x2101,
        SetFanMonitorEnabled = 0x2102,
        SetFanNameType = 0x2103,
        SetFanCriticalPoint = 0x2111,
        SetFanTemperatureTolerance = 0x2112,
        SetFanCurvePoint = 0x21E0,

        GetGpuKnobMode = 0x3001,
        GetGpuMonitorEnabled = 0x3002,
        GetGpuMonitorCount = 0x3003,
        GetGpuIsSupported = 0x3004,
        GetGpuIsClockAdjustable = 0x3005,
        GetGpuIsFanAdjustable = 0x3006,
        GetGpuCustomSettingMode = 0x3007,
        GetGpuCurrentFrequency = 0x3008,
        GetGpuBaseFrequency = 0x3009,
        GetGpuBoostFrequency = 0x300A,
        GetGpuPState = 0x300B,
        GetGpuUtilization = 0x300C,
        GetGpuFanStatus = 0x300D,
        /// <summary>
        /// GPU Set codes exist only for knob mode, monitor enabled and custom setting mode, at
        /// 0x3101, 0x3102 and 0x3107.
        /// </summary>
        SetGpuKnobMode = 0x3101,
        SetGpuMonitorEnabled = 0x3102,
        SetGpuCustomSettingMode = 0x3107,
    }
}
