using System;
using System.Globalization;
using System.Windows;

namespace GamingCenter.MultiLanguage
{
    /// <summary>
    /// The UI language: its string dictionary (Resource/Dictionary/Language/&lt;name&gt;.xaml) is
    /// merged into the application resources over the English one, which fills what it lacks.
    /// </summary>
    public static class LanguageProvider
    {
        public enum ResourceType
        {
            BurnRecoveryIntro, DevSettingEarphone, DevSettingSpeaker, DragonEyeIntro,
            EZSWAPAudio_Com, EZSWAPAudio_Gaming, EZSWAPAudio_Movie, EZSWAPAudio_Music,
            EZSWAPAudio_Racing, EZSWAPAudio_Roleplay, EZSWAPAudio_Shooter, EZSWAPAudio_Strategy,
            EZSWAPOC_Gaming, EZSWAPOC_OC, EZSWAPOC_Silent,
            EightMysticLightLightning, EightMysticLightMarquee, EightMysticLightMeteor, EightMysticLightRainbow, EightMysticLightRandom,
            GamingHotkeyIntro, GamingLANManagerIntro,
            LEDBarModeAudio, LEDBarModeBreathing, LEDBarModeGradient, LEDBarModeStatic,
            MenuDaulMonitor, MenuDeviceSetting, MenuInternetSharing, MenuLEDBar, MenuOCFanKnob, MenuScenaMax, MenuSystemMonitor, MenuUtility,
            MouseMasterIntro,
            MysticLightAudioJazz, MysticLightAudioMovie, MysticLightAudioPlay, MysticLightAudioPop, MysticLightAudioRap,
            MysticLightDoubleFlashing, MysticLightFlashing, MysticLightStack, MysticLightUserDefine, MysticLightWave,
            Open, Quit,
            ScenaMaxCinema, ScenaMaxCustomize1, ScenaMaxCustomize2, ScenaMaxCustomize3, ScenaMaxEyeCare, ScenaMaxGaming,
            ScenaMaxPersonalAdjustment, ScenaMaxPersonalMovieModeEffect, ScenaMaxPersonalReduceBlueLight, ScenaMaxStandard,
            UtilityAdd, VGA_OCIntro1, VGA_OCIntro2, XSplitIntro2
        }

        public const string DefaultLanguage = "en-US";

        static ResourceDictionary english;
        static ResourceDictionary language;

        public static string LanguageName { get; private set; } = DefaultLanguage;

        public static void Init()
        {
            english = Load("Language", DefaultLanguage);
            Application.Current.Resources.MergedDictionaries.Add(english);
            string name = CultureInfo.CurrentUICulture.Name;
            if (name == DefaultLanguage || (language = Load("Language", name)) == null)
                return;
            LanguageName = name;
            Application.Current.Resources.MergedDictionaries.Add(language);
        }

        public static string FindString(ResourceType type)
        {
            string key = type.ToString();
            return (language?[key] ?? english?[key]) as string ?? key;
        }

        /// <summary>The dictionary of one language in a folder of Resource/Dictionary, or null.</summary>
        internal static ResourceDictionary Load(string folder, string name)
        {
            try
            {
                return new ResourceDictionary
                {
                    Source = new Uri("/GamingCenter;component/Resource/Dictionary/" + folder + "/" + name + ".xaml", UriKind.Relative)
                };
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
