/*
 * Win32 constants and P/Invoke declarations from user32 and wtsapi32. VGAOCSetting.SetWindowOnTop
 * uses FindWindow, SetWindowPos, HWND_TOP and the SWP flags.
 */
using System;
using System.Runtime.InteropServices;

namespace GamingCenter.Helper
{
    class Win32API
    {

        #region  Variable Area

        /// <summary>
        /// The SWP_ values are bit flags and are combined with | in the flags argument of
        /// SetWindowPos.
        /// </summary>
        public const int SWP_NOSIZE = 0x0001;
        public const int SWP_NOMOVE = 0X0002;
        public const int SWP_SHOWWINDOW = 0x0040;
        public const int WS_EX_TOPMOST = 0x00000008;
        public const int HWND_BOTTOM = 1;
        /// <summary>
        /// Passed as hWndInsertAfter, 0 places the window at the top of the Z order.
        /// </summary>
        public const int HWND_TOP = 0;

        public const int ShowWindowMsg = 0x1290;

        #endregion

        #region Dll Function

        [DllImport("user32.dll", EntryPoint = "FindWindow", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// The window handle is declared as int, so callers cast the IntPtr from FindWindow.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "SetWindowPos")]
        public static extern int SetWindowPos(int hWnd, int hWndInsertAfter, int x, int y, int Width, int Height, int flags);

        [DllImport("User32.dll", EntryPoint = "PostMessage")]
        public static extern int PostMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        /// <summary>Asks for WM_WTSSESSION_CHANGE (0x02B1) on lock and unlock of this session (flags 0).</summary>
        [DllImport("wtsapi32.dll")]
        public static extern bool WTSRegisterSessionNotification(IntPtr hWnd, int dwFlags);
        #endregion

    }
}
