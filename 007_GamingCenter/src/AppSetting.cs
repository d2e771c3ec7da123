/*
 * Holds application-wide static settings: a shared folder under the common application data path,
 * the executable's folder, values read from the machine registry through RegistryUtil, and the
 * executable's file version.
 */
using GamingCenter.Helper;
using System;
using System.Diagnostics;
using System.Reflection;

namespace GamingCenter
{
    /// <summary>
    /// 设置类
    /// </summary>
    class AppSetting
    {
        //设置目录
        public static readonly string SettingFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Gaming Center";
        //动态库目录
        public static readonly string APPFolder = AppDomain.CurrentDomain.BaseDirectory;
        //当前模式名称
        public static string CurrentModeName;

        public static string GamingutilitySupport;

        /// <summary>
        /// CurrentModeName becomes an empty string when the registry value cannot be read.
        /// </summary>
        public static void GetCurrentModeName()
        {
            if (!RegistryUtil.TryGetMachineKeyValue(RegistryUtil.WMIHookSubKeyName, RegistryUtil.ModeNameKeyValue, out CurrentModeName))
            {
                CurrentModeName = "";
            }
        }

        /// <summary>
        /// A missing registry value falls back to "0", which gives false. Any other string must
        /// parse as an integer or Convert throws. A nonzero number such as 2 gives true.
        /// </summary>
        public static bool GetGamingUtilityValue()
        {
            if (!RegistryUtil.TryGetMachineKeyValue(RegistryUtil.WMIHookSubKeyName, RegistryUtil.GamingUtilityValue, out GamingutilitySupport))
            {
                GamingutilitySupport = "0";
            }
            return Convert.ToBoolean(Convert.ToInt32(GamingutilitySupport));
        }

        public static string GetAppVersion()
        {
            FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            return myFileVersionInfo.FileVersion;
        }

    }
}
