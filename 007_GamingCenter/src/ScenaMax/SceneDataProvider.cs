/*
 * Moves gamma ramps between RAMP structures and a text format of three lines: red, green and blue,
 * each a comma-separated list of 16-bit values. ReadResourceRamp loads a named WPF application
 * resource, ImportRampData loads a file and ExportRampData writes one. The loaders fill
 * ramp.Red.Length entries per channel, so the RAMP must be built with its arrays allocated.
 */
using System;
using System.IO;

namespace ScenaMax
{
    internal static class SceneDataProvider
    {
        #region 解析Scene数据
        
        /// <summary>
        /// Returns false on any failure. Failures include a missing resource, fewer than three
        /// lines (ReadLine then returns null and Split throws), and a line with too few or
        /// non-numeric values. Entries are written one by one, so a failure partway through leaves
        /// the ramp partly filled.
        /// </summary>
        internal static bool ReadResourceRamp(ref GdiAPIs.RAMP ramp, string resourceName)
        {
            try
            {
                System.Windows.Resources.StreamResourceInfo info =
                        System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/CtrlScenaMax/Resource/Scene/" + resourceName, UriKind.Absolute));

                string[] spiltR = null;
                string[] spiltG = null;
                string[] spiltB = null;

                using (StreamReader sr = new StreamReader(info.Stream))
                {
                    spiltR = sr.ReadLine().Split(',');
                    spiltG = sr.ReadLine().Split(',');
                    spiltB = sr.ReadLine().Split(',');
                }

                if (spiltR != null && spiltG != null && spiltB != null)
                {
                    for (int iter = 0; iter < ramp.Red.Length; iter++)
                    {
                        ramp.Red[iter] = ushort.Parse(spiltR[iter]);
                        ramp.Green[iter] = ushort.Parse(spiltG[iter]);
                        ramp.Blue[iter] = ushort.Parse(spiltB[iter]);
                    }

                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns false only for a missing file. With no catch, short or malformed content throws
        /// to the caller, possibly after partly filling the ramp.
        /// </summary>
        internal static bool ImportRampData(ref GdiAPIs.RAMP ramp, string filePath)
        {
            if (!File.Exists(filePath))
            {
                return false;
            }

            string[] spiltR = null;
            string[] spiltG = null;
            string[] spiltB = null;

            using (StreamReader sr = new StreamReader(filePath))
            {
                spiltR = sr.ReadLine().Split(',');
                spiltG = sr.ReadLine().Split(',');
                spiltB = sr.ReadLine().Split(',');
            }

            if (spiltR != null && spiltG != null && spiltB != null)
            {
                for (int iter = 0; iter < ramp.Red.Length; iter++)
                {
                    ramp.Red[iter] = ushort.Parse(spiltR[iter]);
                    ramp.Green[iter] = ushort.Parse(spiltG[iter]);
                    ramp.Blue[iter] = ushort.Parse(spiltB[iter]);
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Every value is followed by a comma, including the last, so each line splits into one
        /// more element than there are entries. The loaders never read that empty trailing element.
        /// An existing file is overwritten, and any error returns false.
        /// </summary>
        internal static bool ExportRampData(ref GdiAPIs.RAMP ramp, string filePath)
        {
            try
            {
                string saveR = "";
                string saveG = "";
                string saveB = "";

                for (int iter = 0; iter < ramp.Red.Length; iter++)
                {
                    saveR = saveR + ramp.Red[iter].ToString() + ",";
                    saveG = saveG + ramp.Green[iter].ToString() + ",";
                    saveB = saveB + ramp.Blue[iter].ToString() + ",";
                }

                using (StreamWriter sw = new StreamWriter(filePath, false))
                {
                    sw.WriteLine(saveR);
                    sw.WriteLine(saveG);
                    sw.WriteLine(saveB);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion
    }
}
