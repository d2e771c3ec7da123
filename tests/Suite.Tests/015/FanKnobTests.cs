using System;
using System.Linq;
using System.Threading;
using OCFanKnobLibrary;
using Xunit;

namespace Suite.Tests.FanKnob
{
    [Collection("XTU3SERVICE")]
    public class FanKnobTests
    {
        public FanKnobTests() => TestRegistry.Identity("MS-B913", "Z270", "i7k", "Intel(R) Core(TM) i7-7700K CPU @ 4.20GHz");

        static int CpuFanDuty()
        {
            new FanStatusMonitor().GetFanStatus(FanNameType.Cpu, out int temperature, out int duty, out int rpm);
            return duty;
        }

        static void WaitForDuty(int expected)
        {
            for (int i = 0; i < 100 && CpuFanDuty() != expected; i++)
                Thread.Sleep(50);
            Assert.Equal(expected, CpuFanDuty());
        }

        [Fact]
        public void TheConfigurationFollowsTheModelAndAnUnknownModelHasNone()
        {
            Assert.True(new FanStatusMonitor().GetFanStatus(FanNameType.Cpu, out int temperature, out int duty, out int rpm));
            Assert.Equal(45, temperature);
            Assert.True(duty > 0 && rpm > 0);
            CpuConfiguration cpu = CpuDataProcedure.GetCurrentModelCpuConfig(false, out _);
            Assert.Equal("B913", cpu.ModelName);
            Assert.Equal(new uint[] { 50, 49, 48, 47 }, cpu.SettingList.Single(s => s.KnobMode == CpuKnobMode.Overclocking).ActiveCoresRatioList);
            Assert.Equal("NCT6795D", cpu.IOController.Name);

            TestRegistry.Identity("MS-B999", "Z270", "i7k", "Intel(R) Core(TM) i7-7700K CPU @ 4.20GHz");
            Assert.False(new FanStatusMonitor().GetFanStatus(FanNameType.Cpu, out _, out _, out _));
            Assert.Empty(CpuDataProcedure.GetCurrentModelCpuConfig(false, out _).SettingList);
        }

        [Fact]
        public void KnobModesAndTheCustomCurveReachTheController()
        {
            var manager = new FanModeManager();
            Assert.True(manager.IsSupported && manager.IsCpuFanSupported && manager.IsSystemFanSupported);

            manager.ApplyKnobMode(FanKnobMode.Overclocking);
            WaitForDuty(55); // 40 % at 30 °C to 60 % at 50 °C, at 45 °C

            manager.SetFanCurvePointList(FanKnobMode.Custom, FanNameType.Cpu, 1, 45, 80);
            manager.ApplyFanCurvePointList(FanKnobMode.Custom, FanNameType.Cpu);
            WaitForDuty(80);
            manager.SetFanCriticalPoint(FanKnobMode.Custom, FanNameType.Cpu, 44, 100, 2);
            manager.ApplyFanCurvePointList(FanKnobMode.Custom, FanNameType.Cpu);
            WaitForDuty(100);

            var reloaded = new FanModeManager();
            Assert.Equal((short)80, reloaded.GetFanCurvePointList(FanKnobMode.Custom, FanNameType.Cpu)[1].FanDuty);
            Assert.Equal((short)44, reloaded.GetFanCriticalPoint(FanKnobMode.Custom, FanNameType.Cpu).Temperature);
            reloaded.ApplyKnobMode(FanKnobMode.Gaming);
            WaitForDuty(36); // 25 % at 30 °C to 40 % at 50 °C
        }

        [Fact]
        public void TheHardwareButtonTurnsOverAtEachSwitch()
        {
            CpuConfiguration cpu = CpuDataProcedure.GetCurrentModelCpuConfig(false, out _);
            GpioHardwareButton button = cpu.HardwareButton;
            bool State()
            {
                Assert.True(cpu.IOController.GetGpioHardwareButtonState(button.GetPageOffset, button.GetIndexOffset, button.GetDataOffset, button.GetDataVerifyBit, out bool activated));
                return activated;
            }
            bool before = State();
            Assert.True(cpu.IOController.SwitchGpioHardwareButtonState(button.SetPageOffset, button.SetIndexOffset, button.SetDataOffset, button.SetDataSettingBit));
            Assert.Equal(!before, State());
        }

        [Fact]
        public void GpuModesSetTheClockOffsetsAndTheFanLevel()
        {
            var gpu = new GpuModeManager();
            Assert.True(gpu.IsMonitorExisted);
            Thread.Sleep(600);
            gpu.ApplyKnobMode(GpuKnobMode.Overclocking);
            Assert.Equal((100000, 200000), (NvApiLib.Gpu.CoreDeltaKHz, NvApiLib.Gpu.MemoryDeltaKHz));
            Assert.True(NvApiLib.Gpu.ManualCooler);
            Assert.Equal(47u, NvApiLib.Gpu.CoolerLevel); // 30 % at 30 °C to 50 % at 60 °C, at 55 °C

            Thread.Sleep(600);
            gpu.ApplyKnobMode(GpuKnobMode.Custom);
            gpu.ChangeCustomSettingMode(GpuKnobMode.Silent);
            Assert.Equal(-100000, NvApiLib.Gpu.CoreDeltaKHz);
            Assert.False(NvApiLib.Gpu.ManualCooler);
            var monitor = gpu.UpdateStatusMonitorListValue().Single();
            Assert.Equal(("10DE", "1B80", 1633000), (monitor.VendorId, monitor.DeviceId, monitor.CurrentCoreClock));
        }
    }
}
