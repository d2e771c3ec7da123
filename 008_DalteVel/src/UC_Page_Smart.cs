/*
 * Builds a page of up to eight shortcut-entry items in four fixed groups (indexes 0–2, 3–5, 6 and
 * 7), each shown only when its DataCenter feature flag is on, and packs the shown groups into
 * columns from left to right. Each item captures a key combination into its textbox, rejects
 * combinations already used by other features, and marks the page's Apply button as enabled. Apply
 * then copies each item's text into DataCenter.List_MyHotkeysList, keyed by "Smart" and a
 * one-based index, and asks the main window to reload and save. State is shared through DataCenter
 * static members, and every item installs a thread keyboard hook that records the modifier keys
 * and forwards a few special keys.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Runtime.InteropServices;

namespace DalteVel
{
	public partial class UC_Page_Smart : UserControl, System.Windows.Markup.IComponentConnector
	{
        public UC_Page_Smart()
		{
            InitializeComponent ( ) ;
            // Runs after InitializeComponent because Initialize_Item moves and hides named XAML
            // icons and labels and adds items to Canvas_Page_Smart, and these exist only once the
            // markup is loaded.
            Initialize_Item ( ) ;
		}

        //初始化所有Item，及設值
        private void Initialize_Item()
        {
            // A new array replaces any earlier one on each page construction; slots of hidden
            // groups stay null, so Apply and LostFocus check the same four flags before they index
            // it.
            DataCenter._UC_Page_Smart_Item = new UC_Page_Smart_Item[8];

            // Each group sets its flag when it places items, so the next shown group knows to move
            // one column to the right; the flags are cleared when that move happens.
            bool row_item_1 = false;          //指定第1列Item
            bool row_item_2 = false;          //指定第2列Item
            bool row_item_3 = false;          //指定第3列Item

            // Column index into col_MarginX and Label_MarginX; it advances only when a group
            // follows an already shown group, so shown groups pack leftward with no empty column.
            int row_col_num = 0;              //列數
            // Vertical slot index into row_MarginY, post-incremented for each shown item and reset
            // at the first item of each group, so it stays within 0–2.
            int row_pos = 0;                  //個別列的位置
            // With all four flags on: items 0–2 go at x 40 with y 147, 185 and 223; items 3–5 at x
            // 225; item 6 at x 410, y 147; item 7 at x 595, y 147.
            int[] col_MarginX = {  40 , 225 , 410 , 595 };
            int[] row_MarginY = { 147 , 185 , 223       };
            // Each label X is its column X plus 70, which puts the group caption to the right of
            // the group icon.
            int[] Label_MarginX = { 110 , 295 , 480 , 665 };

            // The index is fixed per feature and is also the item's Tag, the index into
            // Page_Smart_Item_Name, and, plus one, the saved Type_index.
            for( int i = 0 ; i < 8 ; i++ )
            {
                string hotkey = string.Empty;
                bool bDisplay = false;

                if ( i < 3 )                                            //顯示Command center Item
                {
                    if ( DataCenter.CommandCenter )
                    {
                        // The group icon and caption sit at y 59 above the group's column; this
                        // runs for each of the three items with the same values.
                        Image_CommandCenter_Icon.Margin = new System.Windows.Thickness ( col_MarginX [ row_col_num ], 59, 0, 0 );
                        Label_CommandCenter.Margin = new System.Windows.Thickness ( Label_MarginX [ row_col_num ], 59 , 0 , 0 );
                        bDisplay = true;
                        row_item_1 = true;
                    }
                    else //移除所有第一排的區塊
                    {
                        // Hiding leaves the slot unfilled; the column is not used, because
                        // row_item_1 stays false and Gaming items stay in column 0.
                        Image_CommandCenter_Icon.Visibility = Visibility.Hidden;
                        Label_CommandCenter.Visibility = Visibility.Hidden;
                    }
                }
                else if ( i < 6)                                         //顯示Gaming Library Item
                {
                    if(DataCenter.GamingAPP)
                    {
                        // Example: if CommandCenter is off, row_item_1 is false here, so Gaming
                        // items take column 0 (x 40); if it is on, the first Gaming item moves
                        // them to column 1.
                        if ( row_item_1 )
                        {
                            row_item_1 = false;
                            row_col_num++;
                        }

                        // Without this reset, row_pos would be 3 after the Command center items
                        // and index past the three-entry row_MarginY.
                        if ( i == 3 )
                        row_pos = 0;

                        Image_GamingApp_Icon.Margin = new System.Windows.Thickness ( col_MarginX [ row_col_num  ], 59, 0, 0 );
                        Label_GamingAPP.Margin = new System.Windows.Thickness ( Label_MarginX [ row_col_num ], 59, 0, 0 );
                        bDisplay = true;
                        row_item_2 = true;
                    }
                    else //移除所有第二排的區塊
                    {
                        Image_GamingApp_Icon.Visibility = Visibility.Hidden;
                        Label_GamingAPP.Visibility = Visibility.Hidden;
                    }
                }
                else if ( i < 7 )                                          //顯示LiveUpdate Item
                {
                    if(DataCenter.LiveUpdate)
                    {
                        // Both earlier flags are checked so that LiveUpdate moves right after
                        // whichever group was shown last, even when Gaming is off but Command
                        // center is on.
                        if ( row_item_1 || row_item_2 )
                        {
                            row_item_1 = false;
                            row_item_2 = false;
                            row_col_num++;
                        }

                        if ( i == 6 )
                            row_pos = 0;
                        
                        Image_LiveUpdate_Icon.Margin = new System.Windows.Thickness ( col_MarginX [ row_col_num   ], 59, 0, 0 );
                        Label_LiveUpdate.Margin = new System.Windows.Thickness ( Label_MarginX [ row_col_num ], 59, 0, 0 );
                        bDisplay = true;
                        row_item_3 = true;
                    }
                    else //移除所有第三排的區塊
                    {
                        Image_LiveUpdate_Icon.Visibility = Visibility.Hidden;
                        Label_LiveUpdate.Visibility = Visibility.Hidden;
                    }
                }
                else if ( i < 8 )                                           //顯示Fastboot Item
                {
                    if ( DataCenter.Fastboot )
                    {
                        // If LiveUpdate is off, row_item_1 or row_item_2 may still be set, so
                        // Fastboot still moves past the last shown group.
                        if ( row_item_1 || row_item_2 || row_item_3 )
                        {
                            row_item_1 = false;
                            row_item_2 = false;
                            row_item_3 = false;
                            row_col_num++;
                        }
                        if ( i == 7 )
                            row_pos = 0;
                        
                        Image_FastBoot_Icon.Margin = new System.Windows.Thickness ( col_MarginX [ row_col_num  ], 59, 0, 0 );
                        Label_FastBoot.Margin = new System.Windows.Thickness ( Label_MarginX [ row_col_num ], 59, 0, 0 );
                        bDisplay = true;
                    }
                    else //移除所有第四排的區塊
                    {
                        Image_FastBoot_Icon.Visibility = Visibility.Hidden;
                        Label_FastBoot.Visibility = Visibility.Hidden;
                    }
                }

                //初始化Page_Smart_Item
                if ( bDisplay )
                {
                    //初始化Page_Smart_Item_Item
                    DataCenter._UC_Page_Smart_Item [ i ] = new UC_Page_Smart_Item ( this );
                    // The item takes its group's column X and the next row Y; row_pos is
                    // post-incremented so the next item of the same group goes one row down.
                    DataCenter._UC_Page_Smart_Item [ i ].Margin = new System.Windows.Thickness ( col_MarginX [ row_col_num ], row_MarginY [ row_pos++ ], 0, 0);

                    //讀取shortcut按鍵
                    foreach (var item_MyHotkeys in DataCenter.List_MyHotkeysList)
                    {
                        // Type_index is one-based while i is zero-based, so the saved entry with
                        // Type_index 5 fills slot 4; only the first match is used.
                        if (item_MyHotkeys.Type == "Smart" && item_MyHotkeys.Type_index - 1 == i)
                        {
                            hotkey = item_MyHotkeys.Hotkey;
                            break;
                        }
                    }

                    // The handlers find their own slot through Convert.ToInt32(Tag), so this Tag
                    // must equal the array index.
                    DataCenter._UC_Page_Smart_Item [ i ].Tag = i;
                    DataCenter._UC_Page_Smart_Item [ i ].Textbox_Smart_Keys.Text = hotkey;
                    DataCenter._UC_Page_Smart_Item [ i ].Label_Smart_Keys.Content = DataCenter.Page_Smart_Item_Name [ i ];
                    DataCenter._UC_Page_Smart_Item [ i ].Textbox_Smart_Keys.Tag = i;
                    DataCenter._UC_Page_Smart_Item [ i ].Button_Delete.Tag = i;
                    // The delete button starts hidden; UserControl_GotFocus shows it only when the
                    // textbox has text.
                    DataCenter._UC_Page_Smart_Item [ i ].Button_Delete.Visibility = Visibility.Hidden;
                    Canvas_Page_Smart.Children.Add ( DataCenter._UC_Page_Smart_Item [ i ] );
                }
            }
        }

        //Button點擊Apply
        private void Button_Smart_Apply_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the focus markers undoes what Textbox_Smart_Keys_PreviewMouseLeftButtonDown
            // recorded; the overlay and wait cursor stay up until the update below is done.
            DataCenter.Focus_Item = string.Empty;
            DataCenter.Focus_Index = string.Empty;
            DataCenter._MainWindow.Canvas_Luck.Visibility = Visibility.Visible;
            Mouse.OverrideCursor = Cursors.Wait;

            // Every slot 0–7 is visited, including slots of hidden groups, so an entry saved for a
            // feature that is now off is removed below.
            for (int i = 0; i < 8; i++)
            {
                bool foundItem = false;
                string hotkeyText = string.Empty;

                if (i < 3)                                        //紀錄Command center Item Shortcut按鍵
                {
                    // A slot is read only when its group flag is on, which matches the slots
                    // Initialize_Item created; for the rest hotkeyText stays empty.
                    if (DataCenter.CommandCenter)
                        hotkeyText = DataCenter._UC_Page_Smart_Item[i].Textbox_Smart_Keys.Text;
                }
                else if (i < 6)                                        //紀錄Gaming Library Item Shortcut按鍵
                {
                    if (DataCenter.GamingAPP)
                        hotkeyText = DataCenter._UC_Page_Smart_Item[i].Textbox_Smart_Keys.Text;
                }
                else if (i < 7)                                          //紀錄LiveUpdate Item Shortcut按鍵
                {
                    if (DataCenter.LiveUpdate)
                        hotkeyText = DataCenter._UC_Page_Smart_Item[i].Textbox_Smart_Keys.Text;
                }
                else if (i < 8)                                          //紀錄Fastboot Item Shortcut按鍵
                {
                    if (DataCenter.Fastboot)
                        hotkeyText = DataCenter._UC_Page_Smart_Item[i].Textbox_Smart_Keys.Text;
                }

                DataCenter.MyHotkeysList tempItem;

                // At most one saved entry per slot is handled, because the loop breaks at the
                // first match.
                foreach (var item_MyHotkeys in DataCenter.List_MyHotkeysList)
                {
                    if (item_MyHotkeys.Type == "Smart" && item_MyHotkeys.Type_index - 1 == i)
                    {
                        foundItem = true;
                        // An unchanged key leaves the entry and its list position as they are.
                        if (item_MyHotkeys.Hotkey != hotkeyText)
                        {
                            // A changed key is written as remove-then-add, so it moves to the end
                            // of the list; the break right after this is what ends the enumeration
                            // of the modified list.
                            DataCenter.List_MyHotkeysList.Remove(item_MyHotkeys);

                            // Empty text means the shortcut was cleared, so the entry is removed
                            // and not replaced. Example: saved "Smart"/5 with the text now empty
                            // leaves no entry for slot 4.
                            if (hotkeyText != string.Empty)
                            {
                                tempItem = new DataCenter.MyHotkeysList();
                                tempItem.Type = "Smart";
                                tempItem.Type_index = i + 1;
                                tempItem.Hotkey = hotkeyText;
                                DataCenter.List_MyHotkeysList.Add(tempItem);
                            }
                        }
                        break;
                    }
                }
                // A slot with no saved entry gets one only if it has text.
                if (!foundItem)
                {
                    if (hotkeyText != string.Empty)
                    {
                        tempItem = new DataCenter.MyHotkeysList();
                        tempItem.Type = "Smart";
                        tempItem.Type_index = i + 1;
                        tempItem.Hotkey = hotkeyText;
                        DataCenter.List_MyHotkeysList.Add(tempItem);
                    }
                }
            }

            // It stays disabled until an item's key capture or delete click enables it again.
            Button_Smart_Apply.IsEnabled = false;

            // Both main-window calls run only after the list is fully updated for all eight slots.
            DataCenter._MainWindow.ReLoad_Page_List();
            DataCenter._MainWindow.WriteFile_Hotkeys_Restore();

            Mouse.OverrideCursor = null;
            DataCenter._MainWindow.Canvas_Luck.Visibility = Visibility.Hidden;
        }
    }

	public partial class UC_Page_Smart_Item : UserControl, System.Windows.Markup.IComponentConnector
	{
        /// <summary>
        /// Static, so all items share it. Every item constructor removes the hook it holds and
        /// installs its own, so it holds the one hook of the last item built.
        /// </summary>
        public static int m_HookHandle = 0;

        //Keyboard structure class to hold key information
        public class KeyboardInfo
        {
            /// <summary>
            /// Native GetKeyState from user32, overloaded by the managed GetKeyState below that
            /// takes a Keys value.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("user32")]
            static extern short GetKeyState(int vKey);
            /// <summary>
            /// Private constructor: the class is used only through its static members.
            /// </summary>
            private KeyboardInfo() { }
            /// <summary>
            /// Gets the state of the given key.
            /// </summary>
            /// <param name="key">The key.</param>
            /// <returns>State of given key</returns>
            public static KeyStateInfo GetKeyState(System.Windows.Forms.Keys key)
            {
                // The Keys value is used directly as the virtual-key code, except Keys.Alt, which
                // is a modifier flag and is mapped to virtual key 18, the Alt key.
                int virtualKeyCode = (int)key;
                if (key == System.Windows.Forms.Keys.Alt)
                {
                    virtualKeyCode = 18;
                }

                // The short is widened to int for High and Low, keeping its sign.
                short keyState = GetKeyState(virtualKeyCode);
                int LoByte = Low(keyState);
                int HiByte = High(keyState);
                // Pressed is true only when the value is negative; toggled is true only when the
                // whole value is exactly 1, so a key that is both pressed and toggled reports only
                // pressed.
                bool isToggled = LoByte == 1;
                bool isPressed = HiByte == 1;
                return new KeyStateInfo(key, isPressed, isToggled);
            }
            /// <summary>
            /// For a non-negative 16-bit value, shifting right by 16 gives 0; for a negative one
            /// the sign extension gives -1, and masking with 1 turns it into 1.
            /// </summary>
            private static int High(int keyState)
            {
                if (keyState > 0)
                {
                    return keyState >> 16;
                }
                else
                {        //If key is toggled, its value is lower than 0, so need to extract the high order another way.
                    return (keyState >> 16) & 1;
                }
            }
            /// <summary>
            /// Masks the low 16 bits; the result equals 1 only when the native value is exactly 1.
            /// </summary>
            private static int Low(int keyState)
            {
                return keyState & 0xFFFF;
            }
        }
        /// <summary>
        /// Signature of a Windows hook callback: hook code, message wParam and lParam, with the
        /// result passed back to the system.
        /// </summary>
        public delegate int HookProc(int nCode, IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// Holds the delegate passed to SetWindowsHookEx, so it stays reachable while native code
        /// can still call it.
        /// </summary>
        private HookProc m_KbdHookProc;
        /// <summary>
        /// Immutable record of one key's state as KeyboardInfo.GetKeyState reads it.
        /// </summary>
        public struct KeyStateInfo
        {
            private System.Windows.Forms.Keys m_Key;
            private bool m_IsPressed;
            private bool m_IsToggled;

            public KeyStateInfo(System.Windows.Forms.Keys key, bool ispressed, bool istoggled)
            {
                this.m_Key = key;
                this.m_IsPressed = ispressed;
                this.m_IsToggled = istoggled;
            }
            /// <summary>
            /// Holds the default state of all keys. Same as initializing the struct to new KeyStateInfo(Keys.None, false, false);.
            /// </summary>
            public static KeyStateInfo Default
            {
                // A new value is built on each get; Keys.None with both flags false.
                get
                {
                    return new KeyStateInfo(System.Windows.Forms.Keys.None, false, false);
                }
            }
            /// <summary>
            /// Gets the key.
            /// </summary>
            /// <value>The key.</value>
            public System.Windows.Forms.Keys Key
            {
                get
                {
                    return this.m_Key;
                }
            }
            /// <summary>
            /// Gets a value indicating whether this instance is pressed.
            /// </summary>
            /// <value>
            /// 	<c>true</c> if this instance is pressed; otherwise, <c>false</c>.
            /// </value>
            public bool IsPressed
            {
                get
                {
                    return this.m_IsPressed;
                }
            }
            /// <summary>
            /// Gets a value indicating whether this instance is toggled.
            /// </summary>
            /// <value>
            /// 	<c>true</c> if this instance is toggled; otherwise, <c>false</c>.
            /// </value>
            public bool IsToggled
            {
                get
                {
                    return this.m_IsToggled;
                }
            }
        }
        /// <summary>
        /// Installs the hook; it returns a handle, or 0 if it fails, which then serves as the "no
        /// hook" value of m_HookHandle.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = CharSet.Auto,
            CallingConvention = CallingConvention.StdCall)]
        public static extern int SetWindowsHookEx(int idHook, HookProc lpfn,
            IntPtr hInstance, int threadId);

        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = CharSet.Auto,
            CallingConvention = CallingConvention.StdCall)]
        public static extern bool UnhookWindowsHookEx(int idHook);

        /// <summary>
        /// Passes the message to the next hook in the chain; KeyboardHookProc returns its result.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = CharSet.Auto,
            CallingConvention = CallingConvention.StdCall)]
        public static extern int CallNextHookEx(int idHook, int nCode,
            IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// The hook is bound to this thread's id, so only keyboard messages for this UI thread
        /// reach KeyboardHookProc.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private static extern int GetCurrentThreadId();
        /// <summary>
        /// Win32 thread-level keyboard hook type; with it, wParam holds the virtual-key code and
        /// lParam the keystroke flags.
        /// </summary>
        private const int WH_KEYBOARD = 2;

        /// <summary>
        /// Processes the KeyBoard hook.
        /// </summary>
        /// <param name="nCode">The n code.</param>
        /// <param name="wParam">The w param.</param>
        /// <param name="lParam">The l param.</param>
        /// <returns></returns>
        public int KeyboardHookProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            // The key state is read on every hook call, whatever key the message is for, and both
            // sides of Ctrl, Alt and Shift are read separately.
            KeyStateInfo keyLCtrlState = KeyboardInfo.GetKeyState(System.Windows.Forms.Keys.LControlKey);
            KeyStateInfo keyLAltState = KeyboardInfo.GetKeyState(System.Windows.Forms.Keys.LMenu);
            KeyStateInfo keyLShiftState = KeyboardInfo.GetKeyState(System.Windows.Forms.Keys.LShiftKey);
            KeyStateInfo keyRCtrlState = KeyboardInfo.GetKeyState(System.Windows.Forms.Keys.RControlKey);
            KeyStateInfo keyRAltState = KeyboardInfo.GetKeyState(System.Windows.Forms.Keys.RMenu);
            KeyStateInfo keyRShiftState = KeyboardInfo.GetKeyState(System.Windows.Forms.Keys.RShiftKey);

            // The six DataCenter press flags are overwritten on each call, so they reflect the
            // state at the latest keyboard message.
            if (keyLCtrlState.IsPressed) { DataCenter.pressLCtrl = true; }
            else { DataCenter.pressLCtrl = false; }
            if (keyRCtrlState.IsPressed) { DataCenter.pressRCtrl = true; }
            else { DataCenter.pressRCtrl = false; }

            if (keyLAltState.IsPressed) { DataCenter.pressLAlt = true; }
            else { DataCenter.pressLAlt = false; }
            if (keyRAltState.IsPressed) { DataCenter.pressRAlt = true; }
            else { DataCenter.pressRAlt = false; }

            if (keyLShiftState.IsPressed) { DataCenter.pressLShift = true; }
            else { DataCenter.pressLShift = false; }
            if (keyRShiftState.IsPressed) { DataCenter.pressRShift = true; }
            else { DataCenter.pressRShift = false; }

            // Alt+PageUp and Alt+PageDown are passed on as special keys here, because the textbox
            // preview handler swallows PageUp/PageDown. They are taken from the message's key code,
            // once, at their first key-down.
            bool bFirstKeyDown = nCode == 0 && (lParam.ToInt64() & 0xC0000000) == 0;
            bool bAltPressed = keyLAltState.IsPressed || keyRAltState.IsPressed;
            if (bFirstKeyDown && bAltPressed && wParam.ToInt32() == (int)System.Windows.Forms.Keys.Prior) DataCenter._MainWindow.SetSpecialKey("PageUp");
            if (bFirstKeyDown && bAltPressed && wParam.ToInt32() == (int)System.Windows.Forms.Keys.Next) DataCenter._MainWindow.SetSpecialKey("PageDown");
            // snapshot is a one-shot flag: the first hook call after it is set clears it and
            // forwards "PRINTSCREEN" once.
            if (DataCenter.snapshot == true)
            {
                DataCenter.snapshot = false;
                DataCenter._MainWindow.SetSpecialKey("PRINTSCREEN");
            }

            // The message is always passed on and never swallowed, so the textbox's own key events
            // still fire.
            return CallNextHookEx(m_HookHandle, nCode, wParam, lParam);
        }

        #region
        /// <summary>
        /// The owning page, used to enable its Apply button after an edit.
        /// </summary>
        private UC_Page_Smart _UC_Page_Smart = null;
        /// <summary>
        /// Toggles the textbox image in UserControl_GotFocus; Button_Delete_Click sets it so that
        /// the next focus shows the default image.
        /// </summary>
        private bool bDelete = false;
        #endregion

        /// <summary>
        /// Each item must be built with its page, because key capture and delete use
        /// _UC_Page_Smart.
        /// </summary>
        public UC_Page_Smart_Item(UC_Page_Smart _UC_Page_Smart)
		{
            InitializeComponent ( ) ;
            this._UC_Page_Smart = _UC_Page_Smart;

            //Hook for key
            m_KbdHookProc = new HookProc ( KeyboardHookProc );
            // The earlier hook is removed before the new one is installed, so at most one hook
            // from these items is active at a time.
            if ( m_HookHandle != 0 )
                UnhookWindowsHookEx ( m_HookHandle );
            m_HookHandle = SetWindowsHookEx ( WH_KEYBOARD , m_KbdHookProc, IntPtr.Zero , GetCurrentThreadId ( ) ) ;
        }

        #region TextBox_PreviewExecuted
        //避免輸入法貼上文字
        private void TextBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // With Paste blocked, the textbox changes only through key capture and delete.
            if (e.Command == ApplicationCommands.Paste) e.Handled = true;
        }
        #endregion

        #region UserControl_GotFocus
        //當控制項是Focus
        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            // The delete button is shown only when the item already holds a key.
            if (DataCenter._UC_Page_Smart_Item[Convert.ToInt32(this.Tag)].Textbox_Smart_Keys.Text != string.Empty) DataCenter._UC_Page_Smart_Item[Convert.ToInt32(this.Tag)].Button_Delete.Visibility = Visibility.Visible;

            // The image toggle runs only when the event source is the item control itself; for
            // other sources only the delete-button step above runs.
            UC_Page_Smart_Item uc_page_smart_item = e.Source as UC_Page_Smart_Item;
            if (uc_page_smart_item != null)
            {
                // Successive focus events alternate between the "down" and "default" images; after
                // a delete click the next one shows "default".
                if (bDelete)
                {
                    uc_page_smart_item.Image_Smart_Textbox.Source = (ImageSource)FindResource("Btn_Smart_Item_default");
                    bDelete = false;
                }
                else
                {
                    uc_page_smart_item.Image_Smart_Textbox.Source = (ImageSource)FindResource("Btn_Smart_Item_down");
                    bDelete = true;
                }
            }
        }
        #endregion

        #region UserControl_LostFocus
        //當控制項是Lostfocus
        private void UserControl_LostFocus(object sender, RoutedEventArgs e)
        {
            // Hides the delete buttons of every created slot, using the same flags as
            // Initialize_Item, so that hidden groups' null slots are skipped.
            if (DataCenter.CommandCenter)
            {
                DataCenter._UC_Page_Smart_Item[0].Button_Delete.Visibility = Visibility.Hidden;
                DataCenter._UC_Page_Smart_Item[1].Button_Delete.Visibility = Visibility.Hidden;
                DataCenter._UC_Page_Smart_Item[2].Button_Delete.Visibility = Visibility.Hidden;
            }

            if (DataCenter.GamingAPP)
            {
                DataCenter._UC_Page_Smart_Item[3].Button_Delete.Visibility = Visibility.Hidden;
                DataCenter._UC_Page_Smart_Item[4].Button_Delete.Visibility = Visibility.Hidden;
                DataCenter._UC_Page_Smart_Item[5].Button_Delete.Visibility = Visibility.Hidden;
            }
            
            if (DataCenter.LiveUpdate)
                DataCenter._UC_Page_Smart_Item[6].Button_Delete.Visibility = Visibility.Hidden;

            if (DataCenter.Fastboot)
                DataCenter._UC_Page_Smart_Item[7].Button_Delete.Visibility = Visibility.Hidden;

            UC_Page_Smart_Item uc_page_smart_item = e.Source as UC_Page_Smart_Item;
            if (uc_page_smart_item != null)
            {
                // The textbox image is reset and bDelete cleared, so the next focus starts again
                // with the "down" image.
                uc_page_smart_item.Image_Smart_Textbox.Source = (ImageSource)FindResource("Btn_Windows_Item_default");
                bDelete = false;
            }
        }
        #endregion

        #region Textbox_Smart_Keys_KeyDown
        //[Keyboard][Capture] Textbox_Smart_Keys_KeyDown
        private void Textbox_Smart_Keys_KeyDown(object sender, KeyEventArgs e)
        {
            // A modifier key, Windows, Apps or lock key alone, or Alt alone arriving as
            // Key.System, is ignored and left unhandled, so the combination is built only when a
            // main key comes.
            if ((e.Key >= Key.LeftShift && e.Key <= Key.RightAlt) || (e.Key == Key.Apps) || (e.Key == Key.LWin) || (e.Key == Key.RWin) || (e.Key == Key.CapsLock) || (e.Key == Key.Scroll) || (e.Key == Key.NumLock) || (e.Key == Key.System && e.SystemKey == Key.LeftAlt) || (e.Key == Key.System && e.SystemKey == Key.RightAlt)) //過濾不列入的特殊按鍵
            {
            }
            else
            {
                // The key is marked handled so it is not typed into the textbox; only the
                // formatted string is shown.
                e.Handled = true;

                // An empty result means no combination was formed, and nothing changes.
                string keyString = DataCenter._MainWindow.GetHotKeyString(e);

                if (keyString != string.Empty)
                {
                    bool found_the_same_key = false;

                    //檢查其他功能的Shortcut按鍵是否有一樣的
                    var DPI_key = DataCenter._IniProcessor.getKeyValue("DPI", "Key", "", @"MouseMaster\Setting.cfg");
                    var Macro_key = DataCenter._IniProcessor.getKeyValue("Macro", "Key", "", @"MouseMaster\Setting.cfg");

                    string item;

                    if (DPI_key == keyString || Macro_key == keyString)
                    {
                        // NoMessageWait is cleared while the modal box is open, so keystrokes that
                        // arrive meanwhile do not open a second box.
                        if (DataCenter.NoMessageWait)
                        {
                            DataCenter.NoMessageWait = false;
                            MessageBox.Show((string)FindResource("ML_AlreadySet"), DataCenter._MainWindow.Title, MessageBoxButton.OK);
                            DataCenter.NoMessageWait = true;
                        }
                        found_the_same_key = true;
                    }
                    else
                    {
                        // Checks the keys already held in List_Hotkeys_Input, then the stop keys
                        // in List_Stript; both loops run, each stopping at its first match.
                        foreach (string list_str in DataCenter.List_Hotkeys_Input)
                        {
                            item = list_str;
                            if (item == keyString)
                            {
                                if (DataCenter.NoMessageWait)
                                {
                                    DataCenter.NoMessageWait = false;
                                    MessageBox.Show((string)FindResource("ML_AlreadySet"), DataCenter._MainWindow.Title, MessageBoxButton.OK);
                                    DataCenter.NoMessageWait = true;
                                }
                                found_the_same_key = true;
                                break;
                            }
                        }

                        foreach (var list_class in DataCenter.List_Stript)
                        {
                            if (list_class.StopKey == keyString)
                            {
                                if (DataCenter.NoMessageWait)
                                {
                                    DataCenter.NoMessageWait = false;
                                    MessageBox.Show((string)FindResource("ML_AlreadySet"), DataCenter._MainWindow.Title, MessageBoxButton.OK);
                                    DataCenter.NoMessageWait = true;
                                }
                                found_the_same_key = true;
                                break;
                            }
                        }
                    }

                    // A clash leaves the textbox and the lists unchanged.
                    if (!found_the_same_key)
                    {
                        // The item's previous key is removed from List_Hotkeys_Input (first equal
                        // entry only) before the new one is added, so the list keeps one entry per
                        // assigned key. Example: "Ctrl+A" replaced by "Ctrl+B" swaps them.
                        foreach (string list_str in DataCenter.List_Hotkeys_Input)
                        {
                            item = list_str;
                            if (Textbox_Smart_Keys.Text != string.Empty && item == Textbox_Smart_Keys.Text)
                            {
                                DataCenter.List_Hotkeys_Input.Remove(item);
                                break;
                            }
                        }
                        DataCenter.List_Hotkeys_Input.Add(keyString);
                        
                        // The slot indexed by this.Tag is this same item, since Initialize_Item
                        // stores each item at the index it sets as its Tag.
                        DataCenter._UC_Page_Smart_Item[Convert.ToInt32(this.Tag)].Textbox_Smart_Keys.Text = string.Empty;
                        DataCenter._UC_Page_Smart_Item[Convert.ToInt32(this.Tag)].Textbox_Smart_Keys.Text = keyString;
                        // The caret is moved to the end of the new text.
                        DataCenter._UC_Page_Smart_Item[Convert.ToInt32(this.Tag)].Textbox_Smart_Keys.CaretIndex = Textbox_Smart_Keys.Text.Length;
                        DataCenter._UC_Page_Smart_Item[Convert.ToInt32(this.Tag)].Button_Delete.Visibility = Visibility.Visible;
                        
                        _UC_Page_Smart.Button_Smart_Apply.IsEnabled = true;
                    }

                }
            }
        }
        #endregion

        #region Textbox_Smart_Keys_PreviewKeyDown
        //過濾環繞按鍵
        private void Textbox_Smart_Keys_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // These editing and navigation keys are handled here so the textbox does not act on
            // them and KeyDown does not see them.
            if (e.Key == Key.Insert || e.Key == Key.Delete || e.Key == Key.Home || e.Key == Key.End ||
                e.Key == Key.PageUp || e.Key == Key.PageDown || e.Key == Key.Up || e.Key == Key.Down ||
                e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Back || e.Key == Key.Space)
            {
                e.Handled = true;
                string tmpText = string.Empty;
                tmpText = e.Key.ToString();
                // The "Next" name is turned into "PageDown" before it is forwarded.
                if (tmpText == "Next")
                    tmpText = "PageDown";

                // Backspace is swallowed and not forwarded, so it neither edits the text nor
                // becomes a special key.
                if (tmpText != "Back")
                    DataCenter._MainWindow.SetSpecialKey(tmpText);
            }
        }
        #endregion

        #region Textbox_Smart_Keys_PreviewMouseLeftButtonDown
        //當Item被按下時
        private void Textbox_Smart_Keys_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The textbox and its slot index are recorded as the focus target; Apply clears both.
            DataCenter.Focus_Item = "Textbox_SmartKey";
            DataCenter.Focus_Index = this.Tag.ToString();
        }
        #endregion

        #region Textbox_Smart_Keys_PreviewMouseRightButtonUp
        //禁用右鍵選單
        private void Textbox_Smart_Keys_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Handling the right-button release keeps the textbox context menu from opening.
            e.Handled = true;
        }
        #endregion //禁用右鍵選單

        #region Button_Delete_Click
        //當按下移除按鍵
        private void Button_Delete_Click(object sender, RoutedEventArgs e)
        {
            // Makes the next UserControl_GotFocus show the default image and then clear the flag.
            bDelete = true;

            #region
            // The old key is removed from List_Hotkeys_Input so that it can be assigned again at
            // once, before Apply runs.
            string tmpOldKeys = DataCenter._UC_Page_Smart_Item[Convert.ToInt32(this.Tag)].Textbox_Smart_Keys.Text;
            DataCenter.List_Hotkeys_Input.Remove(tmpOldKeys);
            #endregion

            // Only the text is cleared here; the saved entry in List_MyHotkeysList is removed when
            // Apply sees the empty text.
            DataCenter._UC_Page_Smart_Item[Convert.ToInt32(this.Tag)].Textbox_Smart_Keys.Text = string.Empty;
            DataCenter._UC_Page_Smart_Item[Convert.ToInt32(this.Tag)].Button_Delete.Visibility = Visibility.Hidden;
            DataCenter._UC_Page_Smart_Item[Convert.ToInt32(this.Tag)].Image_Smart_Textbox.Source = (ImageSource)FindResource("Btn_Smart_Item_default");

            _UC_Page_Smart.Button_Smart_Apply.IsEnabled = true;
        }
        #endregion
    }
}
