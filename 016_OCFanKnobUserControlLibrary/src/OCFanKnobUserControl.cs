/*
 * Hosts a WPF panel that drives a separate controller process, mKnob, through window messages.
 * Every read and write goes through SendCommandToOCFanKnob, which finds the controller window by
 * its title and returns its int reply. A background task in the constructor waits for that window,
 * restarting the process up to five times. The UI thread then registers the host window handle,
 * runs delayedInitialize and starts the status loop. Controller events arrive in hookedWndProc and
 * update the shared static mode fields, while statusUpdateTaskRun polls readings about every two
 * seconds. The apply methods store a mode, send it and refresh each panel.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using System.Threading;
using System.Threading.Tasks;
using System.Management;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Linq;
using OCFanKnobLibrary;

namespace OCFanKnobUserControlLibrary
{
    public partial class OCFanKnobUserControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Milliseconds between status polls. statusUpdateTaskRun passes this to
        /// WaitHandle.WaitOne, so a cancel ends the pause at once instead of after the full period.
        /// </summary>
        private static int _statusUpdateInterval = 2000; //2 second
        //cpu
        private bool isCpuOCSupported = false;
        /// <summary>
        /// These static fields hold controller readings and current modes. Being static, they are
        /// shared by every instance of the control in the process, and each initialize method
        /// overwrites them when it runs.
        /// </summary>
        static private int _cpuPhysicalCoreCount = 0;
        static private int _cpuMaxCoreRatio = 0;
        static private int _cpuMinCoreRatio = 0;
        /// <summary>
        /// Held in GHz, the controller's MHz reply divided by 1000. Zero blanks the frequency scale
        /// labels and makes the arc ratio fall back to 1.
        /// </summary>
        static private double _cpuMaxCpuSpeed = 0;
        static private bool _cpuIsSupported = false;
        static private bool _cpuIsCoreRatioAdjustable = false;
        /// <summary>
        /// _cpuKnobMode mirrors the mode last applied or reported. _cpuDefaultKnobMode is the mode
        /// whose power plan and core ratios the CPU reset button copies.
        /// </summary>
        static private CpuKnobMode _cpuKnobMode = CpuKnobMode.Gaming;
        static private CpuKnobMode _cpuDefaultKnobMode = CpuKnobMode.Gaming;
        //fan
        static private FanKnobMode _fanKnobMode = FanKnobMode.Gaming;
        static private FanKnobMode _fanDefaultKnobMode = FanKnobMode.Gaming;
        /// <summary>
        /// Selects which fan's curve the panel shows and edits. It is packed into bits 8 and up of
        /// curve lParams, so the same mode reads a different curve for each fan.
        /// </summary>
        static private FanNameType _fanNameType = FanNameType.Cpu;
        static private bool _fanIsCpuFanSupported = false;
        static private bool _fanIsSystemFanSupported = false;
        /// <summary>
        /// Lowest duties read per fan from the controller. onFanCurveGridMouseMove uses them as the
        /// lower bound for a dragged thumb's Y.
        /// </summary>
        static private int _lowestCpuFanDuty = 0;
        static private int _lowestSystemFanDuty = 0;
        //gpu
        static private int _gpuMonitorCount = 0;
        /// <summary>
        /// _gpuIsClockAdjustable gates the custom GPU button handlers and panel. A zero
        /// _gpuMonitorCount hides the GPU column altogether.
        /// </summary>
        static private GpuKnobMode _gpuKnobMode = GpuKnobMode.Gaming;
        static private bool _gpuIsSupported = false;
        static private bool _gpuIsClockAdjustable = false;
        static private bool _gpuIsFanAdjustable = false;
        //process info
        private const string knobProcName = "mKnob";
        /// <summary>
        /// The controller window is found by this title on every send. knobFormHandle only holds
        /// the result of the most recent lookup.
        /// </summary>
        private const string knobFormName = "OCFanKnobMessageForm";
        static private IntPtr knobFormHandle = IntPtr.Zero;
        //INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        //status control
        private CancellationTokenSource cts = null;
        /// <summary>
        /// cts and statusUpdateTask are replaced on each enable. isStatusUpdateTaskEnabled records
        /// the last applied state, so setStatusUpdateTaskState acts only on a change.
        /// </summary>
        private Task statusUpdateTask = null;
        private bool isStatusUpdateTaskEnabled = false;
        private Window parentWindow = null;
        private HwndSource hwndSource = null;
        /// <summary>
        /// The hook is kept so it can be removed from the old window's HwndSource when the control
        /// leaves its window. Null means no hook is installed.
        /// </summary>
        private HwndSourceHook hwndSourceHook = null;
        /// <summary>
        /// The system information window is created once and only shown or hidden, so its content
        /// and the binding to the status list survive it being closed from view.
        /// </summary>
        private Window systemInfoWindow = new Window();
        private SystemInfoUserControl systemInfoControl = new SystemInfoUserControl();
        /// <summary>
        /// statusViewItemList feeds the system information window with every CPU and GPU reading.
        /// gpuViewItemList holds the three readings shown in the GPU panel itself.
        /// </summary>
        private StatusViewItemCollection statusViewItemList = new StatusViewItemCollection();
        private StatusViewItemCollection gpuViewItemList = new StatusViewItemCollection();
        /// <summary>
        /// Holds the host window handle last sent to the controller with AddUIWindowHandle, so the
        /// handle is resent only when it changes.
        /// </summary>
        private IntPtr parentWindowHandle = IntPtr.Zero; //process message for multi-process

        //notify INotifyPropertyChanged objects
        private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            // Raises the event with the given name, or with the caller's member name when none is
            // passed. Nothing happens when there are no subscribers.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        //for INotifyPropertyChanged interface
        public bool IsCpuOCSupported
        {
            get { return isCpuOCSupported; }
        }        
        //public property to inform that mode is changed
        public event RoutedEventHandler CpuKnobModeChanged;
        /// <summary>
        /// These events pass the relevant mode value as the sender object rather than the control.
        /// ReloadUserControlRequired passes the knob type int received from the controller instead.
        /// </summary>
        public event RoutedEventHandler FanKnobModeChanged;
        public event RoutedEventHandler GpuKnobModeChanged;
        public event RoutedEventHandler ReloadUserControlRequired;
        //constructor
        public OCFanKnobUserControl()
        {
            InitializeComponent();
            //detect language
            string locale = Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;
            // The dictionary is chosen by region first: a CN region loads the zh_cn file whatever
            // the language is. Otherwise the file name uses the two-letter language, so an English
            // culture asks for Text.en.xaml. If that resource is absent, the exception is logged
            // and only the control's own resources remain.
            string region = RegionInfo.CurrentRegion.TwoLetterISORegionName;
            try
            {
                ResourceDictionary langRd = new ResourceDictionary();
                if (region.ToUpperInvariant().Equals("CN"))
                {
                    langRd.Source = new Uri("pack://application:,,,/OCFanKnobUserControlLibrary;component/Languages/Text.zh_cn.xaml", UriKind.RelativeOrAbsolute);
                }
                else
                {
                    langRd.Source = new Uri("pack://application:,,,/OCFanKnobUserControlLibrary;component/Languages/Text." + locale + ".xaml", UriKind.RelativeOrAbsolute);
                }
                Resources.MergedDictionaries.Add(langRd);
                // The same dictionary is merged into the system information control. That control
                // lives in its own window, so it does not inherit this control's resources.
                systemInfoControl.Resources.MergedDictionaries.Add(langRd);
            }
            catch (Exception ex)
            {
                Log.WriteLine("OCFanKnobUserControl.ctor: language loading failed: " + ex.Message + "\n" + ex.StackTrace);
            }

            // The landing overlay covers the panel with an initializing message until the
            // controller answers. Its button stays hidden unless the fatal message is shown.
            landingGrid.Visibility = Visibility.Visible;
            landingButton.Visibility = Visibility.Hidden;
            landingTextBlock.Foreground = Brushes.White;
            landingTextBlock.Text = "Initializing...";
            //wait controller ready task
            Task.Factory.StartNew(() => {
                // Up to 61 attempts run one second apart, so the wait lasts roughly a minute. Each
                // attempt first checks that exactly one controller process runs and starts one
                // otherwise, counting restarts; after five restarts, the next failed check gives
                // up. The loop ends early once the controller replies with a nonzero window
                // handle.
                int restarts = 0; //restart ocfan knob controller if detect it shutdown by itself
                const int MAX_WAIT_COUNT_IN_SECOND = 60;
                int controllerHandle = 0;
                for (int i = MAX_WAIT_COUNT_IN_SECOND; i >= 0; i--)
                {
                    if (!CheckOCFanKnobController())
                    {
                        if(restarts >= 5)
                        {
                            Log.WriteLine("OCFanKnobUserControl.ctor: too many failure when startup OCFanKnobController");
                            break;
                        }

                        Log.WriteLine("OCFanKnobUserControl.ctor: OCFanKnobController may shutdown by itself, startup OCFanKnobController again:" + restarts.ToString());
                        StartupOCFanKnobController();
                        restarts += 1;
                    }

                    // A zero reply means either that no controller window was found or that the
                    // controller is not ready. SendMessageToOCFanKnob returns 0 in both cases, so
                    // only a nonzero value ends the wait.
                    controllerHandle = SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.Common, OCFanKnobCommand.MessageFormHandle, 0);
                    Log.WriteLine("OCFanKnobUserControl.ctor: wait OCFanKnobController message form ready handle:" + controllerHandle.ToString() + " timeout:" + i.ToString());
                    if (controllerHandle != 0)
                    {
                        break;
                    }
                    Thread.Sleep(1000);
                }

                // The work moves to the UI thread here because the initializers touch WPF
                // elements. With no handle after the wait, the fatal message is shown instead of
                // initializing.
                this.Dispatcher.Invoke(() => {
                    if(controllerHandle == 0)
                    {
                        landingGridShowFatalMessage();
                        return;
                    }

                    //hide landing
                    landingGrid.Visibility = Visibility.Hidden;
                    //要求 OCFanKnob 回傳訊息
                    if (parentWindowHandle != IntPtr.Zero)
                    {
                        // OnVisualParentChanged may have sent the handle before the controller
                        // window existed. In that case the earlier send found no window and went
                        // nowhere, so the handle is sent again now that the controller answers.
                        SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.Common, OCFanKnobCommand.AddUIWindowHandle, parentWindowHandle.ToInt32());
                        Log.WriteLine("delayedInitialize: send UI hwndSource.Handle=" + parentWindowHandle.ToInt32().ToString() + " to controller");
                    }
                    //此法使用到 knobFormHandle, 因此要在確定送 handle 給 controller 的時候才可呼叫
                    delayedInitialize();
                    // The status loop starts only after initialization, since its updates read the
                    // capability fields and the status items set up there.
                    setStatusUpdateTaskState();
                    return;
                });
            return;
            });
        }

        /// <summary>
        /// Shown when the controller never becomes ready, and also from the status loop when the
        /// controller reports exception level 1.
        /// </summary>
        private void landingGridShowFatalMessage()
        {
            // Closes the controller before showing the error, then leaves only one way out: the
            // button shuts down the whole application.
            Log.WriteLine("landingGridShowFatalMessage: close ocfan knob controller and exit gaming center");
            CloseOCFanKnobController();
            landingGrid.Visibility = Visibility.Visible;
            landingTextBlock.Text = "System Tuner related process did not ready!\r\n" +
                "\r\n" +
                "You should restart GamingCenter after Windows Update \r\n" +
                "or restart PC after GamingCenter installation";
            landingTextBlock.Foreground = Brushes.Red;
            landingButton.Visibility = Visibility.Visible;
            landingButton.Click += (s, e)=> {
                Application.Current.Shutdown();
                return;
            };
            return;
        }
        //若干個控制項要待 CheckOCFanKnobController 執行完後和 拿到 knobFormHandle 後才可以做事情
        //因此另外獨立出來
        private void delayedInitialize()
        {
            // The initializers query the controller for capabilities and current modes, so they
            // must run after its window is found. The CPU and fan initializers end by refreshing
            // their panels; the GPU initializer does so only when a monitor is reported.
            initializeCpuControl();
            initializeFanControl();
            initializeGpuControl();
            //button onclick event          
            OverclockingModeButton.Click += (sender, e) => {
                // Each mode button applies the same mode to CPU, fan and GPU in that order. Each
                // apply sends its mode and refreshes its own panel.
                applyCpuKnobMode(CpuKnobMode.Overclocking);
                applyFanKnobMode(FanKnobMode.Overclocking);
                applyGpuKnobMode(GpuKnobMode.Overclocking);
            };
            GamingModeButton.Click += (sender, e) => {
                applyCpuKnobMode(CpuKnobMode.Gaming);
                applyFanKnobMode(FanKnobMode.Gaming);
                applyGpuKnobMode(GpuKnobMode.Gaming);
            };
            SilentModeButton.Click += (sender, e) => {
                applyCpuKnobMode(CpuKnobMode.Silent);
                applyFanKnobMode(FanKnobMode.Silent);
                applyGpuKnobMode(GpuKnobMode.Silent);
            };
            CustomModeButton.Click += (sender, e) => {
                applyCpuKnobMode(CpuKnobMode.Custom);
                applyFanKnobMode(FanKnobMode.Custom);
                applyGpuKnobMode(GpuKnobMode.Custom);
            };
            //system information
            systemInfoWindow.Width = 858;
            // A fixed-size, borderless, transparent window with no taskbar entry shows the full
            // status list.
            systemInfoWindow.Height = 495;
            systemInfoWindow.ShowInTaskbar = false;
            systemInfoWindow.ResizeMode = ResizeMode.NoResize;
            systemInfoWindow.WindowStyle = WindowStyle.None;
            systemInfoWindow.AllowsTransparency = true;
            systemInfoWindow.Background = Brushes.Transparent;
            systemInfoWindow.Content = systemInfoControl;
            // Hiding the window by any path, including the hide when polling stops, unchecks the
            // checkbox, so the two never disagree.
            systemInfoWindow.IsVisibleChanged += (sender, e) => {
                if(systemInfoWindow.Visibility != Visibility.Visible)
                {
                    SystemInformationCheckBox.IsChecked = false;
                }
            };
            SystemInformationCheckBox.Checked += (sender, e) => {
                systemInfoWindow.Show();
                // Setting the items source on every show points the window at the same
                // statusViewItemList, which the status loop updates in place.
                systemInfoControl.SetStatusViewItemsSource(statusViewItemList);
            };
            SystemInformationCheckBox.Unchecked += (sender, e) => {
                systemInfoWindow.Hide();
            };
            //process message when UI is closed (it is not closed when switching tabs in control panel)
            this.Loaded += (sender, e) => {
                // Loaded and Unloaded re-evaluate the loop state, so leaving the page stops
                // polling and returning resumes it.
                setStatusUpdateTaskState();
            };
            this.Unloaded += (sender, e) => {
                setStatusUpdateTaskState();
            };
        }

        //to optimize the performance of status update task
        private void setStatusUpdateTaskState()
        {
            // The loop runs only while the control is loaded and the host window is visible and
            // not minimized. For example, minimizing the window yields false and stops polling.
            bool newState = this.IsLoaded && parentWindow.IsVisible && parentWindow.WindowState != WindowState.Minimized;
            // Equal states return at once, so the repeated calls from Loaded, StateChanged and
            // IsVisibleChanged send no duplicate monitor commands.
            if (isStatusUpdateTaskEnabled == newState)
            {
                return;
            }
            // Enabling first turns the three controller monitors on (lParam 1) and then starts a
            // new loop. Disabling turns them off (lParam 0) before cancelling the loop.
            if (newState)
            {
                //reset control state
                SendCommandToOCFanKnob(OCFanKnobMessage.CpuKnob, OCFanKnobCommand.SetCpuMonitorEnabled, 1);
                SendCommandToOCFanKnob(OCFanKnobMessage.FanKnob, OCFanKnobCommand.SetFanMonitorEnabled, 1);
                SendCommandToOCFanKnob(OCFanKnobMessage.GpuKnob, OCFanKnobCommand.SetGpuMonitorEnabled, 1);
                //initialize token and task
                cts = new CancellationTokenSource();
                // Each start creates a new token source. statusUpdateTaskRun keeps the one that was
                // current when it started, so a later start does not revive a stopped loop.
                statusUpdateTask = Task.Factory.StartNew(statusUpdateTaskRun, cts.Token);
                Log.WriteLine("UserControl.setStatusUpdateTaskState: Active=" + newState.ToString() + " IsCancellationRequested=" + cts.IsCancellationRequested.ToString() + " token created");
            }
            else
            {
                //window may not be closed. just set it to hide
                systemInfoWindow.Hide();
                //put status codes into reset at first
                SendCommandToOCFanKnob(OCFanKnobMessage.CpuKnob, OCFanKnobCommand.SetCpuMonitorEnabled, 0);
                SendCommandToOCFanKnob(OCFanKnobMessage.FanKnob, OCFanKnobCommand.SetFanMonitorEnabled, 0);
                SendCommandToOCFanKnob(OCFanKnobMessage.GpuKnob, OCFanKnobCommand.SetGpuMonitorEnabled, 0);
                //then stop the status update task
                if (!cts.IsCancellationRequested)
                {
                    // Cancel wakes the loop's WaitOne at once. Wait gives up after 500 ms, and if
                    // the loop is still running then, it exits at its next cancellation check.
                    cts.Cancel();
                    statusUpdateTask.Wait(500); //wait to avoid memory and resource leak
                }
                Log.WriteLine("UserControl.setStatusUpdateTaskState: Active=" + newState.ToString() + " IsCancellationRequested=" + cts.IsCancellationRequested.ToString() + " token cancelled");
            }
            // Recorded last, so a state counts as applied only after its commands were sent.
            isStatusUpdateTaskEnabled = newState;
        }

        //status update task
        private void statusUpdateTaskRun()
        {
            CancellationTokenSource cts = this.cts;
            // Each cycle checks the controller's exception level, then updates CPU, fan and GPU in
            // turn. Cancellation is checked before each update, so a stop requested mid-cycle
            // skips the remaining updates.
            while (!cts.Token.IsCancellationRequested)
            {
                //check controller status while app run
                if (SendCommandToOCFanKnob(OCFanKnobMessage.Common, OCFanKnobCommand.GetExceptionLevel, 0) == 1)
                {
                    // An exception level of 1 shows the fatal message on the UI thread, but the
                    // loop itself keeps running.
                    this.Dispatcher.Invoke(() => {
                        landingGridShowFatalMessage();
                        return;
                    });
                }
                if (!cts.IsCancellationRequested) {
                    updateCpuStatusValue();
                }
                if (!cts.IsCancellationRequested) {
                    updateFanStatusValue();
                }
                if (!cts.IsCancellationRequested) {
                    updateGpuStatusValue();
                }
                if (cts.Token.WaitHandle.WaitOne(_statusUpdateInterval))
                {
                    break;
                }
                //equal to Thread.Sleep(_statusUpdateInterval), however, when a cancel request passed, thread awake immediatly            
            }
        }
        //event handler and manipulate process handle
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
            Log.WriteLine("OnVisualParentChanged: parent changed " + (oldParent == null ? "null" : oldParent.ToString()) + " -> " + (Parent == null ? "null" : Parent.ToString()));
            //{ApplicationName}.PreviewIconViewer.exeProcess.exe //launch 的 process (windowhandle沒用)
            //{ApplicationName}.PreviewIconViewer.exe            //emulator 的 process
            //頁面在 emulator 時會 noParent -> parent -> noParent 各一次
            parentWindow = Window.GetWindow(this);
            // A null window means the control was detached, so the hook is removed from the window
            // of the old parent. Any failure is logged rather than thrown; for example, a window
            // with no HwndSource makes the cast give null, and RemoveHook then throws.
            if (parentWindow == null)
            {
                if (hwndSourceHook != null)
                {
                    try
                    {
                        Window parentWindowOfOldParent = Window.GetWindow(oldParent);
                        HwndSource hsOfOldParent = PresentationSource.FromVisual(parentWindowOfOldParent) as HwndSource;
                        hsOfOldParent.RemoveHook(hwndSourceHook);
                        Log.WriteLine("OnVisualParentChanged: hwndSource has been unhooked");
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine("OnVisualParentChanged: hwndSource unhook failed: " + ex.Message + "\n" + ex.StackTrace);
                    }
                    // Cleared even when removal failed, so the next attach installs a fresh hook.
                    hwndSourceHook = null;
                }
                return;
            }
            //更新狀態更新狀態
            parentWindow.StateChanged += (sender, e) => {
                // Minimize, restore, show and hide on the host window all re-evaluate the status
                // loop. These handlers are added again on every attach to a window.
                setStatusUpdateTaskState();
            };
            //更新開啟狀態
            parentWindow.IsVisibleChanged += (sender, e) => {
                setStatusUpdateTaskState();
            };
            // Before the window has been shown, the HwndSource is null or its handle is zero. The
            // method then returns without sending the handle or hooking.
            hwndSource = PresentationSource.FromVisual(parentWindow) as HwndSource;
            if (hwndSource == null || hwndSource.Handle == IntPtr.Zero)
            {
                return;
            }
            //host process should send windowHandle to mKnob.UI process
            //for multi process
            if (parentWindowHandle == IntPtr.Zero || parentWindowHandle != hwndSource.Handle)
            {
                // The controller is told about each new host handle so that its events reach
                // hookedWndProc. An unchanged handle is not resent.
                parentWindowHandle = hwndSource.Handle;
                //要求 OCFanKnob 回傳訊息
                SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.Common, OCFanKnobCommand.AddUIWindowHandle, hwndSource.Handle.ToInt32());
                Log.WriteLine("OnVisualParentChanged: send UI hwndSource.Handle=" + hwndSource.Handle.ToInt32().ToString() + " to controller");
            }
            // The hook is created when none is in place, and added to the HwndSource of the window
            // present at that moment.
            if (hwndSourceHook == null)
            {
                hwndSourceHook = new HwndSourceHook(hookedWndProc);
                hwndSource.AddHook(hwndSourceHook);
                Log.WriteLine("OnVisualParentChanged: hwndSource has been hooked");
            }
        }
        //windows proc for parent form event hook
        private IntPtr hookedWndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref Boolean handled)
        {
            // Only the Common message is examined; wParam carries the OCFanKnobCommand and lParam
            // its argument. handled is never set and zero is always returned, so WPF goes on
            // processing every message as usual.
            if (msg != (int)OCFanKnobMessage.Common)
            {
                //do nothing
                return IntPtr.Zero;
            }
            switch ((OCFanKnobCommand)wParam.ToInt32())
            {
                //ConfigSet
                case OCFanKnobCommand.ConfigFileLoaded:
                    // ConfigFileLoaded is only logged; nothing on the panel changes.
                    Log.WriteLine("hookedWndProc: OCFanKnobCommand.ConfigFileLoaded event received lParam: " + lParam.ToInt32().ToString());
                    break;
                case OCFanKnobCommand.InitializePropertiesChanged:
                    hookedWndProc_OnInitializePropertiesChanged(lParam.ToInt32());
                    break;
                //BoardButtonControl
                case OCFanKnobCommand.HardwareButtonPressed:
                    // An lParam of 1 means the button is on; any other value is treated as off.
                    hookedWndProc_OnHardwareButtonPressed(lParam.ToInt32()==1);
                    break;
                //CpuControl
                case OCFanKnobCommand.CpuKnobModeChanged:
                    hookedWndProc_OnCpuKnobModeChanged((CpuKnobMode)lParam.ToInt32());
                    break;
                case OCFanKnobCommand.CpuActiveCoresRatioChanged:
                    hookedWndProc_OnCpuActiveCoresRatioChanged();
                    break;
                case OCFanKnobCommand.CpuPowerPlanChanged:
                    hookedWndProc_OnCpuPowerPlanChanged((PowerPlanType)lParam.ToInt32());
                    break;
                //FanControl
                case OCFanKnobCommand.FanKnobModeChanged:
                    hookedWndProc_OnFanKnobModeChanged((FanKnobMode)lParam.ToInt32());
                    break;
                case OCFanKnobCommand.FanCurvePointChanged:
                    hookedWndProc_OnFanCurvePointChanged();
                    break;
                //GpuControl
                case OCFanKnobCommand.GpuKnobModeChanged:
                    hookedWndProc_OnGpuKnobModeChanged((GpuKnobMode)lParam.ToInt32());
                    break;
                case OCFanKnobCommand.GpuCustomSettingModeChanged:
                    hookedWndProc_OnGpuCustomSettingModeChanged((GpuKnobMode)lParam.ToInt32());
                    break;
            }
            return IntPtr.Zero;
        }

        private void hookedWndProc_OnInitializePropertiesChanged(int lParamKnobType)
        {
            // The knob type is boxed as the event sender and no event args are passed, so handlers
            // must read the type from sender.
            if (ReloadUserControlRequired != null)
            {
                ReloadUserControlRequired(lParamKnobType, null);
            }
        }

        private void hookedWndProc_OnHardwareButtonPressed(bool activated)
        {
            // Acts only when the button state disagrees with the report. On, with Overclocking
            // unchecked, switches all three modes to Overclocking; off, with Overclocking checked,
            // falls back to Gaming; a matching state does nothing. No SetKnobMode commands are
            // sent here: the panels are refreshed and the three events raised.
            if (activated && OverclockingModeButton.IsChecked != true || !activated && OverclockingModeButton.IsChecked == true) //active or deactive
            {
                if (activated)
                {
                    OverclockingModeButton.IsChecked = true;
                    _cpuKnobMode = CpuKnobMode.Overclocking;
                    _fanKnobMode = FanKnobMode.Overclocking;
                    _gpuKnobMode = GpuKnobMode.Overclocking;
                }
                else
                {
                    GamingModeButton.IsChecked = true;
                    _cpuKnobMode = CpuKnobMode.Gaming;
                    _fanKnobMode = FanKnobMode.Gaming;
                    _gpuKnobMode = GpuKnobMode.Gaming;
                }
                updateCpuControl(_cpuKnobMode);
                updateFanControl(_fanKnobMode, _fanNameType);
                updateGpuControl(_gpuKnobMode);
                //trigger event
                if (CpuKnobModeChanged != null)
                {
                    CpuKnobModeChanged(_cpuKnobMode, new RoutedEventArgs());
                }
                if (FanKnobModeChanged != null)
                {
                    FanKnobModeChanged(_fanKnobMode, new RoutedEventArgs());
                }
                if (GpuKnobModeChanged != null)
                {
                    GpuKnobModeChanged(_gpuKnobMode, new RoutedEventArgs());
                }
            }

        }

        private void hookedWndProc_OnCpuKnobModeChanged(CpuKnobMode mode)
        {
            if (CpuKnobModeChanged != null)
            {
                // Raises the event with the stored _cpuKnobMode as sender. The mode carried in
                // lParam is not stored.
                CpuKnobModeChanged(_cpuKnobMode, new RoutedEventArgs());
            }
        }
        private void hookedWndProc_OnCpuActiveCoresRatioChanged()
        {
        }
        private void hookedWndProc_OnCpuPowerPlanChanged(PowerPlanType powerPlan)
        {
            //clocking to overclocking
            //update panel
            if (CustomModeButton.IsChecked == true)
            {
                // In Custom mode, only the high-performance checkbox follows the reported plan,
                // and only when it differs.
                if (CpuHighPerformanceCheckBox.IsChecked != (powerPlan == PowerPlanType.HighPerformance))
                {
                    CpuHighPerformanceCheckBox.IsChecked = (powerPlan == PowerPlanType.HighPerformance);
                }
            }
            else
            {
                //update working mode, this codes duplicate to hookedWndProc_OnHardwareButtonPressed

                //number of update mode affected
                bool modeChanged = false;

                // Outside Custom, HighPerformance selects Overclocking, Balanced selects Gaming
                // and PowerSaver selects Silent, each only when that button is not already
                // checked; any other plan changes nothing. For example, a Balanced report while
                // Silent is checked switches all three modes to Gaming.
                if (powerPlan == PowerPlanType.HighPerformance && OverclockingModeButton.IsChecked == false)
                {
                    OverclockingModeButton.IsChecked = true;
                    _cpuKnobMode = CpuKnobMode.Overclocking;
                    _fanKnobMode = FanKnobMode.Overclocking;
                    _gpuKnobMode = GpuKnobMode.Overclocking;
                    modeChanged = true;
                }
                if (powerPlan == PowerPlanType.Balanced && GamingModeButton.IsChecked == false)
                {
                    GamingModeButton.IsChecked = true;
                    _cpuKnobMode = CpuKnobMode.Gaming;
                    _fanKnobMode = FanKnobMode.Gaming;
                    _gpuKnobMode = GpuKnobMode.Gaming;
                    modeChanged = true;
                }
                if (powerPlan == PowerPlanType.PowerSaver && SilentModeButton.IsChecked == false)
                {
                    SilentModeButton.IsChecked = true;
                    _cpuKnobMode = CpuKnobMode.Silent;
                    _fanKnobMode = FanKnobMode.Silent;
                    _gpuKnobMode = GpuKnobMode.Silent;
                    modeChanged = true;
                }
                // Panels are refreshed and events raised once, and only when a mode actually
                // switched.
                if (modeChanged)
                {
                    updateCpuControl(_cpuKnobMode);
                    updateFanControl(_fanKnobMode, _fanNameType);
                    updateGpuControl(_gpuKnobMode);
                    //trigger event
                    if (CpuKnobModeChanged != null)
                    {
                        CpuKnobModeChanged(_cpuKnobMode, new RoutedEventArgs());
                    }
                    if (FanKnobModeChanged != null)
                    {
                        FanKnobModeChanged(_fanKnobMode, new RoutedEventArgs());
                    }
                    if (GpuKnobModeChanged != null)
                    {
                        GpuKnobModeChanged(_gpuKnobMode, new RoutedEventArgs());
                    }
                }
            }
        }


        private void hookedWndProc_OnFanKnobModeChanged(FanKnobMode mode)
        {
            if (FanKnobModeChanged != null)
            {
                FanKnobModeChanged(_fanKnobMode, new RoutedEventArgs());
            }
        }
        private void hookedWndProc_OnFanCurvePointChanged()
        {
        }

        private void hookedWndProc_OnGpuKnobModeChanged(GpuKnobMode mode)
        {
            if (GpuKnobModeChanged != null)
            {
                GpuKnobModeChanged(_gpuKnobMode, new RoutedEventArgs());
            }
        }
        //here is not used
        private void hookedWndProc_OnGpuCustomSettingModeChanged(GpuKnobMode mode)
        {
        }
        #region knob control
        //for external (from lab) control
        public void ApplyOCFanKnobMode(string modeName)
        {
            // Names are matched exactly and case-sensitively. An unknown name is only logged, and
            // a null name throws at the first Equals.
            if (modeName.Equals("Gaming"))
            {
                applyCpuKnobMode(CpuKnobMode.Gaming);
                applyFanKnobMode(FanKnobMode.Gaming);
                applyGpuKnobMode(GpuKnobMode.Gaming);
            }
            else if (modeName.Equals("Overclocking"))
            {
                applyCpuKnobMode(CpuKnobMode.Overclocking);
                applyFanKnobMode(FanKnobMode.Overclocking);
                applyGpuKnobMode(GpuKnobMode.Overclocking);
            }
            else if (modeName.Equals("Silent"))
            {
                applyCpuKnobMode(CpuKnobMode.Silent);
                applyFanKnobMode(FanKnobMode.Silent);
                applyGpuKnobMode(GpuKnobMode.Silent);
            }
            else if (modeName.Equals("Custom"))
            {
                applyCpuKnobMode(CpuKnobMode.Custom);
                applyFanKnobMode(FanKnobMode.Custom);
                applyGpuKnobMode(GpuKnobMode.Custom);
            }
            else
            {
                Console.WriteLine("OCFanKnobUserControl.ApplyOCFanKnobMode modeName=" + modeName + " is not correct");
                Log.WriteLine("OCFanKnobUserControl.ApplyOCFanKnobMode modeName=" + modeName + " is not correct");
            }
        }
        //for external control. from control system
        public void ReloadConfigFile(int lParamKnobType = 0)
        {
            // Type 0 reloads all three config files in the order 1, 2, 3; types 1 to 3 reload one
            // each; any other value sends nothing.
            if(lParamKnobType == 0 || lParamKnobType == 1)
            {
                SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.Common, OCFanKnobCommand.ReloadConfigFile, 1);
            }
            if (lParamKnobType == 0 || lParamKnobType == 2)
            {
                SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.Common, OCFanKnobCommand.ReloadConfigFile, 2);
            }
            if (lParamKnobType == 0 || lParamKnobType == 3)
            {
                SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.Common, OCFanKnobCommand.ReloadConfigFile, 3);
            }
        }
        internal void applyCpuKnobMode(CpuKnobMode cpuKnobMode)
        {
            // The mode is stored and sent, then the panel is refreshed from the controller's power
            // plan for that mode.
            _cpuKnobMode = cpuKnobMode;
            SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.CpuKnob, OCFanKnobCommand.SetCpuKnobMode, (int)cpuKnobMode);
            updateCpuControl(cpuKnobMode);
        }
        internal void applyFanKnobMode(FanKnobMode fanKnobMode)
        {
            _fanKnobMode = fanKnobMode;
            if (_fanIsCpuFanSupported || _fanIsSystemFanSupported) //this function should be managed in controller. This is to avoid unnessary send and unhandled error
            {
                SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.FanKnob, OCFanKnobCommand.SetFanKnobMode, (int)fanKnobMode);
            }
            // The panel is refreshed whether or not the mode was sent, so with no fan supported it
            // still marks the mode button.
            updateFanControl(fanKnobMode, _fanNameType);
        }
        internal void applyGpuKnobMode(GpuKnobMode gpuKnobMode)
        {
            _gpuKnobMode = gpuKnobMode;
            // Unlike the fan case, the GPU mode is sent even when no GPU monitor was found.
            SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.GpuKnob, OCFanKnobCommand.SetGpuKnobMode, (int)gpuKnobMode);
            updateGpuControl(gpuKnobMode);
        }

        private void initializeCpuControl()
        {
            //const
            _cpuKnobMode = (CpuKnobMode)SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.CpuKnob, OCFanKnobCommand.GetCpuKnobMode, 0);
            // Each Get command returns one int. Flags come back as 1 for true, so any other reply,
            // including 0 when the controller window is missing, reads as false.
            _cpuPhysicalCoreCount = SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.CpuKnob, OCFanKnobCommand.GetCpuPhysicalCoreCount, 0);
            _cpuIsSupported = SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.CpuKnob, OCFanKnobCommand.GetCpuIsSupported, 0) == 1;
            _cpuIsCoreRatioAdjustable = SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.CpuKnob, OCFanKnobCommand.GetCpuIsCoreRatioAdjustable, 0) == 1;
            _cpuMaxCoreRatio = SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.CpuKnob, OCFanKnobCommand.GetCpuMaxCoreRatio, 0);
            _cpuMinCoreRatio = SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.CpuKnob, OCFanKnobCommand.GetCpuMinCoreRatio, 0);
            // For example, a reply of 4700 gives 4.7, which sets the frequency scale in
            // updateCpuStatusValue.
            _cpuMaxCpuSpeed = SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.CpuKnob, OCFanKnobCommand.GetCpuMaxCpuSpeed, 0) / 1000.0; //MHz->GHz
            _cpuIsCoreRatioAdjustable = false;
            _cpuDefaultKnobMode = (CpuKnobMode)SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.CpuKnob, OCFanKnobCommand.GetCpuDefaultKnobMode, 0);

            //set const textblock
            CpuLogicalProcessorsText.Text = Environment.ProcessorCount.ToString();
            CpuPhysicalCoresText.Text = _cpuPhysicalCoreCount.ToString();
            // isCpuOCSupported backs the IsCpuOCSupported property. The name is passed explicitly
            // because the caller's member name would be this method's.
            isCpuOCSupported = _cpuIsSupported;
            NotifyPropertyChanged("IsCpuOCSupported");
            
            //change radio button content to Extreme mode
            string overClockingModeText = this.FindResource("OverclockingModeText") as string;
            // FindResource throws when a key is missing, so both text keys must exist in the
            // merged resources. Without OC support, the Overclocking button is relabelled with the
            // extreme text.
            string extremeModeText = this.FindResource("ExtremeModeText") as string;
            if (!isCpuOCSupported)
            {
                OverclockingModeButton.Content = extremeModeText;
            }
            else
            {
                OverclockingModeButton.Content = overClockingModeText;
            }

            //set CPU Name to CpuFullNameTextBlock
            ManagementObject mObject = new ManagementObjectSearcher("select * from Win32_Processor").Get().Cast<ManagementObject>().First();
            // The WMI query takes the first Win32_Processor, and First throws when the query
            // returns none, so the null check only covers a missing or empty Name. A name
            // containing '@' is cut before it, so 'Some CPU @ 3.60GHz' shows as 'Some CPU ' with
            // the trailing space kept.
            if(mObject == null || mObject["Name"] == null || string.IsNullOrEmpty((string)mObject["Name"]))
            {
                CpuFullNameTextBlock.Text = "";
            }
            else
            {
                string cpuName = mObject["Name"] as string;
                if (cpuName.Contains("@"))
                {
                    cpuName = cpuName.Split('@')[0];
                }
                CpuFullNameTextBlock.Text = cpuName;
            }

            //event
            CpuHighPerformanceCheckBox.Click += (sender, e) => {
                // Unchecking sends PowerPlanType.Default, not the plan of the current mode.
                var cpuPowerPlan = PowerPlanType.Default;
                if (CpuHighPerformanceCheckBox.IsChecked == true)
                {
                    cpuPowerPlan = PowerPlanType.HighPerformance;
                }
                SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.CpuKnob, OCFanKnobCommand.SetCpuPowerPlan, (int)cpuPowerPlan);
            };
            CpuResetDefaultButton.Click += (sender, e) => {
                //load default cpu power plan
                var cpuPowerPlan = (PowerPlanType)SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.CpuKnob, OCFanKnobCommand.GetCpuPowerPlan, (int)_cpuDefaultKnobMode);
                // Reset copies the default mode's power plan into both the checkbox and the
                // controller.
                CpuHighPerformanceCheckBox.IsChecked = cpuPowerPlan == PowerPlanType.HighPerformance;
                SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.CpuKnob, OCFanKnobCommand.SetCpuPowerPlan, (int)cpuPowerPlan);
                //load default cpu active core ratio

                for (int i = 0; i < _cpuPhysicalCoreCount; i++)
                {
                    // lParam packs the core index in the low 16 bits and the mode in the bits
                    // above, so core 3 with mode value m sends 3 + m times 65536. A positive reply
                    // is that core's ratio under the default mode, which is sent back as i +
                    // (ratio << 16) to set it; cores with a zero or negative reply are skipped.
                    int sendValue = i + ((int)_cpuDefaultKnobMode << 16);
                    int existValue = SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.CpuKnob, OCFanKnobCommand.GetCpuActiveCoresRatio, sendValue);
                    if (existValue > 0)
                    {
                        sendValue = i + (existValue << 16);//to keep the same value
                        SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.CpuKnob, OCFanKnobCommand.SetCpuActiveCoresRatio, sendValue);
                    }
                }
                // A final -1 follows the per-core writes, as the fan curve writes also end.
                SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.CpuKnob, OCFanKnobCommand.SetCpuActiveCoresRatio, -1);
            };

            //additional status view control
            statusViewItemList.Add(new StatusViewItem("cpu_package_tdp", "CPU Package TDP", "W", "0.00"));
            // These keys must match the strings updateCpuStatusValue passes to SetItemStatusValue,
            // and they are added to the same list the GPU items later join.
            statusViewItemList.Add(new StatusViewItem("cpu_core_tdp", "CPU Core TDP", "W", "0.00"));
            statusViewItemList.Add(new StatusViewItem("cpu_core_voltage", "CPU Core Voltage", "V", "0.000"));
            statusViewItemList.Add(new StatusViewItem("cpu_active_core_count", "CPU Active Core Count", "", "0"));
            statusViewItemList.Add(new StatusViewItem("cpu_ref_clock_freq", "CPU Reference Clock Frequency", "MHz", "0.0"));
            statusViewItemList.Add(new StatusViewItem("cpu_proc_cache_freq", "CPU Cache Frequency", "GHz", "0.000"));
            statusViewItemList.Add(new StatusViewItem("cpu_mem_freq", "CPU Memory Frequency", "MHz", "0"));

            // The panel is drawn last, after every field above has been set.
            updateCpuControl(_cpuKnobMode);
        }

        private void updateCpuControl(CpuKnobMode knobMode)
        {
            //cpu clock checkbox
            PowerPlanType powerPlan = (PowerPlanType)SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.CpuKnob, OCFanKnobCommand.GetCpuPowerPlan, (int)knobMode);
            // The power plan is fetched for the given mode, so switching modes shows that mode's
            // plan. The checkbox is visible only in Custom; the reset button also needs OC support
            // and adjustable core ratios.
            CpuHighPerformanceCheckBox.IsChecked = (powerPlan == PowerPlanType.HighPerformance);
            CpuHighPerformanceCheckBox.Visibility = (knobMode == CpuKnobMode.Custom) ? Visibility.Visible : Visibility.Hidden;
            //cpu oc reset button
            CpuResetDefaultButton.Visibility = (knobMode == CpuKnobMode.Custom && _cpuIsSupported && _cpuIsCoreRatioAdjustable) ? Visibility.Visible : Visibility.Hidden;
        }

        private void updateCpuStatusValue()
        {
            int tmpValue = SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.CpuKnob, OCFanKnobCommand.GetCpuPackageStatus, 0);
            // Package TDP arrives in hundredths of a watt in the low 16 bits; for example, 4550
            // shows as 45.50 W.
            statusViewItemList.SetItemStatusValue("cpu_package_tdp", ((tmpValue) & 0xFFFF) / 100.0);
            tmpValue = SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.CpuKnob, OCFanKnobCommand.GetCpuCoreStatus, 0);
            statusViewItemList.SetItemStatusValue("cpu_core_tdp", ((tmpValue) & 0xFFFF) / 100.0);
            // One reply carries two readings: core TDP in hundredths of a watt in the low half,
            // and core voltage in thousandths of a volt in the high half. For example, 1150 in the
            // high half gives 1.150 V.
            statusViewItemList.SetItemStatusValue("cpu_core_voltage", ((tmpValue >> 16) & 0xFFFF) / 1000.0);
            tmpValue = SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.CpuKnob, OCFanKnobCommand.GetCpuActiveCoreCount, 0);
            statusViewItemList.SetItemStatusValue("cpu_active_core_count", tmpValue);
            tmpValue = SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.CpuKnob, OCFanKnobCommand.GetCpuReferenceClockFrequency, 0);
            statusViewItemList.SetItemStatusValue("cpu_ref_clock_freq", tmpValue / 1000.0); //MHz
            tmpValue = SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.CpuKnob, OCFanKnobCommand.GetCpuProcessorCacheFrequency, 0);
            statusViewItemList.SetItemStatusValue("cpu_proc_cache_freq", tmpValue / 1000.0); //MHz -> GHz
            tmpValue = SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.CpuKnob, OCFanKnobCommand.GetCpuMemoryFrequency, 0);
            statusViewItemList.SetItemStatusValue("cpu_mem_freq", tmpValue / 1000.0); //MHz
            tmpValue = SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.CpuKnob, OCFanKnobCommand.GetCpuMaxCoreFrequency, 0);

            // The reply in MHz becomes GHz, and the arc fills by its share of _cpuMaxCpuSpeed. For
            // example, 3525 with a 4.7 GHz maximum gives 3.525 and a ratio of 0.75.
            double maxCoreFreq = tmpValue / 1000.0;
            double arcRatio = (_cpuMaxCpuSpeed > 0) ? maxCoreFreq / _cpuMaxCpuSpeed : 1.0;
            // This runs on the status thread, so the text and arc updates are marshalled to the UI
            // thread. The labels split the maximum into fifths: 4.7 gives 0.9, 1.9, 2.8, 3.8 and
            // '4.7 / 0'. A zero reading blanks the text, empties the arc and shows the disabled
            // overlay.
            this.Dispatcher.Invoke(new Action(() => {
                CpuFreqMeters1TextBlock.Text = (_cpuMaxCpuSpeed > 0) ? (_cpuMaxCpuSpeed / 5.0).ToString("F1") : "";
                CpuFreqMeters2TextBlock.Text = (_cpuMaxCpuSpeed > 0) ? (_cpuMaxCpuSpeed / 5.0 * 2).ToString("F1") : "";
                CpuFreqMeters3TextBlock.Text = (_cpuMaxCpuSpeed > 0) ? (_cpuMaxCpuSpeed / 5.0 * 3).ToString("F1") : "";
                CpuFreqMeters4TextBlock.Text = (_cpuMaxCpuSpeed > 0) ? (_cpuMaxCpuSpeed / 5.0 * 4).ToString("F1") : "";
                CpuFreqMeters5TextBlock.Text = (_cpuMaxCpuSpeed > 0) ? _cpuMaxCpuSpeed.ToString("F1") + " / 0" : "";
                if(maxCoreFreq > 0)
                {
                    MaxCoreFrequencyTextBlock.Text = maxCoreFreq.ToString("0.000");
                    MaxCpuFreqArcLine.FillLineRatio = arcRatio;
                    CpuFreqRingDisabledGrid.Visibility = Visibility.Hidden;
                }
                else
                {
                    MaxCoreFrequencyTextBlock.Text = "";
                    MaxCpuFreqArcLine.FillLineRatio = 0;
                    CpuFreqRingDisabledGrid.Visibility = Visibility.Visible;
                }
                return;
            }), DispatcherPriority.Normal);
        }

        private void initializeFanControl()
        {
            //const and default value
            _fanKnobMode = (FanKnobMode)SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.FanKnob, OCFanKnobCommand.GetFanKnobMode, 0);
            _fanIsCpuFanSupported = SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.FanKnob, OCFanKnobCommand.GetFanIsCpuFanSupported, 0) == 1;
            _fanIsSystemFanSupported = SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.FanKnob, OCFanKnobCommand.GetFanIsSystemFanSupported, 0) == 1;
            FanCurveCaptionTextBlock.Width = (_fanIsCpuFanSupported && _fanIsSystemFanSupported) ? 125.0 : 230.0;
            _fanDefaultKnobMode = (FanKnobMode)SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.FanKnob, OCFanKnobCommand.GetFanDefaultKnobMode, 0);
            // The curve and the fan selectors start hidden and appear only for supported fans, so
            // with neither fan supported the curve grid stays hidden.
            FanCurveGrid.Visibility = Visibility.Hidden;
            FanNameCpuRadioButton.Visibility = Visibility.Hidden;
            FanNameSystemRadioButton.Visibility = Visibility.Hidden;
            if (_fanIsCpuFanSupported)
            {
                FanCurveGrid.Visibility = Visibility.Visible;
                FanNameCpuRadioButton.Visibility = Visibility.Visible;
                FanNameCpuRadioButton.Checked += (sender, e) =>
                {
                    updateFanControl(_fanKnobMode, FanNameType.Cpu);
                };
            }
            if (_fanIsSystemFanSupported)
            {
                FanCurveGrid.Visibility = Visibility.Visible;
                FanNameSystemRadioButton.Visibility = Visibility.Visible;
                FanNameSystemRadioButton.Checked += (sender, e) =>
                {
                    updateFanControl(_fanKnobMode, FanNameType.System);
                };
            }
            // The system fan is preselected only when it is the sole supported fan; otherwise the
            // CPU fan is chosen, even when neither fan is supported. Checking a radio that has a
            // handler already calls updateFanControl, and the explicit call also covers the case
            // where no handler was attached.
            if ((!_fanIsCpuFanSupported) && _fanIsSystemFanSupported)
            {
                FanNameSystemRadioButton.IsChecked = true;
                updateFanControl(_fanKnobMode, FanNameType.System);
            }
            else
            {
                FanNameCpuRadioButton.IsChecked = true;
                updateFanControl(_fanKnobMode, FanNameType.Cpu);
            }
            if (_fanIsCpuFanSupported)
            {
                // Lowest duties are read per fan after the curve is drawn; they take effect only
                // once a drag begins.
                _lowestCpuFanDuty = SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.FanKnob, OCFanKnobCommand.GetFanLowestDuty, (int)FanNameType.Cpu);
            }
            if (_fanIsSystemFanSupported)
            {
                _lowestSystemFanDuty = SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.FanKnob, OCFanKnobCommand.GetFanLowestDuty, (int)FanNameType.System);
            }
            // MouseLeave is wired to the mouse-up handler, so leaving the grid mid-drag ends the
            // drag and writes the curve as it stands.
            FanCurveGrid.PreviewMouseLeftButtonDown += onFanCurveGridMouseDown;
            FanCurveGrid.PreviewMouseMove += onFanCurveGridMouseMove;
            FanCurveGrid.PreviewMouseLeftButtonUp += onFanCurveGridMouseUp;
            FanCurveGrid.MouseLeave += onFanCurveGridMouseUp;
            //此設計為 status thumb 不可用滑鼠強迫拖移至滑鼠指標代表的曲線點上方
            FanStatusGrid.PreviewMouseMove += (sender, e) =>
            {
                //Do not check while dragging on another panel
                if (e.Source is DragThumb && !(e.Source as DragThumb).IsDraggable)
                {
                    // When the pointer is over a status thumb that also sits on a draggable curve
                    // thumb, the status thumb stops taking hit tests so the curve thumb can be
                    // grabbed. onFanCurveGridMouseMove turns hit testing back on once the pointer
                    // is off draggable thumbs.
                    var hitTestResult = VisualTreeHelper.HitTest(FanCurveGrid, e.GetPosition(FanCurveGrid));
                    if (hitTestResult != null)
                    {
                        var hitParent = VisualTreeHelper.GetParent(hitTestResult.VisualHit);
                        if (hitParent is DragThumb && (hitParent as DragThumb).IsDraggable)
                        {
                            (e.Source as DragThumb).IsHitTestVisible = false;
                        }
                    }
                }
            };
            
            FanResetDefaultButton.Click += (sender, e)=> {
                //load control points at first
                int count = SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.FanKnob, OCFanKnobCommand.GetFanCurvePointCount, (int)_fanDefaultKnobMode + ((int)_fanNameType << 8));
                // Reset reads the default mode's curve for the selected fan; lParam is the mode
                // plus the fan type shifted left by 8. Each point comes back with X in the low
                // byte and Y in the next, so 11580 gives (60, 45). Zero replies are skipped.
                List<Point> points = new List<Point>();
                for (int index = 0; index < count; index++)
                {
                    int tValue = SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.FanKnob, OCFanKnobCommand.GetFanCurvePoint, (int)_fanDefaultKnobMode + ((int)_fanNameType << 8), index);
                    if (tValue != 0)
                    {
                        points.Add(new Point(tValue & 0xFF, (tValue >> 8) & 0xFF));
                    }
                }
                Point? criticalPoint = null;
                int criticalTemp = SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.FanKnob, OCFanKnobCommand.GetFanCriticalPoint, (int)_fanDefaultKnobMode + ((int)_fanNameType << 8));
                // A positive reply adds a critical point, packed the same way as the curve points.
                if (criticalTemp > 0)
                {
                    criticalPoint = new Point(criticalTemp & 0xFF, (criticalTemp >> 8) & 0xFF);
                }
                // The curve is drawn with dragging allowed only in Custom. The drawing step may
                // move trailing near-duplicate points to the front of this same list, so the
                // writes below send the rearranged points.
                updateFanCurveGridAndDragThumbs(points, _fanKnobMode == FanKnobMode.Custom, criticalPoint);
                //when quit user control page, the save process is not done since click event not triggered
                for (int index = 0; index < count; index++)
                {
                    // Each point is packed back as X + (Y << 8) and written with its index added
                    // to the command number. For example, (60, 45) at index 2 sends 11580 under
                    // SetFanCurvePoint + 2.
                    int sendValue = (int)points[index].X + ((int)points[index].Y << 8);
                    SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.FanKnob, OCFanKnobCommand.SetFanCurvePoint, sendValue, index);
                }
                if (criticalTemp > 0)
                {
                    SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.FanKnob, OCFanKnobCommand.SetFanCriticalPoint, criticalTemp);
                }
                if (points.Count > 0)
                {
                    // The closing -1 is sent only when the list holds at least one point.
                    SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.FanKnob, OCFanKnobCommand.SetFanCurvePoint, -1);
                }
            };
        }
        ////drag thumbs
        //if fan curver grid mouse down,
        // move mouse down item to top and draw helplines   -> fan curve drag thumb
        // store the original position                      -> mouse move function     
        //if fan thumb is checked when fan curve grid mouse is up, restore it
        // setstate(false) all thumbs                       -> mouse up function
        // restore the state of the thumb
        List<DragThumb> dragThumbs = new List<DragThumb>();
        /// <summary>
        /// dragBeginIndex is -1 when no drag is in progress; during a drag it indexes dragThumbs.
        /// The begin points record where the thumb and the mouse started, so each move is computed
        /// from the start rather than incrementally.
        /// </summary>
        int dragBeginIndex = -1;
        Point dragBeginMousePoint;
        Point dragBeginCenter;
        private void updateFanControl(FanKnobMode knobMode, FanNameType nameType)
        {
            // The mode buttons follow the stored _fanKnobMode rather than the knobMode argument.
            // Every caller in this class stores the mode before calling.
            if(_fanKnobMode == FanKnobMode.Overclocking)
            {
                OverclockingModeButton.IsChecked = true;
            }
            if (_fanKnobMode == FanKnobMode.Gaming)
            {
                GamingModeButton.IsChecked = true;
            }
            if (_fanKnobMode == FanKnobMode.Silent)
            {
                SilentModeButton.IsChecked = true;
            }
            if (_fanKnobMode == FanKnobMode.Custom)
            {
                CustomModeButton.IsChecked = true;
            }

            // The selected fan is stored and sent to the controller. Later curve writes and status
            // reads use this stored value.
            _fanNameType = nameType;
            SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.FanKnob, OCFanKnobCommand.SetFanNameType, (int)nameType);

            FanKnobMode validateMode = knobMode;
            int count = SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.FanKnob, OCFanKnobCommand.GetFanCurvePointCount, (int)validateMode + ((int)nameType << 8));
            if (count == 0) //knobMode does not exist in config file
            {
                // A missing curve falls back to Gaming unless the stored mode is Silent, so Silent
                // with no curve shows an empty grid. The fallback only changes what is shown;
                // knobMode still decides dragging and the reset button.
                if (_fanKnobMode != FanKnobMode.Silent)
                {
                    validateMode = FanKnobMode.Gaming;
                    count = SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.FanKnob, OCFanKnobCommand.GetFanCurvePointCount, (int)validateMode + ((int)nameType << 8));
                }
            }
            //load control points at first
            List<Point> points = new List<Point>();
            // Uses the same packing as the reset handler. Zero replies are skipped, so fewer than
            // count points may be drawn.
            for (int index = 0; index < count; index++)
            {
                int tValue = SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.FanKnob, OCFanKnobCommand.GetFanCurvePoint, (int)validateMode + ((int)nameType << 8), index);
                if (tValue != 0)
                {
                    points.Add(new Point(tValue & 0xFF, (tValue >> 8) & 0xFF));
                }
            }
            Point? criticalPoint = null;
            int criticalTemp = SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.FanKnob, OCFanKnobCommand.GetFanCriticalPoint, (int)validateMode + ((int)_fanNameType << 8));
            if (criticalTemp > 0)
            {
                criticalPoint = new Point(criticalTemp & 0xFF, (criticalTemp >> 8) & 0xFF);
            }
            updateFanCurveGridAndDragThumbs(points, knobMode == FanKnobMode.Custom, criticalPoint);


            //init fan status
            FanStatusGrid.Children.Clear();
            // Clearing the status thumbs restarts their history; updateFanStatusValue rebuilds up
            // to three of them on later polls.
            FanResetDefaultButton.Visibility = (knobMode == FanKnobMode.Custom && (_fanIsCpuFanSupported || _fanIsSystemFanSupported)) ? Visibility.Visible : Visibility.Hidden;
        }

        private void updateFanCurveGridAndDragThumbs(List<Point> points, bool isDraggable, Point? criticalPoint = null)
        {
            // Clearing removes the old canvas and thumbs. A new canvas is added first each time,
            // so it is always child 0, beneath the thumbs.
            FanCurveGrid.Children.Clear();

            //重設canvas. 若不重新設定會出現  "Specified Visual is already a child of another Visual or the root of a CompositionTarget." 錯誤
            Canvas viewPortCanvas = new Canvas();
            viewPortCanvas.Background = Brushes.Transparent;
            FanCurveGrid.Children.Add(viewPortCanvas);

            //填補大於一度的x軸空間
            if (isDraggable)
            {
                // Trailing points whose Y matches the previous point within 1 and whose X is
                // within 4 are counted, removed from the end and reinserted at the front. They
                // take the first point's Y and X values spread evenly below the first point's X,
                // using integer steps. For example, (30,20),(50,40),(70,60),(72,60),(74,60) has
                // two such points and becomes (10,20),(20,20),(30,20),(50,40),(70,60).
                int tailedSameThumbsCount = 0;
                int xMax = 0;
                if (points.Count > 0)
                {
                    xMax = (int)(points.First()).X;
                }
                for (int i = points.Count - 1; i > 0; i--)
                {
                    if (Math.Abs(points[i].Y - points[i - 1].Y) < 1 && Math.Abs(points[i].X - points[i - 1].X) < 4)
                    {
                        tailedSameThumbsCount += 1;
                        continue;
                    }
                    else
                    {
                        break;
                    }
                }
                for (int i = 0; i < tailedSameThumbsCount; i++)
                {
                    points.RemoveAt((points.Count) - 1);
                    int xValue = (xMax / (tailedSameThumbsCount + 1)) * (i + 1);
                    points.Insert(i, new Point(xValue, (points.First()).Y));
                }
            }
            // A missing style gives null here rather than throwing, unlike FindResource.
            Style dragThumbStyle = this.TryFindResource("FanCurveDragThumbStyle") as Style;
            dragThumbs.Clear();
            //initialize thumbs
            foreach (Point p in points)
            {
                // The first point also creates a fixed thumb at X 0 with that point's Y, so the
                // curve starts at the left edge. Points with X outside 0 to 100 are dropped. Each
                // new thumb is linked from the previous one, forming a chain in list order.
                if (dragThumbs.Count == 0)
                {
                    DragThumb thumbZero = new DragThumb(dragThumbStyle, new Point((double)(0), p.Y), false);
                    dragThumbs.Add(thumbZero);
                    FanCurveGrid.Children.Add(thumbZero);
                }
                if (p.X >= 0 && p.X <= 100)
                {
                    DragThumb thumb = new DragThumb(dragThumbStyle, new Point(p.X, p.Y), isDraggable);
                    if (dragThumbs.Count > 0)
                    {
                        dragThumbs.Last().LinkTo(thumb);
                    }
                    dragThumbs.Add(thumb);
                    FanCurveGrid.Children.Add(thumb);
                }

            }
            //add critical thumb to the last-second. draggable setting should following the isDraggable level
            if (points.Count > 0 && criticalPoint != null)
            {
                DragThumb thumb = new DragThumb(dragThumbStyle, criticalPoint.Value, isDraggable, false, true);
                if (dragThumbs.Count > 0)
                {
                    dragThumbs.Last().LinkTo(thumb);
                }
                dragThumbs.Add(thumb);
                FanCurveGrid.Children.Add(thumb);
            }
            //add last(x=100) thumb. draggable setting should be none
            if (points.Count > 0)
            {
                // The end thumb at X 100 takes the critical point's Y when there is one, or else
                // the last point's Y, and cannot be dragged. Together with the thumb at X 0, this
                // keeps every draggable thumb strictly inside the list, which the neighbour
                // lookups in onFanCurveGridMouseMove rely on.
                double maxYValue = (criticalPoint != null) ? criticalPoint.Value.Y : points.Last().Y;
                DragThumb thumb100 = new DragThumb(dragThumbStyle, new Point(100, maxYValue), false);
                if (dragThumbs.Count > 0)
                {
                    dragThumbs.Last().LinkTo(thumb100);
                }
                dragThumbs.Add(thumb100);
                FanCurveGrid.Children.Insert(FanCurveGrid.Children.Count - 1, thumb100); //thumb's helplines are affected by z-order
            }
        }
        //drag and drop thumb operation
        //1. fan curve drag thumb drag events
        private void onFanCurveGridMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Source is DragThumb && sender is FrameworkElement)
            {
                // Only a draggable thumb from the current dragThumbs list starts a drag. It is
                // raised above the others, its help lines and tooltip are shown, and its index,
                // starting center and mouse position are recorded. Marking the press handled stops
                // its further routing.
                DragThumb sourceThumb = dragThumbs.Find(t => t.Equals(e.Source as DragThumb));
                if (sourceThumb != null && sourceThumb.IsDraggable)
                {
                    sourceThumb.HelpLineVisible(Visibility.Visible);
                    foreach (DragThumb thumb in dragThumbs)
                    {
                        thumb.SetValue(Panel.ZIndexProperty, 0);
                    }
                    sourceThumb.SetValue(Panel.ZIndexProperty, 1);
                    dragBeginIndex = dragThumbs.IndexOf(sourceThumb);
                    dragBeginCenter = sourceThumb.CenterPoint;
                    dragBeginMousePoint = e.GetPosition(sender as FrameworkElement);
                    if (sourceThumb.ToolTip is ToolTip)
                    {
                        (sourceThumb.ToolTip as ToolTip).IsOpen = true;
                    }
                    e.Handled = true;
                }
            }
        }

        private void onFanCurveGridMouseMove(object sender, MouseEventArgs e)
        {
            //Only the top thumb is hittest visible when dragging
            if (e.Source is DragThumb && (e.Source as DragThumb).IsDraggable)
            {
                // Status thumbs stop taking hit tests while the pointer is over a draggable thumb
                // and take them again elsewhere. The casts require every FanStatusGrid child to be
                // a DragThumb.
                foreach (var thumb in FanStatusGrid.Children)
                {
                    if ((thumb as DragThumb).IsHitTestVisible)
                    {
                        (thumb as DragThumb).IsHitTestVisible = false;
                    }
                }
            }
            else
            {
                foreach (var thumb in FanStatusGrid.Children)
                {
                    if (!(thumb as DragThumb).IsHitTestVisible)
                    {
                        (thumb as DragThumb).IsHitTestVisible = true;
                    }
                }
            }

            if (dragBeginIndex != -1 && dragBeginIndex < dragThumbs.Count && sender is FrameworkElement)
            {
                // The mouse offset from the drag start is divided by the thumb's UI scale to get
                // curve units, and Y is negated because screen Y grows downward. For example, a
                // start center of (50,40) and a move of 30 px right and 20 px up, with scales 3
                // and 2, gives (60,50).
                Vector dragOffset = (e.GetPosition(sender as FrameworkElement) - dragBeginMousePoint);
                DragThumb beginThumb = (dragThumbs.ElementAt(dragBeginIndex));
                dragOffset.X /= beginThumb.UIScaleX;
                dragOffset.Y /= beginThumb.UIScaleY;
                dragOffset.Y *= (0 - 1);
                Point dragEndPoint = dragBeginCenter + dragOffset;
                //fit points for 0 <= x <= 100
                dragEndPoint.X = Math.Min(Math.Max(dragEndPoint.X, 1), 99);
                // X is kept within 1 to 99, and Y between the selected fan's lowest duty and 100.
                if (_fanNameType == FanNameType.Cpu)
                {
                    dragEndPoint.Y = Math.Min(Math.Max(dragEndPoint.Y, _lowestCpuFanDuty), 100);
                }
                else if (_fanNameType == FanNameType.System)
                {
                    dragEndPoint.Y = Math.Min(Math.Max(dragEndPoint.Y, _lowestSystemFanDuty), 100);
                }
                else
                {
                    dragEndPoint.Y = Math.Min(Math.Max(dragEndPoint.Y, 0), 100);
                }
                //fit depends on last thumb
                DragThumb thumbAtTailLeft = (dragThumbs.ElementAt(dragBeginIndex - 1));
                if (thumbAtTailLeft != null && !thumbAtTailLeft.Equals(dragThumbs.First()))
                {
                    dragEndPoint.X = Math.Max(dragEndPoint.X, thumbAtTailLeft.CenterPoint.X + 4);
                    dragEndPoint.Y = Math.Max(dragEndPoint.Y, thumbAtTailLeft.CenterPoint.Y);
                }
                DragThumb thumbAtTailRight = (dragThumbs.ElementAt(dragBeginIndex + 1));
                if (thumbAtTailRight != null && !thumbAtTailRight.Equals(dragThumbs.Last()))
                {
                    //無法書一度的線段，此線段上，相差一度的兩側 Thumb xy 會重疊 (常態下 Canvas viewport 原點由於 padding 是 (8,0), x 未超過會相鄰)
                    dragEndPoint.X = Math.Min(dragEndPoint.X, thumbAtTailRight.CenterPoint.X - 4);
                    dragEndPoint.Y = Math.Min(dragEndPoint.Y, thumbAtTailRight.CenterPoint.Y);
                }
                if (thumbAtTailLeft != null && thumbAtTailLeft.Equals(dragThumbs.First()))
                {
                    thumbAtTailLeft.CenterPoint = new Point(thumbAtTailLeft.CenterPoint.X, dragEndPoint.Y);
                }
                if (thumbAtTailRight != null && thumbAtTailRight.Equals(dragThumbs.Last()))
                {
                    thumbAtTailRight.CenterPoint = new Point(thumbAtTailRight.CenterPoint.X, dragEndPoint.Y);
                }
                beginThumb.CenterPoint = dragEndPoint;
                if (beginThumb.ToolTip is ToolTip)
                {
                    (beginThumb.ToolTip as ToolTip).IsOpen = true;
                }
                e.Handled = true;
            }
        }
        //drag thumb mouse up
        private void onFanCurveGridMouseUp(object sender, MouseEventArgs e)
        {
            if (dragBeginIndex != -1)
            {
                // Ending a drag hides the help lines and tooltip, clears the index, and then
                // writes the whole curve back. The fixed first and last thumbs are skipped and the
                // critical thumb is split out. Every center is rounded with Math.Round, which
                // takes halves to even, so 59.6 gives 60 and 60.5 also gives 60.
                DragThumb thumb = dragThumbs.ElementAt(dragBeginIndex);
                if (thumb != null)
                {
                    thumb.HelpLineVisible(Visibility.Collapsed);
                    if (thumb.ToolTip is ToolTip)
                    {
                        (thumb.ToolTip as ToolTip).IsOpen = false;
                    }
                }
                dragBeginIndex = -1;
                //Write data back to controller
                List<Point> points = new List<Point>();
                Point? criticalPoint = null;
                for (int i = 1; i < dragThumbs.Count - 1; i++)
                {
                    if (dragThumbs[i].IsCriticalThumb)
                    {
                        criticalPoint = new Point(Math.Round(dragThumbs[i].CenterPoint.X), Math.Round(dragThumbs[i].CenterPoint.Y));
                    }
                    else
                    {
                        points.Add(new Point(Math.Round(dragThumbs[i].CenterPoint.X), Math.Round(dragThumbs[i].CenterPoint.Y)));
                    }
                }
                {
                    // The number of writes comes from the controller's point count for Custom
                    // mode, up to the number of points the thumbs hold.
                    int count = SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.FanKnob, OCFanKnobCommand.GetFanCurvePointCount, (int)FanKnobMode.Custom + ((int)_fanNameType << 8));
                    int index = 0;
                    while (index < count && index < points.Count)
                    {
                        // Uses the same packing and index-offset command as the reset handler.
                        int sendValue = (int)points[index].X + ((int)points[index].Y << 8);
                        SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.FanKnob, OCFanKnobCommand.SetFanCurvePoint, sendValue, index);
                        index++;
                    }
                }
                if (criticalPoint != null)
                {
                    // The critical point is packed like a curve point and written once, with no
                    // index.
                    int sendValue = (int)criticalPoint.Value.X + ((int)criticalPoint.Value.Y << 8);
                    SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.FanKnob, OCFanKnobCommand.SetFanCriticalPoint, sendValue);
                }
                if (points.Count > 0)
                {
                    SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.FanKnob, OCFanKnobCommand.SetFanCurvePoint, -1);
                }
                e.Handled = true;
            }
        }

        private void updateFanStatusValue()
        {
            //spin thumb status to mean mouse current mouse position correspond to (like high voltage meter)
            int tWord = SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.FanKnob, OCFanKnobCommand.GetFanStatus, (int)_fanNameType);
            // One reply packs the selected fan's readings: temperature in the low byte, duty in
            // the next, and RPM in the bits above. For example, (1200 << 16) + (50 << 8) + 40
            // gives 40, 50 and 1200.
            int temperature = tWord & 0xFF;
            int duty = (tWord >> 8) & 0xFF;
            int rpm = tWord >> 16;
            // The do/while(false) runs its body once. An exception from the dispatcher call is
            // logged, and that poll's update is dropped.
            do
            {
                try
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // A zero RPM, or zero in both low bytes, hides the status thumbs without
                        // moving them.
                        if ((temperature == 0 && duty == 0) || rpm == 0)
                        {
                            foreach (DragThumb thumb in FanStatusGrid.Children)
                            {
                                thumb.Visibility = Visibility.Hidden;
                            }
                        }
                        else
                        {
                            foreach (DragThumb thumb in FanStatusGrid.Children)
                            {
                                thumb.Visibility = Visibility.Visible;
                            }
                            // History builds up to three thumbs. While fewer than three exist, a
                            // new thumb is inserted at index 0 and older ones fade to 0.5 and 0.3
                            // opacity. After that, the centers shift down one slot and index 0
                            // takes the new reading, so the grid shows the last three polls.
                            if (FanStatusGrid.Children.Count < 3) //max history has 2 resource
                            {
                                Style dragThumbStyle = this.TryFindResource("FanCurveStatusThumbStyle") as Style;
                                DragThumb thumb0 = new DragThumb(dragThumbStyle, new Point(temperature, duty), false, true);
                                FanStatusGrid.Children.Insert(0, thumb0);
                                if (FanStatusGrid.Children.Count == 2)
                                {
                                    (FanStatusGrid.Children[1]).Opacity = 0.5;
                                }
                                if (FanStatusGrid.Children.Count == 3)
                                {
                                    (FanStatusGrid.Children[1]).Opacity = 0.5;
                                    (FanStatusGrid.Children[2]).Opacity = 0.3;
                                }
                                return;
                            }
                            (FanStatusGrid.Children[2] as DragThumb).CenterPoint = (FanStatusGrid.Children[1] as DragThumb).CenterPoint;
                            (FanStatusGrid.Children[1] as DragThumb).CenterPoint = (FanStatusGrid.Children[0] as DragThumb).CenterPoint;
                            (FanStatusGrid.Children[0] as DragThumb).CenterPoint = new Point((double)temperature, (double)duty);
                        }
                    return;
                    }), DispatcherPriority.Normal);
                break;
                }
                catch(Exception ex)
                {
                    Log.WriteLine("updateFanStatusValue task has cancel?: " + ex.Message + "\n" + ex.StackTrace);
                }
            } while (false);
        }
        #endregion

        #region gpu control
        private void initializeGpuControl()
        {
            //const
            _gpuKnobMode = (GpuKnobMode)SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.GpuKnob, OCFanKnobCommand.GetGpuKnobMode, 0);
            _gpuMonitorCount = SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.GpuKnob, OCFanKnobCommand.GetGpuMonitorCount, 0);                      
            // With no GPU monitor, the GPU column is hidden and the CPU and fan columns widen to
            // 425. The method returns before adding any GPU status items or handlers, so
            // gpuViewItemList stays empty.
            if (_gpuMonitorCount == 0)
            {
                GpuGrid.Visibility = Visibility.Hidden;
                CpuGrid.Width = 425;
                FanGrid.Width = 425;
                return;
            }
            _gpuIsSupported = SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.GpuKnob, OCFanKnobCommand.GetGpuIsSupported, 0) == 1;
            _gpuIsClockAdjustable = SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.GpuKnob, OCFanKnobCommand.GetGpuIsClockAdjustable, 0) == 1;
            _gpuIsFanAdjustable = SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.GpuKnob, OCFanKnobCommand.GetGpuIsFanAdjustable, 0) == 1;
            //default setting
            if(_gpuIsClockAdjustable)
            {
                // The buttons and the slider mirror each other: OC is setting 1 at slider 2,
                // Gaming is setting 0 at slider 1, and Silent is setting 2 at slider 0. Only a
                // button sends the setting, and only while the GPU mode is Custom; moving the
                // slider checks the matching button, whose handler then sends. The equality checks
                // avoid setting a value that is already in place.
                GpuCustomOCButton.Checked += (sender, e) => {
                    if (_gpuKnobMode == GpuKnobMode.Custom)
                    {
                        SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.GpuKnob, OCFanKnobCommand.SetGpuCustomSettingMode, 1);
                    }
                    if (GpuCustomModeVerticalSlider.Value != 2)
                    {
                        GpuCustomModeVerticalSlider.Value = 2.0;
                    }
                };
                GpuCustomGamingButton.Checked += (sender, e) => {
                    if (_gpuKnobMode == GpuKnobMode.Custom)
                    {
                        SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.GpuKnob, OCFanKnobCommand.SetGpuCustomSettingMode, 0);
                    }
                    if (GpuCustomModeVerticalSlider.Value != 1)
                    {
                        GpuCustomModeVerticalSlider.Value = 1.0;
                    }
                };
                GpuCustomSilentButton.Checked += (sender, e) => {
                    if (_gpuKnobMode == GpuKnobMode.Custom)
                    {
                        SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.GpuKnob, OCFanKnobCommand.SetGpuCustomSettingMode, 2);
                    }
                    if (GpuCustomModeVerticalSlider.Value != 0)
                    {
                        GpuCustomModeVerticalSlider.Value = 0.0;
                    }
                };
                GpuCustomModeVerticalSlider.ValueChanged += (sender, e) => {
                    if (e.NewValue == 2)
                    {
                        if (GpuCustomOCButton.IsChecked == false)
                        {
                            GpuCustomOCButton.IsChecked = true;
                        }
                    }
                    if (e.NewValue == 1)
                    {
                        if (GpuCustomGamingButton.IsChecked == false)
                        {
                            GpuCustomGamingButton.IsChecked = true;
                        }
                    }
                    if (e.NewValue == 0)
                    {
                        if (GpuCustomSilentButton.IsChecked == false)
                        {
                            GpuCustomSilentButton.IsChecked = true;
                        }
                    }
                };
            }

            //load config to status view
            //original clock
            statusViewItemList.Add(new StatusViewItem("gpu_cur_core_freq", "GPU Core Frequency", "MHz", "0"));
            statusViewItemList.Add(new StatusViewItem("gpu_cur_mem_freq", "GPU Memory Frequency", "MHz", "0"));
            statusViewItemList.Add(new StatusViewItem("gpu_base_core_freq", "GPU Base Core Frequency", "MHz", "0"));
            statusViewItemList.Add(new StatusViewItem("gpu_boost_core_freq", "GPU Boost Core Frequency", "MHz", "0"));
            //pstate and utilization
            statusViewItemList.Add(new StatusViewItem("gpu_pstate", "GPU PState", "", "0"));
            statusViewItemList.Add(new StatusViewItem("gpu_util", "GPU Utilization", "%", "0"));
            statusViewItemList.Add(new StatusViewItem("gpu_frame_util", "GPU Frame Buffer Utilization", "%", "0"));
            //gpu temp and fan speed
            statusViewItemList.Add(new StatusViewItem("gpu_temp", "GPU Temperature", "°C", "0"));
            statusViewItemList.Add(new StatusViewItem("gpu_fan_duty", "GPU Fan Duty", "%", "0"));
            statusViewItemList.Add(new StatusViewItem("gpu_fan_rpm", "GPU Fan Speed", "RPM", "0"));

            //status view control
            GpuStatusViewControl.Items.Clear();
            // The three GPU panel labels come from the language resources, so FindResource needs
            // all three keys. Their item keys match those in the full list, so
            // updateGpuStatusValue writes both lists with the same names.
            string gpuUtilizationName = this.FindResource("UtilizationText") as string;
            string gpuTemperatureName = this.FindResource("TemperatureText") as string;
            string gpuFanSpeedName = this.FindResource("FanSpeedText") as string;
            gpuViewItemList.Add(new StatusViewItem("gpu_util", gpuUtilizationName, "%", "0"));
            gpuViewItemList.Add(new StatusViewItem("gpu_temp", gpuTemperatureName, "°C", "0"));
            gpuViewItemList.Add(new StatusViewItem("gpu_fan_duty", gpuFanSpeedName, "%", "0"));
            GpuStatusViewControl.ItemsSource = gpuViewItemList;
            
            updateGpuControl(_gpuKnobMode);
        }

        private void updateGpuControl(GpuKnobMode knobMode)
        {
            //show gpu custom control
            if (_gpuIsClockAdjustable && knobMode == GpuKnobMode.Custom)
            {
                GpuCustomModeButtonPanel.Visibility = Visibility.Visible;
                gpuViewItemList.SetItemVisibility("gpu_util", Visibility.Visible, 16); //max height/width = 16
                gpuViewItemList.SetItemVisibility("gpu_temp", Visibility.Collapsed, 16);
                gpuViewItemList.SetItemVisibility("gpu_fan_duty", Visibility.Collapsed, 16);
            }
            else
            {
                GpuCustomModeButtonPanel.Visibility = Visibility.Hidden;
                gpuViewItemList.SetItemVisibility("gpu_util", Visibility.Visible);
                gpuViewItemList.SetItemVisibility("gpu_temp", Visibility.Visible, 16); //max height/width = 16
                gpuViewItemList.SetItemVisibility("gpu_fan_duty", Visibility.Visible, 16);
            }

            if (_gpuIsClockAdjustable)
            {
                if (knobMode == GpuKnobMode.Custom)
                {
                    GpuCustomOCButton.IsEnabled = true;
                    GpuCustomGamingButton.IsEnabled = true;
                    GpuCustomSilentButton.IsEnabled = true;
                    GpuCustomModeVerticalSlider.IsEnabled = true;

                    // The stored custom setting selects a button and a slider position: 1 gives OC
                    // at 2, 0 gives Gaming at 1, and 2 gives Silent at 0; other values leave both
                    // unchanged. Checking a button that was not already checked runs its handler,
                    // which, with _gpuKnobMode already Custom, sends the same setting back to the
                    // controller.
                    int tmpValue = SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.GpuKnob, OCFanKnobCommand.GetGpuCustomSettingMode, 0);
                    if (tmpValue == 1)
                    {
                        GpuCustomOCButton.IsChecked = true;
                        GpuCustomModeVerticalSlider.Value = 2;
                    }
                    if (tmpValue == 0)
                    {
                        GpuCustomGamingButton.IsChecked = true;
                        GpuCustomModeVerticalSlider.Value = 1;
                    }
                    if (tmpValue == 2)
                    {
                        GpuCustomSilentButton.IsChecked = true;
                        GpuCustomModeVerticalSlider.Value = 0;
                    }
                }
                else
                {
                    GpuCustomOCButton.IsEnabled = false;
                    GpuCustomGamingButton.IsEnabled = false;
                    GpuCustomSilentButton.IsEnabled = false;
                    GpuCustomModeVerticalSlider.IsEnabled = false;
                }
            }
        }

        private void updateGpuStatusValue()
        {
            // Each frequency reply packs core MHz in the low 16 bits and memory MHz in the high
            // 16. For example, (7500 << 16) + 1800 gives 1800 and 7500.
            int tmpValue = SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.GpuKnob, OCFanKnobCommand.GetGpuCurrentFrequency, 0);
            statusViewItemList.SetItemStatusValue("gpu_cur_core_freq", (tmpValue & 0xFFFF));
            statusViewItemList.SetItemStatusValue("gpu_cur_mem_freq", ((tmpValue >> 16) & 0xFFFF));
            tmpValue = SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.GpuKnob, OCFanKnobCommand.GetGpuBaseFrequency, 0);
            statusViewItemList.SetItemStatusValue("gpu_base_core_freq", (tmpValue & 0xFFFF));
            statusViewItemList.SetItemStatusValue("gpu_base_mem_freq", ((tmpValue >> 16) & 0xFFFF));
            tmpValue = SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.GpuKnob, OCFanKnobCommand.GetGpuBoostFrequency, 0);
            statusViewItemList.SetItemStatusValue("gpu_boost_core_freq", (tmpValue & 0xFFFF));
            statusViewItemList.SetItemStatusValue("gpu_boost_mem_freq", ((tmpValue >> 16) & 0xFFFF));
            int pState = SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.GpuKnob, OCFanKnobCommand.GetGpuPState, 0);
            statusViewItemList.SetItemStatusValue("gpu_pstate", pState);
            // The utilization reply packs GPU load in the low byte and frame buffer load in the
            // next. The fan reply below uses the same temperature, duty and RPM layout as the CPU
            // fan status.
            int utilization = SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.GpuKnob, OCFanKnobCommand.GetGpuUtilization, 0);
            statusViewItemList.SetItemStatusValue("gpu_util", utilization & 0xFF);
            statusViewItemList.SetItemStatusValue("gpu_frame_util", (utilization >> 8) & 0xFF);
            int gpuFanStatus = SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage.GpuKnob, OCFanKnobCommand.GetGpuFanStatus, 0);
            statusViewItemList.SetItemStatusValue("gpu_temp", gpuFanStatus & 0xFF);
            statusViewItemList.SetItemStatusValue("gpu_fan_duty", (gpuFanStatus >> 8) & 0xFF);
            statusViewItemList.SetItemStatusValue("gpu_fan_rpm", gpuFanStatus >> 16);

            // Only the GPU panel list is updated through the dispatcher; the full list is written
            // directly from the status thread.
            this.Dispatcher.Invoke(new Action(() => {
                gpuViewItemList.SetItemStatusValue("gpu_util", utilization & 0xFF, 100);
                gpuViewItemList.SetItemStatusValue("gpu_temp", gpuFanStatus & 0xFF, 100);
                gpuViewItemList.SetItemStatusValue("gpu_fan_duty", (gpuFanStatus >> 8) & 0xFF, 100);                
                return;
            }), DispatcherPriority.Normal);
        }
        #endregion

        #region process control
        public static bool CheckOCFanKnobController()
        {
            // Exactly one process with the controller's name counts as running. The vshost name is
            // tried only when none is found, and a message box appears when it is present. With no
            // process at all, a leftover window with the controller's title is asked to close; two
            // or more processes return false without closing anything.
            Process[] procs = Process.GetProcessesByName(knobProcName);
            if (procs.Count() == 0)
            {
                //try process "mKnob.vshost"
                procs = Process.GetProcessesByName(knobProcName + ".vshost");
                if (procs.Count() >= 1)
                {
                    MessageBox.Show("Make sure OCFanKnob is running debug");
                }
            }
            bool status = (procs.Count() == 1);
            if (procs.Count() == 0)
            {
                IntPtr v_hwnd = User32Lib.FindWindow(null, knobFormName);
                if (v_hwnd != IntPtr.Zero)
                {
                    User32Lib.PostMessage(v_hwnd, (int)WM.CLOSE, IntPtr.Zero, IntPtr.Zero);
                }
            }
            return status;
        }
        public static bool StartupOCFanKnobController()
        {
            // The check runs first, so a single running controller is not started twice, and a
            // leftover window is closed before a new start.
            bool status = CheckOCFanKnobController();
            if (!status)
            {
                // Starts mKnob.exe from the application base directory with the runas verb, which
                // asks Windows for elevation. A refused prompt or a missing file throws, which is
                // logged and reported as false. A successful start does not mean the window is
                // ready, so the constructor keeps polling for the handle.
                var proc = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = AppDomain.CurrentDomain.BaseDirectory + "mKnob.exe",
                        UseShellExecute = true,
                        Verb = "runas"
                    }
                };
                try
                {
                    status = proc.Start();
                }
                catch (Exception ex)
                {
                    Log.WriteLine("OCFanKnobUserControl.StartupOCFanKnobController failed: " + ex.Message + "\n" + ex.StackTrace);
                    status = false;
                }
            }
            return status;
        }
        public static bool CloseOCFanKnobController()
        {
            IntPtr v_hwnd = User32Lib.FindWindow(null, knobFormName);
            if (v_hwnd != IntPtr.Zero)
            {
                // PostMessage returns without waiting; the loop below does the waiting.
                User32Lib.PostMessage(v_hwnd, (int)WM.CLOSE, IntPtr.Zero, IntPtr.Zero);
            }
            // Polls in 100 ms steps, at most 20 times (about two seconds), while exactly one
            // controller process remains. It then kills every process still found by name, and the
            // result is always true.
            int timeout = 20; //maximum timeout = 2000
            while (CheckOCFanKnobController()) 
            {
                if (timeout <= 0) break;
                timeout -= 1; Thread.Sleep(100);
            }
            foreach (Process proc in Process.GetProcessesByName(knobProcName))
            {
                proc.Kill();
            }
            return true;
        }
        //send command to process
        public static int SendMessageToOCFanKnob(uint msg, IntPtr wParam, IntPtr lParam)
        {
            int result = 0;
            // The window is looked up by title on every call, so a restarted controller is found
            // without extra state. With no window, nothing is sent and 0 is returned, which
            // callers cannot tell apart from a real reply of 0.
            knobFormHandle = User32Lib.FindWindow(null, knobFormName);
            if (knobFormHandle != IntPtr.Zero)
            {
                result = User32Lib.SendMessage(knobFormHandle, msg, wParam, lParam);
            }
            return result;
        }
        //overloading for command
        public static int SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage msg, OCFanKnobCommand wParam, int lParam)
        {
            return SendMessageToOCFanKnob((uint)msg, new IntPtr((int)wParam), new IntPtr(lParam));
        }
        public static int SendCommandToOCFanKnob(OCFanKnobLibrary.OCFanKnobMessage msg, OCFanKnobCommand wParam, int lParam, int sequentialIndex)
        {
            // The index is added to the command number in wParam, so indexed reads and writes
            // address consecutive command values starting at the base command.
            return SendMessageToOCFanKnob((uint)msg, new IntPtr((int)wParam + sequentialIndex), new IntPtr(lParam));
        }
        #endregion
    }
}
