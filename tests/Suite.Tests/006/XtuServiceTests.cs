using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using BravaRex.Common;
using BravaRex.HardwareServices;
using Intel.Overclocking.SDK;
using Intel.Overclocking.SDK.Monitoring;
using TuningDriver;
using Xunit;

namespace Suite.Tests.Xtu
{
    [Collection("XTU3SERVICE")]
    public class XtuServiceTests
    {
        const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        static readonly string Exe = typeof(XtuService.XtuService1).Assembly.Location;

        static (int, string) Run(string argument)
        {
            var start = new ProcessStartInfo("mono", Exe + " " + argument) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output.Trim());
            }
        }

        [Fact]
        public void TheCommandLineInstallsUninstallsAndRefusesOtherArguments()
        {
            Assert.Equal((0, "installing"), Run("-install"));
            Assert.Equal((0, "uninstalling"), Run("-i -uninstall"));
            Assert.Equal((0, "Argument not expected: -x"), Run("-x"));
            Assert.Equal(new XtuService.XtuServiceInstaller().ServiceName, new XtuService.XtuService1().ServiceName);
        }

        [Fact]
        public void TheServiceStartsOverTheDriverAndServesTuningAndMonitoringToTheSdk()
        {
            Assert.True((bool)typeof(XtuService.Program).GetMethod("isDriverInstalledAndRunning", Hidden).Invoke(null, new object[] { "XTUComponent" }));
            Environment.SetEnvironmentVariable("BRAVAREX_DRIVER_WRAPPER", typeof(TuningDriverStandIn).AssemblyQualifiedName);
            var service = new XtuService.XtuService1();
            typeof(XtuService.XtuService1).GetMethod("OnStart", Hidden).Invoke(service, new object[] { new string[0] });
            try
            {
                var driver = (TuningDriverStandIn)IoC.Resolve<IDriverWrapper>();
                var info = new XtuSystemInfo();
                Assert.Equal("Stand-in Processor @ 3.60GHz", info.GetBrandString());
                Assert.Equal(4u, info.GetPhysicalCoreCount());
                Assert.True(info.IsSystemUnlocked() && info.IsOverclockSupported());

                var tuning = new XtuTuning();
                Assert.True(tuning.FindTuningControlId("Turbo Boost Power Max", out uint powerMax));
                Assert.True(tuning.FindTuningControlId("2 Active Cores", out uint twoCores));
                Assert.False(tuning.FindTuningControlId("Warp Drive", out _));
                Assert.True(tuning.GetTuningControlValue(powerMax, out decimal current, out decimal minimum, out decimal maximum));
                Assert.Equal((95m, 1m, 511.875m), (current, minimum, maximum));

                Assert.True(tuning.SetTuningControlValue(powerMax, 100, out bool pending));
                Assert.False(pending);
                Assert.Equal(800UL, driver.Msrs[0][0x610] & 0x7FFF);
                Assert.True(tuning.FindTuningControlId("Core 0", out uint core0));
                Assert.True(tuning.SetMultiTuningControlsValue(new System.Collections.Generic.Dictionary<uint, decimal> { [powerMax] = 90, [twoCores] = 48, [core0] = 40 }, out pending));
                Assert.Equal(720UL, driver.Msrs[0][0x610] & 0x7FFF);
                Assert.Equal(48UL, driver.Msrs[0][0x1AD] >> 8 & 0xFF);
                Assert.False(tuning.SetTuningControlValue(powerMax, 600, out pending));
                Assert.Equal(720UL, driver.Msrs[0][0x610] & 0x7FFF);

                var monitoring = new XtuMonitoring();
                Assert.True(monitoring.IsInitialized);
                Assert.True(monitoring.UpdateMonitorListValue());
                System.Threading.Thread.Sleep(500);
                Assert.True(monitoring.UpdateMonitorListValue());
                var values = monitoring.GetMonitorList(false).ToDictionary(m => m.Name, m => m.Value);
                Assert.Equal((4m, 3.6m, 4.3m), (values["Core 0 Frequency"], values["Core 1 Frequency"], values["Processor Cache Frequency"]));
                Assert.InRange(values["Package TDP"], 44m, 46m);
                Assert.Equal(2666m, values["Memory Frequency"]);
                Assert.Equal(24m, values["Core 2 Temperature"]);
                Assert.Equal(50m, values["Core 0 Utilization"]);
                Assert.Equal(3m, values["Active Core Count"]);
            }
            finally
            {
                typeof(XtuService.XtuService1).GetMethod("OnStop", Hidden).Invoke(service, null);
                Environment.SetEnvironmentVariable("BRAVAREX_DRIVER_WRAPPER", null);
            }
            Assert.False(new XtuTuning().FindTuningControlId("Turbo Boost Power Max", out _));
        }
    }
}
