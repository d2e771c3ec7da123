/*
 * Lets the user pick one of nine animated LED bar effects with radio buttons, and keeps the chosen
 * effect in step with the saved settings, the device and the host view. Each Checked handler
 * records the mode and goes through SwitchMode. SwitchMode saves and sends the mode unless it is
 * Static, then re-marks the matching button with the handlers detached. UpdateUI ends by raising
 * CheckcurrentMode with the boxed mode as sender, and that is how a host such as
 * ElmerexLEDBarControl learns the current mode.
 */
using GamingCenter.Interface;
using System;
using System.Windows;
using System.Windows.Controls;
using LEDBarLibrary;

namespace GamingCenter.CtrlLEDBar.Control
{
    /// <summary>
    /// DynamicSettingControl.xaml 的互動邏輯
    /// </summary>
    public partial class DynamicSettingControl : UserControl, ILEDBar
    {
        /// <summary>
        /// Same command id as ElmerexLEDBarControl uses; the payload is the mode after
        /// LEDBarMsg.Convert.
        /// </summary>
        private const int LedBarCommand = 1195;

        /// <summary>
        /// Holds the last mode that was clicked or applied; UpdateUI overwrites it with whatever
        /// SwitchMode was given, Static included.
        /// </summary>
        public LEDBarMsg.Mode CurrentMode;

        /// <summary>
        /// Raised with the mode itself as sender (a boxed LEDBarMsg.Mode) and EventArgs.Empty, so
        /// subscribers cast sender instead of reading the args.
        /// </summary>
        public event EventHandler CheckcurrentMode;

        public DynamicSettingControl()
        {
            InitializeComponent();
            // Handlers are attached in code after InitializeComponent has created the buttons, so
            // SwitchMode can detach and reattach them as one set.
            AddLedModeCheckedEvent();
        }

        public void SwitchLEDMode(LEDBarMsg.Mode mode)
        {
            // Turns the bar on in the saved settings first; SelectMode makes the same switch
            // without touching the enable flag.
            LEDBarSetting.SetLedBarEnable(true);
            SwitchMode(mode);
        }

        /// <summary>
        /// 主動選取 MODE，切換時切換燈效
        /// </summary>
        /// <param name="Selected">LEDBarMSG.Mode</param>
        public void SelectMode(LEDBarMsg.Mode Selected)
        {
            // Passing Static neither saves nor sends anything; it only unchecks every button
            // through the default branch of UpdateUI.
            SwitchMode(Selected);
        }

        //
        // 快取
        //
        private void RbtnStack_Checked(object sender, RoutedEventArgs e)
        {
            CurrentMode = LEDBarMsg.Mode.Stack;
            SwitchMode(LEDBarMsg.Mode.Stack);
        }

        //
        // 流水
        //
        private void RbtnWave_Checked(object sender, RoutedEventArgs e)
        {
            CurrentMode = LEDBarMsg.Mode.Wave;
            SwitchMode(LEDBarMsg.Mode.Wave);
        }

        //
        //雙閃爍
        //
        private void RbtnDoubleFlashing_Checked(object sender, RoutedEventArgs e)
        {
            CurrentMode = LEDBarMsg.Mode.DoubleFlashing;
            SwitchMode(LEDBarMsg.Mode.DoubleFlashing);
        }

        //
        // 閃爍
        //
        private void RbtnFlashing_Checked(object sender, RoutedEventArgs e)
        {
            CurrentMode = LEDBarMsg.Mode.Flashing;
            SwitchMode(LEDBarMsg.Mode.Flashing);
        }

        //
        // 3D
        //
        private void RbtnLighting_Checked(object sender, RoutedEventArgs e)
        {
            CurrentMode = LEDBarMsg.Mode.Lighting;
            // This handler and the four below raise CheckcurrentMode here and again at the end of
            // UpdateUI, so subscribers get the mode twice per click; the four handlers above raise
            // it once.
            OnCheckcurrentmode(CurrentMode);
            SwitchMode(LEDBarMsg.Mode.Lighting);
        }

        //
        // 流星
        //
        private void RbtnMeteor_Checked(object sender, RoutedEventArgs e)
        {
            CurrentMode = LEDBarMsg.Mode.Meteor;
            OnCheckcurrentmode(CurrentMode);
            SwitchMode(LEDBarMsg.Mode.Meteor);
        }

        private void RbtnRandom_Checked(object sender, RoutedEventArgs e)
        {
            CurrentMode = LEDBarMsg.Mode.Random;
            OnCheckcurrentmode(CurrentMode);
            SwitchMode(LEDBarMsg.Mode.Random);
        }

        //
        // 彩虹
        //
        private void RbtnRainbow_Checked(object sender, RoutedEventArgs e)
        {
            CurrentMode = LEDBarMsg.Mode.Rainbow;
            OnCheckcurrentmode(CurrentMode);
            SwitchMode(LEDBarMsg.Mode.Rainbow);
        }

