/*
 * Defines the shared vocabulary for driving an LED bar: enums naming controller chips and lighting
 * modes, enums mapping names to single-byte codes, and two internal interfaces, one for app-level
 * LED control and one for a per-chip microcontroller driver. Everything here is a declaration with
 * no state or logic, so behavior lives in whatever implements the interfaces.
 */
namespace LEDBarLibrary.Interface
{
    public enum Chiptype
    {
        Elmerex_B903,
        Elmerex_R5F104,
        Elmerex_B910,
        Elmerex_B909,
        Fintek
    }

    /// <summary>
    /// Members carry implicit values 0 through 17 in declaration order, so inserting or reordering
    /// entries renumbers every later one wherever a Mode is cast to or from an integer.
    /// </summary>
    public enum Mode
    {
        Color,
        GradientColor,
        Breath,
        Random,
        Ranbow,
        RGB_Meteor_shower,
        RGB_lightning,
        RGB_Marquee,
        Audio,
        Water_drop,
        Flashing,
        Userdefine,
        DoubleFlashing,
        AudioPop,
        AudioRap,
        AudioJazz,
        AudioPlay,
        AudioMovie
    }

    /// <summary>
    /// Each member is pinned to an explicit byte, so source order does not matter;
    /// Randowm_color_Meteor (0xD0) sits outside the 0xE0-0xF3 run of the others.
    /// </summary>
    public enum Offset
    {
        Fill_All_r = 0xe0,
        Fill_All_g = 0xe1,
        Fill_All_b = 0xe2,
        Fill_All_br = 0xe3,
        RGB_Off = 0xe4,
        Breathing = 0xe5,
        Random = 0xe6,
        Ranbow = 0xe7,
        Flashing_length_All = 0xe8,
        Flashing_frequency_All = 0xe9,

        RGB_Meteor_shower = 0xed,
        Randowm_color_Meteor = 0xD0,

        RGB_lightning = 0xee,
        RGB_Marquee = 0xef,
        RGB_Music_mode = 0xea,
        MusicMode_On = 0xf3
    }

    /// <summary>
    /// Codes fall in separate ranges per group (0x80s colors, 0x90s modes, 0xe0-0xf4 settings,
    /// 0x50s symphony fill); values such as 0xe0 and 0xee equal Offset members, so the enum type,
    /// not the byte, decides meaning.
    /// </summary>
    public enum Command
    {
        // 100x colors
        LEDNumber_lowbyte = 0x80,
        LEDNumber_hightbyte = 0x81,
        LED_Fill_red = 0x88,
        LED_Fill_green = 0x89,
        LED_Fill_blue = 0x8a,
        Color_migragion_period = 0x8b,

        // 100x mode
        Breathing = 0x90,
        Flashing = 0x91,
        Marquee = 0x92,
        Metero = 0x93,
        Water_drop = 0x94,
        Ranbow = 0x95,
        Flash_lighting = 0x96,
        Random = 0x98,
        Double_Flashing = 0x99,
        Music = 0x9e,
        LED_Off = 0x9f,

        // s3
        Cycle = 0xe0,
        Ton = 0xe1,
        Toff = 0xe2,
        WCycle = 0xe3,
        WToff = 0xe5,
        Volume_R = 0xee,
        Volume_L = 0xef,

        RGB_Color_Adjustment = 0xf0,
        Model_name = 0xf1,
        Get_FW_ver = 0xf2,
        Save_Setting = 0xf4,

        // symphony 
        Symphony_Operation = 0x50,
        Symphony_Fill_Mode = 0x51,
        Symphony_Fill_Time = 0x52,
        Symphony_Fill_StartColor_R = 0x53,
        Symphony_Fill_StartColor_G = 0x54,
        Symphony_Fill_StartColor_B = 0x55,
        Symphony_Fill_StopColor_R = 0x56,
        Symphony_Fill_StopColor_G = 0x57,
        Symphony_Fill_StopColor_B = 0x58,
    }

    /// <summary>
    /// Declared without an access modifier, so it is internal to this assembly; channels go in as
    /// short and come back as a WPF Color.
    /// </summary>
    interface ILED
    {
        void EnableSWControl();
        void SetS3Mode(bool isTurnOn);
        void SetColor(short r, short g, short b);
        System.Windows.Media.Color GetColor();
        void LEDoff();
        bool IsSupportDualColor();
        bool IsSupportS3Mode();
        void SWControl_SwitchMode(Mode mode);
        bool CheckLED_SW_TAB();
    }

    interface IMCU_LED
    {
        void Init(bool IsSupportVGA);
        string ChipType();
        void SetColor(short r, short g, short b);
        void DynamicSetColor(int ledNumber, System.Windows.Media.Color setColor);
        void SwitchMode(Mode Mode);
        void TurnOffLED(bool S3modeoff);

        void PutPeak(int peakValue);
        void KeepSetting();
    }
}
