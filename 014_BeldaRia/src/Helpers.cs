using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace BeldaRia
{
    /// <summary>
    /// The Windows taskbar's position, read with SHAppBarMessage.
    /// </summary>
    public class AppBarInfo
    {
        [StructLayout(LayoutKind.Sequential)]
        struct RECT
        {
            public int left, top, right, bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct APPBARDATA
        {
            public int cbSize;
            public IntPtr hWnd;
            public int uCallbackMessage;
            public int uEdge;
            public RECT rc;
            public IntPtr lParam;
        }

        const int ABM_GETTASKBARPOS = 5;

        [DllImport("shell32.dll")]
        static extern IntPtr SHAppBarMessage(int dwMessage, ref APPBARDATA pData);

        /// <summary>The edge of the screen the taskbar is on (0 left, 1 top, 2 right, 3 bottom).</summary>
        public int Edge { get; private set; }

        /// <summary>True when the taskbar is there and its position was read.</summary>
        public bool GetSystemTaskBarPosition()
        {
            var data = new APPBARDATA { cbSize = Marshal.SizeOf(typeof(APPBARDATA)) };
            if (SHAppBarMessage(ABM_GETTASKBARPOS, ref data) == IntPtr.Zero)
                return false;
            Edge = data.uEdge;
            return true;
        }
    }

    /// <summary>
    /// Puts the window's texts of a culture in place: Languages/Strings.xaml for the default
    /// (English), Languages/Strings.&lt;culture&gt;.xaml for the cultures the window names.
    /// </summary>
    public static class CulturesHelper
    {
        static readonly string[] Cultures = { "zh-TW", "zh-CN", "sr-Latn-CS" };

        public static void ChangeCulture(CultureInfo culture)
        {
            string name = Cultures.FirstOrDefault(c => string.Equals(c, culture.Name, StringComparison.OrdinalIgnoreCase));
            Thread.CurrentThread.CurrentUICulture = culture;
            var strings = new ResourceDictionary
            {
                Source = new Uri("/MSISCMTsk;component/Languages/Strings" + (name == null ? "" : "." + name) + ".xaml", UriKind.Relative),
            };
            Application.Current.Resources.MergedDictionaries.Clear();
            Application.Current.Resources.MergedDictionaries.Add(strings);
        }
    }

    /// <summary>
    /// One disk of the disk-health log, with its S.M.A.R.T. attributes by id.
    /// </summary>
    public class HDD
    {
        static readonly Dictionary<int, string> Names = new Dictionary<int, string>
        {
            [1] = "Read Error Rate", [2] = "Throughput Performance", [3] = "Spin-Up Time", [4] = "Start/Stop Count",
            [5] = "Reallocated Sectors Count", [7] = "Seek Error Rate", [8] = "Seek Time Performance", [9] = "Power-On Hours",
            [10] = "Spin Retry Count", [12] = "Power Cycle Count", [184] = "End-to-End Error", [187] = "Reported Uncorrectable Errors",
            [188] = "Command Timeout", [190] = "Airflow Temperature", [194] = "Temperature", [196] = "Reallocation Event Count",
            [197] = "Current Pending Sector Count", [198] = "Uncorrectable Sector Count", [199] = "UltraDMA CRC Error Count",
        };

        public string Model { get; set; }
        public string Type { get; set; }
        public string PnPId { get; set; }
        public string Serial { get; set; }
        public bool IsOK { get; set; } = true;

        public Dictionary<int, Smart> Attributes { get; } =
            Enumerable.Range(1, 255).ToDictionary(id => id, id => new Smart(Names.TryGetValue(id, out string name) ? name : "Attribute " + id));
    }

    /// <summary>
    /// One S.M.A.R.T. attribute: its normalised current and worst values, threshold and raw data.
    /// </summary>
    public class Smart
    {
        public Smart(string attribute) => Attribute = attribute;

        public string Attribute { get; }
        public int Current { get; set; }
        public int Worst { get; set; }
        public int Threshold { get; set; }
        public int Data { get; set; }
        public bool IsOK { get; set; }

        /// <summary>True once the disk has reported the attribute.</summary>
        public bool HasData => Current != 0 || Worst != 0 || Threshold != 0 || Data != 0;
    }
}
