using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using OCFanKnobController;
using OCFanKnobLibrary;
using Suite.Tests.FanKnob;
using Xunit;

namespace Suite.Tests.Controller
{
    /// <summary>
    /// The controller window in this process: its messages delivered to its window procedure (there
    /// are no messages across processes on Mono), its notices taken from the user32 stand-in.
    /// </summary>
    [Collection("XTU3SERVICE")]
    public class ControllerTests : IDisposable
    {
        const int Common = 0x8020, Cpu = 0x8021, Fan = 0x8022, Gpu = 0x8023, UiWindow = 0x4321;

        [DllImport("user32.dll")]
        static extern int StandInTakeMessage(out IntPtr hwnd, out uint msg, out IntPtr wParam, out IntPtr lParam);

        readonly MessageForm form;

        public ControllerTests()
        {
            TuningService.Install();
            while (StandInTakeMessage(out _, out _, out _, out _) != 0) { }
            form = UiThread.Run(() =>
            {
                var created = new MessageForm();
                _ = created.Handle;
                return created;
            });
        }

        public void Dispose()
        {
            UiThread.Run(form.Close);
            Assert.Equal("Closed", Status());
            TuningService.Stop();
        }

        static string Status()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistryUtility.OCFanKnobSubKeyName))
                return (string)key.GetValue("MessageFormStatus");
        }

        int Send(int msg, OCFanKnobCommand command, int lParam = 0, int offset = 0) => Send(msg, (int)command + offset, (IntPtr)lParam);

        int Send(int msg, int wParam, IntPtr lParam)
        {
            return UiThread.Run(() =>
            {
                var args = new object[] { Message.Create(form.Handle, msg, (IntPtr)wParam, lParam) };
                typeof(MessageForm).GetMethod("DefWndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
                return ((Message)args[0]).Result.ToInt32();
            });
        }

        static (int, int, int) Notice()
        {
            Assert.Equal(1, StandInTakeMessage(out IntPtr hwnd, out uint msg, out IntPtr wParam, out IntPtr lParam));
            Assert.Equal(UiWindow, hwnd.ToInt32());
            return ((int)msg, wParam.ToInt32(), lParam.ToInt32());
        }

        [Fact]
        public void TheControllerAnswersCommandsAndNotifiesItsWindows()
        {
            Assert.Equal("Ready", Status());
            Assert.Equal(UiThread.Run(() => form.Handle.ToInt32()), Send(Common, OCFanKnobCommand.MessageFormHandle));
            Send(Common, OCFanKnobCommand.AddUIWindowHandle, UiWindow);

            Assert.Equal((1, 4, 80), (Send(Cpu, OCFanKnobCommand.GetCpuIsSupported), Send(Cpu, OCFanKnobCommand.GetCpuPhysicalCoreCount), Send(Cpu, OCFanKnobCommand.GetCpuMaxCoreRatio)));
            Send(Cpu, OCFanKnobCommand.SetCpuKnobMode, (int)CpuKnobMode.Overclocking);
            Assert.Equal((int)CpuKnobMode.Overclocking, Send(Cpu, OCFanKnobCommand.GetCpuKnobMode));
            Assert.Equal((Common, 0x101, 1), Notice());
            Assert.Equal((int)PowerPlanType.HighPerformance, Send(Cpu, OCFanKnobCommand.GetCpuPowerPlan, (int)CpuKnobMode.Overclocking));

            Send(Fan, OCFanKnobCommand.SetFanKnobMode, (int)FanKnobMode.Overclocking);
            Assert.Equal((Common, 0x201, 1), Notice());
            int gaming = (int)FanKnobMode.Gaming | (int)FanNameType.Cpu << 8, custom = (int)FanKnobMode.Custom | (int)FanNameType.Cpu << 8;
            Assert.Equal(4, Send(Fan, OCFanKnobCommand.GetFanCurvePointCount, gaming));
            Assert.Equal(30 | 25 << 8, Send(Fan, OCFanKnobCommand.GetFanCurvePoint, gaming, 0));
            Assert.Equal(90 | 100 << 8 | 3 << 16, Send(Fan, OCFanKnobCommand.GetFanCriticalPoint, gaming));
            Send(Fan, OCFanKnobCommand.SetFanKnobMode, (int)FanKnobMode.Custom);
            Notice();
            Send(Fan, OCFanKnobCommand.SetFanCurvePoint, 46 | 81 << 8, 1);
            Assert.Equal(46 | 81 << 8, Send(Fan, OCFanKnobCommand.GetFanCurvePoint, custom, 1));

            Assert.Equal(1, Send(Gpu, OCFanKnobCommand.GetGpuIsSupported));
            Send(Gpu, OCFanKnobCommand.SetGpuKnobMode, (int)GpuKnobMode.Silent);
            Assert.Equal((Common, 0x301, 2), Notice());

            Assert.Equal(0, Send(Cpu, 0x1FFF, IntPtr.Zero));
        }

        [Fact]
        public void TheMonitorLoopRefreshesTelemetryAndAPowerPlanChangeAppliesItsMode()
        {
            Send(Cpu, OCFanKnobCommand.SetCpuMonitorEnabled, 1);
            Send(Fan, OCFanKnobCommand.SetFanMonitorEnabled, 1);
            Send(Gpu, OCFanKnobCommand.SetGpuKnobMode, (int)GpuKnobMode.Silent);
            Send(Gpu, OCFanKnobCommand.SetGpuMonitorEnabled, 1);
            for (int i = 0; i < 40 && (Send(Fan, OCFanKnobCommand.GetFanStatus) == 0 || Send(Gpu, OCFanKnobCommand.GetGpuCurrentFrequency) != (1633 | 5005 << 16)); i++)
                Thread.Sleep(100);
            Assert.Equal(4800, Send(Cpu, OCFanKnobCommand.GetCpuMaxCoreFrequency)); // GHz x 1000: the mode's three-core ratio 48
            Assert.Equal(45, Send(Fan, OCFanKnobCommand.GetFanStatus) & 0xFF);
            Assert.Equal(1633 | 5005 << 16, Send(Gpu, OCFanKnobCommand.GetGpuCurrentFrequency));

            // WM_POWERBROADCAST, PBT_POWERSETTINGCHANGE: the active scheme is now High performance.
            IntPtr setting = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(POWERBROADCAST_SETTING)) + 16);
            Marshal.StructureToPtr(new POWERBROADCAST_SETTING { PowerSetting = PowerPlanUtility.GUID_POWERSCHEME_PERSONALITY, DataLength = 16 }, setting, false);
            Marshal.Copy(PowerPlanUtility.GUID_MIN_POWER_SAVINGS.ToByteArray(), 0, setting + Marshal.SizeOf(typeof(POWERBROADCAST_SETTING)), 16);
            Send(0x218, 0x8013, setting);
            Marshal.FreeHGlobal(setting);
            Assert.Equal((int)CpuKnobMode.Overclocking, Send(Cpu, OCFanKnobCommand.GetCpuKnobMode));
            Assert.Equal((int)FanKnobMode.Overclocking, Send(Fan, OCFanKnobCommand.GetFanKnobMode));
        }
    }
}
