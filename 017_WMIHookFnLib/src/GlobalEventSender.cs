using LEDBarLibrary;
using Microsoft.Win32;

namespace WMIHookFnLib
{
    /// <summary>
    /// Requests to the function-key service, posted to its window as WM_SERVICE_CALL_EVENT: wParam
    /// is the function, lParam 1 (on), 0 (off) or -1 (send the status). The service answers through
    /// WMIHookFnNotifier, which passes the status on to Gaming Center as WM_WMIHOOKFN_NOTIFY.
    /// </summary>
    public static class GlobalEventSender
    {
        public const string ServiceWindowName = "PELRAVEL LED Bar Controller";

        static void Request(WMIHookFnType type, int value)
        {
            try
            {
                MsgSender.PostMsgToWindow(ServiceWindowName, (int)WndMsg.WM_SERVICE_CALL_EVENT, (int)type, value);
            }
            catch (System.Exception ex)
            {
                Log.WriteLine("GlobalEventSender " + type + " " + value + " failed: " + ex.Message);
            }
        }

        public static void SwitchCharger(bool on) => Request(WMIHookFnType.CHARGER, on ? 1 : 0);
        public static void SwitchLightSensor(bool on) => Request(WMIHookFnType.LIGHTSENSOR, on ? 1 : 0);
        public static void SwitchWebcam(bool on) => Request(WMIHookFnType.WEBCAM, on ? 1 : 0);
        public static void SwitchWireless(bool on) => Request(WMIHookFnType.WIRELESS, on ? 1 : 0);
        public static void SwitchTouch(bool on) => Request(WMIHookFnType.TOUCH, on ? 1 : 0);
        public static void SwitchEarphone(bool on) => Request(WMIHookFnType.EARPHONESWITCH, on ? 1 : 0);
        public static void GetWebcamStatus() => Request(WMIHookFnType.WEBCAM, -1);
        public static void GetWirelessStatus() => Request(WMIHookFnType.WIRELESS, -1);
        public static void GetTouchStatus() => Request(WMIHookFnType.TOUCH, -1);

        /// <summary>
        /// A status the service keeps under its registry key; -1 where the function is not there.
        /// </summary>
        internal static int ReadStatus(string name)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\PELRAVEL\WMIHookBtnFn"))
                {
                    return System.Convert.ToInt32(key?.GetValue(name) ?? -1);
                }
            }
            catch (System.Exception)
            {
                return -1;
            }
        }
    }

    public static class SuperCharger
    {
        public static int GetChargerStatus() => GlobalEventSender.ReadStatus("ChargerStatus");
    }

    public static class EarphoneSwitch
    {
        public static int GetSwitchStatus() => GlobalEventSender.ReadStatus("EarphoneSwitchStatus");
    }
}
