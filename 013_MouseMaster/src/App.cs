/*
 * Decides at startup whether the app may run, then shows its main window. Before any check it
 * merges the language resource dictionary. It then exits unless it got exactly the argument
 * "/AIO", the WMI product name matches the fixed list, and no other process of the same name is
 * running. The window opens hidden from the taskbar.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Management;
using MouseMaster;

namespace MouseMaster
{
	public partial class App : Application
	{
		private void Application_Startup(object sender, StartupEventArgs e)
		{
			SetLanguageDictionary();
			if (e.Args != null) {
				if (e.Args.Length == 1) {
					if (!e.Args[0].Equals("/AIO")) {
						CloseAPP();
					}
				} else {
					CloseAPP(); }
			} else {
				CloseAPP(); }
			// CloseAPP ends the process at once, so any failed check stops the rest of this
			// method.
			if(CheckSupport() == false) {
				CloseAPP();
			}

			// The count includes this process, so more than one means another copy is already
			// running.
			var appProc = System.Diagnostics.Process.GetProcessesByName("MouseMaster");
			if(appProc.Length > 1)
			{
				CloseAPP();
			}

			MainWindow window = new MainWindow();
			window.ShowInTaskbar = false;
			window.Show();
		}

		public static void CloseAPP()
		{
			// Exit code 0 is returned even when startup is refused.
			Environment.Exit(0);
		}

		private bool CheckSupport()
		{
			bool isSupported = false;
			string[] supportedComputer = {
										"B250 Gaming Nightblade MIB (MS-B090)",
										"MS-B9061",
										"H110 Gaming Trident 3 (MS-B906)",
										"B250 Gaming Aegis 3 (MS-B907)",
										"B250 Gaming Nightblade MI3 (MS-B908)",
										"Z270 Gaming Aegis X3 (MS-B909)",
										"B250 Gaming Nightblade 3 (MS-B910)",
										"Z270 Gaming Aegis Ti3 (MS-B912)" };
			// Stays empty if the WMI query throws or finds no Name, and an empty name matches no
			// entry, so support is false.
			string nameMB = "";
			try
			{
				var wmi = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_ComputerSystemProduct");
				foreach (ManagementObject wmiObject in wmi.Get())
				{
					if (wmiObject["Name"] != null)
					{
						nameMB = wmiObject["Name"].ToString();
						break;
					}
				}
			}
			catch { }

			foreach (string classCheck in supportedComputer)
			{
				// The whole string must match, ignoring case, so "ms-b9061" passes but a name with
				// extra text does not.
				if (nameMB.Equals(classCheck, StringComparison.InvariantCultureIgnoreCase))
				{
					isSupported = true;
					break;
				}
			}
			return isSupported;
		}

		private void SetLanguageDictionary()
		{
			ResourceDictionary dict = new ResourceDictionary();
			try
			{
				dict.Source = new Uri("Langs\\1033.xaml", UriKind.Relative);
			}
			catch (Exception)
			{
			}
			// The dictionary is merged only when a Source was set, and otherwise the app runs
			// without it.
			if (dict.Source != null)
			{
				this.Resources.MergedDictionaries.Add(dict);
				return;
			}
		}
	}
}
