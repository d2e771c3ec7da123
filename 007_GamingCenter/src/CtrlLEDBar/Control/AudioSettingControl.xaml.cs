/*
 * Hosts five radio buttons that pick an audio LED bar mode, stores the chosen mode through
 * LEDBarSetting, and sends it as a message. A click and an outside call to SelectMode both go
 * through SwitchMode, which saves and sends the mode, then updates the buttons to match. The
 * Checked handlers are detached while the buttons are set from code, so the update does not loop
 * back into SwitchMode. Each applied mode is then announced through the CheckcurrentMode event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using LEDBarLibrary;

namespace GamingCenter.CtrlLEDBar.Control
{
    /// <summary>
    /// AudioSettingControl.xaml 的互動邏輯
    /// </summary>
    public partial class AudioSettingControl : UserControl
    {

        /// <summary>
        /// Holds the mode last applied; the radio handlers set it, and UpdateUI sets it again.
        /// </summary>
        public LEDBarMsg.Mode CurrentMode;

        public AudioSettingControl()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because the radio buttons exist only once the XAML
            // is loaded.
            AddLedModeCheckedEvent();
        }


        /// <summary>
        /// Lets outside code pick a mode and takes the same path as a user's click, so the mode is
        /// saved, sent and shown.
        /// </summary>
        public void SelectMode(LEDBarMsg.Mode Selected)
        {
            SwitchMode(Selected);
        }
  
        private void SwitchMode(LEDBarMsg.Mode mode)
        {
            // Customize skips saving and sending, so only the buttons and the event are updated.
            if (mode != LEDBarMsg.Mode.Customize)
            {
                LEDBarSetting.SetMode((int)mode);
                LEDBarSetting.SetAudioSettingStatus((int)mode);
                // Sends message 1195 with the mode after LEDBarMsg.Convert maps it.
                LEDBarLibrary.MsgSender.Send(1195, (int)LEDBarMsg.Convert(mode));
            }
            // Without detaching, setting IsChecked in UpdateUI would raise Checked and call
            // SwitchMode again, saving and sending the mode twice.
            RemoveLedModeCheckedEvent();
            UpdateUI(mode);
            AddLedModeCheckedEvent();
        }


        private void AddLedModeCheckedEvent()
        {
            rbtnAudiopop.Checked += RbtnAudiopop_Checked;
            rbtnAudiorap.Checked += RbtnAudiorap_Checked;
            rbtnAudiojazz.Checked += RbtnAudiojazz_Checked;
            rbtnAudioplay.Checked += RbtnAudioplay_Checked;
            rbtnAudiomovie.Checked += RbtnAudiomovie_Checked;
        }

        private void RemoveLedModeCheckedEvent()
        {
            rbtnAudiopop.Checked -= RbtnAudiopop_Checked;
            rbtnAudiorap.Checked -= RbtnAudiorap_Checked;
            rbtnAudiojazz.Checked -= RbtnAudiojazz_Checked;
            rbtnAudioplay.Checked -= RbtnAudioplay_Checked;
            rbtnAudiomovie.Checked -= RbtnAudiomovie_Checked;
        }
        private void UpdateUI(LEDBarMsg.Mode mode)
        {
            CurrentMode = mode;
            switch (CurrentMode)
            {
                case LEDBarMsg.Mode.Audiopop:
                    rbtnAudiopop.IsChecked = true;
                    break;
                case LEDBarMsg.Mode.Audiorap:
                    rbtnAudiorap.IsChecked = true;
                    break;
                case LEDBarMsg.Mode.Audiojazz:
                    rbtnAudiojazz.IsChecked = true;
                    break;
                case LEDBarMsg.Mode.Audioplay:
                    rbtnAudioplay.IsChecked = true;
                    break;
                case LEDBarMsg.Mode.Audiomovie:
                    rbtnAudiomovie.IsChecked = true;
                    break;             
                // Customize, or any mode without a button here, clears all five so no audio preset
                // looks selected.
                default:
                    {
                        rbtnAudiopop.IsChecked = false;
                        rbtnAudiorap.IsChecked = false;
                        rbtnAudiojazz.IsChecked = false;
                        rbtnAudioplay.IsChecked = false;
                        rbtnAudiomovie.IsChecked = false;                       
                    }
                    break;
            }
            OnCheckcurrentmode(CurrentMode);
        }
        /// <summary>
        /// Subscribers get the mode as the boxed sender argument rather than this control, so they
        /// must cast sender to LEDBarMsg.Mode.
        /// </summary>
        public event EventHandler CheckcurrentMode;
        protected virtual void OnCheckcurrentmode(LEDBarMsg.Mode currentmode)
        {
            if (CheckcurrentMode != null)
            {
                CheckcurrentMode(currentmode, EventArgs.Empty);
            }
        }
        #region  user interface
        /// <summary>
        /// Each handler runs only while handlers are attached, so a user's click saves and sends
        /// the mode just once.
        /// </summary>
        private void RbtnAudiomovie_Checked(object sender, RoutedEventArgs e)
        {
            CurrentMode = LEDBarMsg.Mode.Audiomovie;
            SwitchMode(LEDBarMsg.Mode.Audiomovie);
        }

        private void RbtnAudioplay_Checked(object sender, RoutedEventArgs e)
        {
            CurrentMode = LEDBarMsg.Mode.Audioplay;
            SwitchMode(LEDBarMsg.Mode.Audioplay);
        }

        private void RbtnAudiojazz_Checked(object sender, RoutedEventArgs e)
        {
            CurrentMode = LEDBarMsg.Mode.Audiojazz;
            SwitchMode(LEDBarMsg.Mode.Audiojazz);
        }

        private void RbtnAudiorap_Checked(object sender, RoutedEventArgs e)
        {
            CurrentMode = LEDBarMsg.Mode.Audiorap;
            SwitchMode(LEDBarMsg.Mode.Audiorap);
        }

        private void RbtnAudiopop_Checked(object sender, RoutedEventArgs e)
        {
            CurrentMode = LEDBarMsg.Mode.Audiopop;
            SwitchMode(LEDBarMsg.Mode.Audiopop);
        }
        #endregion
    }
}
