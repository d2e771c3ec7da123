/*
 * Shows one of five preview grids chosen by ImageType and sets the localized caption over the
 * preview side. It also places the captions and the preview panel for either a monitor layout or a
 * normal layout. The constructor applies the type at once and ChangeImage applies a new one later;
 * both run the same switch. That switch makes exactly one grid visible, or none for None.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using GamingCenter.MultiLanguage;

namespace GamingCenter.ScenaMax.Control
{
    /// <summary>
    /// ShowImageControl.xaml 的互動邏輯
    /// </summary>
    public partial class ShowImageControl : UserControl
    {
        /// <summary>
        /// EyecareM, FPS and RPG use the monitor layout. Eyecare, Gaming and None use the normal
        /// layout.
        /// </summary>
        public enum ImageType
        {
            None,
            Gaming,
            Eyecare,
            FPS,
            RPG,
            EyecareM,
        }

        public ShowImageControl(ImageType type)
        {
            InitializeComponent();
            this.UpdateUI(type);
        }

        /// <summary>
        /// Can be called any number of times on the same instance. No state is kept apart from the
        /// controls themselves.
        /// </summary>
        public void ChangeImage(ImageType type) 
        {
            this.UpdateUI(type);
        }

        /// <summary>
        /// Every case sets all five grid visibilities, so the result never depends on the type
        /// shown before.
        /// </summary>
        private void UpdateUI(ImageType type)
        {
            switch (type)
            {
                case ImageType.Eyecare:
                    // Eye-care captions add the reduce-blue-light text in parentheses after the
                    // effect text. EyecareM builds the same caption.
                    this.lbPreview.Content = LanguageProvider.FindString(LanguageProvider.ResourceType.ScenaMaxPersonalMovieModeEffect) + " (" + LanguageProvider.FindString(LanguageProvider.ResourceType.ScenaMaxPersonalReduceBlueLight) + ")";
                    this.gdEyecare.Visibility = Visibility.Visible;
                    this.gdGaming.Visibility = Visibility.Collapsed;
                    this.gdFPS.Visibility = Visibility.Collapsed;
                    this.gdRPG.Visibility = Visibility.Collapsed;
                    this.gdEyecareM.Visibility = Visibility.Collapsed;
                    this.UpdateUILayout(false);
                    break;

                case ImageType.Gaming:
                    // Gaming, FPS and RPG show only the effect text.
                    this.lbPreview.Content = LanguageProvider.FindString(LanguageProvider.ResourceType.ScenaMaxPersonalMovieModeEffect);
                    this.gdEyecare.Visibility = Visibility.Collapsed;
                    this.gdGaming.Visibility = Visibility.Visible;
                    this.gdFPS.Visibility = Visibility.Collapsed;
                    this.gdRPG.Visibility = Visibility.Collapsed;
                    this.gdEyecareM.Visibility = Visibility.Collapsed;
                    this.UpdateUILayout(false);
                    break;

                case ImageType.EyecareM:
                    this.lbPreview.Content = LanguageProvider.FindString(LanguageProvider.ResourceType.ScenaMaxPersonalMovieModeEffect) + " (" + LanguageProvider.FindString(LanguageProvider.ResourceType.ScenaMaxPersonalReduceBlueLight) + ")";
                    this.gdEyecare.Visibility = Visibility.Collapsed;
                    this.gdGaming.Visibility = Visibility.Collapsed;
                    this.gdFPS.Visibility = Visibility.Collapsed;
                    this.gdRPG.Visibility = Visibility.Collapsed;
                    this.gdEyecareM.Visibility = Visibility.Visible;
                    this.UpdateUILayout(true);
                    break;

                case ImageType.FPS:
                    this.lbPreview.Content = LanguageProvider.FindString(LanguageProvider.ResourceType.ScenaMaxPersonalMovieModeEffect);
                    this.gdEyecare.Visibility = Visibility.Collapsed;
                    this.gdGaming.Visibility = Visibility.Collapsed;
                    this.gdFPS.Visibility = Visibility.Visible;
                    this.gdRPG.Visibility = Visibility.Collapsed;
                    this.gdEyecareM.Visibility = Visibility.Collapsed;
                    this.UpdateUILayout(true);
                    break;

                case ImageType.RPG:
                    this.lbPreview.Content = LanguageProvider.FindString(LanguageProvider.ResourceType.ScenaMaxPersonalMovieModeEffect);
                    this.gdEyecare.Visibility = Visibility.Collapsed;
                    this.gdGaming.Visibility = Visibility.Collapsed;
                    this.gdFPS.Visibility = Visibility.Collapsed;
                    this.gdRPG.Visibility = Visibility.Visible;
                    this.gdEyecareM.Visibility = Visibility.Collapsed;
                    this.UpdateUILayout(true);
                    break;

                // None, and any value outside the enum, hide every grid and keep the normal
                // layout. They leave lbPreview's caption as it was.
                default:
                    this.gdEyecare.Visibility = Visibility.Collapsed;
                    this.gdGaming.Visibility = Visibility.Collapsed;
                    this.gdFPS.Visibility = Visibility.Collapsed;
                    this.gdRPG.Visibility = Visibility.Collapsed;
                    this.gdEyecareM.Visibility = Visibility.Collapsed;
                    this.UpdateUILayout(false);
                    break;
            }
        }

        /// <summary>
        /// Only the top margin and the panel alignment change. For example, FPS passes true: both
        /// captions sit 230 from the top and the preview panel aligns right. The normal layout uses
        /// 254 and aligns left.
        /// </summary>
        private void UpdateUILayout(bool isMonitor)
        {
            if (isMonitor)
            {
                this.lbOriginal.Margin = new Thickness(0, 230, 0, 0);
                this.lbPreview.Margin = new Thickness(0, 230, 0, 0);
                this.PreviewPanel.HorizontalAlignment = HorizontalAlignment.Right;
                return;
            }

            this.lbOriginal.Margin = new Thickness(0, 254, 0, 0);
            this.lbPreview.Margin = new Thickness(0, 254, 0, 0);
            this.PreviewPanel.HorizontalAlignment = HorizontalAlignment.Left;
        }
    }
}
