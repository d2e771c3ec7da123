/*
 * Reads "% Disk Time" from the "_Total" instance of the LogicalDisk category as a whole
 * percentage. The counter is made in the constructor and stays null if that throws, after which
 * GetValue returns 0.
 */
using System;
using System.Diagnostics;

namespace GamingCenter.CtrlSystemMonitor
{
    class PerformanceLogicalDisk : IDisposable
    {
        private const string CategoryName_LogicalDisk = "LogicalDisk";
        private PerformanceCounter LogicalDiskPerformanceCounter;

        public PerformanceLogicalDisk()
        {
            try
            {
                LogicalDiskPerformanceCounter = new PerformanceCounter(CategoryName_LogicalDisk, "% Disk Time", "_Total");
            }
            catch { }
        }

        public int GetValue()
        {
            int value = 0;
            try
            {
                // Clamped into 0..100 and truncated: a reading of 130.2 becomes 100, and 12.7
                // becomes 12.
                double dValue = LogicalDiskPerformanceCounter.NextValue();
                if (dValue < 0)
                    dValue = 0;
                else if (dValue > 100)
                    dValue = 100;

                value = (int)dValue;
            }
            catch (Exception ) { }

            return value;
        }

        public void Dispose()
        {
            if (LogicalDiskPerformanceCounter != null)
                LogicalDiskPerformanceCounter.Dispose();
        }
    }
}
