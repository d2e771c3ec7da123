namespace WMIHookFnNotifier
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Security.Principal;
    using LEDBarLibrary;
    using WMIHookFnLib;

    /// <summary>
    /// Carries out one event of the function-key service: a status goes on to Gaming Center as
    /// WM_WMIHOOKFN_NOTIFY, a DISPLAY_UI event shows the on-screen display program, a rotation turns
    /// the primary display.
    /// </summary>
    public class ServiceEventNotifier
    {
        const string GamingCenterWindowName = "Gaming Center";
        const int WM_SHOW_WINDOW_IN_FOREGROUND = 0x1290;

        public void Execute(int type, int value)
        {
            Log.WriteLine("ServiceEvent " + type + " " + value);
            try
            {
                switch ((WMIHookSrvCallEventType)type)
                {
                    case WMIHookSrvCallEventType.WEBCAM_STATUS_DISPLAY_UI:
                        ShowDisplay(Webcam.WindowName, Webcam.WM_SHOW_WEBCAM, Webcam.FileName, value);
                        return;
                    case WMIHookSrvCallEventType.WIRELESS_STATUS_DISPLAY_UI:
                        ShowDisplay(Wireless.WindowName, Wireless.WM_SHOW_WIRELESS, Wireless.FileName, value);
                        return;
                    case WMIHookSrvCallEventType.ROTATE_DISPLAY:
                        Rotate((Orient)value);
                        return;
                    case WMIHookSrvCallEventType.ONE_KEY:
                        if (!MsgSender.PostMsgToWindow(GamingCenterWindowName, WM_SHOW_WINDOW_IN_FOREGROUND, 0, 0))
                            MsgSender.LaunchWithArg(AppDomain.CurrentDomain.BaseDirectory + "GamingCenter.exe", "");
                        return;
                    case WMIHookSrvCallEventType.ERROR_MSG:
                        MsgSender.PostMsgToWindow(GamingCenterWindowName, (int)WndMsg.WM_ONEKEY_ERROR_MSG, value, 0);
                        return;
                }
                WMIHookFnType fnType = ToFnType((WMIHookSrvCallEventType)type);
                if (fnType != WMIHookFnType.NONE)
                {
                    MsgSender.PostMsgToWindow(GamingCenterWindowName, (int)WndMsg.WM_WMIHOOKFN_NOTIFY, (int)fnType, value);
                }
                else
                {
                    Log.WriteLine("ServiceEvent " + type + " has no handler");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine("ServiceEvent " + type + " " + value + " failed: " + ex.Message);
            }
        }

        /// <summary>
        /// The function whose status an event carries; NONE for the events that carry none.
        /// </summary>
        public static WMIHookFnType ToFnType(WMIHookSrvCallEventType type)
        {
            switch (type)
            {
                case WMIHookSrvCallEventType.WEBCAM_STATUS_SEND:
                case WMIHookSrvCallEventType.WEBCAM_STATUS_NOTIFY:
                    return WMIHookFnType.WEBCAM;
                case WMIHookSrvCallEventType.WIRELESS_STATUS_SEND:
                case WMIHookSrvCallEventType.WIRELESS_STATUS_NOTIFY:
                    return WMIHookFnType.WIRELESS;
                case WMIHookSrvCallEventType.TOUCH_STATUS_SEND:
                case WMIHookSrvCallEventType.TOUCH_STATUS_NOTIFY:
                    return WMIHookFnType.TOUCH;
                case WMIHookSrvCallEventType.BACKLIGHT_STATUS_NOTIFY: return WMIHookFnType.BACKLIGHT;
                case WMIHookSrvCallEventType.CHARGER_STATUS_NOTIFY: return WMIHookFnType.CHARGER;
                case WMIHookSrvCallEventType.DEEP_S3_STATUS_NOTIFY: return WMIHookFnType.DEEP_S3;
                case WMIHookSrvCallEventType.DEEP_S4_STATUS_NOTIFY: return WMIHookFnType.DEEP_S4;
                case WMIHookSrvCallEventType.DEEP_S5_STATUS_NOTIFY: return WMIHookFnType.DEEP_S5;
                case WMIHookSrvCallEventType.LIGHTSENSOR_STATUS_NOTIFY: return WMIHookFnType.LIGHTSENSOR;
                case WMIHookSrvCallEventType.EARPHONESWITCH_STATUS_NOTIFY: return WMIHookFnType.EARPHONESWITCH;
                case WMIHookSrvCallEventType.OC_BTN_APPLYSETTING_NOTIFY: return WMIHookFnType.OC_BTN_NOTIFY_APPLYSETTING;
                case WMIHookSrvCallEventType.VOLUME_MUTE:
                case WMIHookSrvCallEventType.VOLUME_CHANGE:
                    return WMIHookFnType.VOLUME;
                default:
                    return WMIHookFnType.NONE;
            }
        }

        /// <summary>
        /// A running display program is told to show the status; else it is started with it.
        /// </summary>
        static void ShowDisplay(string windowName, int showMessage, string fileName, int value)
        {
            if (!MsgSender.PostMsgToWindow(windowName, showMessage, value, 0))
            {
                MsgSender.LaunchWithArg(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName), value.ToString());
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        struct DEVMODE
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string dmDeviceName;
            public short dmSpecVersion, dmDriverVersion, dmSize, dmDriverExtra;
            public int dmFields;
            public POINTL dmPosition;
            public int dmDisplayOrientation, dmDisplayFixedOutput;
            public short dmColor, dmDuplex, dmYResolution, dmTTOption, dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string dmFormName;
            public short dmLogPixels;
            public int dmBitsPerPel, dmPelsWidth, dmPelsHeight, dmDisplayFlags, dmDisplayFrequency;
            public int dmICMMethod, dmICMIntent, dmMediaType, dmDitherType, dmReserved1, dmReserved2, dmPanningWidth, dmPanningHeight;
        }

        const int ENUM_CURRENT_SETTINGS = -1;
        const int DM_DISPLAYORIENTATION = 0x80;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern bool EnumDisplaySettings(string deviceName, int modeNum, ref DEVMODE devMode);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern int ChangeDisplaySettings(ref DEVMODE devMode, int flags);

        /// <summary>
        /// Turns the primary display; width and height change places between landscape and portrait.
        /// </summary>
        static void Rotate(Orient orient)
        {
            var mode = new DEVMODE();
            mode.dmSize = (short)Marshal.SizeOf(typeof(DEVMODE));
            if (!EnumDisplaySettings(null, ENUM_CURRENT_SETTINGS, ref mode))
                return;
            if ((mode.dmDisplayOrientation + (int)orient) % 2 == 1)
            {
                int width = mode.dmPelsWidth;
                mode.dmPelsWidth = mode.dmPelsHeight;
                mode.dmPelsHeight = width;
            }
            mode.dmDisplayOrientation = (int)orient;
            mode.dmFields |= DM_DISPLAYORIENTATION;
            ChangeDisplaySettings(ref mode, 0);
        }

        public void Close()
        {
            Log.WriteLine("ServiceEventNotifier closed");
        }
    }

    internal static class ProcessHelper
    {
        public static bool IsAdmin()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Starts this program again through the elevation prompt; a declined prompt is ignored.
        /// </summary>
        public static void RestartElevated()
        {
            var psi = new System.Diagnostics.ProcessStartInfo(System.Reflection.Assembly.GetExecutingAssembly().Location)
            {
                UseShellExecute = true,
                Verb = "runas",
            };
            try { System.Diagnostics.Process.Start(psi); } catch { }
        }
    }
}
