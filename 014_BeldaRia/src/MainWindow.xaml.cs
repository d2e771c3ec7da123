/*
 * Runs a registration reminder window that may start hidden: at startup it refuses to run a second
 * copy by using a machine-wide named mutex, reads the machine serial number through WMI, fills in
 * default registry values and starts two one-minute dispatcher timers that take turns. The check
 * timer posts the base64 serial to the registration server. If the reply contains "y" on a fully
 * set-up image, the registry is marked registered and server traffic stops; if the hidden flag is
 * also set, the scheduled task is removed and the app shuts down. The send timer issues a GET with
 * the serial and the stored first-boot date. On load the window picks a culture and a
 * left-to-right or right-to-left button set, writes a one-time version file and disk-health log,
 * and hooks power messages. readReg, setReg and checkReg use the shared subkey field, so one of
 * the methods that set it must run before them.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Net;
using System.Globalization;
using System.Management;
using System.Collections.Specialized;
using Microsoft.Win32;
using System.IO;
using System.Reflection;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Management.Instrumentation;
using System.Text;
using Microsoft.Win32.TaskScheduler;
using System.Timers;
using System.Windows.Threading;
using System.Runtime;
using System.Windows.Media;

namespace BeldaRia
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {   // 分別作為WindowProc的回調函數中，用來進行意義判斷的不同參數
        /// <summary>
        /// WM_CLOSE and GW_OWNER are declared for the SendMessage and GetWindow imports below;
        /// MessageProc does not test either of them.
        /// </summary>
        public const int WM_CLOSE = 0x0010;
        public const int GW_OWNER = 4;//Get window owner flag

        /// <summary>
        /// Of the power broadcast codes below, MessageProc acts only on PBT_APMSUSPEND and
        /// PBT_APMRESUMESUSPEND; the others are declared but never compared.
        /// </summary>
        private const int WM_POWERBROADCAST = 0x0218;
        private const int PBT_APMPOWERSTATUSCHANGE = 0xA;      // 電源信息的改變，接口的插拔都認為是此信息
        private const int PBT_APMSUSPEND = 0x4;           // 系統進入暫停模式
        private const int PBT_APMRESUMESUSPEND = 0x7;           // 從暫停模式恢復（人為）
        private const int PBT_POWERSETTINGCHANGE = 0x8013;      // 錄製分辨率/ 屏幕大小改變 
        private const int PBT_APMRESUMEAUTOMATIC = 0x12;           // 從暫停模式恢復（自動）

        [DllImport("User32.dll")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// Indicates whether the specified window handle identifies an existing window.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the handle identifies an existing window; otherwise, <c>false</c>.
        /// </returns>
        /// <param name="hWnd">The handle to check.</param>
        [DllImport("user32.dll")]
        public static extern bool IsWindowVisible(IntPtr hWnd);
        /// <summary>
        /// Pointer to Enumerate Window Method
        /// </summary>
        /// <param name="hWnd">The window handle.</param>
        /// <param name="lParam">Other info need to callback method.</param>
        /// <returns>if Enumerate Finished ,return true ,else return false.</returns>
        public delegate bool CallBack(IntPtr hWnd, IntPtr lParam);
        /// <summary>
        /// Enumerates the windows in one thread.
        /// </summary>
        /// <param name="dwThreadId">The thread handle.</param>
        /// <param name="lpfn">Callback method.</param>
        /// <param name="lParam">Other info needs to callback method.</param>
        /// <returns><c>true</c> if Enumerate Finished; otherwise,<c>false</c>.</returns>
        [DllImport("user32.dll")]
        public static extern bool EnumThreadWindows(int dwThreadId, CallBack lpfn, IntPtr lParam);
        /// <summary>
        /// Sends the message.
        /// </summary>
        /// <param name="hWnd">The window handle.</param>
        /// <param name="msg">The message type.</param>
        /// <param name="hParam">The int param.</param>
        /// <param name="lParam">The lint param.</param>
        [DllImport("user32.dll")]
        public static extern bool SendMessage(IntPtr hWnd, int msg, int hParam, int lParam);
        /// <summary>
        /// The GetWindow function retrieves a handle to a window that has the specified relationship (Z-Order or owner) to the specified window.
        /// </summary>
        /// <param name="hWnd">[in] Handle to a window. 
        /// The window handle retrieved is relative to this window, based on the value of the uCmd parameter.</param>
        /// <param name="wCmd">[in] Specifies the relationship between the specified window and the window whose handle is to be retrieved. </param>
        /// <returns>If the function succeeds, the return value is a window handle. If no window exists with the specified relationship to the specified window, the return value is NULL. 
        /// To get extended error information, call GetLastError.</returns>
        [DllImport("user32.Dll")]
        public static extern IntPtr GetWindow(IntPtr hWnd, int wCmd);

        /// <summary>
        /// Set to the lower-cased culture name in the Loaded handler; no shown code reads it back.
        /// </summary>
        private string languageName = "";
        /// <summary>
        /// Serial number reported by WMI (Win32_ComputerSystemProduct.IdentifyingNumber). It stays
        /// empty if the query throws a ManagementException, and it is sent in every server request
        /// and URL.
        /// </summary>
        private string barCode = "";
        /// <summary>
        /// Shared registry path of the product key. readHiddenReg, createReg, SetRegistryForSCMFB
        /// and setHiddenReg assign it; readReg, setReg and checkReg only read it, so they open
        /// nothing useful until one of the others has run.
        /// </summary>
        private string subkey = "";
        /// <summary>
        /// The "check" timer. Its tick stops it and starts timer_send_barcode, and that tick in
        /// turn restarts this one, so the two run one after the other about a minute apart.
        /// </summary>
        public DispatcherTimer timer = new DispatcherTimer();
        public DispatcherTimer timer_send_barcode = new DispatcherTimer();
        private string default_log_path = "";
        private string txtPath = "";
        /// <summary>
        /// Starts true and becomes false only after the server confirms registration. From then on
        /// no POST or GET is sent, and the hidden-flag shutdown in dispatcherTimer_Tick is allowed.
        /// </summary>
        private bool isCommunicateWithServer = true;
        public bool haveSendBarcodetoServer = false;
        private AppBarInfo register_AppBarInfo;
        /// <summary>
        /// Set only when the OS reports NT 6.1. It gates the startup delay, the process check and
        /// the taskbar wait in the constructor.
        /// </summary>
        private bool IsOSWindows7 = false;
        private string getRegisterBoardProduct = "ms-11";
        /// <summary>
        /// Each client field is replaced with a new WebClient on every request. The completion
        /// handlers dispose whatever instance the field holds when they run.
        /// </summary>
        private WebClient client_Post;
        private WebClient client_Get;
        // The registration server; the environment variable BELDARIA_REGISTRATION_SERVER points it elsewhere.
        private static readonly string RegistrationServer = Environment.GetEnvironmentVariable("BELDARIA_REGISTRATION_SERVER") ?? "https://signup.vendor.example";

        //     查詢 Client 是否有連網路，INTERNET_CONNECTION_LAN什麼都沒接
        [DllImport("wininet.dll")]
        private extern static bool InternetGetConnectedState(out int connectionDescription, int reservedValue);    // 參考作法 http://stackoverflow.com/questions/41402716/no-internet-and-inthernet-getconnectedstate

        /// <summary>
        /// Constructor order matters: exception hooks first, then the single-instance check, then
        /// OS-specific waits, sizing, serial lookup, registry seeding and the first timer start.
        /// The hidden check runs last, so a hidden window still gets its timers.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            // Both handlers end the process with Environment.Exit, so an unhandled WinForms thread
            // exception or AppDomain exception terminates the app without showing a dialog.
            System.Windows.Forms.Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            // Close is called from inside the constructor, and construction stops there.
            // The steps that follow do not execute in a second instance.
            if (IsAlreadyRunning)
            {
                this.Close();
                return;
            }

            // Only the NT 6.1 branch changes state, by setting IsOSWindows7. Every other branch
            // just writes the OS name to the console. For example, Windows XP reports Major 5 and
            // Minor 1, so it prints "Windows XP" and nothing else happens.
            OperatingSystem os = Environment.OSVersion;
            switch (os.Platform)
            {
                case PlatformID.Win32Windows:
                    switch (os.Version.Minor)
                    {
                        case 0:
                            Console.WriteLine("Windows 95");
                            break;
                        case 10:
                            // Revision is an int, so its string form holds digits only.
                            if (os.Version.Revision.ToString() == "2222A")
                            {
                                Console.WriteLine("Windows 98 Second Edition");
                            }
                            else
                            {
                                Console.WriteLine("Windows 98");
                            }
                            break;
                        case 90:
                            Console.WriteLine("Windows Me");
                            break;
                    }
                    break;
                case PlatformID.Win32NT:
                    switch (os.Version.Major)
                    {
                        case 3:
                            Console.WriteLine("Windows NT 3.51");
                            break;
                        case 4:
                            Console.WriteLine("Windows NT 4.0");
                            break;
                        case 5:
                            if (os.Version.Minor == 0)
                            {
                                Console.WriteLine("Windows 2000");
                            }
                            else
                            {
                                Console.WriteLine("Windows XP");
                            }
                            break;
                        case 6:
                            if (os.Version.Minor == 1)
                            {
                                Console.WriteLine("Windows 7 or Windows 2008 R2");
                                IsOSWindows7 = true;
                            }
                            break;
                    }
                    break;
            }

            if (IsOSWindows7)
            {
                // Fixed six-second pause on Windows 7 before checking for a process with the name
                // below and before looking up the taskbar.
                Thread.Sleep(6000);
                Process[] problems1 = Process.GetProcessesByName("SilentSPInstall");
                if (problems1.Length > 0)
                {
                    Close();
                }
                #region Get Windows Taskbar

                this.register_AppBarInfo = new AppBarInfo();

                // If the taskbar position is not available yet, the loop polls every 15 seconds.
                // It leaves as soon as GetSystemTaskBarPosition succeeds or waitCounter reaches
                // 10000. This blocks the UI thread, because it runs inside the constructor.
                if (register_AppBarInfo.GetSystemTaskBarPosition() == false)
                {
                    int waitCounter = 0;
                    while (true)
                    {
                        System.Threading.Thread.Sleep(15000);
                        if (register_AppBarInfo.GetSystemTaskBarPosition() || waitCounter == 10000)
                        {
                            break;
                        }
                        waitCounter++;
                    }
                }


                #endregion
            }

            // SizeChange runs once now and again on every user preference change, such as a
            // display scaling change, so the window size follows the current screen metrics.
            Microsoft.Win32.SystemEvents.UserPreferenceChanged += SystemEvents_UserPreferenceChanged;
            SizeChange();

            try
            {
                ManagementObjectSearcher query1 = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_ComputerSystemProduct");

                // If WMI returns more than one product object, the last one's IdentifyingNumber is
                // kept.
                foreach (ManagementObject mobj in query1.Get())
                {
                    barCode = mobj["IdentifyingNumber"].ToString();
                }

            }
            catch (ManagementException ex)
            {
            }
            // Stores the serial in application-wide properties so that other windows can read it
            // without running the WMI query again.
            Application.Current.Properties["barCode"] = barCode;
            // createReg runs before the timers start, so BootTime and the other default values
            // exist before the first GET reads them through readReg.
            createReg();
            // The server check: the two timers take turns, the check first.
            timer.Interval = TimeSpan.FromMinutes(1);
            timer.Tick += dispatcherTimer_Tick;
            // Same one-minute period as the check timer. It is not started here; the first check
            // tick starts it.
            timer_send_barcode.Interval = TimeSpan.FromMinutes(1);
            timer_send_barcode.Tick += timer_send_barcode_Tick;
            timer.Start();

            // If unRegisterUI is "True" the window starts hidden. The timers still run, and
            // dispatcherTimer_Tick uses the same flag to decide on shutdown.
            if (readHiddenReg())
            {
                this.Visibility = Visibility.Hidden;
            }
            CheckLogDefaultPath();
        }
        /// <summary>
        /// Chooses the folders for the log and version files from Is64Bit. Both paths are set
        /// together, and log_record needs them before it runs.
        /// </summary>
        private void CheckLogDefaultPath()
        {
            string x32Path = @"C:\Program Files (x86)\MSI\PELRAVEL Remind Manager\";
            string x64Path = @"C:\Program Files\PELRAVEL\PELRAVEL Remind Manager\";

            // Is64Bit reports the bitness of this process, not of the OS, and the path is picked
            // from that result.
            if (Is64Bit() == true)
            {
                this.default_log_path = x32Path + @"Log_reminder.txt";
                this.txtPath = x32Path + @"version.txt";
            }
            else
            {
                this.default_log_path = x64Path + @"Log_reminder.txt";
                this.txtPath = x64Path + @"version.txt";
            }
        }
        /// <summary>
        /// Exit code comes from Environment.ExitCode, which is zero unless something set it
        /// earlier.
        /// </summary>
        public void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            try
            {
                Environment.Exit(Environment.ExitCode);
            }
            catch { }
        }
        public void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ThreadAbortException is excluded, so an aborted thread does not end the whole
            // process.
            if (!(e.ExceptionObject is System.Threading.ThreadAbortException))
            {
                try
                {
                    Environment.Exit(Environment.ExitCode);
                }
                catch { }
            }
        }

        /// <summary>
        /// Send step of the timer pair. It stops itself, sends a GET only when the machine is
        /// online and registration is still pending, then restarts the check timer whether or not a
        /// request went out.
        /// </summary>
        private void timer_send_barcode_Tick(object sender, EventArgs e)
        {
            timer_send_barcode.Stop();
            if (queryConnected() && isCommunicateWithServer == true)
            {
                DateTime today = DateTime.Now;
                // The en-US culture keeps the yyyyMMdd string in Gregorian calendar digits
                // whatever the user's culture is.
                string stringnow = today.ToString("yyyyMMdd", new System.Globalization.CultureInfo("en-US"));
                // readReg returns a single space when BootTime or the key is missing, so comparing
                // with " " chooses between the stored first-boot date and today's date.
                string s = readReg();
                if (s != " ")
                {
                    this.WebClient_Get(barCode, s);
                }
                else
                {
                    this.WebClient_Get(barCode, stringnow);
                }
            }
            timer.Stop();
            timer.Start();
        }

        /// <summary>
        /// Returns true only when unRegisterUI exists and equals "True" exactly. If the value is
        /// missing or different, the result is false. OpenSubKey returns null when the key is
        /// absent, and the result is then false as well.
        /// </summary>
        private bool readHiddenReg()
        {
            // Sets the shared subkey field as a side effect, so a call to this method also
            // prepares readReg, setReg and checkReg.
            if (Is64Bit())
            {
                subkey = @"SOFTWARE\Wow6432Node\PELRAVEL Remind Manager";
            }
            else
            {
                subkey = @"SOFTWARE\PELRAVEL Remind Manager";
            }
            RegistryKey mykey1 = Microsoft.Win32.Registry.LocalMachine;
            // Opens the key writable even though this method only reads it, so opening can fail
            // where read-only access would not.
            mykey1 = mykey1.OpenSubKey(subkey, true);
            if (mykey1 != null && mykey1.GetValue("unRegisterUI") != null)
            {
                if ("True" == mykey1.GetValue("unRegisterUI").ToString())
                {
                    mykey1.Close();
                    return true;
                }
                else
                {
                    mykey1.Close();
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Check step of the timer pair. When online, it posts field "b" with the base64 serial to
        /// nb_check, then starts the send timer. It ends the app only when the hidden flag is set
        /// and the server has already confirmed registration.
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            timer.Stop();
            if (queryConnected())
            {
                client_Post = new WebClient();

                // Uses the system proxy with the logged-on user's default credentials, so requests
                // go through authenticated proxies.
                IWebProxy defaultWebProxy = WebRequest.GetSystemWebProxy();
                defaultWebProxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                client_Post.Proxy = defaultWebProxy;

                client_Post.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
                client_Post.Encoding = System.Text.Encoding.UTF8;
                client_Post.UploadValuesCompleted += new UploadValuesCompletedEventHandler(client_UploadValuesCompleted);
                NameValueCollection postValues = new NameValueCollection();

                // Example: serial "AB" becomes UTF-8 bytes 65 and 66, and base64 turns that into
                // "QUI=".
                postValues.Add("b", Base64Encode(barCode));
                try
                {
                    // UploadValuesAsync returns at once; the result arrives in
                    // client_UploadValuesCompleted. Exceptions thrown while starting the request
                    // are swallowed, and the timers keep cycling.
                    if (isCommunicateWithServer) client_Post.UploadValuesAsync(new Uri(RegistrationServer + "/ap_register/nb_check/"), postValues);
                }
                catch (WebException ex) { }
                catch (Exception ex) { }
            }
            timer_send_barcode.Stop();
            timer_send_barcode.Start();
            // Shutdown only after a confirmed registration and with the UI marked hidden.
            // DeleteTaskSchedule runs first so the scheduled task does not launch the app again.
            if (readHiddenReg() && !isCommunicateWithServer)
            {
                DeleteTaskSchedule();
                Application.Current.Shutdown(0);
                this.Closing -= new System.ComponentModel.CancelEventHandler(this.MainWindow_Closing);
            }
        }

        /// <summary>
        /// Handles the nb_check reply. Cancellation, errors and null results change nothing, so the
        /// next check tick simply tries again.
        /// </summary>
        private void client_UploadValuesCompleted(object sender, UploadValuesCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                client_Post.Dispose();
                return;
            }

            if (e.Error != null)
            {
                client_Post.Dispose();
                return;
            }

            if (e.Result != null)
            {
                string s = System.Text.Encoding.UTF8.GetString(e.Result);
                // Matching is case-insensitive and looks for a "y" anywhere in the body.
                // Registration is recorded only when ImageState is IMAGE_STATE_COMPLETE, so on an
                // image that is still being set up the check repeats.
                if (s.ToLower().Contains("y"))
                {
                    if (Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Setup\State", "ImageState", "").ToString() == "IMAGE_STATE_COMPLETE")
                    {
                        setReg();
                        // Clearing this flag stops further POSTs and GETs and allows the
                        // hidden-flag shutdown in the next check tick.
                        isCommunicateWithServer = false;
                    }
                    client_Post.Dispose();
                }
                client_Post.Dispose();
            }

        }

        /// <summary>
        /// Shows the window again from the notification icon, even if it started hidden through
        /// unRegisterUI.
        /// </summary>
        private void BeldaRia_NotifyIcon_Click(object sender, EventArgs e)
        {
            this.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hooks the Win32 message loop once a window handle exists, and from then on cancels every
        /// Closing event.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            WindowInteropHelper wih = new WindowInteropHelper(this);
            HwndSource hwndSource = HwndSource.FromHwnd(wih.Handle);
            hwndSource.AddHook(new HwndSourceHook(MessageProc));
            this.Closing += new System.ComponentModel.CancelEventHandler(this.MainWindow_Closing);

        }

        /// <summary>
        /// Handles only WM_POWERBROADCAST. It never sets handled and always returns zero, so WPF
        /// still processes every message normally.
        /// </summary>
        private IntPtr MessageProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_POWERBROADCAST)
            {
                #region System power notification event

                // When the system suspends, the window is minimized so it does not stay in front.
                if (wParam.ToInt32() == PBT_APMSUSPEND)     // 系統進入暫停模式
                {
                    if (WindowState != WindowState.Minimized)
                    {
                        WindowState = WindowState.Minimized;
                    }
                }

                // Only a user-triggered resume brings the window back, and only when unRegisterUI
                // is not "True". An automatic resume (PBT_APMRESUMEAUTOMATIC) is not handled.
                if (wParam.ToInt32() == PBT_APMRESUMESUSPEND)
                {

                    if (!readHiddenReg())
                    {
                        if (WindowState == WindowState.Minimized)
                        {
                            WindowState = WindowState.Normal;
                        }
                        if (this.Visibility == Visibility.Hidden)
                        {
                            this.Visibility = Visibility.Visible;
                        }
                    }
                }
                #endregion
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Cancels every close request, so the title bar or Alt+F4 cannot close the window; the app
        /// ends through Environment.Exit or Application.Shutdown instead.
        /// </summary>
        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
        }

        /// <summary>
        /// Sends the serial as a path segment and the date as query parameter "b" to the nb
        /// endpoint. The response text is not examined; the completion handler only disposes the
        /// client.
        /// </summary>
        private void WebClient_Get(string barCode, string firstBootTime)
        {
            client_Get = new WebClient();
            IWebProxy defaultWebProxy = WebRequest.GetSystemWebProxy();
            defaultWebProxy.Credentials = CredentialCache.DefaultNetworkCredentials;
            client_Get.Proxy = defaultWebProxy;
            client_Get.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
            client_Get.Encoding = System.Text.Encoding.UTF8;
            client_Get.DownloadStringCompleted += new DownloadStringCompletedEventHandler(client_DownloadStringCompleted);
            try
            {
                // barCode and firstBootTime go into the URL as they are, without escaping.
                client_Get.DownloadStringAsync(new Uri(RegistrationServer + "/ap_register/nb/" + barCode + "?b=" + firstBootTime));
            }
            catch (WebException ex)
            {
            }
            catch (Exception ex)
            {
            }

        }

        /// <summary>
        /// Every outcome (cancelled, error or result) only disposes the client. Nothing in the
        /// downloaded string changes any state.
        /// </summary>
        private void client_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {

            if (e.Cancelled)
            {
                client_Get.Dispose();
                return;
            }

            if (e.Error != null)
            {
                client_Get.Dispose();
                return;
            }

            if (e.Result != null)
            {
                client_Get.Dispose();
            }

        }
        /// <summary>
        /// Encodes the string's UTF-8 bytes as standard base64. An empty string gives an empty
        /// result, and a null argument throws inside GetBytes.
        /// </summary>
        public static string Base64Encode(string plainText)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }

        /// <summary>
        /// Makes sure the product key exists and seeds Register, BootTime, Hidden and SerialNumber,
        /// but only when the Windows setup ImageState is IMAGE_STATE_COMPLETE.
        /// </summary>
        private void createReg()
        {
            RegistryKey myKey = Microsoft.Win32.Registry.LocalMachine;
            RegistryKey myKey1 = Microsoft.Win32.Registry.LocalMachine;

            DateTime today = DateTime.Now;
            string stringnow = today.ToString("yyyyMMdd", new System.Globalization.CultureInfo("en-US"));

            if (Is64Bit())
            {
                subkey = @"SOFTWARE\Wow6432Node\PELRAVEL Remind Manager";
            }
            else
            {
                subkey = @"SOFTWARE\PELRAVEL Remind Manager";
            }
            // Existing key: each value is written only if it is missing, so the BootTime of the
            // first run is kept on every later start.
            myKey = myKey.OpenSubKey(subkey, true);
            if (myKey != null)
            {
                string key = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Setup\State";
                if (Microsoft.Win32.Registry.GetValue(key, "ImageState", "").ToString() == "IMAGE_STATE_COMPLETE")
                {
                    if (myKey.GetValue("Register") == null)
                    {
                        myKey.SetValue("Register", "FALSE");
                    }
                    if (myKey.GetValue("BootTime") == null)
                    {
                        myKey.SetValue("BootTime", stringnow);
                    }
                    if (myKey.GetValue("Hidden") == null)
                    {
                        myKey.SetValue("Hidden", "FALSE");
                    }
                    if (myKey.GetValue("SerialNumber") == null)
                    {
                        myKey.SetValue("SerialNumber", barCode);
                    }
                }
                myKey.Close();
            }
            else
            {
                // Missing key: it is created under SOFTWARE, or under Wow6432Node when Is64Bit is
                // true, and all four values are written with today's date as BootTime.
                if (Is64Bit())
                {
                    myKey1 = myKey1.OpenSubKey("SOFTWARE\\Wow6432Node", true);
                }
                else
                {
                    myKey1 = myKey1.OpenSubKey("SOFTWARE", true);
                }
                RegistryKey aimdir = myKey1.CreateSubKey("PELRAVEL Remind Manager");

                string key = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Setup\State";
                if (Microsoft.Win32.Registry.GetValue(key, "ImageState", "").ToString() == "IMAGE_STATE_COMPLETE")
                {
                    aimdir.SetValue("Register", "FALSE");
                    aimdir.SetValue("BootTime", stringnow);
                    aimdir.SetValue("Hidden", "FALSE");
                    aimdir.SetValue("SerialNumber", barCode);
                }
                if (aimdir != null)
                {
                    aimdir.Close();
                }
                if (myKey1 != null)
                {
                    myKey1.Close();
                }
            }
        }

        /// <summary>
        /// Asks WinINet whether the system reports an internet connection. The connection-type
        /// flags are read into dwFlag and then ignored; only the boolean result is used.
        /// </summary>
        private bool queryConnected()
        {
            int dwFlag = 0;
            return InternetGetConnectedState(out dwFlag, 0);
        }

        private void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            SizeChange();
        }

        /// <summary>
        /// Scales a 1000x600 design, laid out for 1920x1080, to the primary screen. It divides by
        /// the ratio between the WinForms pixel bounds and the WPF screen size. Example: bounds
        /// 1920x1080 and WPF size 1280x720 give a ratio of 1.5, so Width = 1000 * 1 / 1.5 ≈ 666.7
        /// and Height = 600 * 1 / 1.5 = 400.
        /// </summary>
        private void SizeChange()
        {
            double currentWidth, currentHeight, systemWidth, systemHeight, deltaWidth, deltaHeight;
            currentWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            currentHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
            systemWidth = System.Windows.SystemParameters.PrimaryScreenWidth;
            systemHeight = System.Windows.SystemParameters.PrimaryScreenHeight;
            deltaWidth = currentWidth / systemWidth;      //如果 == 1 代表兩個一樣大 不是1則不同
            deltaHeight = currentHeight / systemHeight;
            this.Width = 1000 * (currentWidth / 1920) / (deltaWidth);
            this.Height = 600 * (currentHeight / 1080) / (deltaHeight);
            //先*現在縮放比例 目前是對1920 * 1080 做縮放 再對系統縮放 width*比例/現在的縮放比例  高度同除以 width 的比例
        }

        /// <summary>
        /// Creates a named mutex under the Global\ prefix, named after this executable's file name,
        /// so any session on the machine running the same file name finds it. The first instance
        /// gets createdNew true and releases ownership right away. The static field keeps the mutex
        /// alive, so later instances see createdNew false and are reported as already running.
        /// </summary>
        private static bool IsAlreadyRunning
        {
            get
            {
                String strLoc = Assembly.GetExecutingAssembly().Location;
                FileSystemInfo fileInfo = new FileInfo(strLoc);

                //G="Global\\"; L="Local\\"
                //現在的建議是相反的，因為global物件放在terminal伺服器容器內
                //可以被終端機伺服器上的使用者帳戶來使用，
                //而地端物件則放在terminal 帳戶所屬的container內，並且只能被該終端機帳戶使用
//                In the current versions of Windows, on the other hand,
//the Local\ prefix is used to specify a session-private namespace,
//and the Global\ prefix to specify a machine-global namespace. 
//For terminal servers, there are always different sessions per connected user,
//whereas different terminal server users share the global objects.
                string sProcessName = fileInfo.Name;
                Boolean createdNew;
                mutex = new System.Threading.Mutex(true, "Global\\"+sProcessName, out createdNew);
                if (createdNew == true)
                {
                    mutex.ReleaseMutex();
                }
                return !createdNew;
            }
        }
        /// <summary>
        /// Holds the mutex for the life of the process. Without this reference the named object
        /// could be collected and a second instance would no longer detect the first.
        /// </summary>
        private static Mutex mutex;

        /// <summary>
        /// Loaded handler that hooks messages and blocks closing like MainWindow_Loaded, then
        /// chooses the UI culture and the button set, writes the one-time logs, and queues
        /// WindowRenderCompleted.
        /// </summary>
        private void PELRAVELRegister_Loaded(object sender, RoutedEventArgs e)
        {
            WindowInteropHelper wih = new WindowInteropHelper(this);
            HwndSource hwndSource = HwndSource.FromHwnd(wih.Handle);
            hwndSource.AddHook(new HwndSourceHook(MessageProc));
            this.Closing += new System.ComponentModel.CancelEventHandler(this.MainWindow_Closing);

            CultureInfo ci = Thread.CurrentThread.CurrentCulture;

            CulturesHelper.ChangeCulture(ci);
            languageName = ci.Name.ToLower();

            // LCID 1055 hides the fourth benefit item; the "tr" prefix check further down hides it
            // again for Turkish tags.
            if (ci.LCID == 1055)//Turkey
            {
                regBenefit_Item4.Visibility = Visibility.Hidden;
            }
            string localLanguageName;
            // Both of the LCIDs tested here are switched to the sr-Latn-CS culture before the tag
            // checks below.
            if (ci.LCID == 2074 || ci.LCID == 9242)
            {
                ci = CultureInfo.CreateSpecificCulture("sr-Latn-CS");
                CulturesHelper.ChangeCulture(ci);
                localLanguageName = "sr-Latn-CS";
            }
            else
            {
                localLanguageName = System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag;
            }
        
            if (localLanguageName.ToLower() == "zh-tw")//BSMI for Taiwan
            {
                BSMIWarning.Visibility = Visibility.Visible;
            }
            // Traditional Chinese tags fold into zh-TW and Simplified ones into zh-CN, so the
            // later "zh" font check and the XmlLanguage use one tag per script. zh-tw also shows
            // the BSMIWarning element, which is tested before this folding.
            if (localLanguageName.ToLower() == "zh-hant" || localLanguageName.ToLower() == "zh-tw" || localLanguageName.ToLower() == "zh-hk" || localLanguageName.ToLower() == "zh-mo" || localLanguageName.ToLower() == "zh-cht")
            {
                ci = CultureInfo.CreateSpecificCulture("zh-TW");
                CulturesHelper.ChangeCulture(ci);
                localLanguageName = "zh-TW";
            }
            if (localLanguageName.ToLower() == "zh-hans" || localLanguageName.ToLower() == "zh-cn" || localLanguageName.ToLower() == "zh-chs" || localLanguageName.ToLower() == "zh-sg")
            {
                ci = CultureInfo.CreateSpecificCulture("zh-CN");
                CulturesHelper.ChangeCulture(ci);
                localLanguageName = "zh-CN";
            }
            // Arabic and Hebrew use the second set of controls (the names ending in 1) with
            // right-to-left flow, and the left-to-right set is hidden. Only one of the two sets is
            // visible at a time.
            if (localLanguageName.ToLower().StartsWith("ar") || localLanguageName.ToLower().StartsWith("he"))
            {
                regDescribeTextBlock.Visibility = Visibility.Hidden;
                regDescribeStackPanel.Visibility = Visibility.Hidden;
                regSkipButton.Visibility = Visibility.Hidden;
                regNowButton.Visibility = Visibility.Hidden;
                regLaterButton.Visibility = Visibility.Hidden;

                regDescribeTextBlock1.Visibility = Visibility.Visible;
                regDescribeTextBlock1.Language =
                    System.Windows.Markup.XmlLanguage.GetLanguage(localLanguageName);
                regDescribeTextBlock1.FlowDirection =
                    FlowDirection.RightToLeft;
                regDescribeStackPanel1.Visibility = Visibility.Visible;
                regNowButton1.Visibility = Visibility.Visible;
                regNowButton1.Language =
                   System.Windows.Markup.XmlLanguage.GetLanguage(localLanguageName);
                regNowButton1.FlowDirection =
                    FlowDirection.RightToLeft;
                regSkipButton1.Visibility = Visibility.Visible;
                regSkipButton1.Language =
                   System.Windows.Markup.XmlLanguage.GetLanguage(localLanguageName);
                regSkipButton1.FlowDirection =
                    FlowDirection.RightToLeft;
                regLaterButton1.Visibility = Visibility.Visible;
                regLaterButton1.Language =
                    System.Windows.Markup.XmlLanguage.GetLanguage(localLanguageName);
                regLaterButton1.FlowDirection =
                    FlowDirection.RightToLeft;
            }
            else
            {
                regDescribeTextBlock1.Visibility = Visibility.Hidden;
                regDescribeStackPanel1.Visibility = Visibility.Hidden;
                regNowButton1.Visibility = Visibility.Hidden;
                regSkipButton1.Visibility = Visibility.Hidden;
                regLaterButton1.Visibility = Visibility.Hidden;
                regDescribeTextBlock.Visibility=Visibility.Visible;
                regDescribeTextBlock.Language =
                    System.Windows.Markup.XmlLanguage.GetLanguage(localLanguageName);
                regDescribeTextBlock.FlowDirection =
                    FlowDirection.LeftToRight;
                regDescribeStackPanel.Visibility = Visibility.Visible;
                regNowButton.Visibility = Visibility.Visible;
                regNowButton.Language =
                   System.Windows.Markup.XmlLanguage.GetLanguage(localLanguageName);
                regNowButton.FlowDirection =
                    FlowDirection.LeftToRight;
                regSkipButton.Visibility = Visibility.Visible;
                regSkipButton.Language =
                   System.Windows.Markup.XmlLanguage.GetLanguage(localLanguageName);
                regSkipButton.FlowDirection =
                    FlowDirection.LeftToRight;
                regLaterButton.Visibility = Visibility.Visible;
                regLaterButton.Language =
                    System.Windows.Markup.XmlLanguage.GetLanguage(localLanguageName);
                regLaterButton.FlowDirection =
                    FlowDirection.LeftToRight;

                // Chinese tags get a font family that has Chinese glyphs on the left-to-right
                // controls.
                if (localLanguageName.ToLower().StartsWith("zh"))
                {
                    regDescribeTextBlock.FontFamily = new FontFamily("Microsoft JhengHei");
                    regSkipButton.FontFamily = new FontFamily("Microsoft JhengHei");
                    regNowButton.FontFamily = new FontFamily("Microsoft JhengHei");
                    regLaterButton.FontFamily = new FontFamily("Microsoft JhengHei");
                }
                if (localLanguageName.ToLower().StartsWith("tr"))
                {
                    regBenefit_Item4.Visibility = Visibility.Hidden;
                }

            }

            // log_record runs after the paths set in the constructor exist. Because it checks that
            // the files exist, it writes each file only once per install.
            log_record();

            #region Wait PELRAVELRegister Render

            // ContextIdle priority runs the callback after the layout and render work already
            // queued at higher priority, so WindowRenderCompleted runs once the first frame has
            // been processed.
            this.Dispatcher.BeginInvoke((System.Action)(() =>
            {
                WindowRenderCompleted();
            }), System.Windows.Threading.DispatcherPriority.ContextIdle, null);

            #endregion
        }

        /// <summary>
        /// 視窗已Render完成
        /// </summary>
        private void WindowRenderCompleted()
        {
        }

        /// <summary>
        /// Writes two files only if they are missing: version.txt with the product version of the
        /// executable next to it, and a log holding the serial, the boot date and the disk health
        /// of each drive from WMI. Any exception is swallowed, so a failure leaves the file absent
        /// or partly written.
        /// </summary>
        private void log_record()
        {
            if (!System.IO.File.Exists(txtPath))
            {
                try{
                    FileStream aFile1 = new FileStream(txtPath, FileMode.OpenOrCreate);
                    StreamWriter sw1 = new StreamWriter(aFile1);

                    // The executable path is found by replacing the file name in txtPath, so the
                    // version comes from the file in the same folder.
                    string reminderPath = txtPath.Replace("version.txt", "MSISCMTsk.exe");
                    FileVersionInfo version1 = FileVersionInfo.GetVersionInfo(reminderPath);
                    string reminderVersion = version1.ProductVersion;

                    sw1.WriteLine("Version: " + reminderVersion);

                    sw1.Close();
                    aFile1.Close();
                }
                catch { }
                
            }

            if (!System.IO.File.Exists(default_log_path))
            {
                try //碰過可能「程式專用的「通用 類型尚未初始化 的例外
                {
                    FileStream aFile = new FileStream(default_log_path, FileMode.OpenOrCreate);
                    StreamWriter sw = new StreamWriter(aFile);

                    #region Get HDD Information

                    sw.WriteLine("barcode: " + barCode);
                    sw.WriteLine("bootime: " + readReg());

                    // Drives are keyed by their enumeration order from Win32_DiskDrive, starting
                    // at 0.
                    Dictionary<int, HDD> drives = new Dictionary<int, HDD>();
                    ManagementObjectSearcher query = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive");
                    var queryCollection = query.Get();

                    int i = 0;
                    foreach (ManagementObject mo in queryCollection)
                    {
                        HDD hdd = new HDD();
                        hdd.Model = mo["Model"].ToString().Trim();
                        hdd.Type = mo["InterfaceType"].ToString().Trim();
                        hdd.PnPId = mo["PNPDeviceID"].ToString().Trim();
                        drives.Add(i, hdd);
                        i++;
                    }

                    // Serial numbers are matched to drives by position in the Win32_PhysicalMedia
                    // enumeration, not by identifier. Extra media entries past the drive count are
                    // ignored, and a null SerialNumber is stored as "None".
                    ManagementObjectSearcher serialQuery = new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMedia");
                    i = 0;
                    foreach (ManagementObject mo in serialQuery.Get())
                    {
                        if (i >= drives.Count)
                        {
                            break;
                        }
                        drives[i].Serial = mo["SerialNumber"] == null ? "None" : mo["SerialNumber"].ToString().Trim();
                        i++;
                    }

                    ManagementObjectSearcher query1 = new System.Management.ManagementObjectSearcher("Select * from Win32_DiskDrive");
                    string name;
                    int index;
                    HDD d1;
                    //Get PredictFailure
                    query1.Scope = new ManagementScope(@"\root\wmi");
                    query1.Query = new ObjectQuery("Select * from MSStorageDriver_FailurePredictStatus");
                    i = 0;
                    foreach (ManagementObject mo in query1.Get())
                    {
                        name = mo.Properties["InstanceName"].Value.ToString();
                        foreach (var item in drives)
                        {
                            index = item.Key;
                            d1 = item.Value;
                            // InstanceName with its last two characters removed is compared to the
                            // drive's PNPDeviceID, ignoring case. A match sets IsOK to the
                            // opposite of PredictFailure for that drive.
                            if (string.Compare(name.Substring(0, name.Length - 2), d1.PnPId, true) == 0)
                            {
                                i = index;
                                drives[i].IsOK = !(bool)mo.Properties["PredictFailure"].Value;
                            }
                        }
                        i++;
                    }

                    //Get Attribute value array
                    query1.Query = new ObjectQuery("Select * from MSStorageDriver_FailurePredictData");
                    i = 0;
                    foreach (ManagementObject mo in query1.Get())
                    {
                        // VendorSpecific is read as 30 entries of 12 bytes. Per entry it reads the
                        // id at offset 2, the flags at 4, current at 5, worst at 6 and a 32-bit
                        // raw value at 7. Entries with id 0 are skipped, and a short array throws
                        // inside the per-entry try and only loses that entry.
                        var data = (byte[])mo.Properties["VendorSpecific"].Value;
                        var insName = mo.Properties["InstanceName"].Value.ToString();
                        for (int k = 0; k < 30; k++)
                        {
                            try
                            {
                                byte id = data[k * 12 + 2];
                                int statusflags = data[k * 12 + 4];
                                // Bit 0 of the status flags sets the attribute's IsOK to false.
                                bool advi = (statusflags & 0x1) == 0x1;
                                byte cur = data[k * 12 + 5];
                                byte wor = data[k * 12 + 6];
                                int raw = System.BitConverter.ToInt32(data, k * 12 + 7);
                                if (id == 0)
                                {
                                    continue;
                                }
                                foreach (var item in drives)
                                {
                                    index = item.Key;
                                    d1 = item.Value;
                                    if (string.Compare(insName.Substring(0, insName.Length - 2), d1.PnPId, true) == 0)
                                    {
                                        i = index;
                                        Smart sm = drives[i].Attributes[id];
                                        sm.Current = cur;
                                        sm.Worst = wor;
                                        sm.Data = raw;
                                        sm.IsOK = !advi;//no prediction for failure
                                    }
                                }

                            }
                            catch { }
                        }
                        i++;
                    }

                    //Get Threshold value array
                    query1.Query = new ObjectQuery("Select * from MSStorageDriver_FailurePredictThresholds");
                    i = 0;
                    foreach (ManagementObject mo in query1.Get())
                    {
                        var data = (byte[])mo.Properties["VendorSpecific"].Value;
                        var insName = mo.Properties["InstanceName"].Value.ToString();
                        for (int k = 0; k < 30; k++)
                        {
                            try
                            {
                                // Threshold entries use the same 12-byte layout, with the
                                // threshold byte at offset 3, and are matched to drives by the
                                // same trimmed InstanceName comparison.
                                byte id = data[k * 12 + 2];
                                byte tv = data[k * 12 + 3];
                                if (id == 0)
                                {
                                    continue;
                                }
                                foreach (var item in drives)
                                {
                                    index = item.Key;
                                    d1 = item.Value;
                                    if (string.Compare(insName.Substring(0, insName.Length - 2), d1.PnPId, true) == 0)
                                    {
                                        i = index;
                                        Smart sm = drives[i].Attributes[id];
                                        sm.Threshold = tv;
                                    }
                                }

                            }
                            catch { }
                        }
                        i++;
                    }

                    foreach (var item in drives)
                    {
                        sw.WriteLine("-----------------------------------------------------");
                        // {0} is filled with OK or BAD from the drive-level IsOK. The serial,
                        // model and interface type are joined into the format string directly.
                        sw.WriteLine(" DRIVE ({0}): " + item.Value.Serial + " - " + item.Value.Model + " - " + item.Value.Type, (item.Value.IsOK ? "OK" : "BAD"));
                        sw.WriteLine("-----------------------------------------------------");
                        sw.WriteLine("");
                        sw.WriteLine("ID                   Current  Worst  Threshold  Data  Status");
                        foreach (var item1 in item.Value.Attributes)
                        {
                            if (item1.Value.HasData)
                            {
                                // Only attributes with HasData are listed, and the raw Data value
                                // and the OK marker are joined into the format string rather than
                                // passed as arguments.
                                sw.WriteLine("{0}\t {1}\t {2}\t {3}\t " + item1.Value.Data + " " + (item1.Value.IsOK ? "OK" : ""), item1.Value.Attribute, item1.Value.Current, item1.Value.Worst, item1.Value.Threshold);
                            }
                        }
                        sw.WriteLine();
                        sw.WriteLine();
                        sw.WriteLine();
                    }
                    Console.ReadLine();

                    sw.Close();
                    aFile.Close();
                }
                #endregion
                catch { }
            }
        }
        /// <summary>
        /// Marks StartActivate. If the machine is online, it opens the aio registration URL with
        /// the serial and a date, then hides the window and exits the process. If offline, it shows
        /// the network warning pop-up and leaves the window open.
        /// </summary>
        private void regNowButton_Click(object sender, RoutedEventArgs e)
        {
           
            SetRegistryForSCMFB();
            if (queryConnected())
            {
                string s;
                DateTime today = DateTime.Now;
                s = today.ToString("yyyyMMdd", new System.Globalization.CultureInfo("en-US"));

                Process myLink = new Process();
                string bootTime =readReg();
                // Today's date is encoded with encodeDateString, but it is used only when the
                // stored BootTime is missing; a stored BootTime is sent as it is.
                s=encodeDateString(s);
                if (bootTime != " ")
                {
                    myLink.StartInfo.FileName = RegistrationServer + "/ap_register/aio/" + barCode + "?b=" + bootTime;
                }
                else
                {
                    myLink.StartInfo.FileName = RegistrationServer + "/ap_register/aio/" + barCode + "?b=" + s;
                }
                try
                {
                    // The URL is set as FileName and started through the shell, which hands it to
                    // the default handler for the scheme. A failure shows the exception text in a
                    // message box and the method continues.
                    myLink.Start();
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(Convert.ToString(ex));
                }
                this.Visibility = Visibility.Hidden;
                try
                {
                    // Environment.Exit ends the process at once, so the Closing handler that
                    // cancels closes is never involved.
                    Environment.Exit(0);
                    Application.Current.Shutdown(0);

                }
                catch (Exception ex)
                {
                }
            }
            else
            {
                if (Visibility.Hidden == ucNetworkWarningPop.Visibility)
                {
                    ucNetworkWarningPop.Visibility = Visibility.Visible;   // verify can't connect to internet, show up warning pop
                }
            }
        }
        /// <summary>
        /// Sets StartActivate to "True" only when that value already exists; a missing value is
        /// never created.
        /// </summary>
        private void SetRegistryForSCMFB()
        {
            RegistryKey myKey = Microsoft.Win32.Registry.LocalMachine;
            if (Is64Bit())
            {
                subkey = @"SOFTWARE\Wow6432Node\PELRAVEL Remind Manager";
            }
            else
            {
                subkey = @"SOFTWARE\PELRAVEL Remind Manager";
            }
            myKey = myKey.OpenSubKey(subkey, true);
            if (myKey != null)
            {
                if (myKey.GetValue("StartActivate") != null)
                {
                    myKey.SetValue("StartActivate", "True");
                }
                myKey.Close();
            }
        }

        /// <summary>
        /// Marks StartActivate and hides the window without closing it; the timers keep running.
        /// </summary>
        private void regLaterButton_Click(object sender, RoutedEventArgs e)
        {
            
            SetRegistryForSCMFB();
            if ((byte)this.Visibility == (byte)Visibility.Visible)
            {
                this.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Like SetRegistryForSCMFB, it overwrites unRegisterUI with "True" only when the value
        /// already exists. After that, readHiddenReg returns true, which keeps the window hidden on
        /// the next start and after resume.
        /// </summary>
        private void setHiddenReg()
        {
            RegistryKey myKey = Microsoft.Win32.Registry.LocalMachine;
            if (Is64Bit())
            {
                subkey = @"SOFTWARE\Wow6432Node\PELRAVEL Remind Manager";
            }
            else
            {
                subkey = @"SOFTWARE\PELRAVEL Remind Manager";
            }
            myKey = myKey.OpenSubKey(subkey, true);
            if (myKey != null)
            {
                if (myKey.GetValue("unRegisterUI") != null)
                {
                    myKey.SetValue("unRegisterUI", "True");
                }
                myKey.Close();
            }

        }
        /// <summary>
        /// Starts setup.exe from the working directory with silent switches and a response file in
        /// the folder chosen by Is64Bit. It does not wait for the process to finish.
        /// </summary>
        private void UninstallProcedure()
        {
            string x32Path = @"C:\Program Files (x86)\MSI\PELRAVEL Remind Manager";
            string x64Path = @"C:\Program Files\PELRAVEL\PELRAVEL Remind Manager";
            ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
            startInfo.FileName = "setup.exe";

            if (Is64Bit() == true)
            {
                startInfo.Arguments = @" /s /f1""" + x32Path + @"\suninstall.iss""";
            }
            else
            {
                startInfo.Arguments = @" /s /f1""" + x64Path + @"\suninstall.iss""";
            }

            startInfo.CreateNoWindow = false;
            startInfo.UseShellExecute = false;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;

            Process myP = new Process();
            myP.StartInfo = startInfo;

            myP.Start();
        }

        /// <summary>
        /// Looks the task up across folders first, so DeleteTask on the root folder is called only
        /// when a task of that name exists.
        /// </summary>
        private void DeleteTaskSchedule()
        {

            using (TaskService ts = new TaskService())
            {
                Microsoft.Win32.TaskScheduler.Task t = ts.FindTask("PELRAVEL_OnlineRegister", true);
                if (t != null)
                    ts.RootFolder.DeleteTask("PELRAVEL_OnlineRegister");
            }
        }
        /// <summary>
        /// Returns the stored BootTime string, or a single space when the key or the value is
        /// missing. Callers compare against " " to detect the missing case.
        /// </summary>
        private string readReg()
        {
            RegistryKey myKey = Microsoft.Win32.Registry.LocalMachine;
            myKey = myKey.OpenSubKey(subkey, true);
            if (myKey != null)
            {
                string nowTime = Convert.ToString(myKey.GetValue("BootTime"));
                if (myKey.GetValue("BootTime") != null)
                {
                    return nowTime;
                }
                else
                {
                    return " ";
                }
            }
            else
            {
                return " ";
            }
        }

        /// <summary>
        /// Sets Register to "TRUE" only if the value already exists, which createReg ensures on a
        /// set-up image.
        /// </summary>
        private void setReg()
        {
            RegistryKey myKey = Microsoft.Win32.Registry.LocalMachine;
            myKey = myKey.OpenSubKey(subkey, true);


            if (myKey != null)
            {
                if (myKey.GetValue("Register") != null)
                {
                    myKey.SetValue("Register", "TRUE");
                }
                myKey.Close();
            }
        }

        /// <summary>
        /// Returns false only when Register is exactly "FALSE". A missing key, a missing value or
        /// any other text all count as registered.
        /// </summary>
        private bool checkReg()
        {
            RegistryKey myKey = Microsoft.Win32.Registry.LocalMachine;
            myKey = myKey.OpenSubKey(subkey, true);
            if (myKey != null)
            {
                if (myKey.GetValue("Register") != null)
                {
                    if ("FALSE" == myKey.GetValue("Register").ToString())
                    {
                        myKey.Close();
                        return false;
                    }
                    else
                    {
                        myKey.Close();
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }
            return true;
        }
        /// <summary>
        /// Removes the autorun value for the current user and then deletes a per-product subkey.
        /// Any exception, for example from a missing value or key, is swallowed.
        /// </summary>
        private void deleteReg()
        {
            string subkey = @"Software\Microsoft\Windows\CurrentVersion\Run";
            RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(subkey, true);

            try
            {
                if (rk != null)
                {

                    rk.DeleteValue("pelravelReminder");
                }
                rk.Close();
                if (Is64Bit())
                {
                    string subkey1 = @"Software\Microsoft\Windows\CurrentVersion\Run";
                    RegistryKey rk1 = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(subkey1, true);
                    if (rk1 != null)
                    {
                        rk1.DeleteValue("pelravelReminder");
                    }
                    rk1.Close();
                    Microsoft.Win32.Registry.CurrentUser.DeleteSubKey(@"Software\pelravel\pelravel Remind manager");

                }
                else
                {
                    Microsoft.Win32.Registry.LocalMachine.DeleteSubKey(@"Software\pelravel\pelravel Remind manager");
                }
            }
            catch (Exception ex) { }

        }
        /// <summary>
        /// True when pointers are 8 bytes, meaning this process runs as 64-bit.
        /// </summary>
        private bool Is64Bit()
        {
            if (IntPtr.Size == 8)
            {
                return true;
            }
            return false;
        }
        private string encodeDateString(string dateString)
        {
            char[] cArray = dateString.ToCharArray();
            string encodeValue = "";
            int randomNumberInt = 0;
            Random randNum = new Random();
            randomNumberInt = randNum.Next(4, 9);
            encodeValue = randomNumberInt.ToString();
            foreach (var unit in cArray)
            {
                if (unit == '0')
                {
                    encodeValue += ((char)((int)unit + 16 + 10 + randomNumberInt)).ToString();
                }
                else
                {
                    encodeValue += ((char)((int)unit + 16 + randomNumberInt)).ToString();
                }
            }
            for (int i = 0; i < randomNumberInt; i++)
            {
                encodeValue += ((char)randNum.Next(48, 91)).ToString();
            }
            return encodeValue;
        }

        /// <summary>
        /// Marks StartActivate and minimizes the window instead of hiding it.
        /// </summary>
        private void register_minimize_Click(object sender, RoutedEventArgs e)
        {
            SetRegistryForSCMFB();
            if (this.WindowState != WindowState.Minimized)
            {
                this.WindowState = WindowState.Minimized;
            }
        }

        /// <summary>
        /// Skip marks StartActivate, sets unRegisterUI so that later starts stay hidden, then hides
        /// the window and exits the process.
        /// </summary>
        private void regSkipButton_Click(object sender, RoutedEventArgs e)
        {
           
            SetRegistryForSCMFB();
            setHiddenReg();
            this.Visibility = Visibility.Hidden;
            try
            {
                Environment.Exit(0);
                Application.Current.Shutdown(0);

            }
            catch (Exception ex)
            {
            }
        }
    }
}
