/*
 * Topmost dialog for the recorder's start and stop hotkeys. While a text box has focus, each key
 * press replaces its text with a rendering such as "Ctrl + Alt + F5", and key-up clears a
 * combination that ends in a bare modifier. Save rejects identical texts, splits each non-empty
 * text into key names in DataCenter.RecStartKeys and RecStopKeys, writes both texts under [Record]
 * in the options INI, sets the status to Iddle and hides. Close and Cancel only set the status and
 * hide, so the instance stays alive and can be shown again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DalteVel
{
    /// <summary>
    /// Window_Setting.xaml 的互動邏輯
    /// </summary>
    public partial class Window_Setting : Window
    {
        public Window_Setting()
        {
            this.InitializeComponent();
        }

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Topmost = true;
            this.ShowInTaskbar = false;

        }

        private void ThumbTop_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Lets the user move the borderless window by pressing on the top thumb.
            this.DragMove();
        }

        private void Button_Close_Click(object sender, RoutedEventArgs e)
        {
            DataCenter.Status = DataCenter.StatusFlag.Iddle;
            this.Hide();
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            DataCenter.Status = DataCenter.StatusFlag.Iddle;
            this.Hide();
        }

        private void Button_Save_Click(object sender, RoutedEventArgs e)
        {
            // Two empty boxes are also equal, so they show the message and save nothing.
            if (TextBox_StartHotkey.Text.Equals(TextBox_StopHotkey.Text)) {
                MessageBox.Show((string)this.FindResource("ML_AlreadySet") , DataCenter._MainWindow.Title, MessageBoxButton.OK);
            } else
            {
                // Splitting on spaces and plus signs with empty entries removed turns "Ctrl + Alt
                // + F5" into ["Ctrl", "Alt", "F5"].
                string[] sTmp = { " ", "+" };
                // An empty box keeps the previous in-memory keys, yet the INI below still gets the
                // empty text.
                if (TextBox_StartHotkey.Text.Length > 0)
                {
                    DataCenter.Recoeder_StartKey = TextBox_StartHotkey.Text;
                    string[] s = TextBox_StartHotkey.Text.Split(sTmp, StringSplitOptions.RemoveEmptyEntries);
                    DataCenter.RecStartKeys.HotKey = new string[s.Length];
                    DataCenter.RecStartKeys.Press = new bool[s.Length];
                    for (int i = 0; i < s.Length; i++)
                    {
                        DataCenter.RecStartKeys.HotKey[i] = s[i];
                        // Each key starts as not pressed.
                        DataCenter.RecStartKeys.Press[i] = false;
                    }
                }
                if (TextBox_StopHotkey.Text.Length > 0)
                {
                    DataCenter.Recoeder_StopKey = TextBox_StopHotkey.Text;
                    string[] s = TextBox_StopHotkey.Text.Split(sTmp, StringSplitOptions.RemoveEmptyEntries);
                    DataCenter.RecStopKeys.HotKey = new string[s.Length];
                    DataCenter.RecStopKeys.Press = new bool[s.Length];

                    for (int i = 0; i < s.Length; i++)
                    {
                        DataCenter.RecStopKeys.HotKey[i] = s[i];
                        DataCenter.RecStopKeys.Press[i] = false;
                    }
                }
                // OptionDirectory is used as the INI file path.
                INIFile ini = new INIFile(DataCenter.OptionDirectory);
                ini.Write("Record", "StartKey", TextBox_StartHotkey.Text);
                ini.Write("Record", "StopKey", TextBox_StopHotkey.Text);
                DataCenter.Status = DataCenter.StatusFlag.Iddle;
                this.Hide();
            }
        }

        private void TextBox_PreviewMouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Marks right-button releases as handled so the text box does not act on them.
            e.Handled = true;
        }

        private void TextBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            System.Windows.Forms.Keys _tmpKey;
            
            // With Alt held, WPF reports Key.System and puts the real key in SystemKey; both are
            // turned into WinForms Keys through the virtual-key code.
            if (e.Key == Key.System) _tmpKey = (System.Windows.Forms.Keys)KeyInterop.VirtualKeyFromKey(e.SystemKey);
            else _tmpKey = (System.Windows.Forms.Keys)KeyInterop.VirtualKeyFromKey(e.Key);
            (sender as TextBox).Text = "";
            // Keyboard.Modifiers.ToString gives text such as "Control, Shift", so substring tests
            // find each modifier, which is always written in the order Ctrl, Alt, Shift.
            if (System.Convert.ToString (Keyboard.Modifiers).IndexOf("Control") >= 0) (sender as TextBox).Text += "Ctrl + ";
            if (System.Convert.ToString(Keyboard.Modifiers).IndexOf("Alt") >= 0) (sender as TextBox).Text += "Alt + ";
            if (System.Convert.ToString(Keyboard.Modifiers).IndexOf("Shift") >= 0) (sender as TextBox).Text += "Shift + ";


            // Back, Delete, Space and Apps empty the box, dropping any modifier prefix too.
            if (_tmpKey.ToString().Equals("Back") || _tmpKey.ToString().Equals("Delete") ||
                _tmpKey.ToString().Equals("Space") || _tmpKey.ToString().Equals("Apps"))
            {
                (sender as TextBox).Text = (string.Empty);
            }
            else if ((_tmpKey < System.Windows.Forms.Keys.LShiftKey || _tmpKey > System.Windows.Forms.Keys.LaunchApplication2) &&
                !_tmpKey.ToString().Equals("Escape") && !_tmpKey.ToString().Equals("Apps") && !_tmpKey.ToString().Equals("LWin") &&
                !_tmpKey.ToString().Equals("RWin") && !_tmpKey.ToString().Equals("Tab") && !_tmpKey.ToString().Equals("PrintScreen") &&
                !_tmpKey.ToString().Equals("Return") && !_tmpKey.ToString().Equals("Space") && !_tmpKey.ToString().Equals("None"))
            {
                (sender as TextBox).Text += DataCenter.GetHotKeyString(_tmpKey.ToString());
            }
            (sender as TextBox).CaretIndex = (sender as TextBox).Text.Length;
            // Handling the event stops the pressed character from also being typed into the box.
            e.Handled = true;
        }

        private void TextBox_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Clears a text that ends in a bare modifier. For "Ctrl + " (length 7), the last "+"
            // is at index 5, which equals 7 − 2, so the box is emptied.
            if ((sender as TextBox).Text.IndexOf("+") >= 0 && (sender as TextBox).Text.LastIndexOf("+") == ((sender as TextBox).Text.Length - 2)) {
                (sender as TextBox).Text = "";                
                e.Handled = true;
            }
        }
    }
}
