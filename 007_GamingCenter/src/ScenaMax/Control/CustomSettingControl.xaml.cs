/*
 * Edits a custom color preview for each color channel. Four sliders (gamma, contrast, brightness,
 * level) show values held by the manager passed to the constructor, and radio buttons pick the
 * channel: all, red, green or blue. Picking a channel records it in the manager, loads that
 * channel's stored values from one of three tables, swaps the panel background and pushes the
 * values back as a preview. Slider moves apply the preview live. Listeners on OnSettingChanged are
 * called only on mouse release, on reset, or on a user channel click that leaves the setting
 * modified.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using static GamingCenter.ScenaMax.ScenaMaxManager;
using GamingCenter.ScenaMax;
using System.Windows.Threading;

namespace GamingCenter.ScenaMax.Control
{
    /// <summary>
    /// CustomSettingControl.xaml 的互動邏輯
    /// </summary>
    public partial class CustomSettingControl : UserControl
    {
        /// <summary>
        /// These four properties read the sliders directly, so they always report the current
        /// positions and keep no copy.
        /// </summary>
        public double GammaValue
        {
            get
            {
                return this.sliderGamma.Value;
            }
        }

        public double ContrastValue
        {
            get
            {
                return this.sliderContrast.Value;
            }
        }

        public double BrightnessValue
        {
            get
            {
                return this.sliderBrightness.Value;
            }
        }

        public double LevelValue
        {
            get
            {
                return this.sliderLevel.Value;
            }
        }

        public delegate void dlg_OnSettingChanged();

        /// <summary>
        /// One background per channel: 1 is for all, 2 for red, 3 for green and 4 for blue, in the
        /// same order as the radio button checks in buttonRGB_Click.
        /// </summary>
        private readonly string TabBackground_1 = "pack://application:,,,/GamingCenter;component/CtrlScenaMax/Resource/Image/gaming center_ScenaMax_personal_bg_1.png";
        private readonly string TabBackground_2 = "pack://application:,,,/GamingCenter;component/CtrlScenaMax/Resource/Image/gaming center_ScenaMax_personal_bg_2.png";
        private readonly string TabBackground_3 = "pack://application:,,,/GamingCenter;component/CtrlScenaMax/Resource/Image/gaming center_ScenaMax_personal_bg_3.png";
        private readonly string TabBackground_4 = "pack://application:,,,/GamingCenter;component/CtrlScenaMax/Resource/Image/gaming center_ScenaMax_personal_bg_4.png";

        private ScenaMaxManager ScenaMngr;
        public dlg_OnSettingChanged OnSettingChanged;
        /// <summary>
        /// Starts true, so sliderValueChanged ignores slider changes until the first
        /// buttonRGB_Click has loaded values and cleared the flag.
        /// </summary>
        private bool isInColorChange = true;
        public CustomSettingControl(ScenaMaxManager scenaMngr)
        {
            this.InitializeComponent();
            this.ScenaMngr = scenaMngr;
        }

        /// <summary>
        /// Syncs the control to the channel the manager already holds. buttonRGB_Click is passed a
        /// null event so no change is reported. The background is set again afterwards because
        /// buttonRGB_Click picks it from the button that was checked on entry.
        /// </summary>
        public void UpdateUISetting()
        {
            if (this.ScenaMngr.GetPreviewCustomSelectionRGB() == RGBSelection.ALL)
            {
                this.buttonRGB_Click(this.buttonRGBAll, null);
                this.CustomSettingPanel.Background = new ImageBrush(new BitmapImage(new Uri(TabBackground_1)));
            }
            else if(this.ScenaMngr.GetPreviewCustomSelectionRGB() == RGBSelection.RED)
            {
                this.buttonRGB_Click(this.buttonRGBRed, null);
                this.CustomSettingPanel.Background = new ImageBrush(new BitmapImage(new Uri(TabBackground_2)));
            }
            else if(this.ScenaMngr.GetPreviewCustomSelectionRGB() == RGBSelection.GREEN)
            {
                this.buttonRGB_Click(this.buttonRGBGreen, null);
                this.CustomSettingPanel.Background = new ImageBrush(new BitmapImage(new Uri(TabBackground_3)));
            }
            else if (this.ScenaMngr.GetPreviewCustomSelectionRGB() == RGBSelection.BLUE)
            {
                this.buttonRGB_Click(this.buttonRGBBlue, null);
                this.CustomSettingPanel.Background = new ImageBrush(new BitmapImage(new Uri(TabBackground_4)));
            }
        }

        private void buttonRGB_Click(object sender, RoutedEventArgs e)
        {
            // The background follows whichever button is checked on entry. On a user click that is
            // the sender; on a programmatic call it can still be the earlier button.
            if (this.buttonRGBAll.IsChecked == true)
            {
                this.CustomSettingPanel.Background = new ImageBrush(new BitmapImage(new Uri(TabBackground_1)));
            }
            else if (this.buttonRGBRed.IsChecked == true)
            {
                this.CustomSettingPanel.Background = new ImageBrush(new BitmapImage(new Uri(TabBackground_2)));
            }
            else if (this.buttonRGBGreen.IsChecked == true)
            {
                this.CustomSettingPanel.Background = new ImageBrush(new BitmapImage(new Uri(TabBackground_3)));
            }
            else if (this.buttonRGBBlue.IsChecked == true)
            {
                this.CustomSettingPanel.Background = new ImageBrush(new BitmapImage(new Uri(TabBackground_4)));
            }

            RadioButton btn = sender as RadioButton;
            // Senders that are not radio buttons, and a control without a manager, stop here after
            // only the background change.
            if (btn == null || this.ScenaMngr == null)
            {
                return;
            }

            // Set before the sliders are loaded so that sliderValueChanged, if reached by these
            // assignments, returns early instead of applying a mix of old and new values.
            this.isInColorChange = true;
            // Tag must hold the integer text of an RGBSelection value; non-numeric text makes
            // Int32.Parse throw.
            this.ScenaMngr.SetPreviewCustomSelectionRGB((RGBSelection)Int32.Parse(btn.Tag.ToString()));


            // Chooses one of three stored tables by name. Each table is indexed first by the
            // channel's integer value, then by 0 to 3 for gamma, contrast, brightness and level.
            // Any other name leaves the sliders unchanged.
            switch (ScenaMaxManager.LastSelectedCustomSetting)
            {
                case "useriso":
                    this.sliderGamma.Value = ScenaMngr._sliderValue[(int)ScenaMngr.GetPreviewCustomSelectionRGB()][0];
                    this.sliderContrast.Value = ScenaMngr._sliderValue[(int)ScenaMngr.GetPreviewCustomSelectionRGB()][1];
                    this.sliderBrightness.Value = ScenaMngr._sliderValue[(int)ScenaMngr.GetPreviewCustomSelectionRGB()][2];
                    this.sliderLevel.Value = ScenaMngr._sliderValue[(int)ScenaMngr.GetPreviewCustomSelectionRGB()][3];
                    break;
                case "useriso1":
                    this.sliderGamma.Value = ScenaMngr._sliderValue1[(int)ScenaMngr.GetPreviewCustomSelectionRGB()][0];
                    this.sliderContrast.Value = ScenaMngr._sliderValue1[(int)ScenaMngr.GetPreviewCustomSelectionRGB()][1];
                    this.sliderBrightness.Value = ScenaMngr._sliderValue1[(int)ScenaMngr.GetPreviewCustomSelectionRGB()][2];
                    this.sliderLevel.Value = ScenaMngr._sliderValue1[(int)ScenaMngr.GetPreviewCustomSelectionRGB()][3];
                    break;
                case "useriso2":
                    this.sliderGamma.Value = ScenaMngr._sliderValue2[(int)ScenaMngr.GetPreviewCustomSelectionRGB()][0];
                    this.sliderContrast.Value = ScenaMngr._sliderValue2[(int)ScenaMngr.GetPreviewCustomSelectionRGB()][1];
                    this.sliderBrightness.Value = ScenaMngr._sliderValue2[(int)ScenaMngr.GetPreviewCustomSelectionRGB()][2];
                    this.sliderLevel.Value = ScenaMngr._sliderValue2[(int)ScenaMngr.GetPreviewCustomSelectionRGB()][3];
                    break;
                default:
                    break;
            }

            // Checked is detached while IsChecked is set so that checking the button here cannot
            // re-enter this method. It is attached again right afterwards.
            btn.Checked -= buttonRGB_Click;
            btn.IsChecked = true;
            btn.Checked += buttonRGB_Click;
            
            this.isInColorChange = false;
            // With loading done, this one call sends all four values to the manager together.
            this.sliderValueChanged();

            // Only user clicks carry event args. Programmatic calls pass null and never notify.
            if (e != null && this.ScenaMngr.IsPreviewCustomSettingModified())
            {
                this.NotifySettingChanged();
            }
        }

        /// <summary>
        /// Restores the defaults (gamma 100, the others 50) and stores them with
        /// SetPreviewCustomValue. It then reselects the all channel, which reloads the sliders from
        /// the stored table with a null event, so the check below is the only notification.
        /// </summary>
        private void buttonReset_Click(object sender, RoutedEventArgs e)
        {
            this.sliderGamma.Value = 100f;
            this.sliderContrast.Value = 50f;
            this.sliderBrightness.Value = 50f;
            this.sliderLevel.Value = 50f;

            this.ScenaMngr.SetPreviewCustomValue(this.sliderGamma.Value, this.sliderContrast.Value, this.sliderBrightness.Value, this.sliderLevel.Value);
            this.buttonRGBAll.IsChecked = true;
            this.buttonRGB_Click(this.buttonRGBAll, null);

            if (this.ScenaMngr.IsPreviewCustomSettingModified())
            {
                this.NotifySettingChanged();
            }
        }
        private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            this.sliderValueChanged();
        }

        /// <summary>
        /// Pushes all four current values to the manager as a live preview. It does not notify
        /// listeners.
        /// </summary>
        private void sliderValueChanged()
        {
            if (this.isInColorChange)
            {
                return;
            }
            if (this.ScenaMngr != null)
            {
                this.ScenaMngr.ApplyPreviewCustomSetting(this.sliderGamma.Value, this.sliderContrast.Value, this.sliderBrightness.Value, this.sliderLevel.Value);
            }
            
        }
        /// <summary>
        /// OnSettingChanged is a public field that may never be assigned, hence the null check.
        /// </summary>
        private void NotifySettingChanged()
        {
            if (this.OnSettingChanged != null)
            {
                this.OnSettingChanged();
            }
        }

        /// <summary>
        /// Notifies on every mouse release without checking for a modification, so listeners hear
        /// once per release rather than on each value step.
        /// </summary>
        private void slider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.NotifySettingChanged();
        }
    }
}
