namespace GamingCenter.MultiLanguage
{
    /// <summary>
    /// Layout values (font sizes, margins) of the UI language, from
    /// Resource/Dictionary/Setting/&lt;language&gt;.xaml; a language without that file keeps the
    /// XAML's own layout.
    /// </summary>
    public static class SettingProvider
    {
        public enum Setting
        {
            DeviceSettingBtnFontSize, DeviceSettingBtnHeight, DeviceSettingEarphoneButtonHeight, EZProfileIntroTextFontSize,
            EZSWAPModeButtonHeight, EZSWAPModeButtonWidth, EZSWAPVolumnMuteTopMarge, MenuSettingApply, MysticLightInSleepMargeTop,
            ScenaMaxMonitorButtonTextSize, SettingDiskLoadingTopMargin, SettingHeadsetFontSize, SettingMicMuteTopMargin,
            SettingVolMuteTopMargin, SettingVolTopMargin
        }

        static System.Windows.ResourceDictionary settings;

        public static bool IsDefaultSetting => settings == null;

        public static void Init()
        {
            settings = LanguageProvider.Load("Setting", LanguageProvider.LanguageName);
        }

        /// <summary>The value of a setting, or "" when the language does not set it.</summary>
        public static string FindString(Setting setting)
        {
            return settings?[setting.ToString()] as string ?? string.Empty;
        }
    }
}
