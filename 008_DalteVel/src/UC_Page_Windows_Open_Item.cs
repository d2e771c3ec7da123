/*
 * Provides a settings row that captures a hotkey and a folder or program path. It also holds a
 * keyboard hook callback that mirrors modifier keys into DataCenter. KeyboardHookProc polls live
 * key states through KeyboardInfo.GetKeyState, which wraps each result in a KeyStateInfo. It
 * copies the six Ctrl/Alt/Shift flags into DataCenter, forwards Alt+PageUp, Alt+PageDown and a
 * pending snapshot request to the main window as special keys, then passes the event on. The key
 * box turns keystrokes into a hotkey string, rejects strings already used by the DPI or Macro
 * settings, the hotkey list or a script stop key, and swaps this row's old entry in
 * DataCenter.List_Hotkeys_Input for the new one.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Forms;
using Microsoft.Win32;


namespace DalteVel
{
    /// <summary>
    /// UC_Page_Windows_Open_Item.xaml 的互動邏輯
    /// </summary>
    /// 鍵盤偵測
    /// 回傳下一次鍵值,并將該鍵值的狀態進行保存   使用鍵盤的鉤子
    public partial class UC_Page_Windows_Open_Item : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Hook id for WH_KEYBOARD, the per-thread keyboard hook of the Win32 API, given to
        /// SetWindowsHookEx as idHook.
        /// </summary>
        private const int WH_KEYBOARD = 2;

        // 鍵盤鉤子
        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hInstance, int threadId);
        // UnhookWindowsHookEx取消鉤子
        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern bool UnhookWindowsHookEx(int idHook);
        // CallNextHookEx調用下一個鉤子
        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int CallNextHookEx(int idHook, int nCode, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Returns the calling thread's id, the kind of threadId that SetWindowsHookEx takes for a
        /// thread-scoped hook such as WH_KEYBOARD.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern int GetCurrentThreadId();
        // 鉤子 HOOK
        public delegate int HookProc(int nCode, IntPtr wParam, IntPtr lParam);

        //鉤子的句柄
        public static int m_HookHandle = 0;

        /// <summary>
        /// Callback matching HookProc; nCode, wParam and lParam are never inspected, only forwarded
        /// to CallNextHookEx together with the static m_HookHandle (which starts at 0), so each
        /// keyboard notification triggers a fresh poll of the live key states below.
        /// </summary>
        public int KeyboardHookProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            // Left and right modifiers are read separately (LControlKey, LMenu, LShiftKey and
            // their R counterparts) so DataCenter can tell the two sides apart; LMenu and RMenu
            // are the Alt keys.
            UC_Page_Windows_Open_Item.KeyStateInfo state = KeyboardInfo.GetKeyState(System.Windows.Forms.Keys.LControlKey);
            UC_Page_Windows_Open_Item.KeyStateInfo stateAlt = KeyboardInfo.GetKeyState(System.Windows.Forms.Keys.LMenu);
            UC_Page_Windows_Open_Item.KeyStateInfo stateLShift = KeyboardInfo.GetKeyState(System.Windows.Forms.Keys.LShiftKey);

            UC_Page_Windows_Open_Item.KeyStateInfo state2 = KeyboardInfo.GetKeyState(System.Windows.Forms.Keys.RControlKey);
            UC_Page_Windows_Open_Item.KeyStateInfo state2Alt = KeyboardInfo.GetKeyState(System.Windows.Forms.Keys.RMenu);
            UC_Page_Windows_Open_Item.KeyStateInfo state2Shift = KeyboardInfo.GetKeyState(System.Windows.Forms.Keys.RShiftKey);

            // Keys.Prior and Keys.Next are the PageUp and PageDown keys.
            UC_Page_Windows_Open_Item.KeyStateInfo stateUP = KeyboardInfo.GetKeyState(System.Windows.Forms.Keys.Prior);
            UC_Page_Windows_Open_Item.KeyStateInfo stateDOWN = KeyboardInfo.GetKeyState(System.Windows.Forms.Keys.Next);
            // Each flag is overwritten on every call, so a released key clears its flag at the
            // next hook notification instead of staying set.
            if (state.IsPressed == true)
                DataCenter.pressLCtrl = true;
            else
                DataCenter.pressLCtrl = false;

            if (state2.IsPressed == true)
                DataCenter.pressRCtrl = true;
            else
                DataCenter.pressRCtrl = false;

            if (stateAlt.IsPressed == true)
                DataCenter.pressLAlt = true;
            else
                DataCenter.pressLAlt = false;

            if (state2Alt.IsPressed == true)
                DataCenter.pressRAlt = true;
            else
                DataCenter.pressRAlt = false;

            if (stateLShift.IsPressed == true)
                DataCenter.pressLShift = true;
            else
                DataCenter.pressLShift = false;

            if (state2Shift.IsPressed == true)
                DataCenter.pressRShift = true;
            else
                DataCenter.pressRShift = false;

            // PageUp or PageDown sends a special key only while either Alt key is down; PageUp
            // pressed alone sends nothing to the main window.
            if ((stateUP.IsPressed == true && stateAlt.IsPressed == true) || (stateUP.IsPressed == true && state2Alt.IsPressed == true))
                DataCenter._MainWindow.SetSpecialKey("PageUp");

            if ((stateDOWN.IsPressed == true && stateAlt.IsPressed == true) || (stateDOWN.IsPressed == true && state2Alt.IsPressed == true))
                DataCenter._MainWindow.SetSpecialKey("PageDown");

            // DataCenter.snapshot works as a one-shot request: it is cleared before SetSpecialKey
            // runs, so PRINTSCREEN is sent once per request even though the hook fires for every
            // keystroke.
            if (DataCenter.snapshot)
            {
                DataCenter.snapshot = false;
                DataCenter._MainWindow.SetSpecialKey("PRINTSCREEN");
            }
            // Returning CallNextHookEx's result lets every keystroke continue down the hook chain;
            // this callback never swallows a key.
            return CallNextHookEx(m_HookHandle, nCode, wParam, lParam);
        }//end keyboardhook

        /// <summary>
        /// Static wrapper over user32 GetKeyState; the private constructor keeps it from being
        /// instantiated.
        /// </summary>
        public class KeyboardInfo
        {
            // 回傳目前鍵值
            [DllImport("user32")]
            private static extern short GetKeyState(int vKey);

            private KeyboardInfo() { }

            public static UC_Page_Windows_Open_Item.KeyStateInfo GetKeyState(Keys key)
            {
                int iKey = (int)key;
                // Keys.Alt is a modifier flag rather than a virtual-key code, so it is replaced
                // with 0x12, the VK_MENU code for Alt; other Keys values used here are already
                // virtual-key codes.
                if (key == System.Windows.Forms.Keys.Alt)
                {
                    iKey = 0x12;
                }
                // The short is widened to int for Low and High with its sign kept, so a state with
                // the high-order bit set (key down) arrives as a negative number.
                short keyState = GetKeyState(iKey);
                int low = Low(keyState);
                int high = High(keyState);
                // Worked values: a state of -128 (down, not toggled) gives high 1 and low 65408,
                // so isToggled is true and isPressed false; a state of 1 (up, toggled) gives low 1
                // and high 0.
                bool isPressed = (low == 1);
                bool isToggled = (high == 1);

                // Arguments go in as (key, isToggled, isPressed) while the constructor takes (key,
                // ispressed, istoggled), so KeyStateInfo.IsPressed receives the high-bit result,
                // true while the key is down, and IsToggled receives the low == 1 result.
                return new UC_Page_Windows_Open_Item.KeyStateInfo(key, isToggled, isPressed);
            }
            // 取得signed-bit來判斷是否開啟域關閉
            private static int High(int keyState)
            {
                // A positive state fits in 16 bits, so shifting right by 16 gives 0; a zero state
                // takes the lower branch and also yields 0.
                if (keyState > 0)
                {
                    return keyState >> 16;
                }
                // A negative state is sign-extended, so the shift gives -1 and the mask leaves 1;
                // High is therefore 1 exactly when the key is down.
                return (keyState >> 16) & 1;
            }
            // 低位
            private static int Low(int keyState)
            {
                // Keeps the low 16 bits; GetKeyState counts only an exact 1 as a match, so a down
                // key, whose low bits carry the sign extension, never matches.
                return keyState & 0xFFFF;
            }
        }//end keyboardinfor Class


        /// <summary>
        /// Immutable snapshot of one key; its key, pressed and toggled values are set only through
        /// the constructor.
        /// </summary>
        public struct KeyStateInfo
        {
            private Keys m_Key;
            private bool m_IsPressed;
            private bool m_IsToggled;

            public KeyStateInfo(Keys key, bool ispressed, bool istoggled)
            {
                m_Key = key;
                m_IsPressed = ispressed;
                m_IsToggled = istoggled;
            }

            /// <summary>
            /// New value meaning no key, neither pressed nor toggled.
            /// </summary>
            public static KeyStateInfo Default
            {
                get { return new KeyStateInfo(Keys.None, false, false); }
            }

            public Keys Key
            {
                get { return m_Key; }
            }

            public bool IsPressed
            {
                get { return m_IsPressed; }
            }

            public bool IsToggled
            {
                get
                {
                    return m_IsToggled;
                }
            }
        }//end keystateInfo

        /// <summary>
        /// Parent page whose Button_Windows_Apply this row enables once a path and a hotkey are
        /// chosen.
        /// </summary>
        private UC_Page_Windows _UC_Page_Windows = null;

        public UC_Page_Windows_Open_Item(UC_Page_Windows _UC_Page_Windows)
        {
            InitializeComponent();
            this._UC_Page_Windows = _UC_Page_Windows;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.ToolTip tp = new System.Windows.Controls.ToolTip();
        }

        // Control Get Focus
        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            // GotFocus bubbles up from child elements; checking that e.Source is this control type
            // means focus landing on the inner text box or buttons leaves the background alone.
            UC_Page_Windows_Open_Item uc = e.Source as UC_Page_Windows_Open_Item;

            if (uc != null)
                Canvas_BG.ImageSource = (System.Windows.Media.ImageSource)FindResource("BG_open_down");
        }

        // Control Lose Focus
        private void UserControl_LostFocus(object sender, RoutedEventArgs e)
        {
            // The DataCenter focus markers are cleared for any lost-focus event, including one
            // raised by a child, while the background resets only when the control itself is the
            // source.
            DataCenter.Focus_Item = string.Empty;
            DataCenter.Focus_Index = string.Empty;
            UC_Page_Windows_Open_Item uc = e.Source as UC_Page_Windows_Open_Item;

            if (uc != null)
                Canvas_BG.ImageSource = (System.Windows.Media.ImageSource)FindResource("BG_open_default");
        }

        #region LOCK Copy or Paste
        // 鎖定Ctrl+V
        private void TextBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Blocks the Paste command so the key box can only hold strings built from keystrokes.
            if (e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }

        #endregion LOCK

        // 選取檔案路徑
        private void Button_Open_Folder_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderDlg = new System.Windows.Forms.FolderBrowserDialog();
            // Show the dialog and get result.
            System.Windows.Forms.DialogResult result = folderDlg.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {

                // The chosen folder replaces any earlier folder or program path in the same label;
                // Apply is enabled only if a hotkey is already present, read through
                // DataCenter._UC_Page_Windows_Open_Item rather than this instance.
                Label_Open_Path.Content = folderDlg.SelectedPath;
                if (DataCenter._UC_Page_Windows_Open_Item.TextBox_Open_Key.Text != string.Empty)
                    this._UC_Page_Windows.Button_Windows_Apply.IsEnabled = true;
            }

        }

        // 選取應用程式路徑
        private void Button_Open_App_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
            ofd.Filter = "All files (*.*)|*.*";
            ofd.RestoreDirectory = true;

            // ShowDialog returns a nullable bool; GetValueOrDefault turns a null or false result
            // (cancel) into false, leaving the label unchanged.
            if (ofd.ShowDialog().GetValueOrDefault())
            {
                Label_Open_Path.Content = ofd.FileName;
                if (DataCenter._UC_Page_Windows_Open_Item.TextBox_Open_Key.Text != string.Empty)
                this._UC_Page_Windows.Button_Windows_Apply.IsEnabled = true;
            }
        }

        // 輸入快捷鍵
        private void TextBox_Open_Key_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Acts only on a key that is not itself a modifier or lock key; e.g. pressing Ctrl
            // alone changes nothing, while Ctrl then F5 goes on to build a hotkey string. Ignored
            // keys: Shift, Ctrl and Alt (the LeftShift..RightAlt range, plus Alt arriving as
            // Key.System), the Windows and Apps keys, Caps Lock, Scroll Lock and Num Lock.
            if ((e.Key < Key.LeftShift || e.Key > Key.RightAlt) && e.Key != Key.Apps && e.Key != Key.LWin && e.Key != Key.RWin && e.Key != Key.Capital && e.Key != Key.Scroll && e.Key != Key.NumLock && !(e.Key == Key.System && e.SystemKey == Key.LeftAlt) && !(e.Key == Key.System && e.SystemKey == Key.RightAlt))
            {
                // Marking the event handled keeps the text box from inserting the typed character;
                // its text is set only by the code below.
                e.Handled = true;
                string HotKeyString = DataCenter._MainWindow.GetHotKeyString(e);

                bool isAlreadySet = false;

                // An empty string from GetHotKeyString ends the handler with no message and no
                // change.
                if (HotKeyString != string.Empty)
                {
                    // other groups
                    string DPIKey = DataCenter._IniProcessor.getKeyValue("DPI", "Key", "", "MouseMaster\\Setting.cfg");
                    string MacroKey = DataCenter._IniProcessor.getKeyValue("Macro", "Key", "", "MouseMaster\\Setting.cfg");

                    // A hotkey already assigned to the DPI or Macro group, as read from their Key
                    // entries in the settings file, is rejected before any list is checked.
                    if (DPIKey == HotKeyString || MacroKey == HotKeyString)
                    {
                        // NoMessageWait is cleared while the message box is open and set again
                        // after it closes, so a key event arriving meanwhile finds it false and
                        // shows no further box; the same guard wraps each of the three messages.
                        if (DataCenter.NoMessageWait)
                        {
                            DataCenter.NoMessageWait = false;
                            System.Windows.MessageBox.Show((string)FindResource("ML_AlreadySet"), DalteVel.DataCenter._MainWindow.Title, System.Windows.MessageBoxButton.OK);
                            DataCenter.NoMessageWait = true;
                        }
                        isAlreadySet = true;
                    }
                    else
                    {
                        // The list also holds this row's own current hotkey, so re-entering the
                        // same combination counts as taken and leaves the text as it is; each
                        // script's StopKey is checked next.
                        foreach (string s in DataCenter.List_Hotkeys_Input)
                        {
                            if (s == HotKeyString)
                            {
                                if (DataCenter.NoMessageWait)
                                {
                                    DataCenter.NoMessageWait = false;
                                    System.Windows.MessageBox.Show((string)FindResource("ML_AlreadySet"), DalteVel.DataCenter._MainWindow.Title, System.Windows.MessageBoxButton.OK);
                                    DataCenter.NoMessageWait = true;
                                }
                                isAlreadySet = true;
                                break;
                            }
                        }

                        foreach (DataCenter.Stript s in DataCenter.List_Stript)
                        {
                            if (s.StopKey == HotKeyString)
                            {
                                if (DataCenter.NoMessageWait)
                                {
                                    DataCenter.NoMessageWait = false;
                                    System.Windows.MessageBox.Show((string)FindResource("ML_AlreadySet"), DalteVel.DataCenter._MainWindow.Title, System.Windows.MessageBoxButton.OK);
                                    DataCenter.NoMessageWait = true;
                                }
                                isAlreadySet = true;
                                break;
                            }
                        }
                    }

                    if (isAlreadySet == false)
                    {
                        // The row's previous hotkey is removed from the shared list before the new
                        // one is added, keeping one entry per row; the break is required because
                        // removing from a List inside its own foreach makes the next iteration
                        // throw.
                        foreach (string s in DataCenter.List_Hotkeys_Input)
                        {
                            if (s == DataCenter._UC_Page_Windows_Open_Item.TextBox_Open_Key.Text)
                            {
                                DataCenter.List_Hotkeys_Input.Remove(s);
                                break;
                            }
                        }

                        DataCenter.List_Hotkeys_Input.Add(HotKeyString);

                        // The text passes through an empty value before holding the new hotkey,
                        // and the caret is then placed after its last character.
                        DataCenter._UC_Page_Windows_Open_Item.TextBox_Open_Key.Text = string.Empty;
                        DataCenter._UC_Page_Windows_Open_Item.TextBox_Open_Key.Text = HotKeyString;
                        DataCenter._UC_Page_Windows_Open_Item.TextBox_Open_Key.CaretIndex = DataCenter._UC_Page_Windows_Open_Item.TextBox_Open_Key.Text.Length;

                        // Apply is enabled only when both the hotkey and the path label are
                        // non-empty; with a hotkey but no path yet, the button is left as it was.
                        if (DataCenter._UC_Page_Windows_Open_Item.TextBox_Open_Key.Text != string.Empty && (string)DataCenter._UC_Page_Windows_Open_Item.Label_Open_Path.Content != string.Empty)
                            this._UC_Page_Windows.Button_Windows_Apply.IsEnabled = true;
                    }
                }
            }
        }

        #region Special Key Press
        private void TextBox_Open_Key_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // These editing and navigation keys would move the caret or edit the text, so they are
            // caught here in the tunneling phase; marking them handled also keeps them from
            // TextBox_Open_Key_KeyDown, and they are reported as special keys instead.
            if (e.Key == Key.Insert || e.Key == Key.Delete || e.Key == Key.Home || e.Key == Key.End || e.Key == Key.Prior || e.Key == Key.Next || e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Back || e.Key == Key.Space)
            {
                e.Handled = true;
                string v_string = string.Empty;
                v_string = e.Key.ToString();
                // Key.Next shares its value with PageDown and its name is rewritten to PageDown;
                // Backspace is swallowed without sending anything, so it neither edits the hotkey
                // nor becomes one.
                if (v_string == "Next")
                    v_string = "PageDown";

                if (v_string != "Back")
                    DataCenter._MainWindow.SetSpecialKey(v_string);
            }
        }
        #endregion

        // 文字輸入控制項取得焦點
        private void TextBox_Open_Key_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marks this key box as the focused item in DataCenter; UserControl_LostFocus clears
            // both markers again.
            DataCenter.Focus_Item = "Textbox_OpenKey";
            DataCenter.Focus_Index = string.Empty;
        }

        #region RightClick with Select

        private void TextBox_Open_Key_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Handling the right-button release keeps it from the text box, so the box's default
            // right-click behaviour, such as its context menu, does not run.
            e.Handled = true;
        }

        #endregion

    }//end class
}//end namespace
