/*
 * A popup control that checks internet connectivity through the wininet InternetGetConnectedState
 * call. Try Again hides the popup once a connection is reported, and Cancel hides it in any case.
 * The constructor wires both buttons and chooses the HKLM registry path that the registry helpers
 * share through the subkey field, so it must run before any of them. The helpers read a BootTime
 * value, read or set a Register flag, and encode a date string with a random shift.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace BeldaRia
{
    /// <summary>
    /// No_Internet_Warning_Pop.xaml 的交互逻辑
    /// </summary>
    public partial class No_Internet_Warning_Pop : System.Windows.Controls.UserControl
    {
        [DllImport("wininet.dll")]
        private extern static bool InternetGetConnectedState(out int connectionDescription, int reservedValue);
        private string subkey = "";
        private string languageName = "";
        public No_Internet_Warning_Pop()
        {
            InitializeComponent();
            ucTryAgainButton.Click += new RoutedEventHandler(ucTryAgainButton_Click);
            ucCancelButton.Click += new RoutedEventHandler(ucCancelButton_Click);
            // A 64-bit process (pointer size 8) names the Wow6432Node path directly, because it
            // would otherwise read the 64-bit registry view rather than the 32-bit one.
            if (Is64Bit())
            {
                subkey = "SOFTWARE" + @"\Wow6432Node\PELRAVEL Remind Manager";
            }
            else
            {
                subkey = "SOFTWARE" + @"\MSI Remind Manager";
            }
        }

        private Boolean Is64Bit()
        {
            if (IntPtr.Size == 8)
                return true;
            else
                return false;
        }

        private void ucCancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.Visibility == System.Windows.Visibility.Visible)
            {
                this.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void ucTryAgainButton_Click(object sender, RoutedEventArgs e)
        {
            // If the machine is still offline, the popup simply stays visible.
            if (queryConnected())
            {
                this.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
        /// <summary>
        /// The output is one digit n from 4 to 8, then each input character shifted up by 16+n (by
        /// 26+n for '0'), then n random characters from '0' to 'Z'. For example, "2019" with n = 5
        /// gives the shifted part "GOFN".
        /// </summary>
        private string encodeDateString(String dateString)
        {
            char[] chars = dateString.ToCharArray();
            String encryptStr = "";
            int randomNumber = 0;
            Random random = new Random();
            randomNumber = random.Next(4, 9);
            encryptStr += randomNumber.ToString();
            foreach (char c in chars)
            {
                if (c == '0')
                {
                    encryptStr += ((char)(c + 16 + 10 + randomNumber)).ToString();
                }
                else
                {
                    encryptStr += ((char)(c + 16 + randomNumber)).ToString();
                }

            }
            for (int i = 0; i < randomNumber; i++)
            {
                encryptStr += ((char)random.Next(48, 91)).ToString();
            }
            return encryptStr;
        }
        private string readReg()
        {
            RegistryKey regKey = Registry.LocalMachine;
            regKey = regKey.OpenSubKey(subkey, true);
            if (regKey != null)
            {
                if (regKey.GetValue("BootTime") != null)
                {
                    return regKey.GetValue("BootTime").ToString();
                }
                else
                {
                    // A single space, rather than null or an empty string, signals that the key or
                    // the BootTime value is missing.
                    return " ";
                }
            }
            else
            {
                return " ";
            }

        }
        private void setReg()
        {
            RegistryKey regKey = Registry.LocalMachine;
            regKey = regKey.OpenSubKey(subkey, true);
            // Only an existing Register value is overwritten; the value is never created here.
            if (regKey != null && regKey.GetValue("Register") != null)
            {
                regKey.SetValue("Register", "TRUE");
            }
            if (regKey != null)
            {
                regKey.Close();
            }

        }
        private Boolean checkReg()
        {
            RegistryKey regKey = Registry.LocalMachine;
            regKey = regKey.OpenSubKey(subkey, true);
            if (regKey != null && regKey.GetValue("Register") != null)
            {
                // Only the exact string "FALSE" counts as unregistered; a missing key, a missing
                // value or any other text returns true.
                if ("FALSE" == regKey.GetValue("Register").ToString())
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                if (regKey != null)
                {
                    regKey.Close();
                }
                return true;
            }
        }

        private bool queryConnected()
        {
            int Description = 0;
            // The connection flags written to Description are ignored; only the boolean result is
            // used.
            return InternetGetConnectedState(out Description, 0);
        }
    }
}
