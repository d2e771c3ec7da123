/*
 * Declares the gdi32 functions used for screen capture and display gamma changes. It also defines
 * RAMP, the block of three 256-entry 16-bit arrays (red, then green, then blue) that
 * SetDeviceGammaRamp and GetDeviceGammaRamp read and write.
 */
using System;
using System.Runtime.InteropServices;

namespace ScenaMax
{
    public static class GdiAPIs
    {
        /// <summary>
        /// Raster operation code for a plain source copy in BitBlt; callers cast it to uint.
        /// </summary>
        public static long SRCCOPY = 0x00CC0020;
        [StructLayout(LayoutKind.Sequential)]
        public struct RAMP
        {
            /// <summary>
            /// Each array is marshaled inline with exactly 256 entries, matching the native layout.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public UInt16[] Red;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public UInt16[] Green;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public UInt16[] Blue;

            /// <summary>
            /// The parameter is unused. Calling this constructor is what allocates the arrays,
            /// whereas default(RAMP) leaves them null.
            /// </summary>
            public RAMP(int init = 0)
            {
                Red = new UInt16[256];
                Green = new UInt16[256];
                Blue = new UInt16[256];
            }
        }

        [DllImport("gdi32.dll")]
        public static extern bool SetDeviceGammaRamp(IntPtr hDC, ref RAMP lpRamp);
        [DllImport("gdi32.dll")]
        public static extern bool GetDeviceGammaRamp(IntPtr hDC, ref RAMP lpRamp);
        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateBitmap(int width, int height, uint planes, uint bitCount, byte[] lpvBits);
        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateCompatibleDC(IntPtr hSrcDC);
        [DllImport("gdi32.dll")]
        public static extern bool DeleteDC(IntPtr hDC);
        [DllImport("gdi32.dll")]
        public static extern IntPtr SelectObject(IntPtr hDC, IntPtr hObj);
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObj);
        [DllImport("gdi32.dll")]
        public static extern bool BitBlt(IntPtr hDestDC, int destX, int destY, int width, int height, IntPtr hSrcDC, int srcX, int srcY, uint dwRop);
        [DllImport("gdi32.dll")]
        public static extern bool GetBitmapBits(IntPtr hBmp, uint cbBuffer, byte[] lpvBits);
        [DllImport("gdi32.dll")]
        public static extern bool SetBitmapBits(IntPtr hBmp, uint cbBuffer, byte[] lpvBits);
    }
}
