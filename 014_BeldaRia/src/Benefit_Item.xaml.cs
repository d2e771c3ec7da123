/*
 * A user control that shows text given through the Benefit_ItemText dependency property. While it
 * is being constructed, it turns its ellipse red when the BIOS product name in the registry starts
 * with one of a set of prefixes; otherwise the colour set in XAML stays.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;

namespace BeldaRia
{
    /// <summary>
    /// Benefit_Item.xaml 的交互逻辑
    /// </summary>
    public partial class Benefit_Item : UserControl
    {
        private string subkey = "";
        private bool applyDefaultUI = true;
        public Benefit_Item()
        {
            InitializeComponent();
            CheckModelToApplyUI();
        }

        /// <summary>
        /// Registered so the text can be set or bound from XAML; no default value or change
        /// callback is given.
        /// </summary>
        public static readonly DependencyProperty Benefit_ItemTextProperty = DependencyProperty.Register("Benefit_ItemText", typeof(String), typeof(Benefit_Item));

        public String Benefit_ItemText
        {
            get { return (String)GetValue(Benefit_ItemTextProperty); }
            set { SetValue(Benefit_ItemTextProperty, value); }
        }

        private void CheckModelToApplyUI()
        {
            RegistryKey regKey = Registry.LocalMachine;
            subkey = "HARDWARE\\DESCRIPTION\\SYSTEM\\BIOS";
            // The key is opened read-only; if the key or the SystemProductName value is absent,
            // the check is skipped and the ellipse keeps its XAML colour.
            regKey = regKey.OpenSubKey(subkey, false);
            if (regKey != null&&regKey.GetValue("SystemProductName")!=null)
            {
                String systemProductName = regKey.GetValue("SystemProductName").ToString().ToLower();
                // The name is lower-cased first, so matching ignores case; for example "Gx1"
                // becomes "gx1" and matches on "g".
                if (systemProductName.StartsWith("g") || systemProductName.StartsWith("ag") || systemProductName.StartsWith("gaming") || systemProductName.StartsWith("nightblade") || systemProductName.StartsWith("vortex") || systemProductName.StartsWith("vr"))
                {
                    SolidColorBrush b = new SolidColorBrush();
                    //Color [226,0,18] dragon red
                    b.Color = Color.FromRgb(226, 0, 18);
                    benefit_ellipse.Fill = b;
                }
                regKey.Close();
            }
        }
    }
}
