using System;
using System.Collections.Generic;
using System.Globalization;
using System.Management;
using System.Windows.Media;

namespace LEDBarLibrary
{
    /// <summary>
    /// The colour as the registry keeps it: six hex digits RRGGBB, a leading # allowed.
    /// </summary>
    public static class HexStrHelper
    {
        public static bool ToColor(string hex, out Color color)
        {
            color = Colors.Black;
            string digits = (hex ?? "").Trim().TrimStart('#');
            if (digits.Length != 6 || !uint.TryParse(digits, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint rgb))
                return false;
            color = Color.FromRgb((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);
            return true;
        }

        public static string ToHex(Color color)
        {
            return string.Format("{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
        }
    }

    /// <summary>
    /// The display adapters' PCI vendor ids, from WMI.
    /// </summary>
    public static class CheckVGAList
    {
        public class WMI_VGA
        {
            public string VID { get; set; }
        }

        /// <summary>One entry an adapter; empty when WMI cannot be asked.</summary>
        public static List<WMI_VGA> GetWMI()
        {
            var list = new List<WMI_VGA>();
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT PNPDeviceID FROM Win32_VideoController"))
                {
                    foreach (ManagementBaseObject adapter in searcher.Get())
                    {
                        string id = adapter["PNPDeviceID"]?.ToString() ?? "";
                        int at = id.IndexOf("VEN_", StringComparison.OrdinalIgnoreCase);
                        if (at >= 0 && id.Length >= at + 8)
                            list.Add(new WMI_VGA { VID = id.Substring(at + 4, 4).ToUpperInvariant() });
                    }
                }
            }
            catch (Exception)
            {
                list.Clear();
            }
            return list;
        }
    }
}
