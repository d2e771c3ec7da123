/*
 * Groups the CPU, memory and logical-disk readers behind one GetValue call that picks a reader by
 * ValueType. All three readers create their counters when this object is constructed. Init must
 * run before memory readings, because it loads the total memory the percentage divides by. Dispose
 * releases the counters of all three readers.
 */
using System;

namespace GamingCenter.CtrlSystemMonitor
{
    class PerformanceInfo : IDisposable
    {
        private PerformanceCPU PerfCPU = new PerformanceCPU();
        private PerformanceMemory PerfMemory = new PerformanceMemory();
        private PerformanceLogicalDisk PerfLogicalDisk = new PerformanceLogicalDisk();
        
        public void Init()
        {
            try
            {
                PerfMemory.Init();
            }
            catch { }
        }

        public int GetValue(ValueType type)
        {
            switch (type)
            {
                case ValueType.CPU:
                    return PerfCPU.GetValue();
                case ValueType.LogicalDisk:
                    return PerfLogicalDisk.GetValue();
                case ValueType.Memory:
                    return PerfMemory.GetValue();
            }
            // Reached only for a value outside the enum's three members.
            return 0;
        }

        public void Dispose()
        {
            PerfCPU.Dispose();
            PerfMemory.Dispose();
            PerfLogicalDisk.Dispose();
        }

        public enum ValueType
        {
            CPU,
            Memory,
            LogicalDisk,
        }
    }
}
