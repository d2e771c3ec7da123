/*
 * Keeps a panel of LED bar controls in step with the LED settings stored through LEDBarSetting,
 * and sends each change as a message through MsgSender. SyncLEDStatus reads the stored enable
 * flag, mode and S3 flag and pushes them into the controls. SwitchMode handles a new mode from a
 * radio button or from SwitchLEDMode: it stores the mode, sends it, then checks the matching
 * button. Both methods unhook the mode radio buttons' Checked handlers while they set IsChecked
 * from code, so refreshing the panel does not run SwitchMode again. The checkboxes save their own
 * flags and send a matching command.
 */
using LEDBarLibrary;
using LEDBarLibrary.LEDRemote;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GamingCenter.Interface;

namespace GamingCenter.CtrlLEDBar.Control
{
    /// <summary>
    /// Interaction logic for LEDBarControl.xaml
    /// </summary>
    public partial class LEDBarControl_B910 : UserControl, IControl, INotifySessionChanged, ILEDBar
    {
        /// <summary>
        /// Message identifier passed as the first argument of every MsgSender.Send call in this
        /// class; the second argument carries either a converted mode or a LEDBarMsg command.
        /// </summary>
        private const int CtlPanelMsg = 1195;

        private StaticLEDSetting StaticsettingWindow;

        public LEDBarControl_B910()
        {
            InitializeComponent();
            // Passing true as handledEventsToo makes Static_Setting run even after the radio
            // button has marked the mouse-down as handled, which WPF button-based controls do for
            // a left click.
            rbDefault.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(Static_Setting), true);
            UpdateUI_Init();
            SyncLEDStatus();
        }

