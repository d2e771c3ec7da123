// Stand-in for the CPU tuning client SDK (Intel.Overclocking.SDK): the members 015 calls, as a
// client of the tuning service's contracts (001), which 006's CoreServer serves on the IPC port
// XTU3SERVICE. A call that does not reach the service answers as failed.
namespace Intel.Overclocking.SDK
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Remoting.Channels;
    using System.Runtime.Remoting.Channels.Ipc;
    using BravaRex.XtuApplication;

    static class Service
    {
        static bool registered;

        internal static T Get<T>(string name)
        {
            lock (typeof(Service))
            {
                if (!registered)
                    ChannelServices.RegisterChannel(new IpcClientChannel(new System.Collections.Hashtable { ["name"] = "XtuSdkClient" }, new BinaryClientFormatterSinkProvider()), false);
                registered = true;
            }
            return (T)Activator.GetObject(typeof(T), "ipc://XTU3SERVICE/" + name);
        }
    }

    public class XtuTuning
    {
        readonly ITuning tuning = Service.Get<ITuning>("Tuning");

        public bool FindTuningControlId(string name, out uint id)
        {
            id = 0;
            try
            {
                ProposableTuningControl control = tuning.AvailableControls.FirstOrDefault(c => c.Name == name);
                id = control?.ControlId ?? 0;
                return control != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool GetTuningControlValue(uint id, out decimal current, out decimal minimum, out decimal maximum)
        {
            current = minimum = maximum = 0;
            try
            {
                ProposableTuningControl control = tuning.AvailableControls.FirstOrDefault(c => c.ControlId == id);
                if (control == null)
                    return false;
                current = control.Value;
                minimum = control.Minimum;
                maximum = control.Maximum;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool SetTuningControlValue(uint id, decimal value, out bool pending) =>
            SetMultiTuningControlsValue(new Dictionary<uint, decimal> { [id] = value }, out pending);

        /// <summary>Proposes the values together and activates them; pending is true when a reboot is needed.</summary>
        public bool SetMultiTuningControlsValue(Dictionary<uint, decimal> values, out bool pending)
        {
            pending = false;
            try
            {
                var proposal = values.Select(v => new TuningProposal { ControlId = v.Key, ProposedValue = v.Value }).ToList();
                if (!tuning.ProposeChange(proposal, out IList<TuningProposalResult> delta, out bool requiresReboot))
                    return false;
                pending = requiresReboot;
                return tuning.ActivateChanges(false, 0);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

namespace Intel.Overclocking.SDK.Monitoring
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using BravaRex.XtuApplication;

    public class ClientMonitor
    {
        public uint Id { get; internal set; }

        public string Name { get; internal set; }

        public string FormatString { get; internal set; }

        public decimal Value { get; internal set; }
    }

    public class XtuMonitoring
    {
        readonly IMonitoring monitoring = Service.Get<IMonitoring>("Monitoring");
        readonly List<ClientMonitor> monitors = new List<ClientMonitor>();

        public XtuMonitoring()
        {
            try
            {
                monitoring.Start();
                monitors.AddRange(monitoring.AvailableControls.Select(m => new ClientMonitor { Id = m.ControlId, Name = m.Name, FormatString = m.FormatString }));
                IsInitialized = true;
            }
            catch (Exception)
            {
                IsInitialized = false;
            }
        }

        public bool IsInitialized { get; }

        public IEnumerable<ClientMonitor> GetMonitorList(bool update)
        {
            if (update)
                UpdateMonitorListValue();
            return monitors;
        }

        public bool UpdateMonitorListValue() => Update(monitors);

        public bool UpdateMonitorValue(uint id) => Update(monitors.Where(m => m.Id == id).ToList());

        public ClientMonitor GetMonitor(uint id) => monitors.FirstOrDefault(m => m.Id == id);

        bool Update(List<ClientMonitor> which)
        {
            try
            {
                Dictionary<uint, decimal> values = monitoring.CurrentValues;
                foreach (ClientMonitor monitor in which.Where(m => values.ContainsKey(m.Id)))
                    monitor.Value = values[monitor.Id];
                return which.Count > 0 && which.All(m => values.ContainsKey(m.Id));
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public class XtuSystemInfo
    {
        readonly IServiceInformation information = Service.Get<IServiceInformation>("ServiceInformation");

        string Info(string key)
        {
            try
            {
                return information.GetServiceInformation().TryGetValue(key, out string value) ? value : "";
            }
            catch (Exception)
            {
                return "";
            }
        }

        public string GetBrandString() => Info("ProcessorBrandString");

        public uint GetPhysicalCoreCount() => uint.TryParse(Info("PhysicalCoreCount"), out uint count) ? count : 0;

        public bool IsSystemUnlocked() => Info("IsUnlocked") == bool.TrueString;

        public bool IsOverclockSupported() => Info("IsOverclockingSupported") == bool.TrueString;

        public string GetXtuSdkVersion() => typeof(XtuSystemInfo).Assembly.GetName().Version.ToString();
    }
}

namespace IntelOverclockingSDK
{
    /// <summary>Holds the namespace that 015 names in a using directive; the SDK has no members in it.</summary>
    internal static class NamespaceHolder
    {
    }
}
