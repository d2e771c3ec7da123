/*
 * Runs an invisible window that serves as a message hub between registered UI windows and the CPU,
 * fan and GPU mode managers. The constructor builds the managers, aligns the CPU and GPU knob
 * modes to the fan manager's, applies the hardware button state and hooks config-load events. Once
 * the window handle exists, a background task polls CPU, fan and GPU status every 1500 ms into
 * fields. Messages 0x8020 to 0x8023 reach DefWndProc with a command in wParam and an argument in
 * lParam, and handlers answer by packing cached values into an integer result. Power plan changes
 * and resume events switch the managers, and mode changes are broadcast by PostMessage to every
 * registered UI window.
 */
using Microsoft.Win32;
using OCFanKnobLibrary;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace OCFanKnobController
{
    public class MessageForm : Form
    {
        /// <summary>
        /// Handle from PowerPlanUtility's registration; zero means not registered, and onAppExit
        /// resets it to zero after unregistering.
        /// </summary>
        private nint powerSettingNotificationHandle = IntPtr.Zero;
        /// <summary>
        /// Copy of Handle taken in onAppReady and returned by the MessageFormHandle command.
        /// </summary>
        private nint _windowHandle = IntPtr.Zero;

        /// <summary>
        /// Static list of window handles added by AddUIWindowHandle; every broadcast goes to each
        /// of them.
        /// </summary>
        private static List<nint> _uiWindowHandleList= [];
        #region Common Variables

        private bool _isMessageFormHandleCreated = false;
        private bool _isInitialized = false;
        /// <summary>
        /// Milliseconds the monitor loop waits between passes.
        /// </summary>
        private int _statusUpdateInterval = 1500;
        /// <summary>
        /// Consecutive false results from the CPU monitor update; any success resets it to 0.
        /// </summary>
        private int _cpuMonitorFailedCount = 0;

        #endregion

        #region CPU Mode Variables

        private CpuModeManager cpuManager = null;
        private CpuStatusMonitor _cpuMonitor = null;
        private double _cpuPackageTdp = 0.0;
        private int _cpuPackageTemperature = 0;
        private double _cpuCoreTdp = 0.0;
        private double _cpuMaxCoreFrequency = 0.0;
        private double _cpuCoreVoltage = 0.0;
        private int _cpuActiveCoreCount = 0;
        private double _cpuReferenceClockFrequency = 0.0;
        private double _cpuProcessorCacheFrequency = 0.0;
        private double _cpuMemoryFrequency = 0.0;
        /// <summary>
        /// Per-core values indexed by core number, filled by the monitor loop up to
        /// PhysicalCoreCount entries.
        /// </summary>
        private List<double> _cpuCoresFrequency = [];
        private List<double> _cpuCoresVoltage = [];
        private List<int> _cpuCoresTemperature = [];
        private List<int> _cpuCoresUtilization = [];
        private bool _cpuMonitorEnabled = true;

        #endregion

        #region Fan Mode Variables

        private FanModeManager fanManager = null;
        private FanStatusMonitor _fanMonitor = null;
        /// <summary>
        /// Selects the fan the monitor loop polls; SetFanNameType and GetFanStatus change it, and
        /// fan curve writes target it.
        /// </summary>
        private FanNameType _fanNameType = FanNameType.Cpu;
        private int _fanStatusTemperature = 0;
        private int _fanStatusDuty = 0;
        private int _fanStatusRpm = 0;
        /// <summary>
        /// First duty of the Silent curve for the CPU and system fans, cached in the constructor; 0
        /// when the curve is empty.
        /// </summary>
        private int _fanlowestCpuDuty = 0;
        private int _fanlowestSystemDuty = 0;
        private bool _fanMonitorEnabled = true;

        #endregion

        #region GPU Mode Variables

        private GpuModeManager gpuManager = null;
        List<GpuStatusMonitor> _gpuMonitorList = [];
        /// <summary>
        /// Captured once in the constructor; the monitor loop replaces _gpuMonitorList but never
        /// updates this count, so GetGpuMonitorCount reports the startup value.
        /// </summary>
        private int _gpuMonitorCount = 0;
        bool _gpuMonitorEnabled = true;
        private int _gpuCoreClock = 0;
        private int _gpuMemoryClock = 0;
        private int _gpuPState = 0;
        private int _gpuUtilization = 0;
        private int _gpuFrameBufferUtilization = 0;
        private int _gpuTemperature = 0;
        private int _gpuFanDuty = 0;
        private int _gpuFanRpm = 0;

        #endregion

        #region Monitor Routine Task

        /// <summary>
        /// Cancelled once in onAppExit; both the loop condition and the wait between passes observe
        /// it.
        /// </summary>
        private CancellationTokenSource cts = new CancellationTokenSource();
        private Task monitorRoutineTask;

        #endregion

        public MessageForm()
        {
            // Written first, so the registry shows Initialize even when the XtuStatus check below
            // exits early; onAppReady later writes Ready and onAppExit writes Closed.
            RegistryUtility.SetOCFanKnobKeyValue("MessageFormStatus", "Initialize", RegistryValueKind.String);

            InitializeComponent();

            // onAppExit is attached to both session ending and form closing, so it can run twice;
            // its guards make the second run skip the unregister and cancel steps.
            HandleCreated += onAppReady;
            SystemEvents.SessionEnding += onAppExit;
            FormClosing += onAppExit;

            cpuManager = new CpuModeManager();

            // When XtuStatus is not Running, the constructor requests exit and returns: the fan
            // and GPU managers stay null and _isInitialized stays false, so onAppReady returns
            // without starting the monitor task.
            if ( cpuManager.XtuStatus != XtuServiceStatus.Running )
            {
                Log.WriteLine("MessageForm.ctor: XtuStatus is not running, application needs to be restart");
                _isInitialized = false;
                Application.Exit();
                return;
            }

            // The CPU monitor is the instance owned by cpuManager, while the fan monitor is a
            // separate instance created here.
            _cpuMonitor = cpuManager.CpuMonitor;
            fanManager = new FanModeManager();
            _fanMonitor = new FanStatusMonitor();
            gpuManager = new GpuModeManager();

            // check fan mode at first, and align all mode
            checkAllManagersKnobMode();

            // Runs after the alignment, so the button's state has the last word: an activated
            // button moves everything to Overclocking, and a released one moves Overclocking back
            // to Gaming.
            if (cpuManager.HasHardwareButton)
            {
                applyKnobModeByHardwareButtonActivated();
            }

            var flist1 = fanManager.GetFanCurvePointList(FanKnobMode.Silent, FanNameType.Cpu);
            if (flist1.Count > 0)
            {
                _fanlowestCpuDuty = flist1.First().FanDuty;
            }
            var flist2 = fanManager.GetFanCurvePointList(FanKnobMode.Silent, FanNameType.System);
            if (flist2.Count > 0)
            {
                _fanlowestSystemDuty = flist2.First().FanDuty;
            }

            
            // disable fan monitor before app ready
            _fanMonitorEnabled = false;
           
            // The initial GPU monitor list is fetched here so that GPU queries have data before
            // the monitor loop's first pass.
            _gpuMonitorList = gpuManager.UpdateStatusMonitorListValue();
            _gpuMonitorCount = _gpuMonitorList.Count;

            // Each config-load handler posts command 0x5 and then, only when the sender is the
            // boxed bool true, 0x6. The lParam 1, 2 or 3 names the CPU, fan or GPU manager,
            // matching the lParam values of ReloadConfigFile.
            cpuManager.OnConfigFileLoaded += (sender, e) =>
            {
                PostMessageToAllUIWindows(0x8020, 0x5, 0x01);

                if (sender is bool success)
                {
                    if (success)
                    {
                        PostMessageToAllUIWindows(0x8020, 0x6, 0x01);
                    }
                }
            };

            // The same pattern, with lParam 2 for the fan manager.
            fanManager.OnConfigFileLoaded += (sender, e) =>
            {
                PostMessageToAllUIWindows(0x8020, 0x5, 0x02);

                if (sender is bool success)
                {
                    if (success)
                    {
                        PostMessageToAllUIWindows(0x8020, 0x6, 0x02);
                    }
                }
            };

            // The same pattern, with lParam 3 for the GPU manager.
            gpuManager.OnConfigFileLoaded += (sender, e) =>
            {
                PostMessageToAllUIWindows(0x8020, 0x5, 0x03);

                if (sender is bool success)
                {
                    if (success)
                    {
                        PostMessageToAllUIWindows(0x8020, 0x6, 0x03);
                    }
                }
            };

            // Set last, so only a constructor that got through every step lets onAppReady start
            // the task and lets MessageFormHandle report the handle.
            _isInitialized = true;
        }

        private void checkAllManagersKnobMode()
        {
            // The constructor calls this right after creating the three managers; any earlier call
            // throws.
            if (fanManager == null || cpuManager == null || gpuManager == null)
            {
                throw new Exception("checkAllManagersKnobMode can not calling before all managers initialization completed");
            }

            // An unsupported fan manager means nothing is aligned, neither the CPU nor the GPU.
            if (!fanManager.IsSupported)
            {
                return;
            }

            // Modes of different enum types are compared by member name. The CPU default mode is
            // only assigned, while its current mode below goes through ApplyKnobMode. When
            // TryParse finds no member of the same name, the mismatch is only logged.
            if (!cpuManager.DefaultKnobMode.ToString().Equals(fanManager.DefaultKnobMode.ToString()))
            {
                Log.WriteLine("MessageForm.ctor: CPU default mode=" + cpuManager.DefaultKnobMode.ToString() + " not equal to FAN default mode=" + fanManager.DefaultKnobMode.ToString());
                if (Enum.TryParse<CpuKnobMode>(fanManager.DefaultKnobMode.ToString(), out var knobMode))
                {
                    cpuManager.DefaultKnobMode = knobMode;
                    Log.WriteLine("MessageForm.ctor: CPU default mode has overwritten to " + cpuManager.DefaultKnobMode.ToString());
                }
            }

            if (!cpuManager.KnobMode.ToString().Equals(fanManager.KnobMode.ToString()))
            {
                Log.WriteLine("MessageForm.ctor: CPU knob mode=" + cpuManager.KnobMode.ToString() + " not equal to FAN knob mode=" + fanManager.KnobMode.ToString());
                // Example: fan Silent and CPU Gaming lead to
                // cpuManager.ApplyKnobMode(CpuKnobMode.Silent).
                if (Enum.TryParse<CpuKnobMode>(fanManager.KnobMode.ToString(), out var knobMode))
                {
                    cpuManager.ApplyKnobMode(knobMode);
                    Log.WriteLine("MessageForm.ctor: CPU knob mode has re-applied to " + cpuManager.KnobMode.ToString());
                }
            }

            // GPU alignment is the last step, so returning here skips only that step.
            if (gpuManager.KnobMode == GpuKnobMode.Unsupported)
            {
                return;
            }

            if (!gpuManager.KnobMode.ToString().Equals(fanManager.KnobMode.ToString()))
            {
                Log.WriteLine("MessageForm.ctor: GPU knob mode=" + gpuManager.KnobMode.ToString() + " not equal to FAN knob mode=" + fanManager.KnobMode.ToString());
                if (Enum.TryParse<GpuKnobMode>(fanManager.KnobMode.ToString(), out var knobMode))
                {
                    gpuManager.ApplyKnobMode(knobMode);
                    Log.WriteLine("MessageForm.ctor: GPU knob mode has re-applied to " + gpuManager.KnobMode.ToString());
                }
            }
        }

        /// <summary>
        /// Polling loop run on the task started in onAppReady. Each pass refreshes the CPU, fan and
        /// GPU fields that the message handlers read on the window thread. It then waits on the
        /// cancellation handle, so a cancel ends the wait at once instead of after the full
        /// interval.
        /// </summary>
        private void monitorRoutineTaskRun()
        {
            while (!cts.Token.IsCancellationRequested)
            {
                try
                {
                    if (_cpuMonitorEnabled)
                    {
                        // Cancellation is checked again before each section, so a cancel that
                        // arrives mid-pass skips the remaining hardware reads.
                        if (!cts.Token.IsCancellationRequested)
                        {
                            if (_cpuMonitor != null)
                            {
                                var result = _cpuMonitor.UpdateStatusListValue();
                                // GetExceptionLevel reports 1 once three passes in a row have
                                // returned false.
                                _cpuMonitorFailedCount = result ? 0 : (_cpuMonitorFailedCount + 1);

                                // Values are read even after a failed update. The casts unbox
                                // whatever GetStatusValue returns for each key, so a null or a
                                // differently typed value throws and lands in the catch below.
                                _cpuPackageTdp = (double)_cpuMonitor.GetStatusValue("Package TDP", "0.00")!;
                                _cpuPackageTemperature = (int)_cpuMonitor.GetStatusValue("Package Temperature")!;
                                _cpuCoreTdp = (double)_cpuMonitor.GetStatusValue("Core TDP", "0.00")!;
                                _cpuCoreVoltage = (double)_cpuMonitor.GetStatusValue("Core Voltage", "0.000")!;
                                _cpuMaxCoreFrequency = (double)_cpuMonitor.GetStatusValue("Max Core Frequency", "0.000")!;
                                _cpuActiveCoreCount = (int)_cpuMonitor.GetStatusValue("Active Core Count")!;
                                _cpuReferenceClockFrequency = (double)_cpuMonitor.GetStatusValue("Reference Clock Frequency")!;
                                _cpuProcessorCacheFrequency = (double)_cpuMonitor.GetStatusValue("Processor Cache Frequency", "0.000")!;
                                _cpuMemoryFrequency = (double)_cpuMonitor.GetStatusValue("Memory Frequency")!;

                                // The first pass grows each list with Add, and later passes
                                // overwrite in place. The lists never shrink.
                                for (int i = 0; i < cpuManager.PhysicalCoreCount; ++i)
                                {
                                    double frequency = (double)_cpuMonitor.GetStatusValue("Core " + i.ToString() + " Frequency", "0.000")!;
                                    if (i < _cpuCoresFrequency.Count)
                                    {
                                        _cpuCoresFrequency[i] = frequency;
                                    }
                                    else
                                    {
                                        _cpuCoresFrequency.Add(frequency);
                                    }

                                    double voltage = (double)_cpuMonitor.GetStatusValue("Core " + i.ToString() + " Voltage")!;
                                    if (i < _cpuCoresVoltage.Count)
                                    {
                                        _cpuCoresVoltage[i] = voltage;
                                    }
                                    else
                                    {
                                        _cpuCoresVoltage.Add(voltage);
                                    }

                                    int temperature = (int)_cpuMonitor.GetStatusValue("Core " + i.ToString() + " Temperature")!;
                                    if (i < _cpuCoresTemperature.Count)
                                    {
                                        _cpuCoresTemperature[i] = temperature;
                                    }
                                    else
                                    {
                                        _cpuCoresTemperature.Add(temperature);
                                    }

                                    int utilization = (int)_cpuMonitor.GetStatusValue("Core " + i.ToString() + " Utilization")!;
                                    if (i < _cpuCoresUtilization.Count)
                                    {
                                        _cpuCoresUtilization[i] = utilization;
                                    }
                                    else
                                    {
                                        _cpuCoresUtilization.Add(utilization);
                                    }
                                }
                            }
                        }
                    }

                    if (_fanMonitorEnabled)
                    {
                        if (!cts.Token.IsCancellationRequested)
                        {
                            if (_fanMonitor != null)
                            {
                                // Reads the fan named by _fanNameType at this moment. A
                                // GetFanStatus or SetFanNameType message changes which fan the
                                // next pass reads.
                                _fanMonitor.GetFanStatus(_fanNameType, out int currentTemperature, out int currentDuty, out int currentRpm);
                                _fanStatusTemperature = currentTemperature;
                                _fanStatusDuty = currentDuty;
                                _fanStatusRpm = currentRpm;
                            }
                        }
                    }

                    if (_gpuMonitorEnabled)
                    {
                        if (!cts.Token.IsCancellationRequested)
                        {
                            if (gpuManager != null)
                            {
                                // The whole list is replaced each pass. Per-GPU handlers index the
                                // newest list, while the scalar fields below copy only the first
                                // GPU.
                                _gpuMonitorList = gpuManager.UpdateStatusMonitorListValue();

                                if (_gpuMonitorList.Count > 0)
                                {
                                    _gpuCoreClock = _gpuMonitorList.First().CurrentCoreClock;
                                    _gpuMemoryClock = _gpuMonitorList.First().CurrentMemoryClock;
                                    _gpuPState = _gpuMonitorList.First().CurrentPState;
                                    _gpuUtilization = _gpuMonitorList.First().GpuUtilization;
                                    _gpuFrameBufferUtilization = _gpuMonitorList.First().FrameBufferUtilization;
                                    _gpuTemperature = _gpuMonitorList.First().CurrentTemperature;
                                    _gpuFanDuty = _gpuMonitorList.First().CurrentFanDuty;
                                    _gpuFanRpm = _gpuMonitorList.First().CurrentFanRpm;
                                }

                                // Called with the current GPU knob mode on every pass, that is,
                                // once per interval while GPU monitoring is enabled.
                                gpuManager.SetDefinedFanCurve(gpuManager.KnobMode);
                            }
                        }
                    }

                    // WaitOne returns true only when the token is cancelled, which ends the loop.
                    // A timeout returns false and starts the next pass.
                    if (cts.Token.WaitHandle.WaitOne(_statusUpdateInterval))
                    {
                        break;
                    }
                }
                catch (Exception ex)
                {
                    // The loop continues after logging. Because the throw skips WaitOne, the next
                    // pass begins without waiting for the interval.
                    Log.WriteLine("monitorRoutineTaskRun: " + ex.Message + "\n" + ex.StackTrace);
                }
            }
        }

        #region Override Win32 Message

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        /// <summary>
        /// Together with InitializeComponent's borderless 1×1 client area and its black background
        /// matched by TransparencyKey, this keeps the window out of sight and off the taskbar while
        /// it still receives messages.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                var cp = base.CreateParams;
                cp.ExStyle |= 0x80; // WS_EX_TOOLWINDOW: Tool windows should not be displayed in the taskbar
                return cp;
            }
        }

        /// <summary>
        /// Runs when the window handle is created. It starts the monitor task, marks the registry
        /// Ready, and registers for power setting notifications on this Handle so that
        /// WM_POWERBROADCAST reaches DefWndProc.
        /// </summary>
        private void onAppReady(object sender, EventArgs e)
        {
            if (!_isInitialized)
            {
                return;
            }

            // Because the token is passed to StartNew, a cancel that comes before the task is
            // scheduled leaves the task Canceled without running the loop.
            monitorRoutineTask = Task.Factory.StartNew(monitorRoutineTaskRun, cts.Token);

            RegistryUtility.SetOCFanKnobKeyValue("MessageFormStatus", "Ready", RegistryValueKind.String);

            powerSettingNotificationHandle = PowerPlanUtility.RegisterPowerSettingNotification(Handle);
            if (powerSettingNotificationHandle != IntPtr.Zero)
            {
                Log.WriteLine("MessageForm.HandleCreated: register power setting notification 0x" + ((IntPtr)powerSettingNotificationHandle).ToInt32().ToString("X"));
            }

            // The flag and the handle are set only here, and MessageFormHandle returns the handle
            // only once both are set.
            _isMessageFormHandleCreated = true;
            _windowHandle = Handle;
        }

        /// <summary>
        /// Shutdown sequence: unregister the power notification, stop all three monitor sections,
        /// cancel the token, wait briefly for the loop, then mark the registry Closed. On a second
        /// call, the zeroed handle and the cancelled token leave only the registry write and the
        /// log.
        /// </summary>
        private void onAppExit(object? sender, EventArgs e)
        {
            bool result = false;

            if (powerSettingNotificationHandle != IntPtr.Zero)
            {
                result = PowerPlanUtility.UnregisterPowerSettingNotification(powerSettingNotificationHandle);
                Log.WriteLine("MessageForm.onAppExit: unregister power notification " + ((IntPtr)powerSettingNotificationHandle).ToInt32().ToString() + " result=" + result.ToString());
                powerSettingNotificationHandle = IntPtr.Zero;
            }

            // Clearing the flags makes the later sections of a pass already under way skip their
            // reads.
            _cpuMonitorEnabled = false;
            _fanMonitorEnabled = false;
            _gpuMonitorEnabled = false;

            if (!cts.IsCancellationRequested)
            {
                cts.Cancel();

                try
                {
                    // Wait returns false if the loop is still running after 200 ms; shutdown goes
                    // on regardless and only logs the result. A task that ended Canceled makes
                    // Wait throw, which the catch logs.
                    result = monitorRoutineTask.Wait(200);
                    Log.WriteLine("MessageForm.onAppExit: cancel monitor task result=" + result.ToString());
                }
                catch(Exception ex)
                {
                    Log.WriteLine("MessageForm.onAppExit: " + ex.Message + "\r\n" + ex.StackTrace);
                }
            }

            RegistryUtility.SetOCFanKnobKeyValue("MessageFormStatus", "Closed", RegistryValueKind.String);
            Log.WriteLine("MessageForm.onAppExit: exit sequence finished");
        }

        /// <summary>
        /// Drives the modes from the hardware button. The state is read, saved as the
        /// HardwareButtonActivated DWORD and compared with the CPU mode. Activated outside
        /// Overclocking moves the CPU mode and power plan, the fan and the GPU to Overclocking.
        /// Released while in Overclocking moves them to Gaming. Released in any other mode changes
        /// nothing. Command 0x2 with 1 or 0 is posted whenever the read succeeds.
        /// </summary>
        private void applyKnobModeByHardwareButtonActivated()
        {
            if (cpuManager.HasHardwareButton)
            {
                bool isActivated = false;

                bool result = cpuManager.GetHardwareButtonState(out isActivated);
                Log.WriteLine("applyKnobModeFromHardwareButtonActivated: success=" + result.ToString() + ", activated=" + isActivated.ToString());

                if (result)
                {
                    RegistryUtility.SetOCFanKnobKeyValue("HardwareButtonActivated", (isActivated ? 1 : 0), RegistryValueKind.DWord);

                    if ((isActivated && cpuManager.KnobMode != CpuKnobMode.Overclocking) || (!isActivated && cpuManager.KnobMode == CpuKnobMode.Overclocking))
                    {
                        if (isActivated)
                        {
                            cpuManager.ApplyKnobMode(CpuKnobMode.Overclocking);
                            cpuManager.ApplyPowerPlan(CpuKnobMode.Overclocking);
                            fanManager.ApplyKnobMode(FanKnobMode.Overclocking);
                            gpuManager.ApplyKnobMode(GpuKnobMode.Overclocking);
                        }
                        else
                        {
                            cpuManager.ApplyKnobMode(CpuKnobMode.Gaming);
                            cpuManager.ApplyPowerPlan(CpuKnobMode.Gaming);
                            fanManager.ApplyKnobMode(FanKnobMode.Gaming);
                            gpuManager.ApplyKnobMode(GpuKnobMode.Gaming);
                        }
                    }

                    PostMessageToAllUIWindows(0x8020, 0x2, isActivated ? 1 : 0);
                }
            }
        }

        /// <summary>
        /// Makes the button match a target mode, with activated meaning Overclocking. A disagreeing
        /// button is toggled once. The registry is written only when the read and any toggle
        /// succeeded. Example: activated button, target Gaming, toggle succeeds, registry gets 0.
        /// </summary>
        private void applyHardwareButtonActivatedByKnobMode(CpuKnobMode mode)
        {
            if (cpuManager.HasHardwareButton)
            {
                bool isActivated = false;
                bool result = cpuManager.GetHardwareButtonState(out isActivated);
                Log.WriteLine("applyHardwareButtonActivatedFromKnobMode: success=" + result.ToString() + ", activated=" + isActivated.ToString() + ", target mode=" + mode.ToString());

                if (result)
                {
                    if ((isActivated && mode != CpuKnobMode.Overclocking) || (!isActivated && mode == CpuKnobMode.Overclocking))
                    {
                        result = cpuManager.SwitchHardwareButtonState();
                        if (result)
                        {
                            // The local copy is flipped rather than read again, so the log and the
                            // registry show the state after the toggle.
                            isActivated = !isActivated;
                        }

                        Log.WriteLine("ApplyToButton.SwitchHardwareOCButtonState: success=" + result.ToString() + ", activated=" + isActivated.ToString() + ", target mode=" + mode.ToString());
                    }

                    if (result)
                    {
                        RegistryUtility.SetOCFanKnobKeyValue("HardwareButtonActivated", (isActivated ? 1 : 0), RegistryValueKind.DWord);
                    }
                }
            }
        }

        /// <summary>
        /// Maps a new power plan to a knob mode. In Custom mode, the plan is only stored for Custom
        /// and no mode changes. Otherwise HighPerformance gives Overclocking, Balanced gives Gaming
        /// and PowerSaver gives Silent. A switch happens only when the CPU mode differs, and then
        /// the button, fan and GPU follow. Default, used for unrecognized plans, switches nothing.
        /// Command 0x103 with the plan value is posted in every case.
        /// </summary>
        private void applyKnobModeByPowerPlanChanged(PowerPlanType powerPlan)
        {
            if (cpuManager.KnobMode == CpuKnobMode.Custom)
            {
                cpuManager.SetPowerPlan(CpuKnobMode.Custom, powerPlan);
            }
            else
            {
                if (powerPlan == PowerPlanType.HighPerformance)
                {
                    if (cpuManager.KnobMode != CpuKnobMode.Overclocking)
                    {
                        // Unlike the hardware-button path, this path applies the knob mode without
                        // calling ApplyPowerPlan.
                        cpuManager.ApplyKnobMode(CpuKnobMode.Overclocking);

                        if (cpuManager.HasHardwareButton)
                        {
                            applyHardwareButtonActivatedByKnobMode(CpuKnobMode.Overclocking);
                        }

                        fanManager.ApplyKnobMode(FanKnobMode.Overclocking);
                        gpuManager.ApplyKnobMode(GpuKnobMode.Overclocking);
                    }
                }

                if (powerPlan == PowerPlanType.Balanced)
                {
                    if (cpuManager.KnobMode != CpuKnobMode.Gaming)
                    {
                        cpuManager.ApplyKnobMode(CpuKnobMode.Gaming);

                        if (cpuManager.HasHardwareButton)
                        {
                            applyHardwareButtonActivatedByKnobMode(CpuKnobMode.Gaming);
                        }

                        fanManager.ApplyKnobMode(FanKnobMode.Gaming);
                        gpuManager.ApplyKnobMode(GpuKnobMode.Gaming);
                    }
                }

                if (powerPlan == PowerPlanType.PowerSaver)
                {
                    if (cpuManager.KnobMode != CpuKnobMode.Silent)
                    {
                        cpuManager.ApplyKnobMode(CpuKnobMode.Silent);

                        if (cpuManager.HasHardwareButton)
                        {
                            applyHardwareButtonActivatedByKnobMode(CpuKnobMode.Silent);
                        }

                        fanManager.ApplyKnobMode(FanKnobMode.Silent);
                        gpuManager.ApplyKnobMode(GpuKnobMode.Silent);
                    }
                }
            }

            PostMessageToAllUIWindows(0x8020, 0x103, (int)powerPlan);
        }

        /// <summary>
        /// Called on the window thread from DefWndProc, so the one-second sleep holds up message
        /// handling before the current fan mode is applied again.
        /// </summary>
        private void applyKnobModeByPowerResumeEvent()
        {
            Thread.Sleep(1000);
            fanManager.ApplyKnobMode(fanManager.KnobMode);
        }

        /// <summary>
        /// WM_POWERBROADCAST is handled here and not passed to the base. For 0x8020 to 0x8023,
        /// WParam holds a command code and LParam its argument, and the handler's result goes into
        /// m.Result, which a SendMessage caller receives. All other messages reach base.DefWndProc.
        /// </summary>
        protected override void DefWndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case 0x218: // WM_POWERBROADCAST
                    {
                        if (m.WParam.ToInt32() == 0x8013) // PBT_POWERSETTINGCHANGE
                        {
                            // Copies the notification header from LParam. The setting's data is
                            // read from the bytes right after it, at LParam plus the marshalled
                            // header size.
                            POWERBROADCAST_SETTING ps= (POWERBROADCAST_SETTING)Marshal.PtrToStructure(m.LParam, typeof(POWERBROADCAST_SETTING))!;
                            IntPtr pData = IntPtr.Add(m.LParam, Marshal.SizeOf(ps));

                            // Only a change of the active power scheme is handled, and only when
                            // the data is exactly one GUID long.
                            if (ps.PowerSetting == PowerPlanUtility.GUID_POWERSCHEME_PERSONALITY && ps.DataLength == Marshal.SizeOf(typeof(Guid)))
                            {
                                // Default remains when the scheme GUID matches none of the three
                                // known ones.
                                PowerPlanType newPowerPlan = PowerPlanType.Default;
                                Guid enumKey = (Guid)Marshal.PtrToStructure(pData, typeof(Guid))!; 
                                
                                if (enumKey == PowerPlanUtility.GUID_MIN_POWER_SAVINGS)
                                {
                                    newPowerPlan = PowerPlanType.HighPerformance;
                                }
                                else if (enumKey == PowerPlanUtility.GUID_MAX_POWER_SAVINGS)
                                {
                                    newPowerPlan = PowerPlanType.PowerSaver;
                                }
                                else if (enumKey == PowerPlanUtility.GUID_TYPICAL_POWER_SAVINGS)
                                {
                                    newPowerPlan = PowerPlanType.Balanced;
                                }

                                Log.WriteLine("MessageForm.DefWndProc: reveived WM_POWERBROADCAST notify power plan change to " + newPowerPlan.ToString());

                                applyKnobModeByPowerPlanChanged(newPowerPlan);
                            }
                        }

                        if (m.WParam.ToInt32() == 0x12) // PBT_APMRESUMEAUTOMATIC
                        {
                            Log.WriteLine("MessageForm.DefWndProc: received WM_POWERBROADCAST notify resume event from S3/S4");
                            applyKnobModeByPowerResumeEvent();
                        }
                    }
                    break;

                case 0x8020:
                    // Each handler returns 0 for commands it does not recognise, so callers get 0
                    // rather than an error.
                    m.Result = receiveCommonCommand(m.WParam.ToInt32(), m.LParam.ToInt32());
                    break;

                case 0x8021:
                    m.Result = receiveCpuKnobCommand(m.WParam.ToInt32(), m.LParam.ToInt32());
                    break;

                case 0x8022:
                    m.Result = receiveFanKnobCommand(m.WParam.ToInt32(), m.LParam.ToInt32());
                    break;

                case 0x8023:
                    m.Result = receiveGpuKnobCommand(m.WParam.ToInt32(), m.LParam.ToInt32());
                    break;

                default:
                    base.DefWndProc(ref m);
                    break;
            }
        }

        /// <summary>
        /// Handles 0x8020 commands that are not tied to one manager. The result stays 0 unless a
        /// case sets it.
        /// </summary>
        private nint receiveCommonCommand(int wParam, int lParam)
        {
            int result = 0;

            switch ((OCFanKnobCommand)wParam)
            {
                case OCFanKnobCommand.AddUIWindowHandle:
                {
                    // Find returns 0 when nothing matches, so a handle is added only if it is not
                    // registered yet. Repeated registration of the same window is ignored, and
                    // this class never removes handles.
                    var item = _uiWindowHandleList.Find(h => ((IntPtr)h).ToInt32() == lParam);
                    if (item == IntPtr.Zero)
                    {
                        _uiWindowHandleList.Add(new IntPtr(lParam));
                    }
                    }
                    break;

                case OCFanKnobCommand.HardwareButtonPressed:
                    if (cpuManager.HasHardwareButton)
                    {
                        // Reads the button again and, as in the constructor, may switch all the
                        // managers.
                        applyKnobModeByHardwareButtonActivated();
                    }
                    break;

                case OCFanKnobCommand.MessageFormHandle:
                        // 0 means the form is not ready yet: the handle does not exist or the
                        // constructor exited early.
                        if (_isMessageFormHandleCreated && _isInitialized)
                            result = ((IntPtr)_windowHandle).ToInt32();
                    break;

                case OCFanKnobCommand.ReloadConfigFile:
                    {
                        // lParam picks the manager: 1 for CPU, 2 for fan, 3 for GPU. Other values
                        // do nothing. For the fan, the manager reloads with true and the monitor
                        // with false.
                        switch(lParam)
                        {
                            case 0x01:
                                cpuManager.LoadConfiguration(true);
                                break;
                            case 0x02:
                                fanManager.LoadConfiguration(true);
                                _fanMonitor.LoadConfiguration(false);
                                break;
                            case 0x03:
                                gpuManager.LoadConfiguration(true);
                                break;
                        }
                    }                                       
                    break;

                case OCFanKnobCommand.GetExceptionLevel:
                    {
                        // Result is 1 after three or more failed CPU updates in a row, otherwise
                        // 0.
                        if (_cpuMonitorFailedCount >= 3)
                        {
                            result = 0x01;
                        }
                    }
                    break;
            }

            return new IntPtr(result);
        }

        /// <summary>
        /// Handles 0x8021 commands. Fractional values are scaled by 1000, or by 100 for TDP, and
        /// truncated to int. Pairs are packed into the low and high 16 bits. Per-core getters take
        /// the core index in lParam and return 0 when it is out of range.
        /// </summary>
        private nint receiveCpuKnobCommand(int wParam, int lParam)
        {
            int result = 0;
            int index = 0;

            switch ((OCFanKnobCommand)wParam)
            {
                case OCFanKnobCommand.GetCpuKnobMode:
                    result = (int)cpuManager.KnobMode;
                    break;

                case OCFanKnobCommand.GetCpuDefaultKnobMode:
                    result = (int)cpuManager.DefaultKnobMode;
                    break;

                case OCFanKnobCommand.GetCpuMonitorEnabled:
                    result = _cpuMonitorEnabled ? 0x01 : 0x00;
                    break;

                case OCFanKnobCommand.GetCpuPhysicalCoreCount:
                    result = cpuManager.PhysicalCoreCount;
                    break;

                case OCFanKnobCommand.GetCpuMaxCoreRatio:
                    result = cpuManager.MaxCoreRatio;
                    break;

                case OCFanKnobCommand.GetCpuMinCoreRatio:
                    result = cpuManager.MinCoreRatio;
                    break;

                case OCFanKnobCommand.GetCpuMaxCpuSpeed:
                    // Scaled and truncated, so 4.7 becomes 4700; the other frequency and voltage
                    // getters use the same ×1000 rule.
                    result = (int)(cpuManager.MaxCpuSpeed * 1000);
                    break;

                case OCFanKnobCommand.GetCpuIsSupported:
                    result = cpuManager.IsSupported ? 1 : 0;
                    break;

                case OCFanKnobCommand.GetCpuIsCoreRatioAdjustable:
                    result = cpuManager.IsCoreRatioAdjustable ? 1 : 0;
                    break;

                case OCFanKnobCommand.GetCpuPowerPlan:
                    result = (int)cpuManager.GetPowerPlan((CpuKnobMode)lParam);
                    break;

                case OCFanKnobCommand.GetCpuPackageStatus:
                    // TDP×100 goes in the low 16 bits and the temperature above. Example: 45.67
                    // and 70 give 4567 + (70 << 16) = 4592087.
                    result = (int)(_cpuPackageTdp * 100) + (_cpuPackageTemperature << 16);
                    break;

                case OCFanKnobCommand.GetCpuCoreStatus:
                    // Core TDP×100 goes below and core voltage×1000 above. Example: 12.5 and 1.25
                    // give 1250 + (1250 << 16) = 81921250.
                    result = (int)(_cpuCoreTdp * 100) + ((int)(_cpuCoreVoltage * 1000) << 16);
                    break;

                case OCFanKnobCommand.GetCpuActiveCoreCount:
                    result = _cpuActiveCoreCount;
                    break;

                case OCFanKnobCommand.GetCpuReferenceClockFrequency:
                    result = (int)(_cpuReferenceClockFrequency * 1000);
                    break;

                case OCFanKnobCommand.GetCpuProcessorCacheFrequency:
                    result = (int)(_cpuProcessorCacheFrequency * 1000);
                    break;

                case OCFanKnobCommand.GetCpuMemoryFrequency:
                    result = (int)(_cpuMemoryFrequency * 1000);
                    break;
                
                case OCFanKnobCommand.GetCpuMaxCoreFrequency:
                    result = (int)(_cpuMaxCoreFrequency * 1000);
                    break;

                case OCFanKnobCommand.GetCpuCoreUtilization:
                    if (lParam >= 0 && lParam < _cpuCoresUtilization.Count)
                    {
                        result = _cpuCoresUtilization[lParam];
                    }

                    break;

                case OCFanKnobCommand.GetCpuCoreTemperature:
                    if (lParam >= 0 && lParam < _cpuCoresTemperature.Count)
                    {
                        result = _cpuCoresTemperature[lParam];
                    }

                    break;

                case OCFanKnobCommand.GetCpuCoreVoltage:
                    if (lParam >= 0 && lParam < _cpuCoresVoltage.Count)
                    {
                        result = (int)(_cpuCoresVoltage[lParam] * 1000);
                    }

                    break;

                case OCFanKnobCommand.GetCpuCoreFrequency:
                    if (lParam >= 0 && lParam < _cpuCoresFrequency.Count)
                    {
                        result = (int)(_cpuCoresFrequency[lParam] * 1000);
                    }

                    break;

                case OCFanKnobCommand.GetCpuActiveCoresRatio:
                    {
                        // lParam carries the mode in its high 16 bits and the ratio index in its
                        // low byte. Example: 0x00020003 asks for index 3 of mode 2. A missing
                        // setting or an out-of-range index returns 0.
                        var setting = cpuManager.GetCpuSetting((CpuKnobMode)(lParam >> 16));
                        if (setting != null)
                        {
                            index = lParam & 0xFF;
                            if (index < setting.ActiveCoresRatioList.Count)
                            {
                                result = (int)setting.ActiveCoresRatioList[index];
                            }
                        }
                    }
                    break;

                case OCFanKnobCommand.SetCpuKnobMode:
                    // Only the CPU mode changes here; the fan and GPU have their own Set commands.
                    // The button sync and command 0x101 happen only when the mode actually
                    // differs.
                    if ((int)cpuManager.KnobMode != lParam)
                    {
                        cpuManager.ApplyKnobMode((CpuKnobMode)lParam);

                        if (cpuManager.HasHardwareButton)
                        {
                            applyHardwareButtonActivatedByKnobMode((CpuKnobMode)lParam);
                        }

                        PostMessageToAllUIWindows(0x8020, 0x101, lParam);
                    }
                    break;

                case OCFanKnobCommand.SetCpuMonitorEnabled:
                    // Exactly 1 enables; any other value disables.
                    _cpuMonitorEnabled = lParam == 0x01;
                    break;

                case OCFanKnobCommand.SetCpuPowerPlan:
                    // Stores the plan for the current mode, applies it and posts 0x103. Requesting
                    // the plan already in effect does nothing.
                    if ((int)cpuManager.CurrentPowerPlan != lParam)
                    {
                        cpuManager.SetPowerPlan(cpuManager.KnobMode, (PowerPlanType)lParam);
                        cpuManager.ApplyPowerPlan(cpuManager.KnobMode);
                        PostMessageToAllUIWindows(0x8020, 0x103, lParam);
                    }

                    break;

                case OCFanKnobCommand.SetCpuActiveCoresRatio:
                    // Two-phase write. Each non-negative lParam stages one ratio for the current
                    // mode, with the index in the low byte and the ratio in the high 16 bits.
                    // Example: 0x00320004 stages ratio 50 at index 4. lParam -1 applies the staged
                    // ratios and posts 0x102. Other negative values are ignored.
                    if (lParam >= 0)
                    {
                        index = lParam & 0xFF;
                        cpuManager.SetActiveCoresRatio(cpuManager.KnobMode, index, lParam >> 16);
                    }
                    if (lParam == -1)
                    {
                        cpuManager.ApplyActiveCoresRatio(cpuManager.KnobMode);
                        PostMessageToAllUIWindows(0x8020, 0x102, IntPtr.Zero);
                    }

                    break;
            }

            return new IntPtr(result);
        }

        /// <summary>
        /// Handles 0x8022 commands. Curve queries take the mode in lParam's low byte and the fan
        /// name type in the next byte. Curve points are addressed by the offset of wParam from the
        /// base command, 0 to 15.
        /// </summary>
        private nint receiveFanKnobCommand(int wParam, int lParam)
        {
            int result = 0;
            int index = 0;

            switch ((OCFanKnobCommand)wParam)
            {
                case OCFanKnobCommand.GetFanKnobMode:
                    result = (int)fanManager.KnobMode;
                    break;

                case OCFanKnobCommand.GetFanDefaultKnobMode:
                    result = (int)fanManager.DefaultKnobMode;
                    break;

                case OCFanKnobCommand.GetFanMonitorEnabled:
                    result = _fanMonitorEnabled ? 0x01 : 0x00; 
                    break;

                case OCFanKnobCommand.GetFanNameType:
                    result = (int)_fanNameType;    
                    break;

                case OCFanKnobCommand.GetFanIsCpuFanSupported:
                    result = (int)(fanManager.IsCpuFanSupported ? 0x01 : 0x00);
                    break;

                case OCFanKnobCommand.GetFanIsSystemFanSupported:
                    result = (int)(fanManager.IsSystemFanSupported ? 0x01 : 0x00);
                    break;

                case OCFanKnobCommand.GetFanStatus:
                    // Also selects the fan the monitor loop reads next, so the returned value
                    // comes from the last poll of the fan selected before. Example: temperature
                    // 50, duty 40 and RPM 1200 give 50 + (40 << 8) + (1200 << 16) = 78653490.
                    _fanNameType = (FanNameType)lParam;
                    result = _fanStatusTemperature + (_fanStatusDuty << 8) + (_fanStatusRpm << 16);
                    break;

                case OCFanKnobCommand.GetFanLowestDuty:
                    // lParam 0 asks for the CPU fan and 1 for the system fan; any other value
                    // returns 0.
                    if (lParam == 0)
                    {
                        result = _fanlowestCpuDuty;
                    }
                    else if (lParam == 1)
                    {
                        result = _fanlowestSystemDuty;
                    }
                    break;

                case OCFanKnobCommand.GetFanCurvePointCount:
                    {
                        FanKnobMode mode = (FanKnobMode)(lParam & 0xFF);
                        FanNameType type= (FanNameType)((lParam >> 8) & 0xFF);
                        var pointList = fanManager.GetFanCurvePointList(mode, type);
                        result = pointList.Count;
                    }
                    break;

                // Sixteen command codes, from GetFanCurvePoint to GetFanCurvePoint + 15, each read
                // one point. Example: temperature 60 and duty 70 return 60 + (70 << 8) = 17980. An
                // index past the list returns 0.
                case >= OCFanKnobCommand.GetFanCurvePoint and <= OCFanKnobCommand.GetFanCurvePoint + 0xF:
                    {
                        index = wParam - (int)OCFanKnobCommand.GetFanCurvePoint;
                        FanKnobMode mode = (FanKnobMode)(lParam & 0xFF);
                        FanNameType type = (FanNameType)((lParam >> 8) & 0xFF);
                        var pointList = fanManager.GetFanCurvePointList(mode, type);
                        if (index < pointList.Count)
                        {
                            result = pointList[index].Temperature + (pointList[index].FanDuty << 8);
                        }
                    }
                    break;

                case OCFanKnobCommand.GetFanCriticalPoint:
                    {
                        FanKnobMode mode = (FanKnobMode)(lParam & 0xFF);
                        FanNameType type = (FanNameType)((lParam >> 8) & 0xFF);
                        var cp = fanManager.GetFanCriticalPoint(mode, type);
                        // -1 signals that this mode and fan type have no critical point.
                        // Otherwise, temperature, duty and tolerance fill bytes 0, 1 and 2.
                        if (cp == null)
                        {
                            result = -1;
                        }
                        else
                        {
                            result = cp.Temperature + (cp.FanDuty << 8) + (cp.Tolerance << 16);
                        }
                    }

                    break;

                case OCFanKnobCommand.SetFanKnobMode:
                    // Only the fan mode changes, and 0x201 is posted only when the mode differs
                    // from the current one.
                    if ((int)fanManager.KnobMode != lParam)
                    {
                        fanManager.ApplyKnobMode((FanKnobMode)lParam);
                        PostMessageToAllUIWindows(0x8020, 0x201, lParam);
                    }

                    break;

                case OCFanKnobCommand.SetFanMonitorEnabled:
                    _fanMonitorEnabled = lParam == 1;
                    break;

                case OCFanKnobCommand.SetFanNameType:
                    _fanNameType = (FanNameType)lParam;
                    break;

                // Staged like SetCpuActiveCoresRatio. A non-negative lParam writes one point of
                // the current mode and the currently selected fan type, taking the low byte and
                // the next byte in the order GetFanCurvePoint packs temperature and duty. lParam
                // -1 applies the curve and posts 0x202. A GetFanStatus arriving in between changes
                // the fan type that later writes target.
                case >= OCFanKnobCommand.SetFanCurvePoint and <= OCFanKnobCommand.SetFanCurvePoint + 0xF:
                    if (lParam >= 0)
                    {
                        index = wParam - (int)OCFanKnobCommand.SetFanCurvePoint;
                        fanManager.SetFanCurvePointList(fanManager.KnobMode, _fanNameType, index, (short)(lParam & 0xFF), (short)((lParam >> 8) & 0xFF));
                    }
                    if (lParam == -1)
                    {
                        fanManager.ApplyFanCurvePointList(fanManager.KnobMode, _fanNameType);
                        PostMessageToAllUIWindows(0x8020, 0x202, IntPtr.Zero);
                    }

                    break;


                case OCFanKnobCommand.SetFanCriticalPoint:
                    // Bytes 0, 1 and 2 of lParam go to the critical point of the current mode and
                    // fan type, in the order GetFanCriticalPoint packs them. lParam -1 applies the
                    // curve list and posts 0x202, as the curve commands do.
                    if (lParam >= 0)
                    {
                        fanManager.SetFanCriticalPoint(fanManager.KnobMode, _fanNameType, (short)(lParam & 0xFF), (short)((lParam >> 8) & 0xFF), (short)((lParam >> 16) & 0xFF));
                    }
                    if (lParam == -1)
                    {
                        fanManager.ApplyFanCurvePointList(fanManager.KnobMode, _fanNameType);
                        PostMessageToAllUIWindows(0x8020, 0x202, IntPtr.Zero);
                    }
                    break;
            }

            return new IntPtr(result);
        }

        /// <summary>
        /// Handles 0x8023 commands. Per-GPU queries index, by lParam, the list the monitor loop
        /// last produced, and return 0 for an index out of range.
        /// </summary>
        private nint receiveGpuKnobCommand(int wParam, int lParam)
        {
            int result = 0;

            switch ((OCFanKnobCommand)wParam)
            {
                case OCFanKnobCommand.GetGpuKnobMode:
                    result = (int)gpuManager.KnobMode;
                    break;

                case OCFanKnobCommand.GetGpuMonitorEnabled:
                    result = _gpuMonitorEnabled ? 0x01 : 0x00;
                    break;

                case OCFanKnobCommand.GetGpuMonitorCount:
                    result = _gpuMonitorCount;
                    break;

                case OCFanKnobCommand.GetGpuIsSupported:
                    result = (int)(gpuManager.IsSupported ? 0x01 : 0x00);
                    break;

                case OCFanKnobCommand.GetGpuIsClockAdjustable:
                    result = (int)(gpuManager.IsClockAdjustable ? 0x01 : 0x00);
                    break;

                case OCFanKnobCommand.GetGpuIsFanAdjustable:
                    result = (int)(gpuManager.IsFanAdjustable ? 0x01 : 0x00);
                    break;

                case OCFanKnobCommand.GetGpuCustomSettingMode:
                    result = (int)(gpuManager.CustomSettingMode);
                    break;

                case OCFanKnobCommand.GetGpuCurrentFrequency:
                    if (lParam >= 0 && _gpuMonitorList.Count > lParam)
                    {
                        // Clocks are divided by 1000 and packed with core below and memory above.
                        // Example: 1800000 and 7000000 give 1800 + (7000 << 16) = 458753800.
                        result = (_gpuMonitorList[lParam].CurrentCoreClock / 1000) + ((_gpuMonitorList[lParam].CurrentMemoryClock / 1000) << 16);
                    }
                    break;

                case OCFanKnobCommand.GetGpuBaseFrequency:
                    if (lParam >= 0 && _gpuMonitorList.Count > lParam)
                    {
                        result = (_gpuMonitorList[lParam].BaseCoreClock / 1000) + ((_gpuMonitorList[lParam].BaseMemoryClock / 1000) << 16);
                    }
                    break;

                case OCFanKnobCommand.GetGpuBoostFrequency:
                    if (lParam >= 0 && _gpuMonitorList.Count > lParam)
                    {
                        result = (_gpuMonitorList[lParam].BoostCoreClock / 1000) + ((_gpuMonitorList[lParam].BoostMemoryClock / 1000) << 16);
                    }
                    break;

                case OCFanKnobCommand.GetGpuPState:
                    if (lParam >= 0 && _gpuMonitorList.Count > lParam)
                    {
                        result = _gpuMonitorList[lParam].CurrentPState;
                    }
                    break;

                case OCFanKnobCommand.GetGpuUtilization:
                    if (lParam >= 0 && _gpuMonitorList.Count > lParam)
                    {
                        result = _gpuMonitorList[lParam].GpuUtilization + (_gpuMonitorList[lParam].FrameBufferUtilization << 8);
                    }
                    break;

                case OCFanKnobCommand.GetGpuFanStatus:
                    if (lParam >= 0 && _gpuMonitorList.Count > lParam)
                    {
                        // Temperature, duty and RPM sit at bits 0, 8 and 16, the same layout
                        // GetFanStatus uses.
                        result = _gpuMonitorList[lParam].CurrentTemperature + (_gpuMonitorList[lParam].CurrentFanDuty << 8) + (_gpuMonitorList[lParam].CurrentFanRpm << 16);
                    }
                    break;

                case OCFanKnobCommand.SetGpuKnobMode:
                    if ((int)gpuManager.KnobMode != lParam)
                    {
                        gpuManager.ApplyKnobMode((GpuKnobMode)lParam);
                        PostMessageToAllUIWindows(0x8020, 0x301, lParam);
                    }

                    break;

                case OCFanKnobCommand.SetGpuMonitorEnabled:
                    _gpuMonitorEnabled = lParam == 0x01;
                    break;

                case OCFanKnobCommand.SetGpuCustomSettingMode:
                    // The lParam is cast to a GPU knob mode for the change, and 0x302 is posted
                    // only when it differs.
                    if ((int)gpuManager.CustomSettingMode != lParam)
                    {
                        gpuManager.ChangeCustomSettingMode((GpuKnobMode)lParam);
                        PostMessageToAllUIWindows(0x8020, 0x302, lParam);
                    }
                    break;
            }

            return new IntPtr(result);
        }
        #endregion

        /// <summary>
        /// Posts to one registered window, chosen by list index. An index out of range or a zero
        /// handle skips the post, leaving result at -1 and returning false. Otherwise the method
        /// returns true only when PostMessage returned 0.
        /// </summary>
        private static bool PostMessageToUIWindow(int index, uint msg, IntPtr wParam, IntPtr lParam)
        {
            int result = -1;
            var hwnd = IntPtr.Zero;

            if (index >= 0 && index < _uiWindowHandleList.Count)
            {
                hwnd = _uiWindowHandleList[index];
            }

            if (hwnd != IntPtr.Zero)
            {
                result = User32Lib.PostMessage(hwnd, msg, wParam, lParam);
            }

            return (result == 0);
        }

        /// <summary>
        /// Posts the same message to every registered UI window in list order. The return value
        /// reflects only the last PostMessage call, and an empty list returns false.
        /// </summary>
        internal static bool PostMessageToAllUIWindows(uint msg, nint wParam, nint lParam)
        {
            int result = -1;

            foreach(var hwnd in _uiWindowHandleList)
            {
                result = User32Lib.PostMessage(hwnd, msg, wParam, lParam);
            }

            return (result == 0);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            // 
            // MessageForm
            // 
            AutoScaleDimensions = new SizeF(6F, 12F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.Black;
            ClientSize = new Size(1, 1);
            FormBorderStyle = FormBorderStyle.None;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "MessageForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            Text = "OCFanKnobMessageForm";
            TransparencyKey = Color.Black;
            ResumeLayout(false);
        }

        #endregion
    }
}
