/*
 * Reads and sets built-in display brightness through the WMI classes WmiMonitorBrightness and
 * WmiMonitorBrightnessMethods in root\WMI. InitBrightness records the current level and the level
 * list, then sets IsEnabled. GetBrightness refreshes CurrentBrightness, and SetBrightness applies
 * a value; both reuse a scope and query created on first use. A brightness of 255 acts as the
 * unread marker: it is the starting value, and any read that leaves it at 255 counts as failure.
 * Every method turns exceptions into false and disposes its searcher and collection.
 */
using System;

using System.Management;

namespace ScenaMax
{
    public static class Brightness
    {
        public static byte CurrentBrightness = 255;
        public static byte[] BrightnessLevel = null;

        private static ManagementScope _scope;
        private static SelectQuery _queryCurrentBrightness;
        private static SelectQuery _queryBrightnessMethod;

        public static bool IsEnabled = false;

        public static bool InitBrightness()
        {
            bool bRet = false;
            ManagementScope tScope = new ManagementScope(@"root\WMI");

            SelectQuery query = new SelectQuery(@"WmiMonitorBrightness");
            ManagementObjectSearcher objectSearcher = new ManagementObjectSearcher(tScope, query);
            
            ManagementObjectCollection objectCollection = null;
            try
            {
                objectCollection = objectSearcher.Get();
                foreach (ManagementObject mObj in objectCollection)
                {
                    CurrentBrightness = (byte)mObj.GetPropertyValue("CurrentBrightness");
                    BrightnessLevel = new byte[(UInt32)mObj.GetPropertyValue("Levels")];
                    BrightnessLevel = (byte[])mObj.GetPropertyValue("Level");

                    // Stops at the first instance with a level other than 255 and a level list.
                    // Otherwise the last instance's values remain, and the check below decides
                    // from those.
                    if (CurrentBrightness != 255 && BrightnessLevel!=null)
                    {
                        break;
                    }
                }

                if (CurrentBrightness != 255 && BrightnessLevel != null)
                {
                    bRet = true;
                }
                else
                {
                    bRet = false;
                }
            }
            catch (Exception)
            {
                bRet = false;
            }

            if (objectCollection != null)
            {
                objectCollection.Dispose();
            }
            objectSearcher.Dispose();

            IsEnabled = bRet;
            return bRet;
        }

        public static bool GetBrightness()
        {
            bool bRet = true;

            if (_scope == null)
            {
                _scope = new ManagementScope(@"root\WMI");
            }

            if (_queryCurrentBrightness == null)
            {
                _queryCurrentBrightness = new SelectQuery(@"WmiMonitorBrightness");
            }

            ManagementObjectSearcher objectSearcher = new ManagementObjectSearcher(_scope,_queryCurrentBrightness);
            ManagementObjectCollection objectCollection = null;
            try
            {
                objectCollection = objectSearcher.Get();
                foreach (ManagementObject obj in objectCollection)
                {
                    CurrentBrightness = (byte)(obj.GetPropertyValue("CurrentBrightness"));
                    // A reading of exactly 255 cannot be told apart from the unread value, so it
                    // returns false.
                    if ((byte)CurrentBrightness != 255)
                    {
                        break;
                    }
                }

                if ((byte)CurrentBrightness!=255)
                {
                    bRet = true;
                }
                else
                {
                    bRet = false;
                }
            }
            catch (Exception)
            {
                bRet = false;
            }

            if (objectCollection != null)
            {
                objectCollection.Dispose();
            }

            objectSearcher.Dispose();

            return bRet;
        }

        public static bool SetBrightness(int value)
        {
            bool bRet = true;

            if (_scope == null)
            {
                _scope = new ManagementScope(@"root\WMI");
            }

            if (_queryBrightnessMethod == null)
            {
                _queryBrightnessMethod = new SelectQuery(@"WmiMonitorBrightnessMethods");
            }
       
            ManagementObjectSearcher objectSearcher = new ManagementObjectSearcher(_scope,_queryBrightnessMethod);
            ManagementObjectCollection objectCollection = null;
            try
            {
                objectCollection = objectSearcher.Get();
                foreach (ManagementObject obj in objectCollection)
                {
                    // Only the first instance is set. The first argument is the timeout, passed as
                    // the largest UInt32. The value is cast to byte without checking, so 300
                    // becomes 44.
                    obj.InvokeMethod("WmiSetBrightness", new Object[] { UInt32.MaxValue, (byte)value });
                    break;
                }
                // Also reached when the query yields no instance, so true means only that no
                // exception occurred.
                bRet = true;
            }
            catch (Exception)
            {
                bRet = false;
            }

            if (objectCollection != null)
            {
                objectCollection.Dispose();
            }
            objectSearcher.Dispose();

            return bRet;
        }

    }
}
