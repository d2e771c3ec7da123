namespace BravaRex.Core.Server
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Remoting;
    using System.Runtime.Remoting.Channels;
    using System.Runtime.Remoting.Channels.Ipc;
    using System.Security.Principal;
    using BravaRex.Common;
    using BravaRex.HardwareServices;
    using BravaRex.XtuApplication;

    /// <summary>
    /// The tuning service's server: builds the hardware services over the tuning driver and serves
    /// the tuning, monitoring, service information and graphics-reset contracts to other processes
    /// over the IPC port XTU3SERVICE (objects Tuning, Monitoring, ServiceInformation,
    /// GraphicsDriverResetAgent).
    /// </summary>
    public class CoreServer : IDisposable
    {
        public const string PortName = "XTU3SERVICE";

        /// <summary>
        /// The setting that names the driver wrapper type (assembly-qualified); the tuning driver's
        /// MsrDriverWrapper when it is not set.
        /// </summary>
        public const string DriverWrapperSetting = "BRAVAREX_DRIVER_WRAPPER";

        public event Action ServiceStopRequested;

        IpcServerChannel channel;
        Tuning tuning;
        Monitoring monitoring;
        ServiceInformation information;
        GraphicsDriverResetAgent resetAgent;
        readonly List<MarshalByRefObject> served = new List<MarshalByRefObject>();

        public bool RunningAsService { get; private set; }

        public void Initialize(List<ConfigurationParameter> parameters)
        {
            RunningAsService = parameters.Any(p => p.ParameterName == "runningAsService" && true.Equals(p.ParameterValue));
            IMsrService msr;
            IOcMailboxService mailbox;
            try
            {
                string wrapper = Environment.GetEnvironmentVariable(DriverWrapperSetting);
                IDriverWrapper driver = string.IsNullOrEmpty(wrapper)
                    ? IoC.Resolve<MsrDriverWrapper>()
                    : (IDriverWrapper)Activator.CreateInstance(Type.GetType(wrapper, true));
                IoC.Register(driver);
                msr = new MsrService(driver);
                mailbox = new OcMailboxService(driver, msr);
            }
            catch (Exception e)
            {
                Log.LogError("The tuning driver cannot be used, the null services stand in: {0}", e.Message);
                msr = new NullMsrService();
                mailbox = new NullOcMailboxService();
            }
            IoC.Register(msr);
            IoC.Register(mailbox);
            IoC.Register<IWatchdogService>(new NullWatchdogService());

            var cpu = new Processor(msr, mailbox);
            tuning = new Tuning(cpu);
            monitoring = new Monitoring(cpu);
            information = new ServiceInformation(cpu, IoC.Resolve<IWatchdogService>());
            Log.LogImportant("Core server initialized for {0}", information.ProcessorBrandString);
        }

        public void Start()
        {
            try
            {
                IDictionary properties = new Hashtable { ["portName"] = PortName, ["name"] = PortName };
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                    properties["authorizedGroup"] = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null).Translate(typeof(NTAccount)).Value;
                channel = new IpcServerChannel(properties, null);
                ChannelServices.RegisterChannel(channel, false);

                resetAgent = new GraphicsDriverResetAgent(new GraphicsDriverService());
                resetAgent.GraphicsControlsReset += (sender, e) =>
                {
                    tuning.RaiseReset();
                    monitoring.RaiseReset();
                };
                Serve(tuning, "Tuning", typeof(ITuning));
                Serve(monitoring, "Monitoring", typeof(IMonitoring));
                Serve(information, "ServiceInformation", typeof(IServiceInformation));
                Serve(resetAgent, "GraphicsDriverResetAgent", typeof(IGraphicsDriverResetAgent));
                Log.LogImportant("Core server serves on ipc://{0}", PortName);
            }
            catch (Exception e)
            {
                Log.LogCritical(e, "The core server cannot start");
                Stop();
                ServiceStopRequested?.Invoke();
            }
        }

        void Serve(MarshalByRefObject service, string uri, Type contract)
        {
            RemotingServices.Marshal(service, uri, contract);
            served.Add(service);
        }

        public void Stop()
        {
            foreach (MarshalByRefObject service in served)
                RemotingServices.Disconnect(service);
            served.Clear();
            monitoring?.Stop();
            if (channel != null)
            {
                channel.StopListening(null);
                ChannelServices.UnregisterChannel(channel);
                channel = null;
            }
        }

        public void Dispose() => Stop();
    }
}
