/*
 * Hosts the main window. The constructor checks for admin rights, builds a CtrlContext whose
 * controls and help pages fill two grids, and starts a background update check. A WndProc hook,
 * added once the native handle exists, turns custom window messages and session lock or unlock
 * into calls on the shared GamingCtrlContext and into UI refreshes. Radio buttons pick a control
 * by their caption, and UpdateUI_SwitchControl and UpdateUI_Introduction swap the grid contents
 * and decide whether the help button is enabled. Closing the window only hides it; quitting goes
 * through the tray menu, which disposes the tray icon and the context, sets App.IsShutdown and
 * shuts the application down.
 */
using GamingCenter.AudioEffect;
using GamingCenter.CtrlIntroduction.Control;
using GamingCenter.CtrlLEDBar.Control;
using GamingCenter.MultiLanguage;
using LEDBarLibrary;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GamingCenter
{
    public partial class GamingCenterWindow : System.Windows.Window, IDisposable
    {
        /// <summary>
        /// Created in InitialTray and released in Dispose; its left click and its Open item bring a
        /// hidden window back, and its Quit item ends the application.
        /// </summary>
        private System.Windows.Forms.NotifyIcon notifyIcon;
        /// <summary>
        /// Shared by every handler below. It stays null when the constructor returns early, which
        /// is why UpdateUI_Init and most WndProc branches check it first.
        /// </summary>
        private CtrlContext GamingCtrlContext;
        private HwndSource hwndSrc;
        /// <summary>
        /// Screen height that defineHeight and defineWidth were last scaled for; UpdateUI_Resize
        /// divides by it and then replaces it.
        /// </summary>
        private double cheight = System.Windows.SystemParameters.PrimaryScreenHeight;
        private double defineHeight = 733; // original height of the app.
        private double defineWidth = 1177; // original width of the app.

        private string currentSelectButton;

        /// <summary>
        /// Static, so each constructed window replaces the updater held here.
        /// </summary>
        private static AutoUpdateLibrary.AutoUpdate _autoUpdate = null;
        public static event EventHandler AutoUpdate_OnFilesDownloadAvailable;
        public static event EventHandler AutoUpdate_OnFilesUpdateAvailable;
        public static event EventHandler AutoUpdate_OnFilesUpdateCompleted;

        public GamingCenterWindow()
        {
            InitializeComponent();
            // A window built while the app is shutting down gets only its XAML, with no context,
            // hook or updater.
            if (App.IsShutdown)
            {
                return;
            }
            // Without admin rights the app closes and relaunches elevated. CloseApp sets
            // App.IsShutdown first, so Window_Closing lets that close go through instead of hiding
            // the window.
            if (!App.IsAdmin())
            {
                CloseApp();
                ProcessHelper.RestartElevated();
                return;
            }
            GamingCtrlContext = new CtrlContext();
            // Elements under ControlInfoPanel bind against CtrlInfoProvider, the same object
            // WndProc relabels through ChangeControlButtonInfo.
            this.ControlInfoPanel.DataContext = GamingCtrlContext.CtrlInfoProvider;
            this.UpdateUI_Init();

            // update resize window event
            Microsoft.Win32.SystemEvents.UserPreferenceChanged += new UserPreferenceChangedEventHandler(SystemEvents_UserPreferenceChanged);

            //document 需求修改, 對於CN, optic下面那張圖換成中文
            if (LanguageProvider.LanguageName.Equals("zh-CN"))
                MainPanel.Background = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/GamingCenter;component/Resource/Image/bg_cn.png")));


            _autoUpdate = new AutoUpdateLibrary.AutoUpdate(Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase).Replace("file:\\", ""));
            _autoUpdate.IsAutoRun = true;
            // These assignments hand over the invocation lists the static events hold right now.
            // Delegates are immutable, so a handler has to be subscribed before the window is
            // constructed to reach the updater.
            _autoUpdate.OnFilesDownloadAvailable = AutoUpdate_OnFilesDownloadAvailable;
            _autoUpdate.OnFilesUpdateAvailable = AutoUpdate_OnFilesUpdateAvailable;
            _autoUpdate.OnFilesUpdateCompleted = AutoUpdate_OnFilesUpdateCompleted;
            // Runs asynchronously; the constructor does not wait for the result.
            _autoUpdate.CheckDownloadAvailableAsync();
        }

        #region Window Event

        /// <summary>
        /// MSG HOOK
        ///       DevSetting: 0x0500
        ///       Session change: 0x02B1
        ///       Show window: 0x1290
        ///       DDS device changed: 0x1296
        ///       DDM device changed: 0x1297
        /// </summary>
        private IntPtr WndProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // For DevSetting, lParam is cast to the item status and wParam is passed on unchanged.
            // Setting handled marks the message as consumed by this hook.
            if (msg == 0x0500) //DevSetting
            {
                try
                {
                    int itemStatus = (int)lParam;
                    if (this.GamingCtrlContext != null)
                    {
                        this.GamingCtrlContext.UpdateDevSetting(wParam, itemStatus);
                    }
                }
                catch (Exception e)
                {
                }
                handled = true;
            }
            else if (msg == 0x02B1)
            {
                try
                {
                    // For a session change, wParam holds the event code. Only lock (1) and unlock
                    // (2) are acted on; other codes are ignored.
                    int sessionStatus = wParam.ToInt32();
                    if (sessionStatus == 0x0001) //WTS_SESSION_LOCK
                    {
                        if (this.GamingCtrlContext != null)
                        {
                            this.GamingCtrlContext.SessionChanged(true);
                        }
                    }
                    else if (sessionStatus == 0x0002) //WTS_SESSION_UNLOCK
                    {
                        if (this.GamingCtrlContext != null)
                        {
                            this.GamingCtrlContext.SessionChanged(false);
                        }
                    }
                }
                catch (Exception e)
                {

                }
            }
            else if (msg == 0x1290) //WM_SHOW_WINDOW_IN_FOREGROUND
            {
                // Does the same as the tray Open item: shows, restores and activates the window.
                ShowInForeground();
            }
            else if (msg == 0x1296) //NOTIFY_DDS_DEVICE_CHANGED
            {
                try
                {
                    int deviceData = wParam.ToInt32();

                    // The default control type is put back in the content grid before the
                    // dual-monitor button is relabeled.
                    this.UpdateUI_SwitchControl(GamingCtrlContext.GetControl(CtrlContext.GetDefaultControlType()));

                    if (deviceData == 0x0001) //if HMD device is plug
                    {
                        if (this.GamingCtrlContext != null)
                        {
                            // While an HMD is plugged in, the DaulMonitor button shows the VR
                            // image and text. On unplug it goes back to the dual-monitor image and
                            // text.
                            this.GamingCtrlContext.CtrlInfoProvider.ChangeControlButtonInfo(ControlInfo.ControlType.DaulMonitor, ControlInfo.VRImagePath, ControlInfo.VRText);
                            this.GamingCtrlContext.UpdateVRstatus(true);
                        }
                    }
                    else if (deviceData == 0x0002) //if HMD device is un-plug
                    {
                        if (this.GamingCtrlContext != null)
                        {
                            this.GamingCtrlContext.CtrlInfoProvider.ChangeControlButtonInfo(ControlInfo.ControlType.DaulMonitor, ControlInfo.DaulMonitorImagePath, ControlInfo.DaulMonitorText);
                            this.GamingCtrlContext.UpdateVRstatus(false);
                        }
                    }

                    // Marking DaulMonitor as the last selection makes UpdateUI_Introduction test
                    // GetVRDeviceEnable, so the help page is disabled when no VR device is
                    // reported.
                    this.GamingCtrlContext.SelectControl(ControlInfo.DaulMonitorText);
                    this.UpdateUI_Introduction(GamingCtrlContext.GetIntroCtrl(ControlInfo.DaulMonitorText));
                    ((EZProfileIntro)this.GamingCtrlContext.GetIntroCtrl(ControlInfo.DaulMonitorText)).UpdateUI_DeviceChange();
                    this.GamingCtrlContext.UpdateTabList();
                }
                catch (Exception e)
                {
                }

            }
            else if (msg == 0x1297) //NOTIFY_DDM_DEVICE_CHANGED
            {
                try
                {
                    int deviceData = wParam.ToInt32();
                    // Codes 1 and 2 mean plug and unplug, as in the DDS branch. Any other value
                    // skips the status update and only refreshes the UI.
                    if (deviceData == 0x0001) //if Obsidian device is plug
                    {
                        this.GamingCtrlContext.UpdateScenaMaxStatus(true);
                    }
                    else if (deviceData == 0x0002) //if Obsidian device is un-plug
                    {
                        this.GamingCtrlContext.UpdateScenaMaxStatus(false);
                    }

                    ((ScenaMaxIntro)this.GamingCtrlContext.GetIntroCtrl(ControlInfo.ScenaMaxText)).UpdateUI_DeviceChange();
                    this.UpdateUI_Introduction(GamingCtrlContext.GetIntroCtrl(ControlInfo.ScenaMaxText));
                    // The background is chosen again from the current GetMonitorEnable value.
                    this.UpdateUI_GamingMonitor();
                }
                catch (Exception e)
                {
                }

            }

            // Zero is returned for every message. Only DevSetting sets handled, so every other
            // message still reaches WPF's own processing.
            return IntPtr.Zero;
        }

        private void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            // Runs on any user preference change; UpdateUI_Resize does nothing visible unless the
            // primary screen height changed.
            this.UpdateUI_Resize();
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Check Device
            FnSettingManager.RequestDevStatus();
        }

        /// <summary>
        /// Function for initialization.
        /// 1.Setup hook for window message.
        /// </summary>
        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            // The window handle exists only from SourceInitialized on, so the hook and the session
            // registration happen here and not in the constructor.
            this.hwndSrc = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            this.hwndSrc.AddHook(new HwndSourceHook(this.WndProc));
            // Registers this window for session-change messages, which WndProc receives as 0x02B1
            // and maps to lock or unlock.
            Helper.Win32API.WTSRegisterSessionNotification(this.hwndSrc.Handle, 0);
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            if (this.hwndSrc != null)
            {
                // A new delegate built on the same method and target compares equal to the one
                // added earlier, so this removes that hook.
                this.hwndSrc.RemoveHook(new HwndSourceHook(this.WndProc));
            }
        }

        private void Window_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws InvalidOperationException when the left button is no longer
                // pressed; the exception is dropped, so a quick click just does nothing.
                this.DragMove();
            }
            catch (System.InvalidOperationException ex)
            {

            }
            catch (System.Exception ex)
            {

            }
        }
        #endregion

        #region Button Event

        private void BtnMinimize_Click_1(object sender, RoutedEventArgs e)
        {
            // Minimize
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        /// <summary>
        /// Hides the window instead of closing it; the tray icon stays and can reopen it.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Hide
            this.Visibility = System.Windows.Visibility.Hidden;
        }

        private void RadioButton_Function_Checked_1(object sender, RoutedEventArgs e)
        {
            // The caption text is the control key, so captions must match the keys that
            // CtrlContext accepts, such as "Mystic Light".
            string ctrlkey = ((RadioButton)sender).Content.ToString();
            string num = ((RadioButton)sender).Tag.ToString();// this radio button's tag number

            this.GamingCtrlContext.SelectControl(ctrlkey);

            // The non-short-circuit & and | evaluate every operand, so GetChipType is queried even
            // for other captions. Either Elmerex chip name takes this path.
            if (ctrlkey == "Mystic Light" & (LEDUtil.GetChipType() == "Elmerex_R5F104" | LEDUtil.GetChipType() == "Elmerex_B909"))
            {
                // Elmerex chips get a fresh control on each selection, and its help page is picked
                // from the current LED mode rather than from GamingCtrlContext.
                ElmerexLEDBarControl Rctrl = new ElmerexLEDBarControl();
                // Whenever this control raises CheckcurrentMode, the same handler picks the help
                // page again.
                Rctrl.CheckcurrentMode += new EventHandler(ElmerexCtrl_CheckcurrentMode);
                this.UpdateUI_SwitchControl(Rctrl);
                LEDBarMsg.Mode mode = (LEDBarMsg.Mode)LEDBarSetting.GetMode();
                // The mode is passed as sender because the handler casts sender to the mode. Any
                // raiser of CheckcurrentMode must pass the mode the same way.
                ElmerexCtrl_CheckcurrentMode(mode, null);
                return;
            }

            this.UpdateUI_SwitchControl(this.GamingCtrlContext.GetControl(ctrlkey));
            this.UpdateUI_Introduction(this.GamingCtrlContext.GetIntroCtrl(ctrlkey));
        }

        private void ElmerexCtrl_CheckcurrentMode(object sender, EventArgs e)
        {
            UserControl IntroCtrl1 = null;
            // sender carries the LED mode, not the control. A mode not listed here leaves
            // IntroCtrl1 null, which UpdateUI_Introduction treats as having no help and disables
            // the button.
            switch ((LEDBarMsg.Mode)sender)
            {
                case LEDBarMsg.Mode.TripleFixColor:
                case LEDBarMsg.Mode.SevenFixColor:
                case LEDBarMsg.Mode.EverColorful:
                case LEDBarMsg.Mode.TopButtomReverse:
                case LEDBarMsg.Mode.CycleEverColorful:
                    IntroCtrl1 = new MysticLightIntroSixMode();
                    break;

                case LEDBarMsg.Mode.Breath:
                case LEDBarMsg.Mode.Flashing:
                case LEDBarMsg.Mode.Music:
                case LEDBarMsg.Mode.Planet:
                case LEDBarMsg.Mode.Rotating:
                case LEDBarMsg.Mode.LampLight:
                case LEDBarMsg.Mode.LandscapeLight:
                case LEDBarMsg.Mode.TopStripLeftCyclic:
                case LEDBarMsg.Mode.TopStripRightCyclic:
                    IntroCtrl1 = new MysticLightIntroNightMode();
                    break;

                case LEDBarMsg.Mode.UserProfiles:
                    IntroCtrl1 = new MysticLightUserProfilesIntro();
                    break;

                case LEDBarMsg.Mode.OFF:
                    this.BtnIntroduction.IsEnabled = false;
                    break;
            }

            this.UpdateUI_Introduction(IntroCtrl1);
        }

        #endregion

        #region Update UI

        /// <summary>
        /// Gaming Control Center的介面更新+初始化, 在Private void UpdateUI_Init()裡面
        /// 1.Check language is default or custom
        /// 2.Update my window size by different monitor.
        /// 3.Init notify icon and its menu.
        /// </summary>
        private void UpdateUI_Init()
        {
            // Guard for when the context was never built.
            if (this.GamingCtrlContext == null)
            {
                return;
            }
            UpdateUI_CultureSetting();
            // The content and help grids start with the views for the default control type.
            this.UpdateUI_SwitchControl(this.GamingCtrlContext.GetControl(CtrlContext.GetDefaultControlType()));
            this.UpdateUI_Introduction(this.GamingCtrlContext.GetIntroCtrl(CtrlContext.GetDefaultControlType()));
            // cheight was just read from the screen, so this first call scales by 1 and applies
            // 733 by 1177.
            this.UpdateUI_Resize();

            //RGB切LED_Bar的顏色時, MYSTIC LIGHT按鈕內圖示要同步切換
            this.UpdateUI_GamingMonitor();
            InitialTray();
        }

        private void UpdateUI_CultureSetting()
        {
            //Check using default language(BIOS setting or Select we setting)
            if (SettingProvider.IsDefaultSetting) return;

            try
            {
                // Convert.ToBoolean returns false for null and throws on text other than "True" or
                // "False"; the catch below then keeps the default resources.
                if (!Convert.ToBoolean(SettingProvider.FindString(SettingProvider.Setting.MenuSettingApply))) return;

                // For zh-CN this resolves to
                // Resource\Dictionary\RD_GamingControlCenter_zh-CN.xaml.
                string languagePackPath = @"Resource\Dictionary\";

                ResourceDictionary XamlResource = new ResourceDictionary();
                // Setting Source loads the dictionary, so a missing file throws here, before
                // anything is merged.
                XamlResource.Source =
                    new Uri(languagePackPath + "RD_GamingControlCenter_" + LanguageProvider.LanguageName + ".xaml", UriKind.Relative);

                if (XamlResource.Source != null)
                {
                    // Merged dictionaries take part in resource lookups from MainPanel and its
                    // descendants.
                    MainPanel.Resources.MergedDictionaries.Add(XamlResource);
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void UpdateUI_Resize()
        {
            // According to screen size to fix display box.
            // ref:
            // https://msdn.microsoft.com/zh-tw/library/system.windows.systemparameters.primaryscreenheight(v=vs.110).aspx
            double NewSize = System.Windows.SystemParameters.PrimaryScreenHeight;
            // size rate
            defineHeight = defineHeight * (NewSize / cheight);
            // Both sides scale by the new screen height divided by the old one. For example, going
            // from 1080 to 2160 turns 733 by 1177 into 1466 by 2354.
            defineWidth = defineWidth * (NewSize / cheight);
            this.Height = defineHeight;
            this.Width = defineWidth;
            // The next call scales relative to this height, so successive changes build on each
            // other.
            cheight = NewSize;
        }

        private void UpdateUI_SwitchControl(UserControl ctrl)
        {
            // A null control leaves both grids untouched.
            if (ctrl != null)
            {
                if (this.gdIntroContent.Children.Count > 0)
                {
                    // The open help page is only collapsed here so it does not cover the new
                    // control; UpdateUI_Introduction removes it.
                    this.gdIntroContent.Children[0].Visibility = Visibility.Collapsed;
                }
                if (this.gdControlContent.Children.Count > 0)
                {
                    this.gdControlContent.Children.Clear();
                }
                this.gdControlContent.Children.Add(ctrl);
            }
        }

        private void UpdateUI_Introduction(UserControl ctrl)
        {
            // if IntroCtrl's UI is opening,close it first
            if (this.gdIntroContent.Children.Count > 0)
            {
                // The previous help page is removed even when the new one ends up disabled.
                this.gdIntroContent.Children.Clear();

            }

            // The gate reads GetLastSelectCtrlType, so SelectControl must already have been called
            // for the new control, as the callers do.
            if (ctrl != null)
            {
                //9/3/Rog II scenery setting should be disable
                if (((this.GamingCtrlContext.GetLastSelectCtrlType() == ControlInfo.ControlType.DaulMonitor) && (!LEDBarSetting.GetVRDeviceEnable()))
                    || ((this.GamingCtrlContext.GetLastSelectCtrlType() == ControlInfo.ControlType.ScenaMax) && (LEDBarSetting.GetMonitorEnable())))
                {
                    // Dual monitor without a VR device, or ScenaMax while the monitor is enabled,
                    // gets a disabled help button and no page.
                    this.BtnIntroduction.IsEnabled = false;
                    return;
                }

                this.BtnIntroduction.IsEnabled = true;
                // The page is added visible; BtnIntroduction_Click sets it visible again when the
                // user opens help.
                this.gdIntroContent.Children.Add(ctrl);
            }
            else if (ctrl == null)
            {
                this.BtnIntroduction.IsEnabled = false;
            }
        }

        //進Gaming Center,從按鍵是RGB切LED_Bar的顏色時, MYSTIC LIGHT按鈕內圖示要同步切換   
        private void UpdateUI_GamingMonitor()
        {
            // Four backgrounds, chosen by the language (zh-CN or not) and by GetMonitorEnable.
            if (LanguageProvider.LanguageName.Equals("zh-CN"))
            {
                if (LEDBarSetting.GetMonitorEnable()) //RGB Light
                    this.MainPanel.Background = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/GamingCenter;component/Resource/Image/bg_cn_optic.png")));
                else
                    this.MainPanel.Background = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/GamingCenter;component/Resource/Image/bg_cn.png")));
            }
            else if (LEDBarSetting.GetMonitorEnable()) //RGB Light
                this.MainPanel.Background = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/GamingCenter;component/Resource/Image/gamingcenter_optix_background.png")));
            else //LED LIGHT
                this.MainPanel.Background = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/GamingCenter;component/Resource/Image/bg-01.png")));
        }

        #endregion

        #region Notify Icon Setting

        private void InitialTray()
        {
            // Prepare for tray apis.
            string titleTip = "Gaming Center";
            // Only zh-CN gets a translated tooltip; every other language keeps the English title.
            if (LanguageProvider.LanguageName.Equals("zh-CN"))
            {
                titleTip = "电竞中心";
            }
            this.notifyIcon = new System.Windows.Forms.NotifyIcon();
            this.notifyIcon.Text = titleTip;
            this.notifyIcon.BalloonTipText = titleTip;
            this.notifyIcon.Icon = Properties.Resources.Dragoon_Gaming_Center;
            this.notifyIcon.MouseClick +=
                new System.Windows.Forms.MouseEventHandler(this.notifyIcon_MouseClick);
            // The WinForms context menu opens on right click, which is why notifyIcon_MouseClick
            // ignores the right button.
            this.notifyIcon.ContextMenu = new System.Windows.Forms.ContextMenu(
                                              this.InitMenuItems());
            this.notifyIcon.Visible = true;
            // Shows the title balloon once at startup; 500 is the timeout in milliseconds.
            this.notifyIcon.ShowBalloonTip(500);
        }

        private System.Windows.Forms.MenuItem[] InitMenuItems()
        {
            System.Windows.Forms.MenuItem open = new System.Windows.Forms.MenuItem(LanguageProvider.FindString(LanguageProvider.ResourceType.Open));
            open.Click += new EventHandler(this.mnOpen_Click);

            // A WinForms MenuItem with the text "-" is drawn as a separator.
            System.Windows.Forms.MenuItem split = new System.Windows.Forms.MenuItem("-");

            System.Windows.Forms.MenuItem exit = new System.Windows.Forms.MenuItem(LanguageProvider.FindString(LanguageProvider.ResourceType.Quit));
            exit.Click += new EventHandler(this.mnExit_Click);
            return new System.Windows.Forms.MenuItem[] { open, split, exit };
        }

        private void mnOpen_Click(object sender, EventArgs e)
        {
            ShowInForeground();
        }

        private void ShowInForeground()
        {
            try
            {
                // Covers both ways the window can be out of sight: hidden through Visibility, or
                // minimized.
                if (!this.IsVisible)
                {
                    this.Show();
                }
                if (this.WindowState == WindowState.Minimized)
                {
                    this.WindowState = WindowState.Normal;
                }
                this.Activate();
            }
            catch (System.Exception ex)
            {

            }
        }

        private void notifyIcon_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Without this return, a right click would open the window as well as the context
            // menu.
            if (e.Button == System.Windows.Forms.MouseButtons.Right)  // Right button will show context menu
            {
                return;
            }
            this.ShowInForeground();
        }

        private void mnExit_Click(object sender, EventArgs e)
        {
            // Dispose releases the tray icon and the context before CloseApp closes the window.
            Dispose();
            CloseApp();
        }



        /// <summary>
        /// Setting App.IsShutdown before Close is what lets Window_Closing allow the close.
        /// </summary>
        private void CloseApp()
        {
            // Close app.
            App.IsShutdown = true;
            //Close Mutex
            if (App.mutex != null)
            {
                App.mutex.Close();
                App.mutex.Dispose();
            }
            this.Close();
            // Ends the application after the main window is closed.
            Application.Current.Shutdown();

        }


        #region Dispose Operation
        public void Dispose()
        {
            Dispose(true);
            // No finalizer is declared here; this skips one if a base type has one.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Managed parts are released only on an explicit Dispose call.
            if (disposing)
            {
                // release other resources
                if (this.notifyIcon != null)
                {
                    this.notifyIcon.Dispose();
                }
				this.GamingCtrlContext.Close();
            }
            // Shutdown is requested whether or not disposing is true.
            Application.Current.Shutdown();
        }
        #endregion //Dispose Operation

        #endregion

        private void PageDownBtn_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (App.IsShutdown == false)
            {
                // Unless the app is shutting down, a close request becomes a hide, which keeps the
                // process and the tray icon alive.
                e.Cancel = true;
                this.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        private void BtnIntroduction_Click(object sender, RoutedEventArgs e)
        {
            // Only acts when a help page is present; UpdateUI_Introduction leaves none when help
            // is disabled.
            if (this.gdIntroContent.Children.Count > 0)
            {
                this.gdIntroContent.Children[0].Visibility = Visibility.Visible;
                // The handler removes itself when the page is hidden, so each open adds one
                // subscription and each close removes it.
                this.gdIntroContent.Children[0].IsVisibleChanged += new DependencyPropertyChangedEventHandler(gdIntroContent_IsVisibleChanged);

                //change layout for introductionUI visibility.
                this.ControlListPanel.Opacity = 0.3;
                // While the help page is open, the control list is dimmed and blocked, so the
                // selection cannot change underneath it.
                this.ControlListPanel.IsEnabled = false;
            }
        }

        private void gdIntroContent_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            //change layout for introductionUI visibility.
            UserControl IntroCtrl = sender as UserControl;
            // A closed intro (Hidden or Collapsed) restores the list. IsVisibleChanged also fires
            // when the whole window is hidden, but Visibility then stays Visible and nothing changes.
            if (IntroCtrl.Visibility != Visibility.Visible)
            {
                this.ControlListPanel.IsEnabled = true;
                this.ControlListPanel.Opacity = 1.0;

                // Unsubscribing here keeps later window hides from running this handler again.
                IntroCtrl.IsVisibleChanged -= new DependencyPropertyChangedEventHandler(gdIntroContent_IsVisibleChanged);
            }
        }

    }
}
