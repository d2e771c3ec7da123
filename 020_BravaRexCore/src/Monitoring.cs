namespace BravaRex.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Management;
    using BravaRex.Common;
    using BravaRex.XtuApplication;

    /// <summary>
    /// The hardware monitors, read from the processor's registers at each sample; powers and
    /// utilisations are rates between two samples. Core and cache frequencies are in GHz, as their
    /// readers (011, 016) take them; the reference clock and memory in MHz.
    /// </summary>
    public class Monitoring : MarshalByRefObject, IMonitoring
    {
        readonly Processor cpu;
        readonly List<HardwareMonitorData> monitors = new List<HardwareMonitorData>();
        readonly Dictionary<uint, Func<decimal>> readers = new Dictionary<uint, Func<decimal>>();
        readonly decimal energyUnit, referenceClock, memoryFrequency;
        ulong packageEnergy, coreEnergy;
        ulong[] tsc, mperf;
        DateTime sampleTime;
        decimal packagePower, corePower;
        decimal[] utilization;
        ulong[] ratios, voltages, temperatureReadings;

        public event Action XtuMonitorReset;

        public Monitoring(Processor cpu)
        {
            this.cpu = cpu;
            energyUnit = 1m / (1 << (int)cpu.ReadField(0x606, 8, 5));
            List<uint> leaf16 = cpu.Msr.ReadCpuInfo(0x16);
            referenceClock = leaf16.Count > 2 && leaf16[2] != 0 ? leaf16[2] : 100;
            memoryFrequency = MemoryFrequency();
            decimal tjMax = cpu.ReadField(0x1A2, 16, 8);

            Add(100, "Package TDP", "W", "0.00", () => packagePower);
            Add(101, "Package Temperature", "°C", "0", () => tjMax - cpu.ReadField(0x1B1, 16, 7));
            Add(102, "Core TDP", "W", "0.00", () => corePower);
            Add(103, "Core Voltage", "V", "0.000", () => voltages.Max() / 8192m);
            Add(104, "Max Core Frequency", "GHz", "0.000", () => ratios.Max() * referenceClock / 1000);
            Add(105, "Active Core Count", "", "0", () => utilization.Count(u => u > 0));
            Add(106, "Reference Clock Frequency", "MHz", "0.00", () => referenceClock);
            Add(107, "Processor Cache Frequency", "GHz", "0.000", () => (cpu.ReadMailbox(MailboxCommand.ReadVoltageFrequency, MailboxDomain.Ring) & 0xFF) * referenceClock / 1000);
            Add(108, "Memory Frequency", "MHz", "0", () => memoryFrequency);
            for (int core = 0; core < cpu.CoreCount; core++)
            {
                int c = core;
                uint id = (uint)(110 + 4 * core);
                Add(id, "Core " + c + " Frequency", "GHz", "0.000", () => ratios[c] * referenceClock / 1000);
                Add(id + 1, "Core " + c + " Voltage", "V", "0.000", () => voltages[c] / 8192m);
                Add(id + 2, "Core " + c + " Temperature", "°C", "0", () => tjMax - temperatureReadings[c]);
                Add(id + 3, "Core " + c + " Utilization", "%", "0", () => utilization[c]);
            }
        }

        void Add(uint id, string name, string units, string format, Func<decimal> read)
        {
            monitors.Add(new HardwareMonitorData { ControlId = id, Name = name, Units = units, FormatString = format });
            readers[id] = read;
        }

        /// <summary>The memory's configured clock from WMI; 0 where WMI does not tell it.</summary>
        static decimal MemoryFrequency()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT ConfiguredClockSpeed FROM Win32_PhysicalMemory"))
                {
                    foreach (ManagementBaseObject memory in searcher.Get())
                        return Convert.ToDecimal(memory["ConfiguredClockSpeed"]);
                }
            }
            catch (Exception e)
            {
                Log.LogWarning("Memory frequency is not available: {0}", e.Message);
            }
            return 0;
        }

        public IEnumerable<HardwareMonitorData> AvailableControls => monitors.ToList();

        public bool IsRunning { get; private set; }

        public void Start()
        {
            lock (this)
            {
                Sample();
                IsRunning = true;
            }
        }

        public void Stop()
        {
            lock (this)
                IsRunning = false;
        }

        /// <summary>The value of each monitor now; none while the monitors are stopped.</summary>
        public Dictionary<uint, decimal> CurrentValues
        {
            get
            {
                lock (this)
                {
                    if (!IsRunning)
                        return new Dictionary<uint, decimal>();
                    Sample();
                    var values = new Dictionary<uint, decimal>();
                    foreach (KeyValuePair<uint, Func<decimal>> reader in readers)
                    {
                        try
                        {
                            values[reader.Key] = reader.Value();
                        }
                        catch (Exception e)
                        {
                            Log.LogWarning("Monitor {0} cannot be read: {1}", reader.Key, e.Message);
                        }
                    }
                    return values;
                }
            }
        }

        void Sample()
        {
            DateTime now = DateTime.UtcNow;
            ulong package = cpu.ReadField(0x611, 0, 32), core = cpu.ReadField(0x639, 0, 32);
            ulong[] newTsc = cpu.ReadFieldPerCore(0x10, 0, 64), newMperf = cpu.ReadFieldPerCore(0xE7, 0, 64);
            decimal seconds = (decimal)(now - sampleTime).TotalSeconds;
            if (tsc != null && seconds > 0)
            {
                packagePower = Math.Round((uint)(package - packageEnergy) * energyUnit / seconds, 2);
                corePower = Math.Round((uint)(core - coreEnergy) * energyUnit / seconds, 2);
                utilization = newTsc.Select((t, i) => t == tsc[i] ? 0 : Math.Min(100, Math.Round(100m * (newMperf[i] - mperf[i]) / (t - tsc[i]), 1))).ToArray();
            }
            else
            {
                utilization = new decimal[cpu.CoreCount];
            }
            packageEnergy = package;
            coreEnergy = core;
            tsc = newTsc;
            mperf = newMperf;
            sampleTime = now;
            ratios = cpu.ReadFieldPerCore(0x198, 8, 8);
            voltages = cpu.ReadFieldPerCore(0x198, 32, 16);
            temperatureReadings = cpu.ReadFieldPerCore(0x19C, 16, 7);
        }

        internal void RaiseReset() => XtuMonitorReset?.Invoke();

        public override object InitializeLifetimeService() => null;
    }
}
