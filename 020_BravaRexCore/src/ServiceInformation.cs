namespace BravaRex.Core
{
    using System;
    using System.Collections.Generic;
    using BravaRex.Common;
    using BravaRex.HardwareServices;
    using BravaRex.XtuApplication;

    public class ServiceInformation : MarshalByRefObject, IServiceInformation
    {
        readonly Processor cpu;
        readonly IWatchdogService watchdog;

        public ServiceInformation(Processor cpu, IWatchdogService watchdog)
        {
            this.cpu = cpu;
            this.watchdog = watchdog;
        }

        /// <summary>The processor's signature, core count and brand.</summary>
        public string SystemHardwareFingerprint =>
            string.Format("{0:X8}-{1}-{2}", cpu.Msr.ReadCpuInfo(1)[0], cpu.CoreCount, ProcessorBrandString);

        public string ProcessorBrandString => cpu.BrandString();

        public Dictionary<string, string> GetServiceInformation()
        {
            return new Dictionary<string, string>
            {
                ["ProcessorBrandString"] = ProcessorBrandString,
                ["PhysicalCoreCount"] = cpu.CoreCount.ToString(),
                // programmable turbo ratio limits (PLATFORM_INFO bit 28)
                ["IsUnlocked"] = (cpu.ReadField(0xCE, 28, 1) == 1).ToString(),
                // the mailbox reports ratio overclocking (capabilities bit 8)
                ["IsOverclockingSupported"] = ((cpu.ReadMailbox(MailboxCommand.ReadCapabilities, MailboxDomain.IACore) >> 8 & 1) == 1).ToString(),
                ["DriverVersion"] = cpu.Msr.Version,
                ["ServiceVersion"] = typeof(ServiceInformation).Assembly.GetName().Version.ToString(),
            };
        }

        public bool IsWatchdogRunning() => watchdog.IsRunning;

        public override object InitializeLifetimeService() => null;
    }

    /// <summary>
    /// Passes the graphics driver's reset on to the clients as GraphicsControlsReset.
    /// </summary>
    public class GraphicsDriverResetAgent : MarshalByRefObject, IGraphicsDriverResetAgent
    {
        public event EventHandler GraphicsControlsReset;

        public GraphicsDriverResetAgent(IGraphicsDriverService graphicsDriver)
        {
            graphicsDriver.Reset += (sender, e) => GraphicsControlsReset?.Invoke(this, e);
        }

        public override object InitializeLifetimeService() => null;
    }
}
