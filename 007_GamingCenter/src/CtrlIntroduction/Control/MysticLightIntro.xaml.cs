/*
 * Shows a mode-intro panel chosen by whether the LED hardware reports MCU support. It also applies
 * a language-specific top margin to the sleep title and displays the app version. All of this runs
 * once in the constructor; the close button only hides the control.
 */
using LEDBarLibrary;
using System;
using System.Windows;
using System.Windows.Controls;

namespace GamingCenter.CtrlIntroduction.Control
{
    /// <summary>
    /// Interaction logic for MysticLightIntro.xaml
    /// </summary>
    public partial class MysticLightIntro : UserControl
    {
        public MysticLightIntro()
        {
            InitializeComponent();

            UpdateUI_LayoutSetting();
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Hidden;
        }

        private void UpdateUI_LayoutSetting()
        {
            // Exactly one panel is visible: eight-mode when supported, four-mode otherwise.
            if (LEDUtil.IsSupportMCU())
            {
                EightModeIntroPanel.Visibility = Visibility.Visible;
                FourModeIntroPanel.Visibility = Visibility.Hidden;
            }
            else
            {
                EightModeIntroPanel.Visibility = Visibility.Hidden;
                FourModeIntroPanel.Visibility = Visibility.Visible;
            }

            string sValue = MultiLanguage.SettingProvider.FindString(MultiLanguage.SettingProvider.Setting.MysticLightInSleepMargeTop);
            if (!sValue.Equals(string.Empty))
            {
                double tp = Convert.ToDouble(sValue);
                // Only the top margin comes from settings and the left margin stays at 600; for
                // example, "40" gives Thickness(600, 40, 0, 0).
                InSleepTitle.Margin = new Thickness(600, tp, 0, 0);
            }

            VersionLabel.Text = "Version: " + AppSetting.GetAppVersion();
        }
    }
}
