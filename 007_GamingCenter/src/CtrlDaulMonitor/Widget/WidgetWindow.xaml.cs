/*
 * Runs a small floating window whose one toggle button switches between gaming and working mode.
 * The window docks at the top-right of the work area. It fades to 0.2 opacity five seconds after
 * start or after the mouse leaves, and fades back on mouse entry or press. A left click without
 * dragging raises OnGamingModeOn when ModeFeatures.mode is working and OnWorkingModeOn otherwise,
 * while dragging moves the window instead. Closing and the Quit menu only hide the window.
 */
using GamingCenter.MultiLanguage;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace GamingCenter.CtrlDaulMonitor.Widget
{
    /// <summary>
    /// WidgetWindow.xaml 的互動邏輯
    /// </summary>
    public partial class WidgetWindow : Window
    {
        /// <summary>
        /// Invoked with null sender and null args, so handlers must not rely on either.
        /// </summary>
        public EventHandler OnGamingModeOn;
        public EventHandler OnWorkingModeOn;
        private Point startPoint;
        private bool isMove;
        private bool isUp = true;
        /// <summary>
        /// Used as a one-shot fade timer: each Tick stops it, so it fires once per Start.
        /// </summary>
        protected DispatcherTimer timerHideWidget = new DispatcherTimer(DispatcherPriority.Normal);

        public WidgetWindow()
        {
            InitializeComponent();
            init();
        }

        /// <summary>
        /// Only the two known mode strings change the toggle. Any other string leaves it as it was.
        /// </summary>
        public void UpdateUI_SwitchButton(string mode)
        {
            if (mode.Equals(ModeFeatures.DualMode_Gaming))
            {
                WidgetButton.IsChecked = true;
            }
            else if (mode.Equals(ModeFeatures.DualMode_Working))
            {
                WidgetButton.IsChecked = false;
            }
        }

        /// <summary>
        /// Places the window, builds a one-item context menu whose Quit entry hides the window,
        /// syncs the toggle with ModeFeatures.mode, then starts the five-second fade countdown.
        /// </summary>
        private void init()
        {
            SetWindowLocation();
            MenuItem muExit = new MenuItem();
            muExit.Header = LanguageProvider.FindString(LanguageProvider.ResourceType.Quit); 
            muExit.Click += new RoutedEventHandler(muExit_Click);
            this.ContextMenu = new ContextMenu();
            this.ContextMenu.Items.Add(muExit);

            // Any mode other than working, including an unrecognised value, shows the button as
            // gaming.
            if (ModeFeatures.mode.Equals(ModeFeatures.DualMode_Working))
            {
                WidgetButton.IsChecked = false;
            }
            else
            {
                WidgetButton.IsChecked = true;
            }

            timerHideWidget.Interval = TimeSpan.FromSeconds(5);
            timerHideWidget.Tick += new EventHandler(timerShowWidget_Tick);
            timerHideWidget.Start();
        }

        private void timerShowWidget_Tick(object sender,EventArgs e)
        {
            // Stopping first makes the fade happen once. The next countdown starts on mouse leave
            // or after SwitchOnWindowAniation completes.
            timerHideWidget.Stop();
            DoubleAnimation doubleaniOpacity = new DoubleAnimation();
            doubleaniOpacity.To = 0.2;
            doubleaniOpacity.Duration = new Duration(TimeSpan.FromSeconds(0.5));
            // With the default FillBehavior of HoldEnd, the window stays at 0.2 after the
            // animation ends until another animation replaces it.
            this.BeginAnimation(OpacityProperty, doubleaniOpacity);
        }

        private void muExit_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// DragMove throws InvalidOperationException unless the left button is down, for example on
        /// a right-click. The catch writes the message to debug output and carries on.
        /// </summary>
        private void widget_MainGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ShowWindowAniation();
            try
            {
                    this.DragMove();
            }
            catch (Exception ex)
            { System.Diagnostics.Debug.WriteLine(ex.Message); }
        }


        private void WidgetButton_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Position relative to the button, matching the point stored on button press.
            Point mousePos = e.GetPosition(WidgetButton);

            if (e.LeftButton == MouseButtonState.Pressed
                && WidgetButton.IsMouseCaptured)
            {
                // A drag starts once the pointer moves past the system threshold on either axis.
                // For example, with a threshold of 4, moving from (10,10) to (15,11) qualifies
                // because |15-10| = 5 > 4.
                if ((Math.Abs(mousePos.X - startPoint.X) > SystemParameters.MinimumHorizontalDragDistance)
                    || (Math.Abs(mousePos.Y - startPoint.Y) > SystemParameters.MinimumVerticalDragDistance))
                {
                    isMove = true;
                    // Capture is released before DragMove so the window, not the button, handles
                    // the drag.
                    WidgetButton.ReleaseMouseCapture();
                    this.DragMove();
                }
            }

            // Reset on every exit from this handler, including after a drag has run.
            isMove = false;
        }

        private void WidgetButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ShowWindowAniation();
            // Records the press point for the drag-distance check in
            // WidgetButton_PreviewMouseMove.
            startPoint = e.GetPosition(WidgetButton);
        }

        private void WidgetButton_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only a press and release without a drag switches mode. The event chosen follows
            // ModeFeatures.mode, not the button's IsChecked state.
            if (isMove == false && isUp == true)
            {
                if (ModeFeatures.mode.Equals(ModeFeatures.DualMode_Working))
                {
                    if (OnGamingModeOn != null)
                    {
                        OnGamingModeOn(null, null);
                    }
                }
                else
                {
                    if (OnWorkingModeOn != null)
                    {
                        OnWorkingModeOn(null, null);
                    }
                }

            }
        }


        private void widget_MainGrid_MouseEnter_1(object sender, MouseEventArgs e)
        {
            ShowWindowAniation();
        }

        private void widget_MainGrid_MouseLeave_1(object sender, MouseEventArgs e)
        {
            // Leaving restarts the five-second countdown to the fade.
            timerHideWidget.Start();
        }

        //widget顯示位置
        public void SetWindowLocation()
        {
            // The work area excludes the taskbar. The window's right edge is aligned with it and
            // its top pinned to it, using the window's current Width.
            Rect workingArea = SystemParameters.WorkArea;//获取工作区大小
            Left = workingArea.Right - Width;
            Top = workingArea.Top;
        }

        //顯示 浮窗
        private void ShowWindowAniation ()
        {
            // Stopping the timer keeps the window fully visible while hovered or pressed. It fades
            // again only after the mouse leaves.
            timerHideWidget.Stop();
            DoubleAnimation doubleaniOpacity = new DoubleAnimation();
            doubleaniOpacity.To = 1;
            doubleaniOpacity.Duration = new Duration(TimeSpan.FromSeconds(0.5));
            this.BeginAnimation(OpacityProperty, doubleaniOpacity);
        }
        //立即顯示浮窗
        public void SwitchOnWindowAniation()
        {
            // A zero-length animation jumps straight to full opacity. Its Completed handler
            // restarts the countdown, so the window fades five seconds later unless the mouse
            // interacts.
            timerHideWidget.Stop();
            DoubleAnimation doubleaniOpacity = new DoubleAnimation();
            doubleaniOpacity.Completed += widgetShowAnimation_Completed;
            doubleaniOpacity.To = 1;
            doubleaniOpacity.Duration = new Duration(TimeSpan.FromSeconds(0));
            this.BeginAnimation(OpacityProperty, doubleaniOpacity);
        }
        //浮窗顯示動畫完成
        private void widgetShowAnimation_Completed(object sender, EventArgs e)
        {
            timerHideWidget.Start();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Every close request is cancelled, so the window object survives and can be shown
            // again. Hiding is the only way it leaves the screen.
            e.Cancel = true;
        }
    }
}
