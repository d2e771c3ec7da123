/*
 * Chooses between a six-mode intro panel and an audio-mode intro panel from the LED chip type read
 * at construction, and shows the app version. Closing only hides the control.
 */
using LEDBarLibrary;
using System.Windows;
using System.Windows.Controls;

namespace GamingCenter.CtrlIntroduction.Control
{
    /// <summary>
    /// Interaction logic for MysticLightIntroSixMode.xaml
    /// </summary>
    public partial class MysticLightIntroSixMode : UserControl
    {
        public MysticLightIntroSixMode()
        {
            InitializeComponent();
            UpdateUI_LayoutSetting();
        }

        private void UpdateUI_LayoutSetting()
        {
            // The string comparison is exact and case-sensitive, so any other chip string,
            // including null, shows the audio-mode panel.
            if (LEDUtil.GetChipType() == "Elmerex_B910")
            {
                SixModeIntroPanel.Visibility = Visibility.Visible;
                AudioModeIntroPanel.Visibility = Visibility.Hidden;
            }
            else
            {
                SixModeIntroPanel.Visibility = Visibility.Hidden;
                AudioModeIntroPanel.Visibility = Visibility.Visible;
            }

            VersionLabel.Text = "Version: " + AppSetting.GetAppVersion();
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Hidden;
        }
    }
}
