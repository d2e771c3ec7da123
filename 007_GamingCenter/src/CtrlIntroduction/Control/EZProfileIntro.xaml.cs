/*
 * Shows an intro page whose layout depends on whether a VR device is enabled. The intro video
 * plays only in the non-VR case. The video source is assigned each time the control becomes
 * visible and cleared when it is closed, so the media is loaded only while the page is shown. At
 * construction, the text font size comes from a language setting and the version label from the
 * app setting.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GamingCenter.MultiLanguage;
using LEDBarLibrary;

namespace GamingCenter.CtrlIntroduction.Control
{
    /// <summary>
    /// Interaction logic for EZProfileIntro.xaml
    /// </summary>
    public partial class EZProfileIntro : UserControl
    {
        public EZProfileIntro()
        {
            InitializeComponent();

            // The panel choice is made here once, but the method is public, so it can be rerun
            // when the device state changes.
            UpdateUI_DeviceChange();
            UpdateUI_LayoutSetting();
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            // Hiding also raises IsVisibleChanged. The source is cleared only in non-VR mode,
            // which is the same case where it was set.
            this.Visibility = Visibility.Hidden;

            // dispose most effect resource
            if (!LEDBarSetting.GetVRDeviceEnable())
                this.EZProfileIntroMedia.Source = null;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // This handler runs on both show and hide, so only the visible case loads and starts
            // the video. The path is built from the application base directory.
            if (this.Visibility == Visibility.Visible)
            {
                // effect, we want the animation
                if (!LEDBarSetting.GetVRDeviceEnable())
                {
                    this.EZProfileIntroMedia.Source = new Uri(AppDomain.CurrentDomain.BaseDirectory + @"Resource\Media\EZProfile_Intro.mp4", UriKind.RelativeOrAbsolute);
                    this.EZProfileIntroMedia.Play();
                }
            }
        }

        private void UpdateUI_LayoutSetting()
        {
            string introTextSize = SettingProvider.FindString(SettingProvider.Setting.EZProfileIntroTextFontSize);
            if (!introTextSize.Equals(string.Empty))
            {
                double fontSize = Convert.ToDouble(introTextSize);
                this.introText.FontSize = fontSize;
            }

            VersionLabel.Text = "Version: " + AppSetting.GetAppVersion();
        }

        public void UpdateUI_DeviceChange()
        {
            if (LEDBarSetting.GetVRDeviceEnable())
            {
                EZProfileIntroPanel.Visibility = Visibility.Hidden;
                VRreadyIntroPanel.Visibility = Visibility.Visible;
            }
            else
            {
                EZProfileIntroPanel.Visibility = Visibility.Visible;
                VRreadyIntroPanel.Visibility = Visibility.Hidden;
            }

        }
    }
}
