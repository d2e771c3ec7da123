/*
 * Decides whether the LED remote feature applies to this machine by comparing a model name against
 * a fixed list of supported codes. The model name is read once from the local-machine registry.
 * The static constructor fills ModelName before any static member is used; a missing key or value
 * leaves it empty, which matches no supported code.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace LEDBarLibrary.LEDRemote
{
    public class LEDRemoteFactory
    {
        /// <summary>
        /// Exact, case-sensitive codes; CheckModelSupported compares ModelName against each one
        /// with Equals.
        /// </summary>
        static List<String> LEDRemoteSupportList = new List<string>() { "B902", "B903", "B909", "B912" };
        public static String ModelName = String.Empty;
        static LEDRemoteFactory()
        {
            // Runs once, before the first static access, so later registry changes are not seen
            // unless ModelName is assigned directly.
            ModelName = GetModelName();
        }

        /// <summary>
        /// 獲取機種名稱
        /// </summary>
        /// <returns>回傳型機種號名稱字串</returns>
        static private string GetModelName()
        {
            string subkey = @"Software\PELRAVEL\WMIHookBtnFn\";
            string keyName = "ModelName";
            return GetKeyValue(subkey, keyName);
        }

        /// <summary>
        /// 讀取登錄檔裡對應的値
        /// </summary>
        /// <param name="path">要讀取的子項目路徑</param>
        /// <param name="keyName">要讀取的鍵名稱</param>
        /// <returns>回傳值型為字串</returns>
        static private string GetKeyValue(string path, string keyName)
        {
            // OpenSubKey returns null for a missing path. GetValue returns null for a missing
            // value, which makes ToString throw into the empty catch. Both cases return the empty
            // string.
            string result = String.Empty;

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
            {
                if (key != null)
                {
                    try
                    {
                        result = key.GetValue(keyName).ToString();
                    }
                    catch
                    {

                    }
                }
            }

            return result;
        }

        /// <summary>
        /// LED Remote Check whether Model Support
        /// </summary>
        /// <returns></returns>
        public static bool CheckModelSupported()
        {
            try
            {
                bool result = false;

                // Example: ModelName "B909" returns true, while "b909" or an empty name returns
                // false.
                foreach (string item in LEDRemoteSupportList)
                {
                    if (ModelName.Equals(item))
                    {
                        result = true;
                        break;
                    }
                }

                return result;
            }
            catch (Exception)
            {

                return false;
            }

        }

    }
}
