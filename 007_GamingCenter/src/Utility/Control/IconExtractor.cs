using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace GamingCenter.Utility.Control
{
    /// <summary>The icons a program file holds.</summary>
    class IconExtractor : IDisposable
    {
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        static extern uint ExtractIconEx(string file, int index, IntPtr[] large, IntPtr[] small, uint count);

        [DllImport("user32.dll")]
        static extern bool DestroyIcon(IntPtr icon);

        readonly string fileName;

        public IconExtractor(string fileName)
        {
            this.fileName = fileName;
        }

        /// <summary>The icon at an index of the file, as a copy that owns its image.</summary>
        public Icon GetIcon(int index)
        {
            var large = new IntPtr[1];
            if (ExtractIconEx(fileName, index, large, null, 1) == 0 || large[0] == IntPtr.Zero)
                throw new ArgumentException("no icon " + index + " in " + fileName);
            try
            {
                return (Icon)Icon.FromHandle(large[0]).Clone();
            }
            finally
            {
                DestroyIcon(large[0]);
            }
        }

        /// <summary>The largest image of an icon.</summary>
        public static Icon SplitIcon(Icon icon)
        {
            return new Icon(icon, 256, 256);
        }

        public void Dispose()
        {
        }
    }
}