        #region Implement IControls interface
        /// <summary>
        /// Resyncs only when a session connects; a disconnect leaves the panel as it is.
        /// Dispatcher.Invoke runs the sync on this control's UI thread and waits for it, because
        /// WPF allows its elements to be changed only from the thread that owns them.
        /// </summary>
        public void SessionChanged(bool isConnected)
        {
            if (isConnected)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    SyncLEDStatus();
                }));
            }
        }

        /// <summary>
        /// Rereads the stored state each time the panel is selected, so changes made elsewhere show
        /// up.
        /// </summary>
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
        #endregion

        #region Implement ILEDBar interface
        /// <summary>
        /// Public entry point for other components. It stores the enable flag first, then runs the
        /// same store, send and redraw path that a radio-button click uses.
        /// </summary>
        public void SwitchLEDMode(LEDBarMsg.Mode mode)
        {
            // switching the LED mode also enables the LED
            LEDBarSetting.SetLedBarEnable(true);
            SwitchMode(mode);
        }
        #endregion



        #region SwitchSelect command

        /// <summary>
        /// Rebuilds the panel from storage. When the bar is disabled, the enable checkbox is
        /// cleared and the panel is greyed out. When it is enabled, the stored mode is checked and
        /// sent again. The S3 checkbox is refreshed in both branches.
        /// </summary>
        private void SyncLEDStatus()
        {
            // Detaching first stops the IsChecked changes made by UpdateUI from firing the mode
            // handlers. Those handlers would store and send the mode a second time. Every exit
            // path reattaches them at the end.
            RemoveLedModeCheckedEvent();
            if (!LEDBarSetting.GetLedBarEnable())
            {
                UpdateUI_LEDControl(false);
                cbS3Off.IsChecked = LEDBarSetting.GetS3Mode();
            }
            else
            {
                UpdateUI_LEDControl(true);
                Color color;
                // The stored integer is cast straight to the enum. A value that UpdateUI has no
                // case for leaves the radio buttons as they were, but it is still converted and
                // sent.
                LEDBarMsg.Mode mode = (LEDBarMsg.Mode)LEDBarSetting.GetMode();
                UpdateUI(mode);
                MsgSender.Send(CtlPanelMsg, (int)LEDBarMsg.Convert(mode));

                if (!LEDBarSetting.GetSelectedColor(out color))
                {
                    color = LEDBarSetting.GetDefaultColor();
                }
                cbS3Off.IsChecked = LEDBarSetting.GetS3Mode();
            }

            AddLedModeCheckedEvent();
        }

        /// <summary>
        /// Order: store the mode, send the converted mode, then reflect it in the radio buttons.
        /// For example, choosing Breath stores (int)Mode.Breath, sends Convert(Mode.Breath) under
        /// CtlPanelMsg, and checks rbBreath.
        /// </summary>
        private void SwitchMode(LEDBarMsg.Mode mode)
        {
            LEDBarSetting.SetMode((int)mode);
            MsgSender.Send(CtlPanelMsg, (int)LEDBarMsg.Convert(mode));

            Color selectColor;
            if (mode == LEDBarMsg.Mode.Quick && !LEDBarSetting.GetSelectedColor(out selectColor))
            {
                selectColor = LEDBarSetting.GetDefaultColor();
            }

            // When SwitchLEDMode selects a different mode, checking its button from code would
            // otherwise raise Checked and run SwitchMode again.
            RemoveLedModeCheckedEvent();
            UpdateUI(mode);
            AddLedModeCheckedEvent();
        }
        #endregion


        #region Control event
        /// <summary>
        /// Add and Remove must list the same buttons with the same handlers. A button that appears
        /// in only one of them can end up with its handler attached twice, or never detached.
        /// </summary>
        private void AddLedModeCheckedEvent()
        {
            rbAudio.Checked += rbAudio_Checked;
            rbBreath.Checked += rbBreath_Checked;
            rbRainbow.Checked += rbRainbow_Checked;
            rbLightning.Checked += rbLightning_Checked;
        }

        private void RemoveLedModeCheckedEvent()
        {
            rbAudio.Checked -= rbAudio_Checked;
            rbBreath.Checked -= rbBreath_Checked;
            rbRainbow.Checked -= rbRainbow_Checked;
            rbLightning.Checked -= rbLightning_Checked;
        }

        /// <summary>
        /// Runs on a left mouse press on rbDefault. If the client-side static setting is not
        /// enabled, it checks rbDefault and opens StaticLEDSetting as a modal dialog, which blocks
        /// until the dialog closes.
        /// </summary>
        private void Static_Setting(object sender, MouseButtonEventArgs e)
        {
            if (!LEDBarSetting.GetClientLEDStaticEnable())
            {
                rbDefault.IsChecked = true;
                StaticsettingWindow = new StaticLEDSetting();
                StaticsettingWindow.ShowDialog();
            }
        }

        private void rbGradientColor_Checked(object sender, RoutedEventArgs e)
        {
            SwitchMode(LEDBarMsg.Mode.Rotation);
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
            SwitchMode(LEDBarMsg.Mode.Quick);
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

        private void rbRainbow_Checked(object sender, RoutedEventArgs e)
        {
            SwitchMode(LEDBarMsg.Mode.Rainbow);
        }

        private void rbRandom_Checked(object sender, RoutedEventArgs e)
        {
            SwitchMode(LEDBarMsg.Mode.Random);
        }

        private void cbS3Off_Click_1(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so comparing it with true turns the indeterminate
            // state (null) into false.
            bool enable = (cbS3Off.IsChecked == true) ? true : false;
            LEDBarSetting.SetS3Mode(enable);
            MsgSender.Send(CtlPanelMsg, (enable) ? (int)LEDBarMsg.Command.S3_On : (int)LEDBarMsg.Command.S3_Off);
        }

        private void cbEnableLED_Click_1(object sender, RoutedEventArgs e)
        {
            // Stores the new flag, then resyncs the panel. The checkbox itself is set again inside
            // SyncLEDStatus. Enabling sends the stored mode; disabling sends the Off command.
            int isChecked = (cbEnableLED.IsChecked == true) ? 1: 0;
            LEDBarSetting.SetLedBarEnable(isChecked == 1);
            SyncLEDStatus();

            if (isChecked == 1)
            {
                MsgSender.Send(CtlPanelMsg, (int)LEDBarMsg.Convert((LEDBarMsg.Mode)LEDBarSetting.GetMode()));
            }
            else
            {
                MsgSender.Send(CtlPanelMsg, (int)LEDBarMsg.Command.Off);
            }
        }

        private void cbRemoteLED_Click(object sender, RoutedEventArgs e)
        {
            bool enable = (cbRemoteLED.IsChecked == true) ? true : false;
            LEDBarSetting.SetLEDRemoteEnable(enable);
            if (enable)
            {
                MsgSender.Send(CtlPanelMsg, (int)LEDBarMsg.Command.RemoteOn);
            }
            else
            {
                MsgSender.Send(CtlPanelMsg, (int)LEDBarMsg.Command.RemoteOff);
            }
        }
        #endregion

        #region Update UI
        private void UpdateUI_Init()
        {
            // show the LED remote option only when the model supports it
            if (LEDRemoteFactory.CheckModelSupported())
            {
                cbRemoteLED.Visibility = Visibility.Visible;
                lbRemote.Visibility = Visibility.Visible;
                cbRemoteLED.IsChecked = LEDBarSetting.GetLEDRemoteEnable();
            }
        }

        private void UpdateUI_LEDControl(bool isEnable)
        {
            cbEnableLED.IsChecked = isEnable;
            gdLEDPanel_B910.IsEnabled = isEnable;
        }

        /// <summary>
        /// Checks the radio button for the given mode. Only Audio, Breath, Quick, Rainbow and
        /// Lightning have cases here; any other mode leaves the buttons unchanged.
        /// </summary>
        private void UpdateUI(LEDBarMsg.Mode mode)
        {
            switch (mode)
            {
                case LEDBarMsg.Mode.Audio:
                    rbAudio.IsChecked = true;
                    break;
                case LEDBarMsg.Mode.Breath:
                    rbBreath.IsChecked = true;
                    break;
                case LEDBarMsg.Mode.Quick:
                    rbDefault.IsChecked = true;
                    break;
                case LEDBarMsg.Mode.Rainbow:
                    rbRainbow.IsChecked = true;
                    break;
                case LEDBarMsg.Mode.Lightning:
                    rbLightning.IsChecked = true;
                    break;
            }
        }
        #endregion
    }
}
