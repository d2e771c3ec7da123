using System;
using System.IO;
using Intel.Overclocking.SDK;
using OCFanKnobLibrary;
using TuningDriver;
using Xunit;

namespace Suite.Tests.FanKnob
{
    /// <summary>
    /// The tuning service installed in the service-manager stand-in, started by the knob as on Windows,
    /// over the driver stand-in; the machine is a known model.
    /// </summary>
    public static class TuningService
    {
        public static void Install()
        {
            TestRegistry.Identity("MS-B913", "Z270", "i7k", "Intel(R) Core(TM) i7-7700K CPU @ 4.20GHz");
            string bin = Path.GetDirectoryName(typeof(TuningDriverStandIn).Assembly.Location);
            string scm = Path.Combine(Path.GetTempPath(), "scm-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(scm);
            File.WriteAllText(Path.Combine(scm, "XTU3SERVICE.service"), Path.Combine(bin, "XtuService.exe"));
            Environment.SetEnvironmentVariable("SCM_STANDIN_FOLDER", scm);
            if (!Environment.GetEnvironmentVariable("MONO_PATH").EndsWith(bin))
                Environment.SetEnvironmentVariable("MONO_PATH", Environment.GetEnvironmentVariable("MONO_PATH") + ":" + bin);
            Environment.SetEnvironmentVariable("BRAVAREX_DRIVER_WRAPPER", typeof(TuningDriverStandIn).AssemblyQualifiedName);
        }

        public static void Stop()
        {
            OCFanKnobLibrary.XtuService.StopXtuService(5000);
            Environment.SetEnvironmentVariable("BRAVAREX_DRIVER_WRAPPER", null);
        }
    }

    [Collection("XTU3SERVICE")]
    public class CpuKnobTests : IDisposable
    {
        public CpuKnobTests() => TuningService.Install();

        public void Dispose() => TuningService.Stop();

        static decimal Control(string name)
        {
            var tuning = new XtuTuning();
            Assert.True(tuning.FindTuningControlId(name, out uint id));
            Assert.True(tuning.GetTuningControlValue(id, out decimal value, out _, out _));
            return value;
        }

        [Fact]
        public void TheKnobStartsTheServiceAndAppliesEachModesRatiosPowerLimitsAndPlan()
        {
            Assert.Equal(XtuServiceStatus.Stopped, OCFanKnobLibrary.XtuService.ServiceStatus);
            var cpu = new CpuModeManager();
            Assert.Equal(XtuServiceStatus.Running, cpu.XtuStatus);
            Assert.True(cpu.IsSupported && cpu.IsCoreRatioAdjustable);
            Assert.Equal(("Stand-in Processor @ 3.60GHz", 4, 80, 45), (cpu.FullName, cpu.PhysicalCoreCount, cpu.MaxCoreRatio, cpu.MinCoreRatio)); // the Gaming setting's lowest ratio
            Assert.Equal(80m, Control("Core 2")); // raised to the highest ratio at start
            Assert.Equal(3.6m, cpu.CpuMonitor.GetStatusValue("Core 0 Frequency"));

            cpu.ApplyKnobMode(CpuKnobMode.Overclocking);
            Assert.Equal((120m, 150m, 50m, 47m), (Control("Turbo Boost Power Max"), Control("Turbo Boost Short Power Max"), Control("1 Active Core"), Control("4 Active Cores")));
            Assert.Equal(PowerPlanType.HighPerformance, cpu.GetPowerPlan(CpuKnobMode.Overclocking));

            cpu.ApplyKnobMode(CpuKnobMode.Custom);
            cpu.SetActiveCoresRatio(CpuKnobMode.Custom, 1, 46);
            cpu.ApplyActiveCoresRatio(CpuKnobMode.Custom);
            Assert.Equal(46m, Control("2 Active Cores"));
            cpu.SetPowerPlan(CpuKnobMode.Custom, PowerPlanType.PowerSaver);
            Assert.Equal(PowerPlanType.PowerSaver, CpuDataProcedure.GetPowerPlanFromRegistry(CpuKnobMode.Custom));

            Assert.True(cpu.GetHardwareButtonState(out bool before));
            Assert.True(cpu.SwitchHardwareButtonState());
            Assert.True(cpu.GetHardwareButtonState(out bool after) && after != before);
        }
    }
}
