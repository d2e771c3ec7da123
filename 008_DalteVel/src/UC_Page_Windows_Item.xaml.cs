/*
 * Implements one cell of the Windows hotkey page: a text box that captures a key combination, an
 * icon, a label and a delete button. A captured key is turned into a string by the main window and
 * checked against the DPI and macro keys in the settings file, the shared List_Hotkeys_Input and
 * the script stop keys. If there is no conflict, it is stored in the cell and the input list, and
 * the page's Apply button is enabled. The first cell also installs a keyboard hook that copies
 * left and right Ctrl, Alt and Shift state into DataCenter flags on each keyboard message and
 * sends Alt+PageUp/PageDown and pending snapshot requests to SetSpecialKey. Handlers find their
 * cell through Tag, so Tag must be set before focus or key events arrive.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WFKeys = System.Windows.Forms.Keys;

namespace DalteVel
{
    public partial class UC_Page_Windows_Item : UserControl
    {
        /// <summary>
        /// Hook type passed to SetWindowsHookEx together with the current thread id, so only
        /// keyboard messages of this thread reach the callback.
        /// </summary>
        private const int WH_KEYBOARD = 2;
        /// <summary>
        /// Shared by all cells: 0 means no hook is installed yet, and the value is handed to
        /// CallNextHookEx.
        /// </summary>
        public static int m_HookHandle = 0;
        private HookProc m_KbdHookProc;
        /// <summary>
        /// The static field roots the delegate for the life of the process, so the garbage
        /// collector cannot free it while native code still calls it.
        /// </summary>
        private static HookProc s_KbdHookProc;

        [DllImport("user32.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hInstance, int threadId);
        [DllImport("user32.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool UnhookWindowsHookEx(int idHook);
        [DllImport("user32.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int CallNextHookEx(int idHook, int nCode, IntPtr wParam, IntPtr lParam);
        [DllImport("kernel32.dll")]
        private static extern int GetCurrentThreadId();
        public delegate int HookProc(int nCode, IntPtr wParam, IntPtr lParam);

        private UC_Page_Windows _UC_Page_Windows = null;
        /// <summary>
        /// Flips between the pressed and default box image on repeated GotFocus events, and is
        /// reset by LostFocus and set by delete.
        /// </summary>
        private bool bDelete = false;

        /// <summary>
        /// The modifier flags are refreshed on every call whatever nCode is. The message is always
        /// passed on, never swallowed.
        /// </summary>
        public int KeyboardHookProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            var lControl = KeyboardInfo.GetKeyState(WFKeys.LControlKey);
            var lAlt = KeyboardInfo.GetKeyState(WFKeys.LMenu);
            var lShift = KeyboardInfo.GetKeyState(WFKeys.LShiftKey);
            var rControl = KeyboardInfo.GetKeyState(WFKeys.RControlKey);
            var rAlt = KeyboardInfo.GetKeyState(WFKeys.RMenu);
            var rShift = KeyboardInfo.GetKeyState(WFKeys.RShiftKey);

            if (lControl.IsPressed) DataCenter.pressLCtrl = true; else DataCenter.pressLCtrl = false;
            if (rControl.IsPressed) DataCenter.pressRCtrl = true; else DataCenter.pressRCtrl = false;
            if (lAlt.IsPressed) DataCenter.pressLAlt = true; else DataCenter.pressLAlt = false;
            if (rAlt.IsPressed) DataCenter.pressRAlt = true; else DataCenter.pressRAlt = false;
            if (lShift.IsPressed) DataCenter.pressLShift = true; else DataCenter.pressLShift = false;
            if (rShift.IsPressed) DataCenter.pressRShift = true; else DataCenter.pressRShift = false;

            // PageUp and PageDown are taken from the message's key code, once, at their first
            // key-down.
            bool firstKeyDown = nCode == 0 && (lParam.ToInt64() & 0xC0000000) == 0;
            bool altPressed = lAlt.IsPressed || rAlt.IsPressed;
            if (firstKeyDown && altPressed && wParam.ToInt32() == (int)WFKeys.Prior) DataCenter._MainWindow.SetSpecialKey("PageUp");
            if (firstKeyDown && altPressed && wParam.ToInt32() == (int)WFKeys.Next) DataCenter._MainWindow.SetSpecialKey("PageDown");

            // The snapshot flag is consumed once, so each request produces a single PRINTSCREEN
            // call.
            if (DataCenter.snapshot)
            {
                DataCenter.snapshot = false;
                DataCenter._MainWindow.SetSpecialKey("PRINTSCREEN");
            }

            // Returning the next hook's result lets the key continue to other hooks and the
            // focused control.
            return CallNextHookEx(m_HookHandle, nCode, wParam, lParam);
        }

        public UC_Page_Windows_Item(UC_Page_Windows _UC_Page_Windows)
        {
            InitializeComponent();
            this._UC_Page_Windows = _UC_Page_Windows;
            m_KbdHookProc = new HookProc(KeyboardHookProc);
            // Only the first item installs the hook. The static handle and delegate keep that one
            // hook for all items.
            if (m_HookHandle == 0)
            {
                s_KbdHookProc = m_KbdHookProc;
                // If the call returns 0, the handle stays 0 and the next cell constructed tries to
                // install the hook again.
                m_HookHandle = SetWindowsHookEx(WH_KEYBOARD, s_KbdHookProc, IntPtr.Zero, GetCurrentThreadId());
            }
        }

        private void TextBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Blocking Paste means the box only ever holds text produced by key capture.
            if (e.Command == ApplicationCommands.Paste) e.Handled = true;
        }

        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            // GotFocus bubbles up from child controls. The delete button appears only when this
            // cell already has a hotkey.
            int id = Convert.ToInt32(Tag);
            if (DataCenter._UC_Page_Windows_Item[id].Textbox_Windows_Keys.Text != string.Empty)
                DataCenter._UC_Page_Windows_Item[id].Button_Delete.Visibility = Visibility.Visible;

            // The image toggle runs only when the event source is a cell itself, not one of its
            // children.
            var comboItem = e.Source as UC_Page_Windows_Item;
            if (comboItem != null)
            {
                if (bDelete)
                {
                    comboItem.Image_Windows_Textbox.Source = (ImageSource)FindResource("Btn_Windows_Item_default");
                    bDelete = false;
                }
                else
                {
                    comboItem.Image_Windows_Textbox.Source = (ImageSource)FindResource("Btn_Windows_Item_down");
                    bDelete = true;
                }
            }
        }

        private void UserControl_LostFocus(object sender, RoutedEventArgs e)
        {
            int id = Convert.ToInt32(Tag);
            // Leaving the cell hides the delete button and resets the box image, whatever the
            // source.
            DataCenter._UC_Page_Windows_Item[id].Button_Delete.Visibility = Visibility.Hidden;

            var comboItem = e.Source as UC_Page_Windows_Item;
            if (comboItem != null)
            {
                comboItem.Image_Windows_Textbox.Source = (ImageSource)FindResource("Btn_Windows_Item_default");
                bDelete = false;
            }
        }

        private void Textbox_Windows_Keys_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Modifier, Windows, Apps and lock keys return without marking the event handled, so a
            // combination keeps building until a non-modifier key arrives.
            if ((e.Key >= Key.LeftShift && e.Key <= Key.RightAlt) ||
                e.Key == Key.Apps || e.Key == Key.LWin || e.Key == Key.RWin ||
                e.Key == Key.CapsLock || e.Key == Key.Scroll || e.Key == Key.NumLock ||
                (e.Key == Key.System && e.SystemKey == Key.LeftAlt) ||
                (e.Key == Key.System && e.SystemKey == Key.RightAlt)) return;

            // Marking the event handled keeps the key from being typed into the box as plain text.
            e.Handled = true;
            string hKey = DataCenter._MainWindow.GetHotKeyString(e);
            if (hKey == string.Empty) return;

            bool conflict = false;
            // The settings file is read on each captured key, and a missing value gives an empty
            // string.
            string mouseHotkey = DataCenter._IniProcessor.getKeyValue("DPI", "Key", "", "MouseMaster\\Setting.cfg");
            string macroKey = DataCenter._IniProcessor.getKeyValue("Macro", "Key", "", "MouseMaster\\Setting.cfg");

            // A cell's own current hotkey is also in List_Hotkeys_Input, so pressing the same
            // combination again counts as a conflict and nothing changes.
            if (mouseHotkey == hKey || macroKey == hKey)
            {
                if (DataCenter.NoMessageWait) { DataCenter.NoMessageWait = false; MessageBox.Show((string)FindResource("ML_AlreadySet"), DataCenter._MainWindow.Title, MessageBoxButton.OK); DataCenter.NoMessageWait = true; }
                conflict = true;
            }
            else
            {
                foreach (var h in DataCenter.List_Hotkeys_Input)
                {
                    if (h == hKey)
                    {
                        if (DataCenter.NoMessageWait) { DataCenter.NoMessageWait = false; MessageBox.Show((string)FindResource("ML_AlreadySet"), DataCenter._MainWindow.Title, MessageBoxButton.OK); DataCenter.NoMessageWait = true; }
                        conflict = true;
                        break;
                    }
                }
                foreach (var st in DataCenter.List_Stript)
                {
                    if (st.StopKey == hKey)
                    {
                        if (DataCenter.NoMessageWait) { DataCenter.NoMessageWait = false; MessageBox.Show((string)FindResource("ML_AlreadySet"), DataCenter._MainWindow.Title, MessageBoxButton.OK); DataCenter.NoMessageWait = true; }
                        conflict = true;
                        break;
                    }
                }
            }

            if (!conflict)
            {
                int id = Convert.ToInt32(Tag);
                // Only the first entry equal to this cell's old text is removed before the new key
                // is added, which keeps one list entry per cell.
                foreach (var h in DataCenter.List_Hotkeys_Input)
                {
                    if (h == DataCenter._UC_Page_Windows_Item[id].Textbox_Windows_Keys.Text)
                    {
                        DataCenter.List_Hotkeys_Input.Remove(h);
                        break;
                    }
                }

                DataCenter.List_Hotkeys_Input.Add(hKey);
                DataCenter._UC_Page_Windows_Item[id].Textbox_Windows_Keys.Text = string.Empty;
                DataCenter._UC_Page_Windows_Item[id].Textbox_Windows_Keys.Text = hKey;
                // Putting the caret at the end leaves the cursor after the captured text.
                DataCenter._UC_Page_Windows_Item[id].Textbox_Windows_Keys.CaretIndex = DataCenter._UC_Page_Windows_Item[id].Textbox_Windows_Keys.Text.Length;
                DataCenter._UC_Page_Windows_Item[id].Button_Delete.Visibility = Visibility.Visible;
                _UC_Page_Windows.Button_Windows_Apply.IsEnabled = true;
            }
        }

        private void Textbox_Windows_Keys_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Handling these keys in the preview stage stops the TextBox from editing or moving on
            // them. Their names go to SetSpecialKey instead, with "Next" renamed to "PageDown",
            // while Back is only suppressed.
            if (e.Key == Key.Insert || e.Key == Key.Delete || e.Key == Key.Home || e.Key == Key.End ||
                e.Key == Key.Prior || e.Key == Key.Next || e.Key == Key.Up || e.Key == Key.Down ||
                e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Back || e.Key == Key.Space)
            {
                e.Handled = true;
                string strKey = e.Key.ToString();
                if (strKey == "Next") strKey = "PageDown";
                if (strKey != "Back") DataCenter._MainWindow.SetSpecialKey(strKey);
            }
        }

        private void Textbox_Windows_Keys_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Records which cell was clicked, and Apply clears these fields again.
            DataCenter.Focus_Item = "Textbox_WindowsKey";
            DataCenter.Focus_Index = Tag.ToString();
        }

        private void Textbox_Windows_Keys_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Handling the right-button release suppresses the text box's context menu.
            e.Handled = true;
        }

        /// <summary>
        /// Removes the key only from the input list and the cell. List_MyHotkeysList changes when
        /// Apply is pressed.
        /// </summary>
        private void Button_Delete_Click(object sender, RoutedEventArgs e)
        {
            bDelete = true;
            int id = Convert.ToInt32(Tag);
            string hKey = DataCenter._UC_Page_Windows_Item[id].Textbox_Windows_Keys.Text;

            DataCenter.List_Hotkeys_Input.Remove(hKey);
            DataCenter._UC_Page_Windows_Item[id].Textbox_Windows_Keys.Text = string.Empty;
            DataCenter._UC_Page_Windows_Item[id].Button_Delete.Visibility = Visibility.Hidden;
            DataCenter._UC_Page_Windows_Item[id].Image_Windows_Textbox.Source = (ImageSource)FindResource("Btn_Windows_Item_default");
            _UC_Page_Windows.Button_Windows_Apply.IsEnabled = true;
        }

        /// <summary>
        /// Static wrapper around user32 GetKeyState. The private constructor means it is only used
        /// through its static method.
        /// </summary>
        public class KeyboardInfo
        {
            [DllImport("user32", CallingConvention = CallingConvention.StdCall)]
            private static extern short GetKeyState(int vKey);

            private KeyboardInfo() { }

            public static KeyStateInfo GetKeyState(WFKeys key)
            {
                int keyInt = (int)key;
                // Keys.Alt is a modifier flag rather than a virtual-key code, so it is swapped for
                // a fixed code before the native call.
                if (key == WFKeys.Alt) keyInt = 0x12;
                // GetKeyState reports the state seen by this thread's message queue at the time of
                // the current message, not the live physical state.
                short result = GetKeyState(keyInt);
                int low = Low(result);
                int high = High(result);
                bool isPressed = low == 1;
                bool isToggled = high == 1;
                return new KeyStateInfo(key, isToggled, isPressed);
            }

            private static int High(int keyState)
            {
                if (keyState > 0) return keyState >> 16;
                else return (keyState >> 16) & 1;
            }

            private static int Low(int keyState)
            {
                // Keeps the lower 16 bits of the returned state.
                return keyState & 0xffff;
            }
        }

        /// <summary>
        /// Immutable snapshot of one key's state. Default stands for no key, with both flags false.
        /// </summary>
        public struct KeyStateInfo
        {
            private WFKeys m_Key;
            private bool m_IsPressed;
            private bool m_IsToggled;

            public KeyStateInfo(WFKeys key, bool ispressed, bool istoggled)
            {
                m_Key = key;
                m_IsPressed = ispressed;
                m_IsToggled = istoggled;
            }

            public static KeyStateInfo Default => new KeyStateInfo(WFKeys.None, false, false);
            public WFKeys Key => m_Key;
            public bool IsPressed => m_IsPressed;
            public bool IsToggled => m_IsToggled;
        }
    }
}