        private void RbtnBreathing_Checked(object sender, RoutedEventArgs e)
        {
            CurrentMode = LEDBarMsg.Mode.Breathing;
            OnCheckcurrentmode(CurrentMode);
            SwitchMode(LEDBarMsg.Mode.Breathing);
        }

        protected virtual void OnCheckcurrentmode(LEDBarMsg.Mode currentmode)
        {
            // With no subscriber the event is null and nothing is raised.
            if (CheckcurrentMode != null)
                CheckcurrentMode(currentmode, EventArgs.Empty);
        }

        private void SwitchMode(LEDBarMsg.Mode mode)
        {
            // Static belongs to the static panel, so for it this control only updates its buttons.
            // Any other mode is saved both as the current mode and as the remembered dynamic
            // choice, then sent as command 1195 with the converted payload.
            if (mode != LEDBarMsg.Mode.Static)
            {
                LEDBarSetting.SetMode((int)mode);
                LEDBarSetting.SetDynamicSettingStatus((int)mode);
                MsgSender.Send(LedBarCommand, (int)LEDBarMsg.Convert(mode));
            }
            // Detach before setting IsChecked, because checking a different button raises Checked.
            // That handler would call SwitchMode again and resend the command.
            RemoveLedModeCheckedEvent();
            UpdateUI(mode);
            AddLedModeCheckedEvent();
        }

        private void UpdateUI(LEDBarMsg.Mode mode)
        {
            CurrentMode = mode;
            // Example: Wave checks rbtnWave and the group unchecks the others. A mode not listed
            // here, such as Static, falls to default and leaves no button checked.
            switch (CurrentMode)
            {
                case LEDBarMsg.Mode.Breathing:
                    rbtnBreathing.IsChecked = true;
                    break;
                case LEDBarMsg.Mode.Rainbow:
                    rbtnRainbow.IsChecked = true;
                    break;
                case LEDBarMsg.Mode.Random:
                    rbtnRandom.IsChecked = true;
                    break;
                case LEDBarMsg.Mode.Lighting:
                    rbtnLighting.IsChecked = true;
                    break;
                case LEDBarMsg.Mode.Wave:
                    rbtnWave.IsChecked = true;
                    break;
                case LEDBarMsg.Mode.Meteor:
                    rbtnMeteor.IsChecked = true;
                    break;
                case LEDBarMsg.Mode.Flashing:
                    rbtnFlashing.IsChecked = true;
                    break;
                case LEDBarMsg.Mode.DoubleFlashing:
                    rbtnDoubleFlashing.IsChecked = true;
                    break;
                case LEDBarMsg.Mode.Stack:
                    rbtnStack.IsChecked = true;
                    break;
                default:
                    rbtnBreathing.IsChecked = false;
                    rbtnRainbow.IsChecked = false;
                    rbtnRandom.IsChecked = false;
                    rbtnLighting.IsChecked = false;
                    rbtnWave.IsChecked = false;
                    rbtnMeteor.IsChecked = false;
                    rbtnFlashing.IsChecked = false;
                    rbtnDoubleFlashing.IsChecked = false;
                    rbtnStack.IsChecked = false;
                    break;
            }
            // Raised only after the buttons match the mode, while the caller still has the
            // handlers detached.
            OnCheckcurrentmode(CurrentMode);
        }

        private void AddLedModeCheckedEvent()
        {
            rbtnBreathing.Checked += RbtnBreathing_Checked;
            rbtnRainbow.Checked += RbtnRainbow_Checked;
            rbtnRandom.Checked += RbtnRandom_Checked;
            rbtnMeteor.Checked += RbtnMeteor_Checked;
            rbtnLighting.Checked += RbtnLighting_Checked;
            rbtnFlashing.Checked += RbtnFlashing_Checked;
            rbtnDoubleFlashing.Checked += RbtnDoubleFlashing_Checked;
            rbtnWave.Checked += RbtnWave_Checked;
            rbtnStack.Checked += RbtnStack_Checked;
        }

        private void RemoveLedModeCheckedEvent()
        {
            rbtnBreathing.Checked -= RbtnBreathing_Checked;
            rbtnRainbow.Checked -= RbtnRainbow_Checked;
            rbtnRandom.Checked -= RbtnRandom_Checked;
            rbtnMeteor.Checked -= RbtnMeteor_Checked;
            rbtnLighting.Checked -= RbtnLighting_Checked;
            rbtnFlashing.Checked -= RbtnFlashing_Checked;
            rbtnDoubleFlashing.Checked -= RbtnDoubleFlashing_Checked;
            rbtnWave.Checked -= RbtnWave_Checked;
            rbtnStack.Checked -= RbtnStack_Checked;
        }
    }
}
