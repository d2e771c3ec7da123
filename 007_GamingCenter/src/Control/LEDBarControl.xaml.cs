/*
 * Binds a WPF panel to the LED bar settings held by LEDBarSetting, and sends each change through
 * MsgSender as message 1195 with a code. SyncLEDStatus reads the stored settings into the
 * controls. The radio buttons, check boxes and Apply button write back to LEDBarSetting and then
 * send. Mode changes from the UI and from callers of SwitchLEDMode both go through SwitchMode,
 * which saves the mode, sends its converted code and refreshes the controls. Setting a radio's
 * IsChecked raises Checked, so the radio handlers are detached around every refresh and attached
 * again afterwards.
 */
using GamingCenter.Interface;
using LEDBarLibrary;
using LEDBarLibrary.LEDRemote;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GamingCenter.Control
{
    /// <summary>
    /// LEDBarControl.xaml 的互動邏輯
    /// </summary>
    public partial class LEDBarControl : UserControl, IControl,INotifySessionChanged, ILEDBar
	{
		public LEDBarControl()
		{
			InitializeComponent();
			// The hardware-dependent styling and visibility are set once, before the first sync
			// reads the current settings.
			UpdateUI_Init();
			// This first sync also makes the first AddLedModeCheckedEvent call, which attaches the
			// radio handlers.
			SyncLEDStatus();
		}

		public void SessionChanged(bool isConnected)
		{
			if (isConnected)
			{
				// Dispatcher.Invoke runs the sync on the UI thread and blocks until it finishes,
				// because the session notification may arrive on another thread. A disconnect
				// changes nothing in the UI.
				this.Dispatcher.Invoke(new Action(() =>
				{
					SyncLEDStatus();
				}));
			}
		}

		public void Select()
		{
			SyncLEDStatus();
		}

		public void Unselect()
		{
		}

		public void Close()
		{
		}

		public void SwitchLEDMode(LEDBarMsg.Mode mode)
		{
			// The enable flag is stored as true before switching, so the mode applies with the bar
			// turned on.
			LEDBarSetting.SetLedBarEnable(true);
			SwitchMode(mode);
		}

		private void SyncLEDStatus()
		{
			RemoveLedModeCheckedEvent();

			// When the bar is disabled, only the enable box, the panel and the S3 box are
			// refreshed. The radios and the picker keep their previous state.
			if (!LEDBarSetting.GetLedBarEnable())
			{
				UpdateUI_LEDControl(false);
                cbS3Off.IsChecked = LEDBarSetting.GetS3Mode();
			}
			else
			{
				UpdateUI_LEDControl(true);
				Color selectedColor;
				LEDBarMsg.Mode mode = (LEDBarMsg.Mode)LEDBarSetting.GetMode();
				UpdateUI(mode);

				// If no colour has been saved, the picker falls back to the default colour.
				if (!LEDBarSetting.GetSelectedColor(out selectedColor))
				{
					selectedColor = LEDBarSetting.GetDefaultColor();
				}

                cbS3Off.IsChecked = LEDBarSetting.GetS3Mode();
                picker.SelectedColour = selectedColor;
			}

            AddLedModeCheckedEvent();
		}

		private void SwitchMode(LEDBarMsg.Mode mode)
		{
			LEDBarSetting.SetMode((int)mode);
			// The stored value is the raw enum, while the message carries LEDBarMsg.Convert of the
			// mode.
			MsgSender.Send(1195, (int)LEDBarMsg.Convert(mode));

			if (mode == LEDBarMsg.Mode.Color)
			{
				Color selectedColor;
				if (!LEDBarSetting.GetSelectedColor(out selectedColor))
				{
					selectedColor = LEDBarSetting.GetDefaultColor();
				}
				picker.SelectedColour = selectedColor;
			}

            // UpdateUI checks the radio for this mode. Without detaching, that would raise Checked
            // and call SwitchMode again. When this was called from SwitchLEDMode and a different
            // radio was checked, the mode would be saved and sent a second time.
            RemoveLedModeCheckedEvent();
            UpdateUI(mode);
            AddLedModeCheckedEvent();
		}

        private void AddLedModeCheckedEvent()
        {
            rbDefault.Checked += rbDefault_Checked;
            rbAudio.Checked += rbAudio_Checked;
            rbBreath.Checked += rbBreath_Checked;
            rbGradientColor.Checked += rbGradientColor_Checked;
            rbRandom.Checked += rbRandom_Checked;
            rbRanbow.Checked += rbRanbow_Checked;
            rbMeteor.Checked += rbMeteor_Checked;
            rbLightning.Checked += rbLightning_Checked;
            rbMarquee.Checked += rbMarquee_Checked;
        }

        /// <summary>
        /// Removing a handler that is not attached does nothing, so each Add is preceded by a
        /// Remove to keep repeated syncs from stacking subscriptions.
        /// </summary>
        private void RemoveLedModeCheckedEvent()
        {
            rbDefault.Checked -= rbDefault_Checked;
            rbAudio.Checked -= rbAudio_Checked;
            rbBreath.Checked -= rbBreath_Checked;
            rbGradientColor.Checked -= rbGradientColor_Checked;
            rbRandom.Checked -= rbRandom_Checked;
            rbRanbow.Checked -= rbRanbow_Checked;
            rbMeteor.Checked -= rbMeteor_Checked;
            rbLightning.Checked -= rbLightning_Checked;
            rbMarquee.Checked -= rbMarquee_Checked;
        }

        private void BtnApply_Click_1(object sender, RoutedEventArgs e)
		{
			LEDBarSetting.SetSelectedColor(picker.SelectedColour);
			LEDBarSetting.SetMode((int)LEDBarMsg.Mode.Color);
			// The slider value is truncated to an int, for example 3.7 becomes 3. UpdateUI_Init
			// reads this index back through GetLEDBarIndex.
			LEDBarSetting.SetColorBarIndex((int)picker.Value);
			// The code 1 is sent directly rather than through LEDBarMsg.Convert, and the radios
			// are not refreshed here.
			MsgSender.Send(1195, 1);
		}

		private void rbGradientColor_Checked(object sender, RoutedEventArgs e)
		{
			SwitchMode(LEDBarMsg.Mode.GradientColor);
		}

		private void rbBreath_Checked(object sender, RoutedEventArgs e)
		{
			SwitchMode(LEDBarMsg.Mode.Breath);
		}

		private void rbAudio_Checked(object sender, RoutedEventArgs e)
		{
			SwitchMode(LEDBarMsg.Mode.Audio);
		}

		private void rbDefault_Checked(object sender, RoutedEventArgs e)
		{
			SwitchMode(LEDBarMsg.Mode.Color);
		}

		private void rbMarquee_Checked(object sender, RoutedEventArgs e)
		{
			SwitchMode(LEDBarMsg.Mode.Marquee);
		}

		private void rbLightning_Checked(object sender, RoutedEventArgs e)
		{
			SwitchMode(LEDBarMsg.Mode.Lightning); 
		}

		private void rbMeteor_Checked(object sender, RoutedEventArgs e)
		{
            SwitchMode(LEDBarMsg.Mode.Meteor);
		}

		private void rbRanbow_Checked(object sender, RoutedEventArgs e)
		{
            SwitchMode(LEDBarMsg.Mode.Rainbow);
		}

		private void rbRandom_Checked(object sender, RoutedEventArgs e)
		{
            SwitchMode(LEDBarMsg.Mode.Random);
        }

        private void cbS3Off_Click_1(object sender, RoutedEventArgs e)
        {
            // A null (indeterminate) IsChecked counts as not checked.
            bool isOff = cbS3Off.IsChecked == true;
            LEDBarSetting.SetS3Mode(isOff);
            MsgSender.Send(1195, isOff ? 10 : 11);
        }

        private void cbEnableLED_Click_1(object sender, RoutedEventArgs e)
        {
			int isChecked = cbEnableLED.IsChecked == true ? 1 : 0;
			LEDBarSetting.SetLedBarEnable((isChecked == 1));
			// The sync runs before sending, so the UI already reflects the new enable state.
			// Enabling resends the stored mode's converted code, and disabling sends code 12.
			SyncLEDStatus();
			if (isChecked == 1)
			{
				MsgSender.Send(1195, (int)LEDBarMsg.Convert((LEDBarMsg.Mode)LEDBarSetting.GetMode()));
			}
			else
			{
				MsgSender.Send(1195, 12);
			}
		}

		private void cbRemoteLED_Click(object sender, RoutedEventArgs e)
		{
			int isChecked = cbRemoteLED.IsChecked == true ? 1 : 0;
			LEDBarSetting.SetLEDRemoteEnable((isChecked == 1));

			if (isChecked == 1)
			{
				MsgSender.Send(1195, 15);
			}
			else
			{
				MsgSender.Send(1195, 16);
			}
		}

		private void UpdateUI_Init()
		{
			if(LEDUtil.IsSupportDualColor())
			{
				picker.Style = (Style)this.Resources["DualColorSlider"];
			}

			if (!LEDUtil.IsSupportS3Mode())
			{
				// Hidden keeps the controls' layout space, unlike Collapsed.
				lbS3mode.Visibility = Visibility.Hidden;
				cbS3Off.Visibility = Visibility.Hidden;
			}

			// The remote box and its label are made visible only for supported models. Otherwise
			// they stay as the XAML declares them.
			if (LEDRemoteFactory.CheckModelSupported())
			{
				cbRemoteLED.Visibility = Visibility.Visible;
				lbRemote.Visibility = Visibility.Visible;
				cbRemoteLED.IsChecked = LEDBarSetting.GetLEDRemoteEnable();
			}
			picker.Value = LEDBarSetting.GetLEDBarIndex();
		}

		private void UpdateUI_LEDControl(bool isEnable)
		{
			cbEnableLED.IsChecked = isEnable;
			gdLedPanel.IsEnabled = isEnable;
		}

        private void UpdateUI(LEDBarMsg.Mode mode)
        {
			// Only Color mode enables the Apply button and the picker. Every other listed mode
			// disables both. A mode that is not listed leaves the controls unchanged.
			switch (mode)
			{
				case LEDBarMsg.Mode.Marquee:
					BtnApply.IsEnabled = false;
					picker.IsEnabled = false;
					rbMarquee.IsChecked = true;
					break;
				case LEDBarMsg.Mode.Lightning:
					BtnApply.IsEnabled = false;
					picker.IsEnabled = false;
					rbLightning.IsChecked = true;
					break;
				case LEDBarMsg.Mode.Meteor:
					BtnApply.IsEnabled = false;
					picker.IsEnabled = false;
					rbMeteor.IsChecked = true;
					break;
				case LEDBarMsg.Mode.Rainbow:
					BtnApply.IsEnabled = false;
					picker.IsEnabled = false;
					rbRanbow.IsChecked = true;
					break;
				case LEDBarMsg.Mode.Random:
					BtnApply.IsEnabled = false;
					picker.IsEnabled = false;
					rbRandom.IsChecked = true;
					break;
				case LEDBarMsg.Mode.Color:
					BtnApply.IsEnabled = true;
					picker.IsEnabled = true;
					rbDefault.IsChecked = true;
					break;
				case LEDBarMsg.Mode.Audio:
					BtnApply.IsEnabled = false;
					picker.IsEnabled = false;
					rbAudio.IsChecked = true;
					break;
				case LEDBarMsg.Mode.Breath:
					BtnApply.IsEnabled = false;
					picker.IsEnabled = false;
					rbBreath.IsChecked = true;
					break;
				case LEDBarMsg.Mode.GradientColor:
					BtnApply.IsEnabled = false;
					picker.IsEnabled = false;
					rbGradientColor.IsChecked = true;
					break;
			}
		}
	}
}
