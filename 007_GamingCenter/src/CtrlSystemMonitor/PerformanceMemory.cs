/*
 * Derives memory load in percent from available and total memory. Init queries WMI
 * Win32_OperatingSystem once for the total, and GetValue compares that total with the "Available
 * MBytes" counter, so Init must run first.
 */
using System;
using System.Diagnostics;
using System.Management;

namespace GamingCenter.CtrlSystemMonitor
{
    class PerformanceMemory : IDisposable
    {
        private const string CategoryName_Memory = "Memory";
        private const string CounterName_Memory = "Available MBytes";
        private PerformanceCounter MemoryPerformanceCounter;

        private int TotalMemory;
        
        public PerformanceMemory()
        {
            try
            {
                MemoryPerformanceCounter = new PerformanceCounter(CategoryName_Memory, CounterName_Memory);
            }
            catch { }
        }
               
        public void Init()
        {
            ManagementObjectSearcher objOSDetails = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");
            ManagementObjectCollection osDetailsCollection = objOSDetails.Get();
            foreach (ManagementObject mo in osDetailsCollection)
            {
                // TotalVisibleMemorySize is in kilobytes; dividing by 1024 gives megabytes to
                // match the counter. For example, 16,777,216 KB becomes 16,384 MB.
                TotalMemory = Convert.ToInt32(mo["TotalVisibleMemorySize"].ToString()) / 1024;
            }
        }

        public int GetValue()
        {
            int value = 0;
            try
            {
                float fValue = MemoryPerformanceCounter.NextValue();
                if (fValue < 0)
                    fValue = 0;

                // With 16,384 MB total and 4,096 MB available: 100 - 4096*100/16384 = 75,
                // truncated to int.
                value = (int)(100.0f - fValue * 100.0f / TotalMemory);
            }
            catch (Exception ) { }

            return value;
        }

        public void Dispose()
        {
            if (MemoryPerformanceCounter != null)
                MemoryPerformanceCounter.Dispose();
        }
    }
}
