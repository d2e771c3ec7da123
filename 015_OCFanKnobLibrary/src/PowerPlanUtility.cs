using System;
using System.Runtime.InteropServices;

namespace OCFanKnobLibrary
{
    /// <summary>
    /// The Windows power schemes: the active one set by plan type, and the notification of a change.
    /// </summary>
    public static class PowerPlanUtility
    {
        public static readonly Guid GUID_POWERSCHEME_PERSONALITY = new Guid("245d8541-3943-4422-b025-13a784f679b7");
        public static readonly Guid GUID_MIN_POWER_SAVINGS = new Guid("8c5e7fda-e8bf-4a96-9a85-a6e23a8c635c");
        public static readonly Guid GUID_MAX_POWER_SAVINGS = new Guid("a1841308-3541-4fab-bc81-f71556f20b4a");
        public static readonly Guid GUID_TYPICAL_POWER_SAVINGS = new Guid("381b4222-f694-41f0-9685-ff5bb260df2e");

        const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;

        [DllImport("powrprof.dll")]
        static extern uint PowerSetActiveScheme(IntPtr userRootPowerKey, ref Guid schemeGuid);

        [DllImport("user32.dll", EntryPoint = "RegisterPowerSettingNotification", SetLastError = true)]
        static extern IntPtr RegisterPowerSettingNotification(IntPtr hRecipient, ref Guid powerSettingGuid, int flags);

        [DllImport("user32.dll", EntryPoint = "UnregisterPowerSettingNotification", SetLastError = true)]
        static extern bool UnregisterPowerSettingNotificationNative(IntPtr handle);

        /// <summary>
        /// Makes the plan's scheme the active one. Default leaves the active scheme as it is.
        /// </summary>
        public static bool SetActivePowerScheme(PowerPlanType plan)
        {
            Guid scheme;
            switch (plan)
            {
                case PowerPlanType.HighPerformance: scheme = GUID_MIN_POWER_SAVINGS; break;
                case PowerPlanType.PowerSaver: scheme = GUID_MAX_POWER_SAVINGS; break;
                case PowerPlanType.Balanced: scheme = GUID_TYPICAL_POWER_SAVINGS; break;
                default: return false;
            }
            try
            {
                return PowerSetActiveScheme(IntPtr.Zero, ref scheme) == 0;
            }
            catch (Exception ex)
            {
                Log.WriteLine("PowerPlanUtility.SetActivePowerScheme " + plan + " failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>Asks for WM_POWERBROADCAST when the active scheme changes; IntPtr.Zero on failure.</summary>
        public static IntPtr RegisterPowerSettingNotification(IntPtr hwnd)
        {
            Guid personality = GUID_POWERSCHEME_PERSONALITY;
            try
            {
                return RegisterPowerSettingNotification(hwnd, ref personality, DEVICE_NOTIFY_WINDOW_HANDLE);
            }
            catch (Exception ex)
            {
                Log.WriteLine("PowerPlanUtility.RegisterPowerSettingNotification failed: " + ex.Message);
                return IntPtr.Zero;
            }
        }

        public static bool UnregisterPowerSettingNotification(IntPtr handle)
        {
            try
            {
                return UnregisterPowerSettingNotificationNative(handle);
            }
            catch (Exception ex)
            {
                Log.WriteLine("PowerPlanUtility.UnregisterPowerSettingNotification failed: " + ex.Message);
                return false;
            }
        }
    }
}
