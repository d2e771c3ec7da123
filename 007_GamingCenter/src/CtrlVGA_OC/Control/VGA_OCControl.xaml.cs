/*
 * A WPF user control that shows shortcut panels for a fixed set of external applications and
 * launches them. UpdateUI_Control shows a panel only when that application's executable exists,
 * and for two of them only when the gaming utility setting is also on. It runs at construction and
 * again on every Select. The mouse-enter handler reads the button's Tag, places the intro popup
 * above or below according to the pointer's height in ButtonPanel, and fills the popup's name,
 * text and preview image. The click handlers pass the stored paths to VGAOCSetting.LaunchApp,
 * which starts nothing if the file has gone.
 */
using GamingCenter.CtrlVGA_OC.Helper;
using GamingCenter.Helper;
using GamingCenter.Interface;
using GamingCenter.MultiLanguage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace GamingCenter.CtrlVGA_OC.Control
{
    /// <summary>
    /// Interaction logic for VGA_OCControl.xaml
    /// </summary>
    public partial class VGA_OCControl : System.Windows.Controls.UserControl, IControl, IVGA_OC
    {
        /// <summary>
        /// Pack URIs of the preview images. ChangeAppIntroduction builds a new BitmapImage from one
        /// of these on each hover.
        /// </summary>
        private readonly string GamingAppPreview = "pack://application:,,,/GamingCenter;component/CtrlVGA_OC/Resource/Image/GamingApp.png";
        private readonly string XSplitPreview = "pack://application:,,,/GamingCenter;component/CtrlVGA_OC/Resource/Image/XSplit.png";
        private readonly string DragonEyePreview = "pack://application:,,,/GamingCenter;component/CtrlVGA_OC/Resource/Image/DragonEye.png";
        private readonly string LanManagerPreview = "pack://application:,,,/GamingCenter;component/CtrlVGA_OC/Resource/Image/GamiingLANManager.png";
        private readonly string MouseMasterPreview = "pack://application:,,,/GamingCenter;component/CtrlVGA_OC/Resource/Image/MouseMaster.png";
        private readonly string GamingHotkeyPreview = "pack://application:,,,/GamingCenter;component/CtrlVGA_OC/Resource/Image/GamingHotkey.png";
        private readonly string BurnRecoveryPreview = "pack://application:,,,/GamingCenter;component/CtrlVGA_OC/Resource/Image/BurnRecovery.png";

        public VGA_OCControl()
        {
            InitializeComponent();
            // Visibility is computed here so the panels match the installed applications before
            // the first Select call.
            UpdateUI_Control();
        }

        #region Public Function
        public void Select()
        {
            // Re-running the existence checks picks up applications installed or removed since the
            // control was last shown.
            UpdateUI_Control();
        }
        public void Unselect()
        {

        }
        public void Close()
        {

        }

        public void SetOC(string mode)
        {
            // The mode argument is not read; the call only shows this message box.
            MessageBox.Show("GamingApp has been obsoleted, please contact RD change method for you");
		}


        #endregion


        #region Private Function

        private void UpdateUI_Control()
        {
            // This panel is collapsed unconditionally, whatever is installed.
            GamingAppPanel.Visibility = Visibility.Collapsed;

            // Besides testing, CheckXSplitExist can switch VGAOCSetting.XSplitPath to the fallback
            // location, so the XSplit click handler later launches whichever file was found.
            if (VGAOCSetting.CheckXSplitExist())
            {
                XSplitPanel.Visibility = Visibility.Visible;
            }
            else
            {
                XSplitPanel.Visibility = Visibility.Collapsed;
            }

            if (VGAOCSetting.CheckDragonEyeExist())
            {
                DragonEyePanel.Visibility = Visibility.Visible;
            }
            else
            {
                DragonEyePanel.Visibility = Visibility.Collapsed;
            }

            if (VGAOCSetting.CheckLANManagerExist())
            {
                LANManagerPanel.Visibility = Visibility.Visible;
            }
            else
            {
                LANManagerPanel.Visibility = Visibility.Collapsed;
            }

            // MouseMaster and GamingHotkey need both the gaming utility setting and the
            // executable. CheckSupport.CheckAppExist applies the same rule. When the executable
            // exists, the check also creates C:\AIO.
            if (AppSetting.GetGamingUtilityValue() && VGAOCSetting.CheckMouseMasterExist())
            {
                MouseMasterPanel.Visibility = Visibility.Visible;
            }
            else
            {
                MouseMasterPanel.Visibility = Visibility.Collapsed;
            }

            if (AppSetting.GetGamingUtilityValue() && VGAOCSetting.CheckGamingHotkeyExist())
            {
                GamingHotkeyPanel.Visibility = Visibility.Visible;
            }
            else
            {
                GamingHotkeyPanel.Visibility = Visibility.Collapsed;
            }

            if (VGAOCSetting.CheckBurnRecoveryExist())
            {
                BurnRecoveryPanel.Visibility = Visibility.Visible;
            }
            else
            {
                BurnRecoveryPanel.Visibility = Visibility.Collapsed;
            }
        }

        private void UpdateUI_LayoutSetting()
        {
        }
        #endregion

        #region UI event
        private void GamingAppShortcutBtn_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("GamingApp has been obsoleted, please contact RD change method for you");
        }

        private void XSplitShortcutBtn_Click(object sender, RoutedEventArgs e)
        {
            // Uses XSplitPath as it stands after the last CheckXSplitExist call.
            VGAOCSetting.LaunchApp(VGAOCSetting.XSplitPath);
        }

        private void DragonEyeShortcutBtn_Click(object sender, RoutedEventArgs e)
        {
            VGAOCSetting.LaunchApp(VGAOCSetting.DragonEyePath);
        }
        private void ShortcutBtn_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Assumes the sender is a Button whose Tag is set. The Tag text picks the case in
            // ChangeAppIntroduction.
            Button btn = sender as Button;

            // The position is measured relative to ButtonPanel, because ChangeIntroBackground
            // compares its Y value with a fixed threshold.
            Point p = e.GetPosition(this.ButtonPanel);
            ChangeIntroBackground(p.X, p.Y);
            ChangeAppIntroduction(btn.Tag.ToString());

            // Placement and content are set before the popup opens, so it appears at the chosen
            // spot with the new text.
            PopupIntro.IsOpen = true;
        }

        /// <summary>
        /// Maps a Tag value to localized intro text, a preview image and a display name. The name
        /// defaults to the tag itself, but four cases use the visible label text instead. For an
        /// unknown tag, the text stays empty, the previous image stays, and the tag is shown as the
        /// name.
        /// </summary>
        private void ChangeAppIntroduction(string AppName)
        {
            string introText = string.Empty;
            // Only the GamingApp case fills pic1. For every other case the second part is empty,
            // so IntroText ends in a bare newline.
            string pic1 = string.Empty;
            string introName = AppName;
            switch (AppName)
            {
                case "GamingApp":

                    introText = LanguageProvider.FindString(LanguageProvider.ResourceType.VGA_OCIntro1);
                    pic1 = LanguageProvider.FindString(LanguageProvider.ResourceType.VGA_OCIntro2);
                    IntroImage.Source = new BitmapImage(new System.Uri(GamingAppPreview));
                    break;
                case "XSplit":

                    introText = LanguageProvider.FindString(LanguageProvider.ResourceType.XSplitIntro2);
                    IntroImage.Source = new BitmapImage(new System.Uri(XSplitPreview));
                    break;
                case "DragonEye":

                    introText = LanguageProvider.FindString(LanguageProvider.ResourceType.DragonEyeIntro);
                    IntroImage.Source = new BitmapImage(new System.Uri(DragonEyePreview));
                    introName = DragonEyeText.Text;
                    break;
                case "GamingLANManager":
                    introText = LanguageProvider.FindString(LanguageProvider.ResourceType.GamingLANManagerIntro);
                    IntroImage.Source = new BitmapImage(new System.Uri(LanManagerPreview));
                    break;
                case "MouseMaster":
                    introText = LanguageProvider.FindString(LanguageProvider.ResourceType.MouseMasterIntro);
                    IntroImage.Source = new BitmapImage(new System.Uri(MouseMasterPreview));
                    introName = MouseMasterText.Text;
                    break;
                case "GamingHotkey":
                    introText = LanguageProvider.FindString(LanguageProvider.ResourceType.GamingHotkeyIntro);
                    IntroImage.Source = new BitmapImage(new System.Uri(GamingHotkeyPreview));
                    introName = GamingHotkeyText.Text;
                    break;
                case "BurnRecovery":
                    introText = LanguageProvider.FindString(LanguageProvider.ResourceType.BurnRecoveryIntro);
                    IntroImage.Source = new BitmapImage(new System.Uri(BurnRecoveryPreview));
                    introName = BurnRecoveryText.Text;
                    break;
            }

            IntroName.Text = introName;
            IntroText.Text = introText + "\n" + pic1;
        }

        /// <summary>
        /// Example: y = 150 gives margin top 245 and the top placement target; y = 300 gives 449
        /// and the bottom target. At exactly y = 203 neither branch runs, and the popup keeps its
        /// previous margin and target.
        /// </summary>
        private void ChangeIntroBackground(double x, double y)
        {
            if (y < 203)
            {
                PopupIntro.Margin = new System.Windows.Thickness(0, 245, 0, 0);
                PopupIntro.PlacementTarget = TopPopupPlacementTarget;
            }
            else if (y > 203)
            {
                PopupIntro.Margin = new System.Windows.Thickness(0, 449, 0, 0);
                PopupIntro.PlacementTarget = BottomPopupPlacementTarget;
            }
        }
        private void GamingAppShortcutBtn_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Closes the intro popup opened by ShortcutBtn_MouseEnter.
            PopupIntro.IsOpen = false;
        }

        private void LANManagerShortcutBtn_Click(object sender, RoutedEventArgs e)
        {
            VGAOCSetting.LaunchApp(VGAOCSetting.LANManagerPath);
        }

        private void MouseMasterShortcutBtn_Click(object sender, RoutedEventArgs e)
        {
            // MouseMaster gets the argument "/AIO", while GamingHotkey below gets "AIO" without
            // the slash. Both executables go through the existence checks, which create C:\AIO.
            VGAOCSetting.LaunchApp(VGAOCSetting.MouseMasterPath, "/AIO");
        }

        private void GamingHotkeyShortcutBtn_Click(object sender, RoutedEventArgs e)
        {
            VGAOCSetting.LaunchApp(VGAOCSetting.GamingHotkeyPath, "AIO");
        }

        private void BurnRecoveryShortcutBtn_Click(object sender, RoutedEventArgs e)
        {
            VGAOCSetting.LaunchApp(VGAOCSetting.BurnRecoveryPath);
        }

        #endregion

    }
}
