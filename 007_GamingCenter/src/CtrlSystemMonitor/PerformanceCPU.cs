/*
 * Reads total processor time as a whole percentage from the "_Total" instance of the "Processor"
 * counter. The counter is created once in the constructor. If that fails it stays null, and
 * GetValue returns 0 because the resulting exception is swallowed.
 */
using System;
using System.Diagnostics;

namespace GamingCenter.CtrlSystemMonitor
{
    class PerformanceCPU : IDisposable
    {
        private const string CategoryName_CPU = "Processor";
        private const string CounterName_CPU = "% Processor Time";
        private const string InstanceName_CPU = "_Total";
        private PerformanceCounter cpuPerformanceCounter;

        public PerformanceCPU()
        {
            try
            {
                cpuPerformanceCounter = new PerformanceCounter(CategoryName_CPU, CounterName_CPU, InstanceName_CPU);
            }
            catch { }
        }

        public int GetValue()
        {
            int value = 0;
            try
            {
                // The first sample after creation is 0 for this rate counter. Values are clamped
                // into 0..100 and truncated, so 42.9 gives 42.
                double dValue = cpuPerformanceCounter.NextValue();
                if (dValue < 0)
                    dValue = 0;
                else if (dValue > 100)
                    dValue = 100;

                value = (int)dValue;
            }
            catch (Exception) { }

            return value;
        }

        public void Dispose()
        {
            if (cpuPerformanceCounter != null)
                cpuPerformanceCounter.Dispose();
        }
    }
}
