/*
 * Implements an integer spin box: a text box plus increment and decrement buttons that change the
 * Value dependency property in steps, clamped to MinValue and MaxValue. Keyboard filtering lets
 * only digits and editing keys into the text box, arrow and page keys step by Increment and
 * LargeIncrement, and losing focus clamps the typed text or restores the value saved at focus.
 * Holding a button captures the mouse and starts a DispatcherTimer. The timer waits the system
 * keyboard delay, then repeats at the system keyboard speed until release, which adds one final
 * step.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace DalteVel
{
    public partial class UserControl_NumericControl : UserControl
    {
        /// <summary>
        /// Value is clamped only where the stepping code computes it; a direct set, or the default
        /// 0, which is below MinValue 1, is stored as given.
        /// </summary>
        public static DependencyProperty ValueProperty = DependencyProperty.Register( "Value", typeof( int ), typeof( UserControl_NumericControl ), new PropertyMetadata( 0 ) );
        public static DependencyProperty MaxValueProperty = DependencyProperty.Register( "MaxValue", typeof( int ), typeof( UserControl_NumericControl ), new PropertyMetadata( 9999 ) );
        public static DependencyProperty MinValueProperty = DependencyProperty.Register( "MinValue", typeof( int ), typeof( UserControl_NumericControl ), new PropertyMetadata( 1 ) );
        public static DependencyProperty IncrementProperty = DependencyProperty.Register( "Increment", typeof( int ), typeof( UserControl_NumericControl ), new PropertyMetadata( 1 ) );
        public static DependencyProperty LargeIncrementProperty = DependencyProperty.Register( "LargeIncrement", typeof( int ), typeof( UserControl_NumericControl ), new PropertyMetadata( 6 ) ); // 快速步進

        /// <summary>
        /// Value as of the last focus gain, restored into the text when the typed text cannot be
        /// parsed.
        /// </summary>
        private int _previousValue = 0;
        private DispatcherTimer _timer = new DispatcherTimer();
        /// <summary>
        /// Tells _timer_Tick which direction the held button steps.
        /// </summary>
        private bool _isIncrementing = false;

        /// <summary>
        /// Both rates are read once, when the type is initialized, so later changes to the system
        /// keyboard settings are not picked up.
        /// </summary>
        static int _delayRate = SystemParameters.KeyboardDelay;
        /// <summary>
        /// Raised to at least 1 so the tick interval computed from it never divides by zero.
        /// </summary>
        static int _repeatSpeed = Math.Max(1, SystemParameters.KeyboardSpeed);

        public UserControl_NumericControl()
        {
            InitializeComponent();

            // One tick handler serves both buttons; the direction comes from _isIncrementing.
            _timer.Tick += new EventHandler( _timer_Tick );
        }

        private void UserControl_Loaded( object sender, RoutedEventArgs e )
        {
            // Only the displayed text is set to 1; the Value property is not changed here.
            TextBox_Value.Text = "1";
        }

        public int Value
        {
            get { return (int)GetValue( ValueProperty ); }
            set { SetValue( ValueProperty, value ); }
        }

        public int MaxValue
        {
            get { return (int)GetValue( MaxValueProperty ); }
            set { SetValue( MaxValueProperty, value ); }
        }

        public int MinValue
        {
            get { return (int)GetValue( MinValueProperty ); }
            set { SetValue( MinValueProperty, value ); }
        }

        public int Increment
        {
            get { return (int)GetValue( IncrementProperty ); }
            set { SetValue( IncrementProperty, value ); }
        }

        public int LargeIncrement
        {
            get { return (int)GetValue( LargeIncrementProperty ); }
            set { SetValue( LargeIncrementProperty, value ); }
        }

        private void _timer_Tick( object sender, EventArgs e )
        {
            if( _isIncrementing )
            {
                IncrementValue();
            }
            else
            {
                DecrementValue();
            }

            // After the first tick, which waited the initial delay, the interval becomes the
            // repeat period; e.g. a KeyboardSpeed of 31 gives 1000/31 ≈ 32 ms per step, and 0,
            // raised to 1, gives 1000 ms.
            _timer.Interval = TimeSpan.FromMilliseconds( 1000.0 / _repeatSpeed );
        }

        private void TextBox_Value_GotFocus( object sender, RoutedEventArgs e )
        {
            _previousValue = Value;
        }

        private void TextBox_Value_LostFocus( object sender, RoutedEventArgs e )
        {
            int value = 0;

            // Parsed text is clamped, e.g. 12000 becomes 9999 and 0 becomes 1 with the default
            // limits; empty or overflowing text fails to parse and falls back to _previousValue.
            // Only the text is rewritten; Value is not assigned here.
            if( int.TryParse( TextBox_Value.Text, out value ) )
            {
                if( value > MaxValue )
                {
                    value = MaxValue;
                }
                else if( value < MinValue )
                {
                    value = MinValue;
                }
            }
            else
            {
                value = _previousValue;
            }

            TextBox_Value.Text = value.ToString();
        }

        private void TextBox_Value_PreviewTextInput( object sender, TextCompositionEventArgs e )
        {
            // 非數字輸入無效
            if( !IsNumericInput( e.Text ) )
            {
                // Rejects any text containing a non-digit, so a period or minus sign never reaches
                // the box even when PreviewKeyDown lets its key through.
                e.Handled = true;
            }
        }

        private bool IsNumericInput( string text )
        {
            // Empty text passes, since the loop has nothing to reject.
            foreach( char c in text )
            {
                if( !Char.IsDigit( c ) )
                {
                    return false;
                }
            }

            return true;
        }

        private void IncrementValue()
        {
            // Clamped step; e.g. with Value 9999 and Increment 1 the result stays 9999.
            Value = Math.Min( Value + Increment, MaxValue );
        }

        private void DecrementValue()
        {
            Value = Math.Max( Value - Increment, MinValue );
        }

        /// <summary>
        /// 方向鍵與翻頁鍵增減數值,其他按鍵僅允許數字輸入
        /// </summary>
        private void TextBox_Value_PreviewKeyDown( object sender, KeyEventArgs e )
        {
            // Each step is clamped to the limits; e.g. Value 9996 plus PageUp gives min(10002,
            // 9999) = 9999.
            switch( e.Key )
            {
                case Key.Up:
                    IncrementValue();
                    break;
                case Key.Down:
                    DecrementValue();
                    break;
                case Key.PageUp:
                    Value = Math.Min( Value + LargeIncrement, MaxValue );
                    break;
                case Key.PageDown:
                    Value = Math.Max( Value - LargeIncrement, MinValue );
                    break;
                default:
                    // These keys pass through: keypad digits and Decimal, top-row digits and
                    // OemPeriod unless Shift is the only modifier, and Back, Delete, Tab, Left and
                    // Right. A second decimal-point key is blocked once the text already has a
                    // period, and every other key is swallowed.
                    TextBox sendtext = sender as TextBox;
                    // 數字鍵以及 OemPeriod 輸入
                    if( ( e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9 ) || e.Key == Key.Decimal )
                    {
                        if( sendtext.Text.Contains( "." ) && e.Key == Key.Decimal )
                        { e.Handled = true; }
                        else
                        { e.Handled = false; }
                    }
                    else if( ( e.Key >= Key.D0 && e.Key <= Key.D9 || e.Key == Key.OemPeriod ) && e.KeyboardDevice.Modifiers != ModifierKeys.Shift )
                    {
                        if( sendtext.Text.Contains( "." ) && e.Key == Key.OemPeriod )
                        { e.Handled = true; }
                        else
                        { e.Handled = false; }
                    }
                    else if( e.Key == Key.Back || e.Key == Key.Delete || e.Key == Key.Tab || e.Key == Key.Left || e.Key == Key.Right )
                    { e.Handled = false; }
                    else
                    { e.Handled = true; }

                    break;
            }
        }

        private void Button_Increment_PreviewMouseLeftButtonDown( object sender, MouseButtonEventArgs e )
        {
            // Capturing the mouse makes the button-up arrive here even if the pointer has left the
            // button; the first tick waits KeyboardDelay × 250 ms, e.g. 1 gives 250 ms, while 0
            // gives a zero interval.
            Button_Increment.CaptureMouse();
            _timer.Interval = TimeSpan.FromMilliseconds( _delayRate * 250 );
            _timer.Start();
            _isIncrementing = true;
        }

        private void Button_Increment_PreviewMouseLeftButtonUp( object sender, MouseButtonEventArgs e )
        {
            _timer.Stop();
            Button_Increment.ReleaseMouseCapture();
            // A final step is taken on release, so a quick click always steps once; a long press
            // steps once per tick plus this one, e.g. a 250 ms delay and 32 ms repeat held for 500
            // ms gives about eight ticks and nine steps.
            IncrementValue();
        }

        private void Button_Decrement_PreviewMouseLeftButtonDown( object sender, MouseButtonEventArgs e )
        {
            // Same flow as the increment button, with the timer set to step downward.
            Button_Decrement.CaptureMouse();
            _timer.Interval = TimeSpan.FromMilliseconds( _delayRate * 250 );
            _timer.Start();
            _isIncrementing = false;
        }

        private void Button_Decrement_PreviewMouseLeftButtonUp( object sender, MouseButtonEventArgs e )
        {
            _timer.Stop();
            Button_Decrement.ReleaseMouseCapture();
            DecrementValue();
        }
    }
}
