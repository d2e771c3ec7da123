using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

namespace OCFanKnobLibrary
{
    public static class Kernel32Lib
    {
        /// <summary>The current thread's id, as the port mutex keys its owner.</summary>
        public static uint GetCurrentThreadId() => (uint)Thread.CurrentThread.ManagedThreadId;

        public static uint GetCurrentProcessId() => (uint)Process.GetCurrentProcess().Id;
    }

    public static class User32Lib
    {
        [DllImport("user32.dll", EntryPoint = "FindWindow", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        public static extern int SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", EntryPoint = "PostMessage")]
        public static extern int PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);
    }

    public enum WM
    {
        CLOSE = 0x10,
    }
}
