/*
 * Runs one row of the hotkey settings page: a key text box that records a trigger sequence, a
 * value text box that collects the keys to send, a delay combo box and a delete button, with all
 * shared state kept in the static DataCenter. Each row installs a thread-local keyboard hook. Its
 * callback samples left and right Ctrl, Alt and Shift into DataCenter flags. It also forwards
 * Alt+PageUp, Alt+PageDown and a pending snapshot request to the main window as special keys. The
 * key handlers turn keystrokes into strings through the main window and check a new trigger
 * against the DPI and macro keys in the settings file, the triggers in List_Hotkeys_Input and the
 * script stop keys. The row's Tag is its index into DataCenter._UC_Page_Hotkeys_Item, byteCount
 * and the HK sections of the config file, and the delete and delay handlers use it with the saved
 * combo selections to set the Apply button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using System.Windows.Threading;

using System.Runtime.InteropServices;

namespace DalteVel
{
    /// <summary>
    /// UC_Page_Hotkeys_Item.xaml 的互動邏輯
    /// </summary>
    public partial class UC_Page_Hotkeys_Item : UserControl
    {

        #region 處理按鍵DEF
        /// <summary>
        /// Reads the current state of one key through the native GetKeyState call and packs it into
        /// a KeyStateInfo; it has only static members and a private constructor, so it is never
        /// instantiated.
        /// </summary>
        public class KeyboardInfo
        {
            private KeyboardInfo() { }

            /// <summary>
            /// The native call returns a 16-bit value whose sign bit marks the key as down and
            /// whose low bit marks its toggle.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("user32")]
            private static extern short GetKeyState(int vKey);

            public static KeyStateInfo GetKeyState(System.Windows.Forms.Keys key)
            {
                int keyInt = (int)key;
                // Keys.Alt is a modifier flag rather than a key code, so it is replaced by 18
                // before the native call; every other value is passed through as its integer.
                if (key == System.Windows.Forms.Keys.Alt)
                {
                    keyInt = 18;
                }

                short keyState = GetKeyState(keyInt);

                // Example: a held key gives a negative short such as -127; High returns 1 for it,
                // and Low gives 0xFF81, so IsToggle stays false. A released, toggled key gives 1,
                // which makes lo 1 and hi 0.
                int lo = Low(keyState);
                int hi = High(keyState);

                // IsToggle needs the whole low 16 bits to equal 1, not just the lowest bit.
                bool isToggle = lo == 1;
                bool isPressed = hi == 1;

                return new KeyStateInfo(key, isPressed, isToggle);
            }

            /// <summary>
            /// The short is promoted to int. A non-negative value shifted right by 16 is always 0,
            /// while a negative one is sign-extended, so the shift gives -1 and the mask turns it
            /// into 1. The result is 1 exactly when the key state is negative.
            /// </summary>
            private static int High(int keyState)
            {
                if (keyState > 0)
                {
                    return keyState >> 16;
                }
                else
                {
                    return (keyState >> 16) & 1;
                }
            }

            private static int Low(int keyState)
            {
                return keyState & 0xFFFF;
            }
        }

        /// <summary>
        /// Immutable snapshot of one key's state as returned by KeyboardInfo.GetKeyState; the
        /// fields are set only by the constructor and exposed through read-only properties.
        /// </summary>
        public struct KeyStateInfo
        {
            public static KeyStateInfo Default
            {
                get
                {
                    return new KeyStateInfo(System.Windows.Forms.Keys.None, false, false);
                }
            }

            public KeyStateInfo(System.Windows.Forms.Keys key, bool ispressed, bool istoggled)
            {
                m_Key = key;
                m_IsPressed = ispressed;
                m_IsToggled = istoggled;
            }

            private System.Windows.Forms.Keys m_Key;

            private bool m_IsPressed;

            private bool m_IsToggled;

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

        #region 宣告

        /// <summary>
        /// Native hook API; the handle is kept as an int and passed back to UnhookWindowsHookEx and
        /// CallNextHookEx.
        /// </summary>
        [DllImport("user32.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        public static extern int SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hInstance, int threadId);

        [DllImport("user32.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        public static extern bool UnhookWindowsHookEx(int idHook);

        [DllImport("user32.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        public static extern int CallNextHookEx(int idHook, int nCode, IntPtr wParam, IntPtr lParam);

        // 定義常數
        const int WH_KEYBOARD = 2;

        /// <summary>
        /// Signature the native hook calls back with; nCode, the virtual-key code in wParam and the
        /// keystroke flags in lParam are passed unchanged to CallNextHookEx.
        /// </summary>
        public delegate int HookProc(int nCode, IntPtr wParam, IntPtr lParam);
        HookProc m_KbdHookProc;
        /// <summary>
        /// Public and shared by every row, so it holds the handle of whichever row installed the
        /// hook last, and every callback forwards with it.
        /// </summary>
        public static int m_HookHandle = 0;

        [DllImport("kernel32.dll")]
        private static extern int GetCurrentThreadId();

        /// <summary>
        /// Runs on the UI thread for each keyboard message of this thread, before the message
        /// reaches the focused control's key events. It refreshes six DataCenter modifier flags
        /// from the live key state on every call, turns Alt+PageUp, Alt+PageDown and a pending
        /// snapshot into special keys for the main window, and then always passes the message on,
        /// so no keystroke is swallowed here.
        /// </summary>
        public int KeyboardHookProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            KeyStateInfo keyLCtrlState = KeyboardInfo.GetKeyState(System.Windows.Forms.Keys.LControlKey);
            KeyStateInfo keyLAltState = KeyboardInfo.GetKeyState(System.Windows.Forms.Keys.LMenu);
            KeyStateInfo keyLShiftState = KeyboardInfo.GetKeyState(System.Windows.Forms.Keys.LShiftKey);

            KeyStateInfo keyRCtrlState = KeyboardInfo.GetKeyState(System.Windows.Forms.Keys.RControlKey);
            KeyStateInfo keyRAltState = KeyboardInfo.GetKeyState(System.Windows.Forms.Keys.RMenu);
            KeyStateInfo keyRShiftState = KeyboardInfo.GetKeyState(System.Windows.Forms.Keys.RShiftKey);

            // Each flag is overwritten, not latched, so a release shows up on the next keyboard
            // message of this thread; the flags do not change while no keyboard message arrives.
            if (keyLCtrlState.IsPressed)
                DataCenter.pressLCtrl = true;
            else
                DataCenter.pressLCtrl = false;

            if (keyRCtrlState.IsPressed)
                DataCenter.pressRCtrl = true;
            else
                DataCenter.pressRCtrl = false;

            if (keyLAltState.IsPressed)
                DataCenter.pressLAlt = true;
            else
                DataCenter.pressLAlt = false;

            if (keyRAltState.IsPressed)
                DataCenter.pressRAlt = true;
            else
                DataCenter.pressRAlt = false;

            if (keyLShiftState.IsPressed)
                DataCenter.pressLShift = true;
            else
                DataCenter.pressLShift = false;

            if (keyRShiftState.IsPressed)
                DataCenter.pressRShift = true;
            else
                DataCenter.pressRShift = false;

            // Alt with PageUp or Alt with PageDown is turned into a special key here, since these
            // combinations are not seen by the text box key handlers in the usual way. The key
            // state does not yet hold the key of this message, so PageUp and PageDown are taken
            // from its key code, once, at their first key-down.
            bool bFirstKeyDown = nCode == 0 && (lParam.ToInt64() & 0xC0000000) == 0;
            // Either Alt counts. bFirstKeyDown needs nCode 0 and both top lParam bits clear: bit
            // 30 set marks an auto-repeat (key already down) and bit 31 set marks a key-up, so
            // both kinds are skipped.
            bool bAltPressed = keyLAltState.IsPressed || keyRAltState.IsPressed;
            // Example: holding Right Alt and pressing PageUp gives wParam equal to Keys.Prior with
            // both top lParam bits clear, so SetSpecialKey receives PageUp once; the auto-repeats
            // that follow have bit 30 set and are ignored.
            if (bFirstKeyDown && bAltPressed && wParam.ToInt32() == (int)System.Windows.Forms.Keys.Prior)
                DataCenter._MainWindow.SetSpecialKey("PageUp");

            if (bFirstKeyDown && bAltPressed && wParam.ToInt32() == (int)System.Windows.Forms.Keys.Next)
                DataCenter._MainWindow.SetSpecialKey("PageDown");

            // DataCenter.snapshot is a one-shot request set outside this row; it is cleared before
            // SetSpecialKey runs and is consumed by the next keyboard message of any kind, key-up
            // included.
            if (DataCenter.snapshot)
            {
                DataCenter.snapshot = false;
                DataCenter._MainWindow.SetSpecialKey("PRINTSCREEN");
            }

            // Forwarding with the shared handle keeps later hooks in the chain working; their
            // return value is passed back unchanged.
            return CallNextHookEx(m_HookHandle, nCode, wParam, lParam);

        }
        #endregion

        /// <summary>
        /// Owning page, used for its Apply button; null until the constructor assigns it after
        /// InitializeComponent.
        /// </summary>
        private UC_Page_Hotkeys _UC_Page_Hotkeys = null;
        /// <summary>
        /// Toggled by focus on an empty row to alternate its background, set by the delete button
        /// and cleared on lost focus.
        /// </summary>
        private bool bDelete = false;

        public UC_Page_Hotkeys_Item(UC_Page_Hotkeys _UC_Page_Hotkeys)
        {
            InitializeComponent();

            this._UC_Page_Hotkeys = _UC_Page_Hotkeys;
        
            m_KbdHookProc = new HookProc(KeyboardHookProc);
            // The hook is scoped to the UI thread (GetCurrentThreadId), so it sees only keys sent
            // to this process. The delegate is kept in m_KbdHookProc because native code holds the
            // pointer and a collected delegate would crash the callback. m_HookHandle is static,
            // so each new row removes the hook of the previous one and replaces its handle, and
            // only the hook of the most recently built row stays active.
            if (m_HookHandle != 0)
                UnhookWindowsHookEx(m_HookHandle);
            // SetWindowsHookEx returns 0 when it fails; that 0 is stored, so the next row skips
            // the unhook and simply tries again.
            m_HookHandle = SetWindowsHookEx(WH_KEYBOARD, m_KbdHookProc, IntPtr.Zero, GetCurrentThreadId());

        }

        /// <summary>
        /// Acts only when the row itself is the focus source, not one of its inner controls. An
        /// empty row alternates between the pressed and default background on each such focus,
        /// using bDelete as the toggle, and shows a disabled delete button. A row with either text
        /// filled in shows the pressed background and the active delete button.
        /// </summary>
        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            UC_Page_Hotkeys_Item _UC_Page_Hotkeys_Item = e.Source as UC_Page_Hotkeys_Item;

            if (_UC_Page_Hotkeys_Item != null)
            {
                if ((TextBox_Hotkeys_Key.Text.Length == 0) && (TextBox_Hotkeys_Value.Text.Length == 0))
                {
                    // Example: right after a delete click bDelete is true, so the next focus
                    // restores the default background and clears the flag; the focus after that
                    // shows the pressed background again.
                    if (bDelete == true)
                    {
                        Canvas_BG.ImageSource = (ImageSource)FindResource("BG_hotkeys_Item_default");
                        bDelete = false;
                    }
                    else
                    {
                        Canvas_BG.ImageSource = (ImageSource)FindResource("BG_hotkeys_Item_down");
                        bDelete = true;
                    }

                    Button_Delete.Style = (Style)FindResource("Button_Delete_Disable");
                }
                else
                {
                    Canvas_BG.ImageSource = (ImageSource)FindResource("BG_hotkeys_Item_down");
                    Button_Delete.Style = (Style)FindResource("Button_Delete");
                }
            }
        }

        /// <summary>
        /// Resets the background and the toggle, so the next focus on an empty row starts from the
        /// pressed state.
        /// </summary>
        private void UserControl_LostFocus(object sender, RoutedEventArgs e)
        {
            UC_Page_Hotkeys_Item _UC_Page_Hotkeys_Item = e.Source as UC_Page_Hotkeys_Item;

            if (_UC_Page_Hotkeys_Item != null)
            {
                Canvas_BG.ImageSource = (ImageSource)FindResource("BG_hotkeys_Item_default");
                bDelete = false;
            }
        }

        /// <summary>
        /// Blocks paste in the text boxes so their content comes only from the key handlers, which
        /// build it from key strings; other commands run as usual.
        /// </summary>
        private void TextBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// Records this row's trigger. Modifier and lock keys alone are ignored, including Alt
        /// arriving as Key.System, so the event that carries the combined key does the work. A
        /// sequence matching the DPI or macro key in the settings file, any entry of
        /// List_Hotkeys_Input or a script's stop key is refused with a message. Otherwise the row's
        /// old trigger in the shared list is replaced and the text box shows the new one.
        /// </summary>
        private void TextBox_Hotkeys_Key_KeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key != Key.LeftShift) && (e.Key != Key.RightShift) && (e.Key != Key.LeftCtrl) && (e.Key != Key.RightCtrl) && (e.Key != Key.LeftAlt) && (e.Key != Key.RightAlt) &&
                (e.Key != Key.Apps) && (e.Key != Key.LWin) && (e.Key != Key.RWin) && (e.Key != Key.CapsLock) && (e.Key != Key.Scroll) && (e.Key != Key.NumLock) && 
                !((e.Key == Key.System) && (e.SystemKey == Key.LeftAlt)) && !((e.Key == Key.System) && (e.SystemKey == Key.RightAlt)))
            {
                // Marked handled for every non-modifier key, even one refused below, so the text
                // box never types the key itself.
                e.Handled = true;

                // An empty string from the main window means the keys do not form a usable
                // sequence, and nothing changes.
                string Sequence = DataCenter._MainWindow.GetHotKeyString(e);

                if (Sequence != string.Empty)
                {
                    Boolean bUse2UC = false;

                    // Both values are read from the settings file on every key press, so values
                    // saved there take effect at once.
                    string strDPIkey = DataCenter._IniProcessor.getKeyValue("DPI", "Key", "", @"MouseMaster\Setting.cfg");
                    string strMacroKey = DataCenter._IniProcessor.getKeyValue("Macro", "Key", "", @"MouseMaster\Setting.cfg");

                    string strHotkeysInput;

                    if ((strDPIkey == Sequence) || (strMacroKey == Sequence))
                    {
                        // NoMessageWait is cleared while the box is open, so handlers that check
                        // it, such as the value box handler, skip their work and no second box is
                        // stacked; it is restored once the box closes.
                        if (DataCenter.NoMessageWait)
                        {
                            DataCenter.NoMessageWait = false;
                            MessageBox.Show((string)FindResource("ML_AlreadySet"), DataCenter._MainWindow.Title, MessageBoxButton.OK);
                            DataCenter.NoMessageWait = true;
                        }

                        bUse2UC = true;
                    }
                    else
                    {
                        // A match in either loop marks the sequence as taken; each loop stops at
                        // its first match.
                        foreach (string ListItem in DataCenter.List_Hotkeys_Input)
                        {
                            strHotkeysInput = ListItem;
                            if (strHotkeysInput == Sequence)
                            {
                                if (DataCenter.NoMessageWait)
                                {
                                    DataCenter.NoMessageWait = false;
                                    MessageBox.Show((string)FindResource("ML_AlreadySet"), DataCenter._MainWindow.Title, MessageBoxButton.OK);
                                    DataCenter.NoMessageWait = true;
                                }
                                bUse2UC = true;
                                break;
                            }
                        }

                        foreach (DataCenter.Stript strIpt in DataCenter.List_Stript)
                        {
                            if (strIpt.StopKey == Sequence)
                            {
                                if (DataCenter.NoMessageWait)
                                {
                                    DataCenter.NoMessageWait = false;
                                    MessageBox.Show((string)FindResource("ML_AlreadySet"), DataCenter._MainWindow.Title, MessageBoxButton.OK);
                                    DataCenter.NoMessageWait = true;
                                }
                                bUse2UC = true;
                                break;
                            }
                        }
                    }

                    if (bUse2UC == false)
                    {
                        // Removes this row's previous trigger, found by the text currently shown.
                        // Only the first equal entry goes, and the break right after Remove is
                        // required, since changing the list while the foreach continues would
                        // throw.
                        foreach (string ListItem in DataCenter.List_Hotkeys_Input)
                        {
                            strHotkeysInput = ListItem;
                            if (strHotkeysInput == DataCenter._UC_Page_Hotkeys_Item[Convert.ToInt32(Tag)].TextBox_Hotkeys_Key.Text)
                            {
                                DataCenter.List_Hotkeys_Input.Remove(strHotkeysInput);    
                                break;
                            }
                        }

                        // Example: the row shows sequence A and the user presses a new sequence B;
                        // A leaves the shared list, B is appended, and the text box then shows B
                        // with the caret at its end.
                        DataCenter.List_Hotkeys_Input.Add(Sequence);

                        // 修正textbox被改寫的bug
                        DataCenter._UC_Page_Hotkeys_Item[Convert.ToInt32(Tag)].TextBox_Hotkeys_Key.Text = string.Empty;

                        DataCenter._UC_Page_Hotkeys_Item[Convert.ToInt32(Tag)].TextBox_Hotkeys_Key.Text = Sequence;
                        DataCenter._UC_Page_Hotkeys_Item[Convert.ToInt32(Tag)].TextBox_Hotkeys_Key.CaretIndex = DataCenter._UC_Page_Hotkeys_Item[Convert.ToInt32(Tag)].TextBox_Hotkeys_Key.Text.Length;

                        // The delete button becomes usable as soon as the row has a trigger.
                        Button_Delete.IsEnabled = true;
                        Button_Delete.Style = (Style)FindResource("Button_Delete");

                        // 可不可以套用變更了Hotkeys的Button
                        if ((DataCenter._UC_Page_Hotkeys_Item[Convert.ToInt32(DataCenter.Focus_Index)].TextBox_Hotkeys_Key.Text != string.Empty) && (DataCenter._UC_Page_Hotkeys_Item[Convert.ToInt32(DataCenter.Focus_Index)].TextBox_Hotkeys_Value.Text != string.Empty))
                        {
                            // Reached only when the row last clicked (Focus_Index, which may
                            // differ from this row's Tag) has both boxes filled; setting slot 8 to
                            // 1 makes the delay combo handler keep Apply enabled afterwards.
                            _UC_Page_Hotkeys.Button_Hotkeys_Apply.IsEnabled = true;
                            DataCenter.ComboBoxSelect[8] = 1;
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Catches editing and navigation keys before the text box uses them to move the caret or
        /// edit. Each is marked handled and passed to the main window as a special key by its Key
        /// name, with Next renamed PageDown. Back is swallowed without a special key, so it neither
        /// deletes text nor records anything, yet every one of these keys enables the delete
        /// button.
        /// </summary>
        private void TextBox_Hotkeys_Key_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Insert || e.Key == Key.Delete || e.Key == Key.Home || e.Key == Key.End || e.Key == Key.Prior || e.Key == Key.Next || e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Back || e.Key == Key.Space)
            {
                e.Handled = true;
                string strKey = string.Empty;

                strKey = e.Key.ToString();
                if (strKey == "Next")
                    strKey = "PageDown";

                if (strKey != "Back")
                    DataCenter._MainWindow.SetSpecialKey(strKey);

                Button_Delete.IsEnabled = true;
                Button_Delete.Style = (Style)FindResource("Button_Delete");
            }
        }

        private void TextBox_Hotkeys_Key_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Tells shared code which box of which row is being edited; Focus_Item names the key
            // box.
            DataCenter.Focus_Item = "Textbox_Hotkey";
            // Focus_Index records which row is being edited. It is set here by the click.
            DataCenter.Focus_Index = Tag.ToString();
        }

        private void TextBox_Hotkeys_Key_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Marking the right-button release handled keeps the text box's context menu from
            // opening, alongside the paste block.
            e.Handled = true;
        }

        /// <summary>
        /// Collects the keys this row sends, and works only while NoMessageWait is true, so nothing
        /// is recorded while a message box from these handlers is open. The key string goes into
        /// the shared List_HookBuffer, not the text box. A combination containing + is queued only
        /// into an empty buffer, and a single key only while fewer than three are queued; other
        /// keys are dropped without a message.
        /// </summary>
        private void TextBox_Hotkeys_Value_KeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key != Key.LeftShift) && (e.Key != Key.RightShift) && (e.Key != Key.LeftCtrl) && (e.Key != Key.RightCtrl) && (e.Key != Key.LeftAlt) && (e.Key != Key.RightAlt) && 
                (e.Key != Key.Apps) && (e.Key != Key.LWin) && (e.Key != Key.RWin) && (e.Key != Key.CapsLock) && (e.Key != Key.Scroll) && (e.Key != Key.NumLock) &&
                !((e.Key == Key.System) && (e.SystemKey == Key.LeftAlt)) && !((e.Key == Key.System) && (e.SystemKey == Key.RightAlt)))
            {
                e.Handled = true;

                string DefKeyString = string.Empty;

                DefKeyString = DataCenter._MainWindow.GetDefKeyString(e);

                if (DataCenter.NoMessageWait)
                {
                    if (DefKeyString != string.Empty)
                    {
                        // byteCount holds the row's used count, and the new key needs one more,
                        // which must stay below maxBytes. Example: with maxBytes 10 and byteCount
                        // 8, myByte is 9 and the key is queued; at byteCount 9 myByte is 10, so
                        // the buffer is cleared and the limit message is shown.
                        int myByte = DataCenter.byteCount[Convert.ToInt32(Tag)] + 1;
                        if (myByte < DataCenter.maxBytes)
                        {
                            if (DefKeyString.IndexOf("+") >= 0)
                            {
                                if (DataCenter.List_HookBuffer.Count < 1)
                                    DataCenter.List_HookBuffer.Add(DefKeyString);
                            }
                            else
                            {
                                if (DataCenter.List_HookBuffer.Count < 3)
                                    DataCenter.List_HookBuffer.Add(DefKeyString);                                           
                            }

                            Button_Delete.IsEnabled = true;
                            Button_Delete.Style = (Style)FindResource("Button_Delete");
                        }
                        else
                        {
                            DataCenter.List_HookBuffer.Clear();
                            DataCenter.NoMessageWait = false;
                            MessageBox.Show((string)FindResource("ML_MaxLimit"), DataCenter._MainWindow.Title, MessageBoxButton.OK);
                            DataCenter.NoMessageWait = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same handling as the key box's preview handler, applied to the value box.
        /// </summary>
        private void TextBox_Hotkeys_Value_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Insert || e.Key == Key.Delete || e.Key == Key.Home || e.Key == Key.End || e.Key == Key.Prior || e.Key == Key.Next || e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Back || e.Key == Key.Space)
            {
                e.Handled = true;
                string strKey = string.Empty;

                strKey = e.Key.ToString();
                if (strKey == "Next")
                    strKey = "PageDown";

                if (strKey != "Back")
                    DataCenter._MainWindow.SetSpecialKey(strKey);

                Button_Delete.IsEnabled = true;
                Button_Delete.Style = (Style)FindResource("Button_Delete");
            }
        }

        private void TextBox_Hotkeys_Value_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Focus_Item names the value box here, so shared code knows which box of the row at
            // Focus_Index takes input.
            DataCenter.Focus_Item = "Textbox_DefKey";
            DataCenter.Focus_Index = Tag.ToString();
        }

        private void TextBox_Hotkeys_Value_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Suppresses the value box's context menu as well.
            e.Handled = true;
        }

        /// <summary>
        /// Clears this row completely: its entry in the shared trigger list, both text boxes, the
        /// delay selection, byteCount and the row's four settings-file entries, and then the
        /// service entry linked to the row.
        /// </summary>
        private void Button_Delete_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DataCenter.Focus_Item = string.Empty;
            DataCenter.Focus_Index = string.Empty;

            // bDeleteHK stays true until the end, so the SelectionChanged raised by resetting the
            // delay combo below does not enable Apply through the difference branch.
            DataCenter.bDeleteHK = true;
            // Set so the row's next focus shows the default background.
            bDelete = true;

            // Read before the boxes are cleared, because the old trigger text is what locates the
            // entry to remove; the break right after Remove keeps the foreach from throwing.
            string strHotkeys = DataCenter._UC_Page_Hotkeys_Item[Convert.ToInt32(Tag)].TextBox_Hotkeys_Key.Text;

            foreach (string ListItem in DataCenter.List_Hotkeys_Input)
            {
                if (ListItem == strHotkeys)
                {
                    DataCenter.List_Hotkeys_Input.Remove(ListItem);
                    break;
                }
            }

            DataCenter._UC_Page_Hotkeys_Item[Convert.ToInt32(Tag)].TextBox_Hotkeys_Key.Text = string.Empty;
            DataCenter._UC_Page_Hotkeys_Item[Convert.ToInt32(Tag)].TextBox_Hotkeys_Value.Text = string.Empty;
            DataCenter._UC_Page_Hotkeys_Item[Convert.ToInt32(Tag)].ComboBox_DelayTime.SelectedIndex = 0;

            DataCenter.byteCount[Convert.ToInt32(Tag)] = 0;

            // Section names are one-based: the row with Tag 0 writes to HK1 and Tag 2 to HK3.
            // Hotkey, Defkey and DelayTime are emptied, and Count is written as 0 from the reset
            // byteCount.
            DataCenter._IniProcessor.setKeyValue("HK" + (Convert.ToInt32(Tag) + 1).ToString(), "Hotkey", "", @"Hotkey\Hotkeys.cfg");
            DataCenter._IniProcessor.setKeyValue("HK" + (Convert.ToInt32(Tag) + 1).ToString(), "Defkey", "", @"Hotkey\Hotkeys.cfg");
            DataCenter._IniProcessor.setKeyValue("HK" + (Convert.ToInt32(Tag) + 1).ToString(), "DelayTime", "", @"Hotkey\Hotkeys.cfg");
            DataCenter._IniProcessor.setKeyValue("HK" + (Convert.ToInt32(Tag) + 1).ToString(), "Count", DataCenter.byteCount[Convert.ToInt32(Tag)].ToString(), @"Hotkey\Hotkeys.cfg");

            // Looks for the entry of type Hotkeys whose one-based Type_index matches this row; for
            // Tag 2 that is Type_index 3, and the service command at offset 2 from _HK1 is sent.
            // The entry is removed and the page list reloaded, and the break is needed because the
            // list was changed inside the foreach.
            foreach (DataCenter.MyHotkeysList _List_MyHotkeysList in DataCenter.List_MyHotkeysList)
            {
                if (_List_MyHotkeysList.Type == "Hotkeys" && _List_MyHotkeysList.Type_index - 1 == Convert.ToInt32(Tag))
                {
                    DataCenter._ServiceClient.Execute(ServiceCommand._HK1 + Convert.ToInt32(Tag));
                    DataCenter.List_MyHotkeysList.Remove(_List_MyHotkeysList);

                    DataCenter._MainWindow.ReLoad_Page_List();
                    break;
                }
            }

            DataCenter.bDeleteHK = false;
        }

        /// <summary>
        /// Decides whether Apply is enabled after a delay change by comparing all eight rows'
        /// current delay selections with the values saved in ComboBoxSelect slots 0 to 7.
        /// </summary>
        private void ComboBox_DelayTime_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // If the combo raises this event during InitializeComponent, the field is still null,
            // because the constructor assigns it afterwards.
            if (_UC_Page_Hotkeys != null)
            {
                // 是否有變曾所有的Hotkeys
                if (DataCenter._UC_Page_Hotkeys_Item[0].ComboBox_DelayTime.SelectedIndex.Equals(DataCenter.ComboBoxSelect[0]) && DataCenter._UC_Page_Hotkeys_Item[1].ComboBox_DelayTime.SelectedIndex.Equals(DataCenter.ComboBoxSelect[1]) && 
                    DataCenter._UC_Page_Hotkeys_Item[2].ComboBox_DelayTime.SelectedIndex.Equals(DataCenter.ComboBoxSelect[2]) && DataCenter._UC_Page_Hotkeys_Item[3].ComboBox_DelayTime.SelectedIndex.Equals(DataCenter.ComboBoxSelect[3]) && 
                    DataCenter._UC_Page_Hotkeys_Item[4].ComboBox_DelayTime.SelectedIndex.Equals(DataCenter.ComboBoxSelect[4]) && DataCenter._UC_Page_Hotkeys_Item[5].ComboBox_DelayTime.SelectedIndex.Equals(DataCenter.ComboBoxSelect[5]) && 
                    DataCenter._UC_Page_Hotkeys_Item[6].ComboBox_DelayTime.SelectedIndex.Equals(DataCenter.ComboBoxSelect[6]) && DataCenter._UC_Page_Hotkeys_Item[7].ComboBox_DelayTime.SelectedIndex.Equals(DataCenter.ComboBoxSelect[7]))
                {
                    // All eight selections match their saved values, so the delays alone leave
                    // nothing to apply.
                    _UC_Page_Hotkeys.Button_Hotkeys_Apply.IsEnabled = false;
                }
                else if (!DataCenter.bDeleteHK)
                {
                    // A difference enables Apply only when no delete is running; a delete resets
                    // the combo and would otherwise turn Apply on.
                    _UC_Page_Hotkeys.Button_Hotkeys_Apply.IsEnabled = true;
                }

                // Slot 8 is set to 1 by the key handler when the row last clicked has both a
                // trigger and a value, and it overrides both branches above. Example: every delay
                // is back to its saved value but a new trigger was entered, so Apply stays
                // enabled.
                if (DataCenter.ComboBoxSelect[8] == 1)
                    _UC_Page_Hotkeys.Button_Hotkeys_Apply.IsEnabled = true;

            }
        }
    }
}
