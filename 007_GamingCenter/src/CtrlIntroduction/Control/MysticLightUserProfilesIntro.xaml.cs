/*
 * Code-behind for an introduction panel: after loading its XAML it writes the application version
 * into VersionLabel, and its close button hides the whole control by collapsing it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace GamingCenter.CtrlIntroduction.Control
{
    /// <summary>
    /// MysticLightUserProfilesIntro.xaml 的互動邏輯
    /// </summary>
    public partial class MysticLightUserProfilesIntro : UserControl
    {
        public MysticLightUserProfilesIntro()
        {
            InitializeComponent();
            UpdateUI_LayoutSetting();
        }

        void UpdateUI_LayoutSetting()
        {
            VersionLabel.Text = "Version: " + AppSetting.GetAppVersion();
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {            
            // The control stays in the visual tree while collapsed and gives up its layout space,
            // so setting Visibility back shows it again.
            this.Visibility = System.Windows.Visibility.Collapsed;
        }
    }
}
