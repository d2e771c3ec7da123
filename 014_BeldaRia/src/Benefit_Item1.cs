/*
 * A user control that shows text through the Benefit_ItemText1 dependency property. During
 * construction it reads the BIOS product name from the registry and paints its ellipse red when
 * that name starts with one of the listed prefixes; any other machine keeps the XAML colour.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;

namespace BeldaRia
{
    /// <summary>
    /// Benefit_Item1.xaml 的交互逻辑
    /// </summary>
    public partial class Benefit_Item1 : UserControl
    {
        private string subkey = "";
        private bool applyDefaultUI = true;

        public Benefit_Item1()
        {
            InitializeComponent();
            CheckModelToApplyUI();
        }

        /// <summary>
        /// Registered so the text can be set or bound from XAML; no default value or change
        /// callback is given.
        /// </summary>
        public static readonly DependencyProperty Benefit_ItemText1Property = DependencyProperty.Register("Benefit_ItemText1", typeof(String), typeof(Benefit_Item1));

        public String Benefit_ItemText1
        {
            get { return (String)GetValue(Benefit_ItemText1Property); }
            set { SetValue(Benefit_ItemText1Property, value); }
        }

        private void CheckModelToApplyUI()
        {
            RegistryKey regKey = Registry.LocalMachine;
            subkey = "HARDWARE\\DESCRIPTION\\SYSTEM\\BIOS";
            // The key is opened read-only; a missing key or a missing SystemProductName value
            // leaves the ellipse unchanged.
            regKey = regKey.OpenSubKey(subkey, false);
            if (regKey != null && regKey.GetValue("SystemProductName") != null)
            {
                String systemProductName = regKey.GetValue("SystemProductName").ToString().ToLower();
                // Matching is done on the lower-cased name, so "VR-Test" becomes "vr-test" and
                // matches the "vr" prefix.
                if (systemProductName.StartsWith("g") || systemProductName.StartsWith("ag") || systemProductName.StartsWith("gaming") || systemProductName.StartsWith("nightblade") || systemProductName.StartsWith("vortex") || systemProductName.StartsWith("vr"))
                {
                    SolidColorBrush b = new SolidColorBrush();
                    //Color [226,0,18] dragon red
                    b.Color = Color.FromRgb(226, 0, 18);
                    benefit_ellipse1.Fill = b;
                }
                regKey.Close();
            }
        }
    }
}
