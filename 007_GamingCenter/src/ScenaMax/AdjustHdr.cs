/*
 * Builds a family of 256 tone-mapping byte tables from two piecewise cubic curves and picks one
 * per frame from how dark a sampled image is. An InitHdr overload must run first: it fills the
 * curves, composes them, and derives the table list and the darkness-to-index map that HdrToTable
 * reads. HdrToTable measures the share of sampled values below 96, maps it to a table index, moves
 * the index at most 10 steps from its previous value and copies that table out. HdrToBuffer,
 * HdrToPixels and SetGamma apply the chosen table to a byte buffer, to packed pixels or to the
 * display gamma ramp. All state is static and shared between callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ScenaMax
{
    public static class AdjustHdr
    {
        private static float[] m_curveTable1 = new float[256];
        private static float[] m_curveTable2 = new float[256];
        private static float[] m_curveTableMix = new float[256];
        private static byte[] m_hdrTableDark = new byte[256];
        private static byte[] m_hdrTableLight = new byte[256];
        private static byte[] m_bufferedTable = new byte[256];
        private static byte[] m_previewBuffered = new byte[256];
        private static List<float[]> m_listCurveTables = new List<float[]>();
        private static List<byte[]> m_listHdrTables = new List<byte[]>();
        private static int[] m_darkMappingIndex = new int[1024];

        private const int curveLines = 256;
        private static byte luma;
        private static double[] histNorm = new double[3];
        private static int[] histogram = new int[256];
        private static int[] hist = new int[3];
        private static double darkRatio;
        private static int lastIndex = -1;
        private static int previewIndex = -1;
        private const int hdrTableSwitchCount = 10;

        /// <summary>
        /// Fills contrastTable from x_start to x_dest with the cubic Lagrange polynomial through
        /// the four points, clamped to 0..255. Each mt_ value is a point's y divided by the product
        /// of its x distances to the other three points, so the four x values must all differ. At a
        /// point's own x every other term has a zero factor, so the curve meets that point: with
        /// (0,0), (30,64), (98,128), (128,144), entry 30 becomes 64 up to float rounding.
        /// </summary>
        private static void GenerateContrastTable(float x_start, float y_start
                                , float x_dest, float y_dest
                                , float x_mid1, float y_mid1
                                , float x_mid2, float y_mid2
                                , float[] contrastTable, int tableSize)
        {
            float normNum = 0;
            float denominator = (x_start - x_dest) * (x_start - x_mid1);
            denominator = denominator * (x_start - x_mid2);
            float mt_start = y_start / denominator;

            denominator = (x_dest - x_start) * (x_dest - x_mid1);
            denominator = denominator * (x_dest - x_mid2);
            float mt_dest = y_dest / denominator;

            denominator = (x_mid1 - x_start) * (x_mid1 - x_dest);
            denominator = denominator * (x_mid1 - x_mid2);
            float mt_mid1 = y_mid1 / denominator;

            denominator = (x_mid2 - x_start) * (x_mid2 - x_dest);
            denominator = denominator * (x_mid2 - x_mid1);
            float mt_mid2 = y_mid2 / denominator;

            for (int x_index = (int)x_start; x_index <= x_dest; x_index++)
            {
                if (x_index >= tableSize)
                {
                    break;
                }

                contrastTable[x_index] = 0;
                denominator = (x_index - x_dest) * (x_index - x_mid1);
                denominator = denominator * (x_index - x_mid2);
                denominator = denominator * mt_start;
                normNum = normNum + denominator;

                denominator = (x_index - x_start) * (x_index - x_mid1);
                denominator = denominator * (x_index - x_mid2);
                denominator = denominator * mt_dest;
                normNum = normNum + denominator;

                denominator = (x_index - x_start) * (x_index - x_dest);
                denominator = denominator * (x_index - x_mid2);
                denominator = denominator * mt_mid1;
                normNum = normNum + denominator;

                denominator = (x_index - x_start) * (x_index - x_dest);
                denominator = denominator * (x_index - x_mid1);
                denominator = denominator * mt_mid2;
                normNum = normNum + denominator;

                if (normNum < 0.0)
                {
                    normNum = 0;
                }

                if (normNum > 255.0)
                {
                    normNum = 255;
                }

                contrastTable[x_index] += normNum;
                normNum = 0;
            }
        }//GenerateContrastTable

        /// <summary>
        /// Table 1 joins two segments whose inner points lie above the diagonal (30 to 64, 98 to
        /// 128, 128 to 144), so it raises values. Table 2 joins three segments. Entries 128 and 190
        /// are written twice, and both neighbouring segments pass through the same point there.
        /// </summary>
        private static void BuildMappingCurve(float[] table1, float[] table2, int tableSize)
        {        
            GenerateContrastTable(0, 0, 128, 144, 30, 64, 98, 128, table1, tableSize);
            GenerateContrastTable(129, 145, 255, 255, 162, 162, 250, 249, table1, tableSize);

            GenerateContrastTable(0, 0, 128, 128, 48, 34, 78, 66, table2, tableSize);
            GenerateContrastTable(128, 128, 190, 195, 144, 150, 168, 176, table2, tableSize);
            GenerateContrastTable(190, 195, 255, 255, 210, 212, 230, 231, table2, tableSize);
        }//BuildMappingCurve

        /// <summary>
        /// Same segment ends as the default overload, with caller-supplied inner points: curve1pts
        /// needs at least 4 points and curve2pts at least 6.
        /// </summary>
        private static void BuildMappingCurve(float[] table1, float[] table2, int tableSize,ref List<Point> curve1pts,ref List<Point> curve2pts)
        {
            GenerateContrastTable(0, 0, 128, 144, (float)(curve1pts[0].X), (float)(curve1pts[0].Y), (float)(curve1pts[1].X), (float)(curve1pts[1].Y), table1, tableSize);
            GenerateContrastTable(129, 145, 255, 255, (float)(curve1pts[2].X), (float)(curve1pts[2].Y), (float)(curve1pts[3].X), (float)(curve1pts[3].Y), table1, tableSize);

            GenerateContrastTable(0, 0, 128, 128, (float)(curve2pts[0].X), (float)(curve2pts[0].Y), (float)(curve2pts[1].X), (float)(curve2pts[1].Y), table2, tableSize);
            GenerateContrastTable(128, 128, 190, 195, (float)(curve2pts[2].X), (float)(curve2pts[2].Y), (float)(curve2pts[3].X), (float)(curve2pts[3].Y), table2, tableSize);
            GenerateContrastTable(190, 195, 255, 255, (float)(curve2pts[4].X), (float)(curve2pts[4].Y), (float)(curve2pts[5].X), (float)(curve2pts[5].Y), table2, tableSize);
        }//BuildMappingCurve

        /// <summary>
        /// Composition: mixedTable[i] = secondTable[truncated firstTable[i]], so firstTable[30] =
        /// 64.4 picks secondTable[64]. The 0..255 clamp in GenerateContrastTable keeps every index
        /// in range.
        /// </summary>
        private static void UniteCurve(float[] firstTable, float[] secondTable, ref float[] mixedTable, int tableSize)
        {
            for (int iter = 0; iter < tableSize; iter++)
            {
                mixedTable[iter] = secondTable[(int)firstTable[iter]];
            }
        }

        /// <summary>
        /// For table k, each input i moves from i toward table1[i] by the fraction (256 - k)/256
        /// and then passes through table 2. Example: i = 30, table1[30] = 64, k = 128 gives 30 +
        /// (34/256)*128 = 47, so entry 30 is table2[47]. k = 0 is the full composition, and k = 255
        /// is nearly table 2 alone. The blended input stays between i and table1[i], so it is
        /// always a valid index.
        /// </summary>
        private static void BuildCurveTableList()
        {
            float curveStep;
            float[] midContinuousTable = new float[curveLines];

            m_listCurveTables.Clear();
            for (int tableIter = 0; tableIter < curveLines; tableIter++)
            {
                float[] continuousTable = new float[curveLines];
                for (int iter = 0; iter < curveLines; iter++)
                {
                    curveStep = (m_curveTable1[iter] - iter) / curveLines;
                    midContinuousTable[iter] = iter + curveStep * (curveLines - tableIter);
                }

                UniteCurve(midContinuousTable, m_curveTable2, ref continuousTable, curveLines);
                m_listCurveTables.Add(continuousTable);
            }
        }

        /// <summary>
        /// Truncates to bytes. Index 0 is the full composition, indices 1..254 come from the
        /// blended list and index 255 is table 2 alone, giving 256 tables ordered from the
        /// strongest to the weakest influence of table 1.
        /// </summary>
        private static void BuildHdrTableList()
        {
            m_listHdrTables.Clear();
            for (int iter = 0; iter < curveLines; iter++)
            {
                m_hdrTableDark[iter] = (byte)(m_curveTableMix[iter]);
                m_hdrTableLight[iter] = (byte)(m_curveTable2[iter]);
            }

            m_listHdrTables.Add(m_hdrTableDark);
            for (int tableIter = 1; tableIter < (curveLines - 1); tableIter++)
            {
                byte[] continusTable = new byte[curveLines];
                for (int iter = 0; iter < curveLines; iter++)
                {
                    continusTable[iter] = (byte)(m_listCurveTables[tableIter][iter]);
                }
                m_listHdrTables.Add(continusTable);
            }

            m_listHdrTables.Add(m_hdrTableLight);
        }

        /// <summary>
        /// Maps a darkness ratio scaled to 0..1023 onto a table index. The expression reduces to
        /// 768 - iter clamped to 0..255: iter up to 513 gives 255, iter 600 gives 168, and iter 768
        /// or more gives 0.
        /// </summary>
        private static void BuildDarkMappingIndex()
        {
            uint darkRadTableSize = 1024;
            uint radStep = (uint)(1 << 10);
            float floatDarkRadStep = (1f / radStep);
            
            for (int iter = 0; iter < darkRadTableSize; iter++)
            {
                m_darkMappingIndex[iter] = (int)((((iter / (double)darkRadTableSize) - 0.5) / floatDarkRadStep));
                m_darkMappingIndex[iter] = curveLines - m_darkMappingIndex[iter];
                m_darkMappingIndex[iter] = Math.Min(Math.Max(m_darkMappingIndex[iter], 0), (curveLines - 1));
            }
        }

        /// <summary>
        /// The order matters: the blended list needs both curves, and the byte tables need the list
        /// and the mix.
        /// </summary>
        internal static void InitHdr()
        {
            BuildMappingCurve(m_curveTable1, m_curveTable2, curveLines);
            UniteCurve(m_curveTable1, m_curveTable2, ref m_curveTableMix, curveLines);
            BuildCurveTableList();
            BuildHdrTableList();
            BuildDarkMappingIndex();
        }

        internal static void InitHdr(ref List<Point> curve1pts, ref List<Point> curve2pts)
        {
            BuildMappingCurve(m_curveTable1, m_curveTable2, curveLines, ref curve1pts, ref curve2pts);
            UniteCurve(m_curveTable1, m_curveTable2, ref m_curveTableMix, curveLines);
            BuildCurveTableList();
            BuildHdrTableList();
            BuildDarkMappingIndex();
        }

        /// <summary>
        /// Expects 4 bytes per pixel with rows width*4 bytes apart. Preview and normal calls keep
        /// separate indexes, so previews do not disturb the stepping of the live image.
        /// </summary>
        internal static void HdrToTable(ref byte[] buffer, int width,int height,ref byte[] table,bool isForPreview=false)
        {
            int lineByteDataCount=width*4;

            histNorm = new double[] { 0, 0, 0 };
            histogram = new int[curveLines];
            hist = new int[3];
            int sampleCount = 0;
            // Samples only rows 3/8 to 5/8 of the height, one pixel in every 32 (128 bytes), and
            // reads the second byte of each sampled pixel.
            for (int pixel = lineByteDataCount * (3 * height / 8); pixel < lineByteDataCount * (5 * height / 8); pixel = pixel + 128)
            {
                luma = buffer[pixel + 1];
                histogram[luma]++;
                sampleCount++;
            }

            // Sums bins 0..95, so darkRatio is the share of samples below 96; 600 of 1000 samples
            // gives 0.6.
            for (int section = 0; section < 3; section++)
            {
                for (int offset = 0; offset < curveLines / 8; offset++)
                {
                    hist[section] = hist[section] + histogram[section * (curveLines / 8) + offset];
                }
            }

            double sampleCountReciprocal = 1.0 / sampleCount;

            for (int section = 0; section < 3; section++)
            {
                histNorm[section] = hist[section] * sampleCountReciprocal;
            }

            darkRatio = histNorm[0] + histNorm[1] + histNorm[2];
            if (darkRatio > 1)
            {
                darkRatio = 1;
            }

            // Continuing the example: 0.6 * 1023 truncates to 613, which maps to index 155.
            int index = m_darkMappingIndex[(int)(darkRatio * 1023)];
            if (isForPreview)
            {
                // The first call takes the index directly. Later calls move it at most 10 per
                // call, so from 100 a target of 130 yields 110 and a target of 105 yields 105.
                if (previewIndex == -1)
                {
                    previewIndex = index;
                }
                else if (index > (previewIndex + hdrTableSwitchCount))
                {
                    previewIndex = previewIndex + hdrTableSwitchCount;
                }
                else if (index < (previewIndex - hdrTableSwitchCount))
                {
                    previewIndex = previewIndex - hdrTableSwitchCount;
                }
                else
                {
                    previewIndex = index;
                }

                if (previewIndex > (curveLines - 1))
                {
                    previewIndex = (curveLines - 1);
                }

                if (previewIndex < 0)
                {
                    previewIndex = 0;
                }

                Array.Copy(m_listHdrTables[previewIndex], table, curveLines);
            }
            else
            {
                // Same stepping on lastIndex, which ResetIndex clears; previewIndex is never
                // reset.
                if (lastIndex == -1)
                {
                    lastIndex = index;
                }
                else if (index > (lastIndex + hdrTableSwitchCount))
                {
                    lastIndex = lastIndex + hdrTableSwitchCount;
                }
                else if (index < (lastIndex - hdrTableSwitchCount))
                {
                    lastIndex = lastIndex - hdrTableSwitchCount;
                }
                else
                {
                    lastIndex = index;
                }

                if (lastIndex > (curveLines - 1))
                {
                    lastIndex = (curveLines - 1);
                }

                if (lastIndex < 0)
                {
                    lastIndex = 0;
                }

                Array.Copy(m_listHdrTables[lastIndex], table, curveLines);
            }
        }

        /// <summary>
        /// Chooses a table from the buffer itself, then maps the first three bytes of each 4-byte
        /// pixel and leaves the fourth byte as it is.
        /// </summary>
        internal static void HdrToBuffer(ref byte[] buffer, int width,int height)
        {
            HdrToTable(ref buffer, width, height, ref m_bufferedTable, false);
            int buffIndex = 0;
            for (int pixel = 0; pixel < width * height; pixel++)
			{
                // The left-hand element is evaluated before the right side increments buffIndex,
                // so each line reads and writes the same byte and then advances by one.
                buffer[buffIndex] = m_bufferedTable[buffer[buffIndex++]];
				buffer[buffIndex] = m_bufferedTable[buffer[buffIndex++]];
				buffer[buffIndex] = m_bufferedTable[buffer[buffIndex++]];
                ++buffIndex;
			}
        }

        /// <summary>
        /// Unpacks bits 0-7, 8-15 and 16-23 of each int and sets the fourth byte to 255. It then
        /// chooses a table from that copy and repacks all four bytes through the table.
        /// </summary>
        internal static void HdrToPixels(ref int[] pixels,int width,int height,bool isForPreview=false)
        {
            byte[] buffer = new byte[pixels.Length * 4];
            for (int pixel = 0; pixel < pixels.Length; pixel++)
            {
                buffer[pixel * 4 + 0] = (byte)(pixels[pixel] >> 0);
                buffer[pixel * 4 + 1] = (byte)(pixels[pixel] >> 8);
                buffer[pixel * 4 + 2] = (byte)(pixels[pixel] >> 16);
                buffer[pixel * 4 + 3] = (byte)255;
            }

            if (isForPreview)
            {
                HdrToTable(ref buffer, width, height, ref m_previewBuffered, true);
                for (int pixel = 0; pixel < pixels.Length; pixel++)
                {
                    // Multiplying by 256 per byte place packs the bytes the way shifts would.
                    // Without overflow checking, a top byte of 128 or more wraps into the sign bit
                    // and gives the same bit pattern.
                    pixels[pixel] = m_previewBuffered[buffer[pixel * 4 + 0]]
                        + m_previewBuffered[buffer[pixel * 4 + 1]] * 256
                        + m_previewBuffered[buffer[pixel * 4 + 2]] * 256 * 256
                        + m_previewBuffered[buffer[pixel * 4 + 3]] * 256 * 256 * 256;
                }
            }
            else
            {
                HdrToTable(ref buffer, width, height, ref m_bufferedTable, false);
                for (int pixel = 0; pixel < pixels.Length; pixel++)
                {
                    pixels[pixel] = m_bufferedTable[buffer[pixel * 4 + 0]]
                        + m_bufferedTable[buffer[pixel * 4 + 1]] * 256
                        + m_bufferedTable[buffer[pixel * 4 + 2]] * 256 * 256
                        + m_bufferedTable[buffer[pixel * 4 + 3]] * 256 * 256 * 256;
                }
            }
        }

        internal static void GetBufferedTable(ref byte[] table)
        {
            Array.Copy(m_bufferedTable, table, curveLines);
        }

        internal static void GetListCurveTable(float[] table, int index)
        {
            Array.Copy(m_listCurveTables[index], table, curveLines);
        }

        internal static void ResetIndex()
        {
            lastIndex = -1;
        }

        #region 显示器Gamma调整

        private static int m_nScreenWidth = 0;
        private static int m_nScreenHeight = 0;

        private static IntPtr m_hDesktopDC = IntPtr.Zero;
        private static IntPtr m_hMemDC = IntPtr.Zero;
        private static IntPtr m_hMemBmp = IntPtr.Zero;
        private static IntPtr m_OldObj = IntPtr.Zero;
        private static byte[] m_pMemBuffer = null;
        private static GdiAPIs.RAMP m_wSetRamp = new GdiAPIs.RAMP(0);

        /// <summary>
        /// Must run before SetGamma. It selects a 32-bit bitmap the size of the work area into a
        /// memory DC compatible with the desktop, and sizes the byte buffer to match. ClearUp
        /// restores the old selection and frees the objects.
        /// </summary>
        internal static void InitData()
        {
            m_nScreenWidth = (int)SystemParameters.WorkArea.Width;
            m_nScreenHeight = (int)SystemParameters.WorkArea.Height;
            m_hDesktopDC = User32APIs.GetDC(IntPtr.Zero);
            m_hMemBmp = GdiAPIs.CreateBitmap(m_nScreenWidth,m_nScreenHeight,1,32,null);
            m_hMemDC = GdiAPIs.CreateCompatibleDC(m_hDesktopDC);
            m_OldObj = GdiAPIs.SelectObject(m_hMemDC, m_hMemBmp);
            m_pMemBuffer = new byte[m_nScreenWidth * m_nScreenHeight * 4];
        }

        internal static void ClearUp()
        {
            GdiAPIs.SelectObject(m_hMemDC, m_OldObj);
            GdiAPIs.DeleteObject(m_hMemBmp);
            GdiAPIs.DeleteObject(m_hMemDC);
            m_pMemBuffer = null;
        }

        /// <summary>
        /// Does nothing until InitData has run. It captures the desktop, chooses a table using the
        /// same non-preview stepping state as HdrToBuffer, and applies that table to all three
        /// gamma channels.
        /// </summary>
        internal static void SetGamma() 
        {
            if (m_hMemDC != IntPtr.Zero)
             {
                GdiAPIs.BitBlt(m_hMemDC, 0, 0, m_nScreenWidth, m_nScreenHeight, m_hDesktopDC, 0, 0, (uint)GdiAPIs.SRCCOPY);
                GdiAPIs.GetBitmapBits(m_hMemBmp, (uint)(m_nScreenWidth * m_nScreenHeight * 4), m_pMemBuffer);
                AdjustHdr.HdrToTable(ref m_pMemBuffer, m_nScreenWidth, m_nScreenHeight, ref m_bufferedTable, false);
                for (int i = 0; i <  256; i++)
                {
                    // Widens each entry to 16 bits as (entry + 1) * 256, capped at 65535: 0
                    // becomes 256, 127 becomes 32768 and 255 becomes 65535.
                    m_wSetRamp.Red[i] = m_wSetRamp.Green[i] = m_wSetRamp.Blue[i] = (ushort)(Math.Min(65535, Math.Max(0, m_bufferedTable[i] + 1) * 256));
                }
                GdiAPIs.SetDeviceGammaRamp(m_hDesktopDC, ref m_wSetRamp);
            }
        }
   
        #endregion
    }
}
