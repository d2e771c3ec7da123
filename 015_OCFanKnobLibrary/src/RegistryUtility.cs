using System;
using Microsoft.Win32;

namespace OCFanKnobLibrary
{
    /// <summary>
    /// The machine's identity that the function-key service keeps (HKLM\Software\PELRAVEL\WMIHookBtnFn)
    /// and the knob's own settings (HKLM\Software\PELRAVEL\OCFanKnob).
    /// </summary>
    public static class RegistryUtility
    {
        public const string WmiHookSubKeyName = @"Software\PELRAVEL\WMIHookBtnFn";
        public const string OCFanKnobSubKeyName = @"Software\PELRAVEL\OCFanKnob";

        /// <summary>
        /// A value of the WMIHook key as text; "" when it is not there.
        /// </summary>
        public static string GetWmiHookKeyValue(string name)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(WmiHookSubKeyName))
                {
                    return key?.GetValue(name)?.ToString() ?? "";
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine("RegistryUtility.GetWmiHookKeyValue " + name + " failed: " + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// Reads a knob setting; value is null when it is not there or not of that kind.
        /// </summary>
        public static bool GetOCFanKnobKeyValue(string name, out object value, RegistryValueKind kind, string subKey = "\\")
        {
            value = null;
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey((OCFanKnobSubKeyName + subKey).TrimEnd('\\')))
                {
                    if (key == null || key.GetValue(name) == null || key.GetValueKind(name) != kind)
                        return false;
                    value = key.GetValue(name);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine("RegistryUtility.GetOCFanKnobKeyValue " + name + " failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Writes a knob setting; a null value deletes it. DWORD values may come boxed as any integer or enum.
        /// </summary>
        public static bool SetOCFanKnobKeyValue(string name, object value, RegistryValueKind kind, string subKey = "\\")
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey((OCFanKnobSubKeyName + subKey).TrimEnd('\\')))
                {
                    if (value == null)
                        key.DeleteValue(name, false);
                    else
                        key.SetValue(name, kind == RegistryValueKind.DWord ? Convert.ToInt32(value) : value, kind);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine("RegistryUtility.SetOCFanKnobKeyValue " + name + " failed: " + ex.Message);
                return false;
            }
        }
    }
}
