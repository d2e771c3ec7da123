namespace BravaRex.Core
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using BravaRex.Common;
    using BravaRex.XtuApplication;

    /// <summary>
    /// The tuning controls over the processor's registers. A proposed change is checked against the
    /// control's range and written on ActivateChanges.
    /// </summary>
    public class Tuning : MarshalByRefObject, ITuning
    {
        class Control
        {
            public ProposableTuningControl Data;
            public Func<decimal> Read;
            public Action<decimal> Write;
        }

        const int MinimumRatio = 8;
        readonly Processor cpu;
        readonly List<Control> controls = new List<Control>();
        readonly Dictionary<uint, decimal> pending = new Dictionary<uint, decimal>();

        public event Action XtuTuningControlReset;

        public Tuning(Processor cpu)
        {
            this.cpu = cpu;
            decimal powerUnit = 1m / (1 << (int)cpu.ReadField(0x606, 0, 4));
            decimal timeUnit = 1m / (1 << (int)cpu.ReadField(0x606, 16, 4));
            int maxRatio = (int)(cpu.ReadMailbox(MailboxCommand.ReadCapabilities, MailboxDomain.IACore) & 0xFF);
            if (maxRatio == 0)
                maxRatio = (int)cpu.ReadField(0xCE, 8, 8);

            Add(1, "Turbo Boost Power Max", "W", 1, 4095 * powerUnit, powerUnit,
                () => cpu.ReadField(0x610, 0, 15) * powerUnit, v => cpu.WriteField(0x610, 0, 15, (ulong)(v / powerUnit)));
            Add(2, "Turbo Boost Short Power Max", "W", 1, 4095 * powerUnit, powerUnit,
                () => cpu.ReadField(0x610, 32, 15) * powerUnit, v => cpu.WriteField(0x610, 32, 15, (ulong)(v / powerUnit)));
            Add(3, "Turbo Boost Short Power Max Enable", "", 0, 1, 1,
                () => cpu.ReadField(0x610, 47, 1), v => cpu.WriteField(0x610, 47, 1, (ulong)v));
            Add(4, "Turbo Boost Power Time Window", "s", 1, 448, 1,
                () => TimeWindow(cpu.ReadField(0x610, 17, 7), timeUnit), v => cpu.WriteField(0x610, 17, 7, TimeWindowField(v, timeUnit)));
            Add(5, "Processor Core IccMax", "A", 0.25m, 0x7FF / 4m, 0.25m,
                () => (cpu.ReadMailbox(MailboxCommand.ReadIccMax, MailboxDomain.IACore) & 0x7FF) / 4m,
                v => cpu.WriteMailbox(MailboxCommand.WriteIccMax, MailboxDomain.IACore, (uint)(v * 4)));
            Add(6, "Max Turbo Boost CPU Speed", "MHz", MinimumRatio * 100, maxRatio * 100, 100,
                () => cpu.ReadField(0x1AD, 0, 8) * 100, v => cpu.WriteField(0x1AD, 0, 8, (ulong)(v / 100)));
            Add(7, "Processor Core Ratio", "x", MinimumRatio, maxRatio, 1,
                () => cpu.ReadMailbox(MailboxCommand.ReadVoltageFrequency, MailboxDomain.IACore) & 0xFF,
                v => cpu.WriteMailbox(MailboxCommand.WriteVoltageFrequency, MailboxDomain.IACore, (uint)v));
            for (int n = 1; n <= Math.Min(cpu.CoreCount, 8); n++)
            {
                int offset = 8 * (n - 1);
                Add((uint)(10 + n), n == 1 ? "1 Active Core" : n + " Active Cores", "x", MinimumRatio, maxRatio, 1,
                    () => cpu.ReadField(0x1AD, offset, 8), v => cpu.WriteField(0x1AD, offset, 8, (ulong)v));
            }
            for (int core = 0; core < Math.Min(cpu.CoreCount, 16); core++)
            {
                int index = core;
                Add((uint)(30 + core), "Core " + core, "x", MinimumRatio, maxRatio, 1,
                    () => cpu.ReadFieldPerCore(0x199, 8, 8)[index], v => cpu.WriteFieldOnCore(index, 0x199, 8, 8, (ulong)v));
            }
        }

        void Add(uint id, string name, string units, decimal minimum, decimal maximum, decimal step, Func<decimal> read, Action<decimal> write)
        {
            var data = new ProposableTuningControl { ControlId = id, Name = name, Units = units, Minimum = minimum, Maximum = maximum, Step = step, Enabled = true };
            var control = new Control { Data = data, Read = read, Write = write };
            try
            {
                data.Default = data.Value = data.Proposed = read();
            }
            catch (Exception e)
            {
                Log.LogWarning("Tuning control {0} is not available: {1}", name, e.Message);
                data.Enabled = false;
            }
            controls.Add(control);
        }

        /// <summary>The time window 2^Y * (1 + Z/4) time units, from Y in bits 0-4 and Z in bits 5-6.</summary>
        static decimal TimeWindow(ulong field, decimal unit) => Math.Round((1UL << (int)(field & 0x1F)) * (1 + (field >> 5) / 4m) * unit, 3);

        static ulong TimeWindowField(decimal seconds, decimal unit)
        {
            ulong best = 0;
            for (ulong field = 0; field < 0x80; field++)
            {
                if (Math.Abs(TimeWindow(field, unit) - seconds) < Math.Abs(TimeWindow(best, unit) - seconds))
                    best = field;
            }
            return best;
        }

        Control Find(uint id) => controls.FirstOrDefault(c => c.Data.ControlId == id && c.Data.Enabled);

        public IEnumerable<ProposableTuningControl> AvailableControls
        {
            get
            {
                lock (this)
                {
                    foreach (Control control in controls.Where(c => c.Data.Enabled))
                    {
                        control.Data.Value = control.Read();
                        control.Data.Proposed = pending.TryGetValue(control.Data.ControlId, out decimal proposed) ? proposed : control.Data.Value;
                    }
                    return controls.Where(c => c.Data.Enabled).Select(c => c.Data).ToList();
                }
            }
        }

        public List<uint> RestoreExcludeControlList { get; private set; } = new List<uint>();

        public List<uint> RestoreControlList { get; private set; } = new List<uint>();

        public bool DoRestoreAtSuspend { get; private set; }

        public decimal GetTuningControlByID(uint controlID)
        {
            lock (this)
            {
                Control control = Find(controlID) ?? throw new ArgumentException("No tuning control " + controlID);
                return control.Read();
            }
        }

        public int GetProcessorFamily() => cpu.Family;

        /// <summary>
        /// Queues the changes when every one names a control and lies in its range; else queues none.
        /// </summary>
        public bool ProposeChange(IList<TuningProposal> proposal, out IList<TuningProposalResult> proposalDelta, out bool requiresReboot)
        {
            lock (this)
            {
                proposalDelta = new List<TuningProposalResult>();
                requiresReboot = false;
                foreach (TuningProposal change in proposal)
                {
                    Control control = Find(change.ControlId);
                    if (control == null || change.ProposedValue < control.Data.Minimum || change.ProposedValue > control.Data.Maximum)
                    {
                        Log.LogWarning("Proposed value {0} of control {1} is refused", change.ProposedValue, change.ControlId);
                        proposalDelta.Clear();
                        return false;
                    }
                    proposalDelta.Add(new TuningProposalResult { ControlId = change.ControlId, ProposedValue = change.ProposedValue, Enabled = true, RebootRequired = control.Data.RequiresReboot });
                    requiresReboot |= control.Data.RequiresReboot;
                }
                foreach (TuningProposal change in proposal)
                    pending[change.ControlId] = change.ProposedValue;
                return true;
            }
        }

        public bool ActivateChanges(bool forceReboot, int tuningDelay)
        {
            lock (this)
            {
                bool applied = true;
                foreach (KeyValuePair<uint, decimal> change in pending)
                {
                    try
                    {
                        Find(change.Key).Write(change.Value);
                        if (tuningDelay > 0)
                            System.Threading.Thread.Sleep(tuningDelay);
                    }
                    catch (Exception e)
                    {
                        Log.LogError("Writing tuning control {0} failed: {1}", change.Key, e.Message);
                        applied = false;
                    }
                }
                pending.Clear();
                if (forceReboot)
                    Reboot();
                return applied;
            }
        }

        public void DiscardChanges(out IList<TuningProposalResult> changeList)
        {
            lock (this)
            {
                changeList = pending.Select(p => new TuningProposalResult { ControlId = p.Key, ProposedValue = p.Value, Enabled = true }).ToList();
                pending.Clear();
            }
        }

        public void Reboot()
        {
            Log.LogImportant("Restarting the system for the tuning changes");
            Process.Start("shutdown", "/r /t 0");
        }

        /// <summary>No XMP memory profiles are read: the BIOS's ACPI interface is not served here.</summary>
        public List<List<TuningProposal>> GetXmpProfiles() => new List<List<TuningProposal>>();

        public void SetSuspendRestoreOptions(bool restoreAtSuspend, List<uint> restoreExcludeControlList) =>
            SetSuspendRestoreOptions(restoreAtSuspend, restoreExcludeControlList, RestoreControlList);

        public void SetSuspendRestoreOptions(bool restoreAtSuspend, List<uint> restoreExcludeControlList, List<uint> restoreControlList)
        {
            DoRestoreAtSuspend = restoreAtSuspend;
            RestoreExcludeControlList = restoreExcludeControlList ?? new List<uint>();
            RestoreControlList = restoreControlList ?? new List<uint>();
        }

        /// <summary>After a graphics driver reset, clients re-read their controls.</summary>
        internal void RaiseReset() => XtuTuningControlReset?.Invoke();

        public override object InitializeLifetimeService() => null;
    }
}
