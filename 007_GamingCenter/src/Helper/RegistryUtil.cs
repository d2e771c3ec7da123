/*
 * Reads and writes values under HKEY_LOCAL_MACHINE and reports success as a bool instead of
 * throwing. Both readers return false when the subkey or value is missing or unreadable. They also
 * return false when the value read is an empty string or zero.
 */
using Microsoft.Win32;



namespace GamingCenter.Helper
{
    class RegistryUtil
    {

        /// <summary>
        /// Subkey path under HKEY_LOCAL_MACHINE. The value names below are meant to be passed with
        /// it as keyName.
        /// </summary>
        public static readonly string WMIHookSubKeyName = @"Software\PELRAVEL\WMIHookBtnFn";

        public static string ChipTypeKeyValue = "ChipType";
        public static string GamingUtilityValue = "GamingUtility";
        public static string ModeNameKeyValue = "ModelName";
        public static string OverClockingKeyValue = "OverClocking";
        public static string ScenaMaxKeyValue = "ScenaMax";
        public static string MonitorKeyValue = "Monitor";
        public static string ScenaMaxProfileKeyValue_W = "ScenaMax_Profile_W";
        public static string MonitorProfileKeyValue_W = "Monitor_Profile_W";
        public static string ScenaMaxProfileKeyValue_G = "ScenaMax_Profile_G";
        public static string MonitorProfileKeyValue_G = "Monitor_Profile_G";


        /// <summary>
        /// Returns true only for a non-empty value. A missing subkey leaves the result empty and
        /// gives false. A missing value makes GetValue return null, so ToString throws, which is
        /// caught as false.
        /// </summary>
        public static bool TryGetMachineKeyValue(string subKeyName, string keyName, out string keyValueStr)
        {
            bool setOK = true;
            keyValueStr = string.Empty;

            using (RegistryKey localKey = Registry.LocalMachine.OpenSubKey(subKeyName))
            {
                if (localKey != null)
                {
                    try
                    {
                        keyValueStr = localKey.GetValue(keyName).ToString();
                    }
                    catch
                    {
                        setOK = false;
                    }
                }
            }

            if (keyValueStr == string.Empty) setOK = false;

            return setOK;
        }

        /// <summary>
        /// Succeeds only for a value that unboxes to int, as a DWORD does. A string value fails the
        /// cast and returns false. A stored 0 also returns false, so it cannot be told apart from a
        /// missing value.
        /// </summary>
        public static bool TryGetMachineKeyValue(string subKeyName, string keyName, out int keyValue)
        {
            bool setOK = true;
            keyValue = 0;

            using (RegistryKey localKey = Registry.LocalMachine.OpenSubKey(subKeyName))
            {
                if (localKey != null)
                {
                    try
                    {
                        keyValue = (int)localKey.GetValue(keyName);
                    }
                    catch
                    {
                        setOK = false;
                    }
                }
            }

            if (keyValue == 0) setOK = false;

            return setOK;
        }


        public static bool SetKeyValue(string subKeyName, string keyName, int value)
        {
            bool setOK = true;

            // The subkey is opened for writing but never created. If the subkey is missing, the
            // method returns false. An int value is stored as a DWORD.
            using (RegistryKey localKey = Registry.LocalMachine.OpenSubKey(subKeyName, true))
            {
                if (localKey != null)
                {
                    try
                    {
                        localKey.SetValue(keyName, value);
                    }
                    catch
                    {
                        setOK = false;
                    }
                }
                else
                {
                    setOK = false;
                }
            }

            return setOK;
        }

    }
}
