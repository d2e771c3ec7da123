/*
 * Talks to other top-level windows by title through Win32 FindWindow and PostMessage, and starts
 * external programs. Callers pick a message ID and wParam from the constants here; Send always
 * targets the fixed receiver title, while the other helpers take any title. Every post is
 * fire-and-forget, so nothing here learns whether the receiver handled the message.
 */
using System;
using System.Diagnostics;

namespace LEDBarLibrary
{
    public class MsgSender
    {
        // 指定RX所屬View  ReceiverWnd.Title
        private const string ReceiverWndTitle = "PELRAVEL LED Bar Controller";

        // RX/Monitor LED MSG
        public static readonly string GamingCenterPath = System.AppDomain.CurrentDomain.BaseDirectory + "\\GamingCenter.exe" ;
        public const string GamingCenterWindowName = "Gaming Center";

        // RX LED調整光效 MSG
        public const int LEDMsg = 4757;

        // VR Device Detect MSG
        public const int VRDetectMsg = 4758;
        public const int VRDeviceEnable = 0x0000001;
        public const int VRDeviceDisable = 0x0000002;

        // Monitor Device Detect MSG
        public const int MonitorDetectMsg = 4759;
        public const int MonitorDeviceEnable = 0x0000001;
        public const int MonitorDeviceDisable = 0x0000002;

        // message for close process
        private const int WM_CLOSE = 0x10;
        private const int WM_NCDESTROY = 0x0082;

        // LED Msg
        public const int HDDLEDMsg = 4760;
        public const int HDDLEDEnable = 0x0000001;
        public const int HDDLEDDisable = 0x0000002;

        [System.Runtime.InteropServices.DllImport("User32.dll", EntryPoint = "FindWindow")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [System.Runtime.InteropServices.DllImport("User32.dll", EntryPoint = "PostMessage")]
        private static extern int PostMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        public static void Send(int msg, int evntValue)
        {
            // A null class name matches any window class, so the first top-level window whose
            // title equals the string exactly is used; if none exists the event is silently
            // dropped.
            IntPtr winHwnd = FindWindow(null, ReceiverWndTitle);

            if (winHwnd.Equals(IntPtr.Zero) == false)
            {
                PostMessage(winHwnd, msg, evntValue, 0);
            }
        }
        public static bool PostMsgToWindow(string windowName, int msg, int wParam, int lParam)
        {
            IntPtr winHwnd = FindWindow(null, windowName);

            if (winHwnd.Equals(IntPtr.Zero) == false)
            {
                // Returns true once the window is found, even though PostMessage's own result is
                // ignored.
                PostMessage(winHwnd, msg, wParam, lParam);
                return true;
            }

            return false;
        }        

        public static bool CheckWindowExist(string windowName)
        {
            IntPtr winHwnd = FindWindow(null, windowName);
            if (winHwnd.Equals(IntPtr.Zero) == false)
                return true;

            return false;
        }

        // 檢查指定的window是否存在，如果存在，結束
        public static bool CheckWindowExistToClose(string windowName)
        {
            IntPtr winHwnd = FindWindow(null, windowName);
            if (winHwnd.Equals(IntPtr.Zero) == false)
            {
                // Posts WM_CLOSE to ask the window to close; true only means it was found, not
                // that it closed.
                PostMessage(winHwnd, WM_CLOSE, 0, 0);
                return true;
            }
            return false;
        }

        public static void LaunchWithArg(string filepath, string argStr)
        {
            try
            {
                // Disposing the Process object only frees its handle; the started program keeps
                // running.
                using (System.Diagnostics.Process gamingCenter = new System.Diagnostics.Process())
                {
                    gamingCenter.StartInfo.FileName = filepath;
                    // Shell execute lets the shell resolve the path; input and output redirection
                    // must stay off with it, and any launch failure is swallowed without a signal
                    // to the caller.
                    gamingCenter.StartInfo.UseShellExecute = true;
                    gamingCenter.StartInfo.RedirectStandardOutput = false;
                    gamingCenter.StartInfo.RedirectStandardInput = false;
                    gamingCenter.StartInfo.Arguments = argStr;
                    gamingCenter.Start();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
