using System;
using System.Runtime.InteropServices;

namespace ScenaMax
{
    /// <summary>
    /// Win32 user32 entry points for the screen's device context.
    /// </summary>
    public static class User32APIs
    {
        [DllImport("user32.dll")]
        public static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);
    }
}
