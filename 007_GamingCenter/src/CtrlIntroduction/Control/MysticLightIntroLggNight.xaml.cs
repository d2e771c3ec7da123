/*
 * Shows a night-mode intro page whose only setup is writing the application version into its
 * label. The close button hides the control rather than removing it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace GamingCenter.CtrlIntroduction.Control
{
    /// <summary>
    /// Interaction logic for MysticLightIntroNightMode.xaml
    /// </summary>
    public partial class MysticLightIntroNightMode : UserControl
    {
        public MysticLightIntroNightMode()
        {
            InitializeComponent();
            UpdateUI_LayoutSetting();
        }

        private void UpdateUI_LayoutSetting()
        {
            VersionLabel.Text = "Version: " + AppSetting.GetAppVersion();
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Hidden;
        }
    }
}
