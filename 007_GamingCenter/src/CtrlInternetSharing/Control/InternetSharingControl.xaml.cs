using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using GamingCenter.Interface;

namespace GamingCenter.CtrlInternetSharing.Control
{
    /// <summary>
    /// Internet Sharing: a Wi-Fi hosted network with the saved name and key, started and stopped
    /// through netsh; its state is polled while the page is shown.
    /// </summary>
    public partial class InternetSharingControl : UserControl, IControl
    {
        private readonly HintModel hint = new HintModel();
        private readonly SharingStatusUpdater updater = new SharingStatusUpdater();

        public InternetSharingControl()
        {
            InitializeComponent();
            DataContext = hint;
        }

        public void Init()
        {
            string ssid = string.Empty, target = string.Empty;
            KeyBox.Password = InternetSharingSetting.GetPassword(ref ssid, ref target);
            SsidBox.Text = ssid;
            DeviceList.ItemsSource = NetworkInterface.GetAllNetworkInterfaces()
                .Where(nic => !NetshCommand.IsPrivateSharingDevice(nic.Description)).Select(nic => nic.Name).ToList();
            DeviceList.SelectedItem = target;
            updater.OnStatusUpdated += sharing => Dispatcher.Invoke(() => ShowStatus(sharing));
            updater.Init();
        }

        public void Select()
        {
            updater.Start();
        }

        public void Unselect()
        {
            updater.Pause();
        }

        public void Close()
        {
            updater.Close();
        }

        private void ShowStatus(bool sharing)
        {
            StatusText.Text = sharing ? "Sharing" : "Not sharing";
        }

        private void BtnStart_Click(object sender, RoutedEventArgs e)
        {
            string ssid = SsidBox.Text, key = KeyBox.Password, target = DeviceList.SelectedItem as string ?? string.Empty;
            bool ssidError = ssid.Length < 1 || ssid.Length > 32, keyError = key.Length < 8 || key.Length > 63;
            hint.SetHintVisibility(ssidError, keyError);
            if (ssidError || keyError)
                return;
            InternetSharingSetting.Save(ssid, key, target);
            RunNetsh(NetshCommand.GetSetupCmd(ssid, key) + " & " + NetshCommand.GetStartCMD(), NetshCommand.CheckHotspotEnable);
        }

        private void BtnStop_Click(object sender, RoutedEventArgs e)
        {
            RunNetsh(NetshCommand.GetStopCMD(), NetshCommand.CheckHotspotDisable);
        }

        /// <summary>Runs netsh off the UI thread and shows whether its answer tells of success.</summary>
        private void RunNetsh(string command, System.Func<string, bool> succeeded)
        {
            IsEnabled = false;
            Task.Run(() =>
            {
                var info = new ProcessStartInfo("cmd.exe", "/c " + command)
                {
                    UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true
                };
                string output;
                using (Process process = Process.Start(info))
                {
                    output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                }
                return succeeded(output);
            }).ContinueWith(task => Dispatcher.Invoke(() =>
            {
                IsEnabled = true;
                StatusText.Text = !task.IsFaulted && task.Result ? "Done" : "Failed";
            }));
        }
    }
}
