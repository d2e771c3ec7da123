/*
 * Reads, writes and deletes Windows registry keys and values so that callers get a plain result
 * instead of an exception. Each method opens a subkey under the given base key and turns a missing
 * key or a thrown error into a fixed fallback such as false, 0, "" or null. GetKeyValue is the
 * exception: on an error it returns the error's text. Every method that opens a key stores it in
 * the one static field Registry_Path, so that field holds whatever the last call opened, on any
 * thread. The read methods open subkeys read-only, and the delete and set methods open them
 * writable.
 */
using System;
using Microsoft.Win32;
using System.Collections.Generic;

namespace DalteVel
{
    public static class CRegistry
    {
        /// <summary>
        /// Overwritten by each call, so its value only means something inside the call that set it.
        /// </summary>
        static RegistryKey Registry_Path = null;

        /// <summary>
        /// Reports whether KeyPath can be opened for reading under Registry_Base. An exception,
        /// such as from a null base key or denied access, also gives false.
        /// </summary>
        internal static bool IsKeyExist(RegistryKey Registry_Base, string KeyPath)
        {
            try
            {
                Registry_Path = Registry_Base.OpenSubKey(KeyPath);
                if (Registry_Path == null)
                {
                    return false;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads a value as a string and cuts it at its first NUL character, so "abc\0def" gives
        /// "abc". A null base key or a missing subkey gives "". A missing value also gives "",
        /// because Convert.ToString turns null into an empty string. Any exception returns the
        /// exception's text instead.
        /// </summary>
        internal static string GetKeyValue(RegistryKey Registry_Base, string KeyPath, string KeyName)
        {
            try
            {
                if (Registry_Base != null)
                {
                    String szValue = "";

                    Registry_Path = Registry_Base.OpenSubKey(KeyPath);
                    if (Registry_Path == null)
                    {
                        return "";
                    }

                    szValue = Convert.ToString(Registry_Path.GetValue(KeyName));
                    if (szValue == null)
                    {
                        return "";
                    }

                    if (szValue.IndexOf('\0') > -1)
                        szValue = szValue.Remove(szValue.IndexOf('\0'));

                    return (szValue);
                }

                return (""); // "" means key is not exist.
            }
            catch (Exception ex)
            {
                return (ex.ToString());
            }
        }

        // return zero value if that key is not existed...
        internal static Int32 GetExternKeyValue_DWord(RegistryKey Registry_Base, string KeyPath, string KeyName)
        {
            try
            {
                Registry_Path = Registry_Base.OpenSubKey(KeyPath);
                if (Registry_Path == null)
                {
                    return 0;
                }

                // Converts the stored value to Int32 and splits it into four bytes in machine
                // order. A missing value converts to 0.
                Byte[] bValue = BitConverter.GetBytes(Convert.ToInt32(Registry_Path.GetValue(KeyName)));
                if (bValue == null)
                {
                    return 0;
                }

                // On a little-endian machine -1 is stored as FF FF FF FF and -2 as FE FF FF FF, so
                // these two checks turn -1 and -2 into 0. Any other value passes through: 5 gives
                // the bytes 05 00 00 00 and returns 5.
                if ((bValue[0] == 0xFF) && (bValue[1] == 0xFF) && (bValue[2] == 0xFF) && (bValue[3] == 0xFF))
                {
                    return 0;
                }

                if ((bValue[0] == 0xFE) && (bValue[1] == 0xFF) && (bValue[2] == 0xFF) && (bValue[3] == 0xFF))
                {
                    return 0;
                }

                return ((Int32)BitConverter.ToInt32(bValue, 0));
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Works like the extern variant but without the -1/-2 mapping. A missing subkey, a missing
        /// value (Convert gives 0 for null), a non-numeric value or any exception gives 0, so a
        /// stored 0 cannot be told apart from these cases.
        /// </summary>
        internal static Int32 GetKeyValue_DWord(RegistryKey Registry_Base, string KeyPath, string KeyName)
        {
            try
            {
                Registry_Path = Registry_Base.OpenSubKey(KeyPath);
                if (Registry_Path == null)
                {
                    return 0;
                }

                return (Convert.ToInt32(Registry_Path.GetValue(KeyName)));

            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Deletes one named value from an existing subkey opened writable. Returns false when the
        /// subkey is absent or when DeleteValue throws, which it does for a value that does not
        /// exist.
        /// </summary>
        internal static bool DeleteKeyValue(RegistryKey Registry_Base, string KeyPath, string KeyName)
        {
            try
            {
                Registry_Path = Registry_Base.OpenSubKey(KeyPath, true);
                if (Registry_Path == null)
                {
                    return false;
                }

                Registry_Path.DeleteValue(KeyName);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes the child subkey KeyName under KeyPath. DeleteSubKey throws when that child
        /// still has subkeys of its own, so such a call returns false.
        /// </summary>
        internal static bool DeleteKeyName(RegistryKey Registry_Base, string KeyPath, string KeyName)
        {
            try
            {
                Registry_Path = Registry_Base.OpenSubKey(KeyPath, true);
                if (Registry_Path == null)
                {
                    return false;
                }

                Registry_Path.DeleteSubKey(KeyName);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the names of KeyPath's direct child subkeys as a new list. A missing key or an
        /// error gives null rather than an empty list, so callers must test for null.
        /// </summary>
        internal static List<string> GetSubKeyNames(RegistryKey Registry_Base, string KeyPath)
        {
            try
            {
                Registry_Path = Registry_Base.OpenSubKey(KeyPath);
                if (Registry_Path == null)
                {
                    return null;
                }

                List<string> szData = new List<string>(Registry_Path.GetSubKeyNames());
                return (szData);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Writes one value. When KeyPath cannot be opened writable, CreateSubKey creates it along
        /// with any missing parent keys. Returns false if creation gives null or anything throws,
        /// for example when KeyValue does not fit Kind.
        /// </summary>
        internal static bool SetKeyValue(RegistryKey Registry_Base, string KeyPath, string KeyName, object KeyValue, RegistryValueKind Kind)
        {
            try
            {
                Registry_Path = Registry_Base.OpenSubKey(KeyPath, true);
                if (Registry_Path == null)
                {
                    Registry_Path = Registry_Base.CreateSubKey(KeyPath);

                    if (Registry_Path != null)
                    {
                        Registry_Path.SetValue(KeyName, KeyValue, Kind);
                    }
                    else
                    {
                        return false;
                    }

                }
                else
                {
                    Registry_Path.SetValue(KeyName, KeyValue, Kind);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
