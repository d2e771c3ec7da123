/*
 * Startup gate and shared display settings for the WPF app. Application_Startup needs exactly one
 * command-line argument, which it keeps in sMode. It then loads the language dictionary, then the
 * theme dictionary, then checks the machine model through WMI. If all three pass, it creates the
 * main window, keeps it in DataCenter and shows it; otherwise the process exits.
 * GetResolutionAndDpi sets the static dScaling for other code to read.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Resources;
using System.Windows.Media;
using System.Management;

namespace DalteVel
{
    public partial class App : Application
    {
        /// <summary>
        /// Stays 1 until GetResolutionAndDpi is called.
        /// </summary>
        public static double dScaling = 1;
        public static System.Windows.Size WindowViewSize = new System.Windows.Size(820, 650);
        public static string sMode = String.Empty;
        /// <summary>
        /// Both loaders reuse this field; each loaded dictionary is added to the merged list, so
        /// reassigning the field does not remove an earlier one.
        /// </summary>
        private static ResourceDictionary resourceDictionary = new ResourceDictionary();
        /// <summary>
        /// Check_AIO_Support needs an exact match with String.Equals, which is ordinal and
        /// case-sensitive.
        /// </summary>
        public static String[] AIO_SupportList = { "B250 Gaming Nightblade MIB (MS-B090)","MS-B9061","H110 Gaming Trident 3 (MS-B906)",
                                                     "B250 Gaming Aegis 3 (MS-B907)","B250 Gaming Nightblade MI3 (MS-B908)","Z270 Gaming Aegis X3 (MS-B909)",
                                                     "B250 Gaming Nightblade 3 (MS-B910)","Z270 Gaming Aegis Ti3 (MS-B912)"
                                                 };
     
        // For WPF/Win32/Computer Interact
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private static extern ushort GetSystemDefaultLangID();

        /// <summary>
        /// Check whether the machine model is supported
        /// </summary>
        private Boolean Check_AIO_Support()
        {
            string _Product_Name = string.Empty;
            try
            {
                // Any WMI failure is swallowed by the empty catch, which leaves the name empty so
                // the method returns false.
                ManagementObjectSearcher searcher1 = new ManagementObjectSearcher("root\\CIMV2", "select * from Win32_ComputerSystemProduct");
                foreach (ManagementObject Obj in searcher1.Get())
                {
                    // If WMI returns several instances, the last Name read is kept.
                    _Product_Name = Obj["Name"].ToString();
                }
            } catch { }
            
            if (!String.IsNullOrEmpty(_Product_Name))
            {
                foreach (String _model in AIO_SupportList)
                {
                    if (_model.Equals(_Product_Name)) {
                        return true;
                    }                        
                }
            }
            return false;
        }

        private Boolean Set_Language_Dictionary()
        {
            // The language ID is formatted in decimal, and that number names the dictionary file;
            // for example, ID 1033 gives "/Resources/Langs/1033.xaml".
            DataCenter.Current_LCID = GetSystemDefaultLangID().ToString();
            try
            {
                resourceDictionary = (ResourceDictionary)Application.LoadComponent(new System.Uri("/Resources/Langs/" + DataCenter.Current_LCID + ".xaml", System.UriKind.RelativeOrAbsolute));
            }
            catch
            {
                // A failure in this fallback load is not caught here and leaves
                // Application_Startup.
                resourceDictionary = (ResourceDictionary)Application.LoadComponent(new System.Uri("/Resources/Langs/1033.xaml", System.UriKind.RelativeOrAbsolute));
            }
            Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
            // Always returns true, so at startup only the theme load or the model check can stop
            // the app.
            return true;
        }

        private Boolean Set_GUI_Dictionary()
        {
            try
            {
                resourceDictionary = (ResourceDictionary)Application.LoadComponent(new System.Uri("/Resources/Theme/GamingAPP.xaml", System.UriKind.RelativeOrAbsolute));
            }
            catch
            {
                return false;
            }

            Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
            return true;
        }

        /// <summary>
        /// Uses only the primary screen's pixel width: below 1024 gives 0.3, 1024 to 1920 inclusive
        /// gives 0.5, and anything wider gives 0.6. For example, 1920 gives 0.5 and 2560 gives 0.6.
        /// </summary>
        public static void GetResolutionAndDpi(System.Windows.Media.Visual visual)
        {
            PresentationSource source = PresentationSource.FromVisual(visual);

            if (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width < 1024) {
                dScaling = 0.3;
            } else if (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width >= 1024 &&
                       System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width <= 1920) {
                dScaling = 0.5;
            } else {
                dScaling = 0.6;
            }
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {   
            // Clearing first puts the language dictionary before the theme dictionary, so on a
            // shared key the theme entry, merged later, takes precedence.
            Application.Current.Resources.MergedDictionaries.Clear();
            if (e.Args != null && e.Args.Length == 1) {
                sMode = e.Args[0];
                // The && short-circuits, so a failing step skips the steps after it.
                if (Set_Language_Dictionary () && Set_GUI_Dictionary () && Check_AIO_Support()) {
                    DataCenter._MainWindow = new MainWindow ();
                    DataCenter._MainWindow.Show();
                } else {
                    Environment.Exit(0);
                }
            } else {
                // Both the wrong argument count and a failed check exit with code 0.
                Environment.Exit(0);
            }
        }
    }
}
