/*
 * Provides the login-hotkey page, a user control whose text boxes collect a display name, a
 * hotkey, an ID, a password and a tab count. Its Apply button turns these into a "Login" entry in
 * DataCenter.List_MyHotkeysList. The constructor installs a keyboard hook on the UI thread. On
 * each keyboard message, KeyboardHookProc reads modifier states through KeyboardInfo, copies them
 * into DataCenter flags, and forwards Alt+PageUp, Alt+PageDown and pending snapshots to the main
 * window. The hotkey box's key handlers turn a pressed key into a hotkey name, reject names
 * already used elsewhere, and keep DataCenter.List_Hotkeys_Input holding the box's current key;
 * Apply then saves the entry and has the main window reload and write the list.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

using System.Management;
using System.Timers;

namespace DalteVel
{
    public partial class UC_Page_Login : UserControl
    {
        #region Global Keyboard Hook
        /// <summary>
        /// Hook type passed to SetWindowsHookEx: a thread keyboard hook, so KeyboardHookProc is
        /// called for keyboard messages read on the hooked thread.
        /// </summary>
        private const int WH_KEYBOARD = 2;

        /// <summary>
        /// 定义键盘鼠标的钩子ID，用于SetWindowHookEx设置钩子和UnhookWindowHookEx撤销钩子
        /// </summary>
        public static int m_HookHandle = 0;
        /// <summary>
        /// Matches the native hook callback; the int returned goes back to Windows, which is why
        /// KeyboardHookProc returns CallNextHookEx's result.
        /// </summary>
        public delegate int HookProc(int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hInstance, int threadId);
        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern bool UnhookWindowsHookEx(int idHook);
        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int CallNextHookEx(int idHook, int nCode, IntPtr wParam, IntPtr lParam);
        [DllImport("kernel32.dll")]
        static extern int GetCurrentThreadId();
        
        /// <summary>
        /// Keeps the delegate handed to SetWindowsHookEx alive as long as this control; native code
        /// holds only a function pointer, so without this field the garbage collector could reclaim
        /// the delegate while the hook is still installed.
        /// </summary>
        HookProc m_KbdHookProc;

        /// <summary>
        /// Runs for every keyboard message on the hooked thread; wParam carries the virtual-key
        /// code and lParam the keystroke flags.
        /// </summary>
        public int KeyboardHookProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            KeyStateInfo keyState_LControlKey;
            KeyStateInfo keyState_LMenu;
            KeyStateInfo keyState_LShiftKey;
            KeyStateInfo keyState_RControlKey;
            KeyStateInfo keyState_RMenu;
            KeyStateInfo keyState_RShiftKey;
            
            // Modifier states are read fresh on every call; KeyboardInfo.GetKeyState decides what
            // IsPressed actually holds.
            keyState_LControlKey = KeyboardInfo.GetKeyState(System.Windows.Forms.Keys.LControlKey);
            keyState_LMenu = KeyboardInfo.GetKeyState(System.Windows.Forms.Keys.LMenu);
            keyState_LShiftKey = KeyboardInfo.GetKeyState(System.Windows.Forms.Keys.LShiftKey);
            keyState_RControlKey = KeyboardInfo.GetKeyState(System.Windows.Forms.Keys.RControlKey);
            keyState_RMenu = KeyboardInfo.GetKeyState(System.Windows.Forms.Keys.RMenu);
            keyState_RShiftKey = KeyboardInfo.GetKeyState(System.Windows.Forms.Keys.RShiftKey);

            // Each flag is rewritten on every message, both to true and to false, so DataCenter
            // holds the state read at the latest keyboard message.
            if (keyState_LControlKey.IsPressed) DataCenter.pressLCtrl = true; else DataCenter.pressLCtrl = false;
            if (keyState_RControlKey.IsPressed) DataCenter.pressRCtrl = true; else DataCenter.pressRCtrl = false;
            if (keyState_LMenu.IsPressed) DataCenter.pressLAlt = true; else DataCenter.pressLAlt = false;
            if (keyState_RMenu.IsPressed) DataCenter.pressRAlt = true; else DataCenter.pressRAlt = false;
            if (keyState_LShiftKey.IsPressed) DataCenter.pressLShift = true; else DataCenter.pressLShift = false;
            if (keyState_RShiftKey.IsPressed) DataCenter.pressRShift = true; else DataCenter.pressRShift = false;

            // Left or right Alt counts as the Alt modifier here; PageUp alone does nothing. PageUp
            // and PageDown are taken from the message's key code, once, at their first key-down.
            bool bFirstKeyDown = nCode == 0 && (lParam.ToInt64() & 0xC0000000) == 0;
            bool bAltPressed = keyState_LMenu.IsPressed || keyState_RMenu.IsPressed;
            // WinForms Keys values equal virtual-key codes, so Prior and Next compare directly
            // with the PageUp and PageDown codes in wParam.
            if (bFirstKeyDown && bAltPressed && wParam.ToInt32() == (int)System.Windows.Forms.Keys.Prior) 
                DataCenter._MainWindow.SetSpecialKey("PageUp");
            if (bFirstKeyDown && bAltPressed && wParam.ToInt32() == (int)System.Windows.Forms.Keys.Next) 
                DataCenter._MainWindow.SetSpecialKey("PageDown");

            // DataCenter.snapshot is a one-shot flag; clearing it before the call sends
            // PRINTSCREEN once per setting, at the next keyboard message this hook sees.
            if (DataCenter.snapshot)
            {
                DataCenter.snapshot = false;
                DataCenter._MainWindow.SetSpecialKey("PRINTSCREEN");
            }

            // Every message is passed on, so other hooks and normal keyboard handling still see
            // each key; this hook never swallows one.
            return CallNextHookEx(m_HookHandle, nCode, wParam, lParam);
        }
       
        /// <summary>
        /// Static wrapper around the native GetKeyState; the private constructor keeps it from
        /// being instantiated.
        /// </summary>
        public class KeyboardInfo
        {
            private KeyboardInfo() { }
            [DllImport("user32")]
            private static extern short GetKeyState(int vKey);
            /// <summary>
            /// Reads one key's state for the calling thread and packs it into a KeyStateInfo.
            /// Traced: High gives 1 only when the native short is negative and 0 otherwise, while
            /// Low gives 1 only when the short is exactly 1; so -127 yields high 1 and low 65409,
            /// and 1 yields high 0 and low 1.
            /// </summary>
            public static KeyStateInfo GetKeyState(System.Windows.Forms.Keys key)
            {
                int vkey = (int)key;
                // Keys.Alt is a modifier flag rather than a key code, so it is replaced by the Alt
                // key's virtual-key code before the native call.
                if (key == System.Windows.Forms.Keys.Alt) { vkey = 18; }
                short result = GetKeyState(vkey); //获取按键状态
                int low, high;
                low = Low(result);
                high = High(result);
                bool IsPress = low == 1 ? true : false;
                bool IsToggled = high == 1 ? true : false;
                // The constructor takes pressed before toggled, so the High-derived value lands in
                // IsPressed and the Low-derived value in IsToggled.
                return new KeyStateInfo(key, IsToggled, IsPress);
            }
            /// <summary>
            /// A positive short shifted right by 16 gives 0, and zero also gives 0; a negative
            /// value shifts arithmetically to -1, which the mask turns into 1.
            /// </summary>
            private static int High(int keyState)
            {
                if (keyState > 0)
                {
                    return keyState >> 16;
                }
                return keyState >> 16 & 1;
            }
            /// <summary>
            /// A negative short sign-extends before masking, so -128 gives 65408 and never 1.
            /// </summary>
            private static int Low(int keyState)
            {
                return keyState & 0xffff;
            }
        }

        /// <summary>
        /// Immutable record of one key: the key itself and two flags fixed by the constructor.
        /// </summary>
        public struct KeyStateInfo
        {
            private System.Windows.Forms.Keys m_Key;
            private bool m_IsPressed;
            private bool m_IsToggled;
            public KeyStateInfo(System.Windows.Forms.Keys key, bool ispressed, bool istoggled)
            {
                m_Key = key;
                m_IsPressed = ispressed;
                m_IsToggled = istoggled;
            }
            /// <summary>
            /// Neutral value: no key, with neither flag set.
            /// </summary>
            public static KeyStateInfo Default
            {
                get
                {
                    return new KeyStateInfo(System.Windows.Forms.Keys.None, false, false);
                }
            }

            public System.Windows.Forms.Keys Key
            {
                get
                {
                    return m_Key;
                }
            }
            public bool IsPressed
            {
                get
                {
                    return m_IsPressed;
                }
            }
            public bool IsToggled
            {
                get
                {
                    return m_IsToggled;
                }
            }
        }
        #endregion


        /// <summary>
        /// 构造函数
        /// </summary>
        public UC_Page_Login()
        {
            InitializeComponent();
            // The delegate is stored in the field before it goes to the native hook, so it lives
            // as long as this control.
            m_KbdHookProc = new HookProc(KeyboardHookProc);
            // Hooks only the current thread, so the hook proc runs on the thread that owns the
            // controls; the handle goes into the static field, so a second instance replaces the
            // handle that CallNextHookEx uses.
            m_HookHandle = SetWindowsHookEx(WH_KEYBOARD, m_KbdHookProc, IntPtr.Zero, GetCurrentThreadId());
            // For these three locale identifiers the wider layout is applied; it must follow
            // InitializeComponent, which creates the controls it moves.
            if (DataCenter.Current_LCID.Equals("1036") || DataCenter.Current_LCID.Equals("1045") || 
                DataCenter.Current_LCID.Equals("3082")) Initialize_Item_Wide();
        }

        /// <summary>
        /// Rearranges the five form rows for longer labels. Rows stay 38 apart, from y 71 to 223.
        /// Icons sit at x 202, and labels at x 232 with width 156, ending at 388 where each field
        /// frame begins. Text boxes sit 8 right and 6 down inside their frames, so 388,71 becomes
        /// 396,77. The combo box has no separate text box, so only its frame moves.
        /// </summary>
        private void Initialize_Item_Wide()
        {
            Image_LoginInfo_Icon.Margin = new Thickness(202, 71, 0, 0);
            Image_Hotkey_Icon.Margin = new Thickness(202, 109, 0, 0);
            Image_ID_Icon.Margin = new Thickness(202, 147, 0, 0);
            Image_Tab_Icon.Margin = new Thickness(202, 185, 0, 0);
            Image_PW_Icon.Margin = new Thickness(202, 223, 0, 0);
            Label_LoginInfo.Width = 156;
            Label_Hotkey.Width = 156;
            Label_ID.Width = 156;
            Label_Tab.Width = 156;
            Label_PW.Width = 156;
            Label_LoginInfo.Margin = new Thickness(232, 71, 0, 0);
            Label_Hotkey.Margin = new Thickness(232, 109, 0, 0);
            Label_ID.Margin = new Thickness(232, 147, 0, 0);
            Label_Tab.Margin = new Thickness(232, 185, 0, 0);
            Label_PW.Margin = new Thickness(232, 223, 0, 0);

            Image_TextBox_LoginInfo.Margin = new Thickness(388, 71, 0, 0);
            Image_TextBox_Hotkey.Margin = new Thickness(388, 109, 0, 0);
            Image_TextBox_ID.Margin = new Thickness(388, 147, 0, 0);
            ComboBox_Tab.Margin = new Thickness(388, 185, 0, 0);
            Image_TextBox_PW.Margin = new Thickness(388, 223, 0, 0);

            TextBox_LoginInfo_Text.Margin = new Thickness(396, 77, 0, 0);
            TextBox_Hotkey_Text.Margin = new Thickness(396, 115, 0, 0);
            TextBox_ID_Text.Margin = new Thickness(396, 153, 0, 0);
            TextBox_PW_Text.Margin = new Thickness(396, 229, 0, 0);
        }

        /// <summary>
        /// Shows the pressed frame behind whichever box got focus; for any of the four boxes,
        /// DataCenter's focus item is set to the login hotkey box.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if ((sender as TextBox).Name.Equals("TextBox_LoginInfo_Text")) Image_TextBox_LoginInfo.Source = (ImageSource)FindResource("Image_textbox_info_down");
            else if ((sender as TextBox).Name.Equals("TextBox_Hotkey_Text")) Image_TextBox_Hotkey.Source = (ImageSource)FindResource("Image_textbox_hotkey_down");
            else if ((sender as TextBox).Name.Equals("TextBox_ID_Text")) Image_TextBox_ID.Source = (ImageSource)FindResource("Image_textbox_info_down");
            else if ((sender as TextBox).Name.Equals("TextBox_PW_Text")) Image_TextBox_PW.Source = (ImageSource)FindResource("Image_textbox_info_down");
            DataCenter.Focus_Item = "Textbox_LoginKey";
            DataCenter.Focus_Index = string.Empty;
        }
        /// <summary>
        /// Resets all four frames, not only the sender's; when focus moves between two boxes, the
        /// new box's GotFocus then sets its own frame again.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            Image_TextBox_LoginInfo.Source = (ImageSource)FindResource("Image_textbox_info_default");
            Image_TextBox_Hotkey.Source = (ImageSource)FindResource("Image_textbox_hotkey_default");
            Image_TextBox_ID.Source = (ImageSource)FindResource("Image_textbox_info_default");
            Image_TextBox_PW.Source = (ImageSource)FindResource("Image_textbox_info_default");
        }

        /// <summary>
        /// Turns a key press in the hotkey box into a hotkey name and claims it when no other
        /// feature uses it.
        /// </summary>
        private void TextBox_Hotkey_Text_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Modifier-only keys, Windows keys, lock keys, the menu key and Alt arriving as a
            // system key return unhandled and leave the hotkey unchanged.
            if (e.Key >= Key.LeftShift && e.Key <= Key.RightAlt || e.Key == Key.RWin || e.Key == Key.LWin || e.Key == Key.CapsLock
            || e.Key == Key.Scroll || e.Key == Key.NumLock || e.Key == Key.Apps
            || e.Key == Key.System && e.SystemKey == Key.LeftAlt
            || e.Key == Key.System && e.SystemKey == Key.RightAlt) return;
            {
                // Every other key is marked handled so the TextBox never types it; the box is
                // written only by the code below.
                e.Handled = true;
                string Current_HotkeyName = DataCenter._MainWindow.GetHotKeyString(e);
                // An empty name from the main window leaves everything unchanged.
                if (Current_HotkeyName != string.Empty)
                {
                    bool boolAlreadySet = false;
                    // Conflicts are checked in order: the DPI and Macro keys from the settings
                    // file, then names in List_Hotkeys_Input, then script stop keys; any match
                    // leaves the box as it was.
                    string DPI_Key = DataCenter._IniProcessor.getKeyValue("DPI", "Key", "", @"MouseMaster\Setting.cfg");
                    string Macro_Key = DataCenter._IniProcessor.getKeyValue("Macro", "Key", "", @"MouseMaster\Setting.cfg");
                    if (DPI_Key == Current_HotkeyName || Macro_Key == Current_HotkeyName)
                    {
                        // NoMessageWait is cleared while the modal box is open, so another handler
                        // that checks it does not open a second box, and is set back afterwards.
                        if (DataCenter.NoMessageWait)
                        {
                            DataCenter.NoMessageWait = false;
                            MessageBox.Show((string)FindResource("ML_AlreadySet"), DataCenter._MainWindow.Title, MessageBoxButton.OK);
                            DataCenter.NoMessageWait = true;
                        }
                        boolAlreadySet = true;
                    }
                    else
                    {
                        foreach (string Sstring in DataCenter.List_Hotkeys_Input)
                        {
                            string T_String = Sstring;
                            if (T_String == Current_HotkeyName)
                            {
                                if (DataCenter.NoMessageWait)
                                {
                                    DataCenter.NoMessageWait = false;
                                    MessageBox.Show((string)FindResource("ML_AlreadySet"), DataCenter._MainWindow.Title, MessageBoxButton.OK);
                                    DataCenter.NoMessageWait = true;
                                }
                                boolAlreadySet = true;
                                break;
                            }
                        }
                        foreach (DataCenter.Stript itemStript in DataCenter.List_Stript)
                        {
                            if (itemStript.StopKey == Current_HotkeyName)
                            {
                                if (DataCenter.NoMessageWait)
                                {
                                    DataCenter.NoMessageWait = false;
                                    MessageBox.Show((string)FindResource("ML_AlreadySet"), DataCenter._MainWindow.Title, MessageBoxButton.OK);
                                    DataCenter.NoMessageWait = true;
                                }
                                boolAlreadySet = true;
                                break;
                            }
                        }
                    }

                    if (!boolAlreadySet)
                    {
                        // Frees the hotkey this box held before, removing only its first match,
                        // then records the new one; changing F5 to F6 removes F5 and adds F6, and
                        // nothing is removed while the box is empty.
                        foreach (string Sstring in DataCenter.List_Hotkeys_Input)
                        {
                            string T_String = Sstring;
                            if (TextBox_Hotkey_Text.Text != string.Empty && T_String == TextBox_Hotkey_Text.Text)
                            {
                                DataCenter.List_Hotkeys_Input.Remove(T_String);
                                break;
                            }
                        }
                        DataCenter.List_Hotkeys_Input.Add(Current_HotkeyName);

                        TextBox_Hotkey_Text.Text = string.Empty;
                        TextBox_Hotkey_Text.Text = Current_HotkeyName;
                        TextBox_Hotkey_Text.CaretIndex = TextBox_Hotkey_Text.Text.Length;
                        // Apply becomes available only after a new, unused hotkey has been taken.
                        Button_Login_Apply.IsEnabled = true;
                    }
                }
                
            }
        }

        /// <summary>
        /// Editing and navigation keys are caught in the preview phase and marked handled, so the
        /// TextBox does not use them to edit or move the caret.
        /// </summary>
        private void TextBox_Hotkey_Text_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Insert || e.Key == Key.Delete || e.Key == Key.Home || e.Key == Key.End 
            || e.Key == Key.Prior || e.Key == Key.Next || e.Key == Key.Up || e.Key == Key.Down 
            || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Back || e.Key == Key.Space)
            {
                e.Handled = true;
                string CurrentHotkeyName = string.Empty; ;
                CurrentHotkeyName = e.Key.ToString();
                // A name of Next is renamed to PageDown before the main window sees it; Back is
                // not forwarded at all, yet still enables Apply.
                if (CurrentHotkeyName == "Next") CurrentHotkeyName = "PageDown";
                if (CurrentHotkeyName != "Back") DataCenter._MainWindow.SetSpecialKey(CurrentHotkeyName);
                Button_Login_Apply.IsEnabled = true;
            }
        }

        /// <summary>
        /// Marks the box as the focus item on every click, even when it already has focus and
        /// GotFocus does not run again.
        /// </summary>
        private void TextBox_Hotkey_Text_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DataCenter.Focus_Item = "Textbox_LoginKey";
            DataCenter.Focus_Index = string.Empty;
        }

        private void TextBox_Hotkey_Text_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Marking the right-button release handled keeps it from reaching the TextBox.
            e.Handled = true;
        }

        /// <summary>
        /// Builds a Login entry when all four text fields are filled, or else shows the no-empty
        /// message; the overlay canvas and wait cursor cover the work and are removed on both
        /// paths.
        /// </summary>
        private void Button_Login_Apply_Click(object sender, RoutedEventArgs e)
        {
            DataCenter.Focus_Item = string.Empty;
            DataCenter.Focus_Index = string.Empty;
            DataCenter._MainWindow.Canvas_Luck.Visibility = Visibility.Visible;
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            // Ends up true only when every field is filled: the first branch clears it, and the
            // else-if repeats the opposite test.
            bool boolHaveEmpty = true;
            string TextBox_LoginInfo = TextBox_LoginInfo_Text.Text;
            string TextBox_Hotkey = TextBox_Hotkey_Text.Text;
            string TextBox_ID = TextBox_ID_Text.Text;
            string TextBox_PW = TextBox_PW_Text.Text;
            // The tab count is stored one-based as text: index 0 gives "1", index 2 gives "3".
            string ComboBox_Tab = (this.ComboBox_Tab.SelectedIndex + 1).ToString();
            if (TextBox_LoginInfo == string.Empty || TextBox_Hotkey == string.Empty ||
                TextBox_ID == string.Empty || TextBox_PW == string.Empty)
            {
                boolHaveEmpty = false;
            }
            else if (TextBox_LoginInfo != string.Empty && TextBox_Hotkey != string.Empty &&
                    TextBox_ID != string.Empty && TextBox_PW != string.Empty)
            {
                DataCenter.MyHotkeysList itemMyHotkeysList = new DataCenter.MyHotkeysList();
                itemMyHotkeysList.Type = "Login";
                itemMyHotkeysList.Hotkey = TextBox_Hotkey;
                itemMyHotkeysList.DisplayName = TextBox_LoginInfo;
                itemMyHotkeysList.ID = TextBox_ID;
                itemMyHotkeysList.Password = TextBox_PW;
                itemMyHotkeysList.TabCount = ComboBox_Tab;
                // The entry is added before the list is reloaded and written below; the fields are
                // then cleared for the next entry.
                DataCenter.List_MyHotkeysList.Add(itemMyHotkeysList);

                TextBox_LoginInfo_Text.Text = string.Empty;
                TextBox_Hotkey_Text.Text = string.Empty;
                TextBox_ID_Text.Text = string.Empty;
                TextBox_PW_Text.Text = string.Empty;
            }
            // On success, Apply stays disabled until another hotkey is captured.
            if (boolHaveEmpty)
            {
                Button_Login_Apply.IsEnabled = false;
                DataCenter._MainWindow.ReLoad_Page_List();
                DataCenter._MainWindow.WriteFile_Hotkeys_Restore();
            }
            else
            {
                if (DataCenter.NoMessageWait)
                {
                    DataCenter.NoMessageWait = false;
                    MessageBox.Show((string)FindResource("ML_NoEmpty"), DataCenter._MainWindow.Title, MessageBoxButton.OK);
                    DataCenter.NoMessageWait = true;
                }
            }
            Mouse.OverrideCursor = null;
            DataCenter._MainWindow.Canvas_Luck.Visibility = Visibility.Hidden;
            // The tab count returns to its first choice on both paths, including after a rejected
            // attempt.
            this.ComboBox_Tab.SelectedIndex = 0;
        }

    }
}
