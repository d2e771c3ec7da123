/*
 * Gives names to the fixed numbers shared across the library: function kinds, private window
 * message IDs, service-call event codes, a point and orientation type, and the message ID, window
 * name and executable name for the wireless and webcam tools. Nothing here runs, so any changed
 * value changes the number that code using these names sends or compares.
 */
namespace WMIHookFnLib
{
    /*
        WMIHook Function type
     */
    public enum WMIHookFnType
    {
        /// <summary>
        /// NONE is 0x99 (153), outside the 1 to 0x12 range used by the real functions.
        /// </summary>
        NONE = 0x99,
        BACKLIGHT = 1,
        CHARGER = 2,
        DEEP_S3 = 3,
        DEEP_S4 = 4,
        DEEP_S5 = 5,
        MICROPHONE = 6,
        VOLUME = 7,
        WEBCAM = 8,
        WIRELESS = 9,
        /// <summary>
        /// These are hex, so 0x10 is 16 and the numbering jumps from 9 to 16.
        /// </summary>
        LIGHTSENSOR = 0x10,
        EARPHONESWITCH = 0x11,
        TOUCH = 0x12,
        /// <summary>
        /// 5 + 22 is 27, the same number as OC_BTN_APPLYSETTING_NOTIFY below.
        /// </summary>
        OC_BTN_NOTIFY_APPLYSETTING = 5 + 22,

        // The names 007 uses for the same functions.
        WMIHOOKFN_CHARGER = CHARGER,
        WMIHOOKFN_VOLUME = VOLUME,
        WMIHOOKFN_CAMERA = WEBCAM,
        WMIHOOKFN_WIRELESS_RADIO = WIRELESS,
        WMIHOOKFN_EARPHONE_SWITCH = EARPHONESWITCH,
        WMIHOOKFN_TOUCH_PAD = TOUCH,
        /// <summary>
        /// Each alias shares its target's number, so Enum.ToString on such a value may return
        /// either name.
        /// </summary>
        Charger = CHARGER,
        Webcam = WEBCAM,
        Wireless = WIRELESS,
        Light = LIGHTSENSOR,
        Earphone = EARPHONESWITCH,
        Touch = TOUCH,
    }
    public enum WndMsg
    {
        /// <summary>
        /// Offsets from 0x400, the Win32 WM_USER base for private messages, giving 0x499, 0x500 and
        /// 0x505.
        /// </summary>
        WM_SERVICE_CALL_EVENT = 0x400 + 0x99,
        WM_WMIHOOKFN_NOTIFY = 0x400 + 0x100,
        WM_ONEKEY_ERROR_MSG = 0x400 + 0x105,
    }

    public enum WMIHookSrvCallEventType
    {
        WEBCAM_STATUS_SEND = 8,
        WIRELESS_STATUS_SEND = 9,

        BACKLIGHT_STATUS_NOTIFY = 17,
        CHARGER_STATUS_NOTIFY = 18,
        DEEP_S3_STATUS_NOTIFY = 19,
        DEEP_S4_STATUS_NOTIFY = 20,
        DEEP_S5_STATUS_NOTIFY = 21,
        OC_BTN_APPLYSETTING_NOTIFY = 5 + 22,
        LIGHTSENSOR_STATUS_NOTIFY = 0x20,
        EARPHONESWITCH_STATUS_NOTIFY = 0x21,

        WEBCAM_STATUS_NOTIFY = 24,
        WIRELESS_STATUS_NOTIFY = 25,
        /// <summary>
        /// 16 * 3 + 1 is 49, and the next three entries are 50, 51 and 52.
        /// </summary>
        WEBCAM_STATUS_DISPLAY_UI = 16 * 3 + 1,
        WIRELESS_STATUS_DISPLAY_UI = 16 * 3 + 2,
        TOUCH_STATUS_NOTIFY = 16 * 3 + 3,
        TOUCH_STATUS_SEND = 16 * 3 + 4,

        VOLUME_MUTE = 0x70,
        VOLUME_CHANGE = 0x71,
        ROTATE_DISPLAY = 0x80,
        TV_START = 0x81,
        ONE_KEY = 0x82,
        MENU_SWITCH = 0x83,
        ERROR_MSG = 0x90,
        LOWBTMSG = 0x91,
    }
    public struct POINTL
    {
        /// <summary>
        /// Two 32-bit signed ints in order, matching the Win32 POINTL layout.
        /// </summary>
        public int x, y;
    }
    public enum Orient
    {
        Default = 0,
        Clockwise90 = 1,
        Clockwise180 = 2,
        Clockwise270 = 3
    }
    public class Wireless
    {
        /// <summary>
        /// 0x400 + 0x22 is 0x422, and Webcam's message below is 0x423.
        /// </summary>
        public const int WM_SHOW_WIRELESS = 0x400 + 0x22;
        public static readonly string WindowName = "_hWireless_UI_for_Tag_";
        public const string FileName = "hWireless.exe";
    }
    public class Webcam
    {
        public const int WM_SHOW_WEBCAM = 0x400 + 0x23;
        public static readonly string WindowName = "_hWebcam_UI_for_Tag_";
        public const string FileName = "hWebcam.exe";
    }
}
