/*
 * Builds and saves keyboard-and-mouse macros. Key handlers capture start, stop, single and
 * combination keys; buttons turn the chosen key, mouse or delay action into DataCenter.StriptStep
 * objects; SaveScript checks the hotkeys, writes a .Q text file and updates the shared hotkey
 * lists. DataCenter.List_StriptRecord holds the steps, and ListView_ScriptRecord shows their Value
 * strings at the same indexes, plus one trailing blank row once a step exists. The editing
 * handlers change both lists at the same index. New steps go in front of the selected row, so
 * selecting the blank row appends. Save and Cancel both clear the record list and return the main
 * window to the MacroGenie page.
 */
namespace DalteVel {
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Text;
    using System.Windows.Markup;
    using System.IO;
    using System.Windows.Forms;
    using TextBox = System.Windows.Controls.TextBox;
    using ComboBox = System.Windows.Controls.ComboBox;
    using MessageBox = System.Windows.MessageBox;

public partial class UC_Page_MacroEditor : System.Windows.Controls.UserControl {
        
        /// <summary>
        /// Keys enum name of the last key accepted by TextBox_StartHotkey_Input. The text box shows
        /// the GetHotKeyString form of the same key, and SaveScript reads the text box, not this
        /// field.
        /// </summary>
        public string KeyCode_StartKey;
        
        /// <summary>
        /// Keys enum name of the last key accepted by TextBox_StopHotkey_Input. As with the start
        /// key, the text box holds the displayed form, and that form is what SaveScript stores.
        /// </summary>
        public string KeyCode_StopKey;
        
        /// <summary>
        /// Keys enum name set by TextBox_SingleKey_Input. Button_SingleKey_Input_Click parses it
        /// back with Enum.Parse, so it has to hold a valid Keys name before that button runs. The
        /// input handler enables the button only after setting this field.
        /// </summary>
        public string KeyCode_SingleKey;
        
        /// <summary>
        /// Keys enum name of the main key pressed in the combination box.
        /// Button_CombineKey_Input_Click writes it over the last token split from the displayed
        /// text, because that token is the GetHotKeyString form rather than an enum name.
        /// </summary>
        public string KeyCode_CombineKey;
        
        public string KeyCode_Shift;
        
        public string KeyCode_Ctrl;
        
        public string KeyCode_Alt;
        
        public string KeyCode_Win;
        
        /// <summary>
        /// Only creates the XAML-defined controls. The page's fields are filled later by the key
        /// handlers and by Reload.
        /// </summary>
        public UC_Page_MacroEditor() {
            this.InitializeComponent();
        }

        /// <summary>
        /// Captures the macro's start hotkey. The key is first checked against the settings
        /// window's start hotkey, every script's start and stop keys, and the stored setting
        /// hotkeys; any match shows ML_AlreadySet and swallows the key. A key that passes is then
        /// filtered: it is swallowed, passed on, or stored in KeyCode_StartKey and shown in the
        /// box.
        /// </summary>
        private void TextBox_StartHotkey_Input(object sender, System.Windows.Input.KeyEventArgs e) {
            System.Windows.Forms.Keys _key;
            // F10 reaches WPF as a system key, so e.Key holds Key.System and the real key is in
            // e.SystemKey; that case is mapped to Keys.F10 directly. Every other key goes through
            // its Win32 virtual-key code, which the Forms Keys enum uses as its values.
            if ( e.SystemKey == Key.F10 )
              _key = System.Windows.Forms.Keys.F10;
            else
            _key = (Keys)KeyInterop.VirtualKeyFromKey(e.Key);

            // Starts as allowed and is cleared by any of the conflict checks below.
            bool isChange = true;
            // A key whose enum name equals the settings window's start hotkey text is rejected
            // without running the other checks.
            if (_key.ToString().Equals(DataCenter.Win_Setting.TextBox_StartHotkey.Text)) { //相同
                isChange = false;
            } else { //不相同
                // Script keys are compared by enum name, so a key already used to start or stop
                // any saved script is refused. The loop stops at the first hit.
                foreach (DataCenter.Stript _stript in DataCenter.List_Stript) { //檢查所有腳本
                    if (_key.ToString().Equals(_stript.StartKey) || _key.ToString().Equals(_stript.StopKey)) {
                        isChange = false;
                        break;
                    }
                }
                // The stored setting hotkeys are held in display form, so the key is converted
                // with GetHotKeyString before comparing.
                foreach (string _storeHotkeys in DataCenter.List_Hotkeys_Input) { //檢查所有Setting Hotkeys
                    if (DataCenter.GetHotKeyString(_key.ToString()).Equals(_storeHotkeys)) {
                        isChange = false;
                        break;
                    }
                }
            }

            // The conflict check runs before the filter below. A key that the filter would ignore
            // still raises the message if it matches an existing hotkey.
            if (!isChange) {
                System.Windows.MessageBox.Show((string)FindResource("ML_AlreadySet"), DataCenter._MainWindow.Title, MessageBoxButton.OK);
                e.Handled = true;
                return;
            }

            // Three outcomes. Back, Delete, Space and Apps are marked handled and ignored. Keys
            // values 160 to 183, Escape, LWin, RWin, Tab, PrintScreen, Enter and None are left
            // unhandled, so the event keeps its normal routing. Every other key becomes the start
            // hotkey. In the first two cases KeyCode_StartKey and the box text stay as they were.
            if ( _key.ToString().Equals("Back") || _key.ToString().Equals("Delete") || 
                     _key.ToString().Equals("Space") || _key.ToString().Equals("Apps") ) {
                e.Handled = true;
            } else if ((int)_key >= 160 && (int)_key <= 183 || 
                _key.ToString().Equals("Escape") || _key.ToString().Equals("Apps") || _key.ToString().Equals("LWin") || 
                _key.ToString().Equals("RWin") ||
                _key.ToString().Equals("Tab") || _key.ToString().Equals("PrintScreen") || _key.ToString().Equals("Enter") || _key.ToString().Equals("Space")
                || _key.ToString().Equals("None")) {
                //do nothing
            } else {
                // The enum name is kept for code use, while the box shows the GetHotKeyString
                // text. Putting the caret at the end and marking the event handled keeps the typed
                // character itself out of the box.
                KeyCode_StartKey = _key.ToString();
                TextBox_StartHotkey.Text = DataCenter.GetHotKeyString(_key.ToString());
                TextBox_StartHotkey.CaretIndex = TextBox_StartHotkey.Text.Length;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Same flow as TextBox_StartHotkey_Input, but for the stop hotkey. The first conflict
        /// check uses the settings window's stop hotkey text, and an accepted key goes to
        /// KeyCode_StopKey and TextBox_StopHotkey.
        /// </summary>
        private void TextBox_StopHotkey_Input(object sender, System.Windows.Input.KeyEventArgs e) {
            System.Windows.Forms.Keys _key;
            if ( e.SystemKey == Key.F10 )
              _key = System.Windows.Forms.Keys.F10;
            else
            _key = (Keys)KeyInterop.VirtualKeyFromKey(e.Key);
            bool isChange = true;
            // Matching the settings stop hotkey rejects the key at once. The script loop and the
            // setting-hotkey loop only run when the key differs from it.
            if (_key.ToString().Equals(DataCenter.Win_Setting.TextBox_StopHotkey.Text)) { //相同
                isChange = false;
            } else { //不相同                
                // A stop key is refused if its enum name equals any saved script's start or stop
                // key.
                foreach (DataCenter.Stript _stript in DataCenter.List_Stript) { //檢查所有腳本
                    if (_key.ToString().Equals(_stript.StartKey) || _key.ToString().Equals(_stript.StopKey)) {
                        isChange = false;
                        break;
                    }
                }
                // Display-form comparison, as in the start-key handler.
                foreach (string _storeHotkeys in DataCenter.List_Hotkeys_Input) { //檢查所有Setting Hotkeys
                    if (DataCenter.GetHotKeyString(_key.ToString()).Equals(_storeHotkeys)) {
                        isChange = false;
                        break;
                    }
                }
            }

            // Rejected keys are marked handled after the message, so the key goes no further in
            // this event.
            if (!isChange) {
                System.Windows.MessageBox.Show((string)FindResource("ML_AlreadySet"), DataCenter._MainWindow.Title, System.Windows.MessageBoxButton.OK);
                e.Handled = true;
                return;
            }

            // Same three-way filter as for the start key: swallow, pass on unhandled, or accept.
            if ( _key.ToString().Equals("Back") || _key.ToString().Equals("Delete") || 
                    _key.ToString().Equals("Space") || _key.ToString().Equals("Apps") ) {
                e.Handled = true;
            } else if ((int)_key >= 160 && (int)_key <= 183 || 
                _key.ToString().Equals("Escape") || _key.ToString().Equals("Apps") || _key.ToString().Equals("LWin") || 
                _key.ToString().Equals("RWin") || _key.ToString().Equals("Tab") || _key.ToString().Equals("PrintScreen") 
                || _key.ToString().Equals("Enter") || _key.ToString().Equals("Space") || _key.ToString().Equals("None")) {
                //do nothing
            } else {
                // Accepted stop key: the enum name goes to KeyCode_StopKey, the display text goes
                // to the box, and the caret moves to the end.
                KeyCode_StopKey = _key.ToString();
                TextBox_StopHotkey.Text = DataCenter.GetHotKeyString(_key.ToString());
                TextBox_StopHotkey.CaretIndex = TextBox_StopHotkey.Text.Length;
                e.Handled = true;
            }
        }
        
        /// <summary>
        /// Marking the right-button release handled in the preview phase stops it from reaching the
        /// text box this handler is attached to, so the box does not act on that release.
        /// </summary>
        private void TextBox_PreviewMouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            e.Handled = true;
        }

        /// <summary>
        /// Captures the key for a single-key step. Unlike the hotkey handlers it makes no conflict
        /// check, so any key, even one used as a hotkey, can become a step. Apps is passed on
        /// rather than swallowed. An accepted key is stored in KeyCode_SingleKey, shown in
        /// TextBox_Single_Key, and enables Button_Keys_Input.
        /// </summary>
        private void TextBox_SingleKey_Input(object sender, System.Windows.Input.KeyEventArgs e) {
            System.Windows.Forms.Keys _key;
            if ( e.SystemKey == Key.F10 )
              _key = System.Windows.Forms.Keys.F10;
            else
            _key = (Keys)KeyInterop.VirtualKeyFromKey(e.Key);

            // Back, Delete and Space are swallowed. The second branch passes the Keys range 160 to
            // 183 and the other listed keys through unhandled.
            if ( _key.ToString().Equals("Back") || _key.ToString().Equals("Delete") || _key.ToString().Equals("Space") ) {
                e.Handled = true;
            } else if ((int)_key >= 160 && (int)_key <= 183 || 
                _key.ToString().Equals("Escape") || _key.ToString().Equals("Apps") || _key.ToString().Equals("LWin") || 
                _key.ToString().Equals("RWin") ||
                _key.ToString().Equals("Tab") || _key.ToString().Equals("PrintScreen") || _key.ToString().Equals("Enter") || _key.ToString().Equals("Space")
                || _key.ToString().Equals("None") ) {
                //do nothing
            } else {
                // The button is enabled only after KeyCode_SingleKey has been set, and the
                // Enum.Parse in Button_SingleKey_Input_Click depends on that value.
                KeyCode_SingleKey = _key.ToString();
                TextBox_Single_Key.Text = DataCenter.GetHotKeyString(_key.ToString());
                TextBox_Single_Key.CaretIndex = TextBox_Single_Key.Text.Length;
                Button_Keys_Input.IsEnabled = true;
                e.Handled = true;
            }
        }
        
        /// <summary>
        /// Rebuilds the displayed combination on every key press. The box is cleared and refilled
        /// with the held modifiers in the fixed order Ctrl, Alt, Shift, each followed by " + ",
        /// then with the pressed key's display text. For example, holding Ctrl and Shift and
        /// pressing A shows "Ctrl + Shift + " followed by GetHotKeyString("A"). Back clears the box
        /// instead.
        /// </summary>
        private void TextBox_Combine_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            System.Windows.Forms.Keys _key;
            // With Alt held, or for F10, WPF reports Key.System and puts the real key in
            // e.SystemKey, so that key is converted instead.
            if (e.Key == Key.System)
                _key = (Keys)KeyInterop.VirtualKeyFromKey(e.SystemKey);
            else
                _key = (Keys)KeyInterop.VirtualKeyFromKey(e.Key);
            (sender as TextBox).Text = "";
            // Keyboard.Modifiers.ToString() lists the set flags by name, e.g. "Control, Shift", so
            // IndexOf finds each held modifier regardless of the others.
            if (Keyboard.Modifiers.ToString().IndexOf("Control") >= 0) (sender as TextBox).Text += "Ctrl + ";
            if (Keyboard.Modifiers.ToString().IndexOf("Alt") >= 0) (sender as TextBox).Text += "Alt + ";
            if (Keyboard.Modifiers.ToString().IndexOf("Shift") >= 0) (sender as TextBox).Text += "Shift + ";
            (sender as TextBox).CaretIndex = (sender as TextBox).Text.Length;

            // Keys values 160 to 183 are marked handled without being recorded, leaving the box
            // showing only the modifier prefix built above. Tab, Escape, Enter, PrintScreen,
            // Space, LWin, RWin, Apps and None always fail this test, so they go to the else
            // branch and are recorded as the main key.
            if ( (int)_key >= 160 && (int)_key <= 183 && !_key.ToString().Equals("Apps") && !_key.ToString().Equals("LWin") && 
                 !_key.ToString().Equals("RWin") &&
                 !_key.ToString().Equals("Tab") && !_key.ToString().Equals("Escape") && !_key.ToString().Equals("PrintScreen") && !_key.ToString().Equals("Enter")
                 && !_key.ToString().Equals("Space") && !_key.ToString().Equals("None") ) {
                e.Handled = true;
            } else {
                // Back is the one key that resets the combination. Any other key becomes the main
                // key and is stored by its enum name.
                if ( !_key.ToString().Equals("Back") ) {
                    Button_CombineKeys_Input.IsEnabled = true;
                    KeyCode_CombineKey = _key.ToString();
                    (sender as TextBox).Text += DataCenter.GetHotKeyString(_key.ToString());
                } else {
                    // Back empties the box and disables Button_CombineKeys_Input, undoing the
                    // enable done when a main key is recorded.
                    Button_CombineKeys_Input.IsEnabled = false;
                    (sender as TextBox).Text = string.Empty;
                }                

                (sender as TextBox).CaretIndex = (sender as TextBox).Text.Length;
                // Marked handled so the box does not also insert the typed character; this method
                // sets the text itself.
                e.Handled = true;
            }
        }

        /// <summary>
        /// On key release, clears a box that ends in "+ ", meaning it shows only modifiers and no
        /// main key. Example: "Ctrl + " has length 7 and its last '+' at index 5 = 7 - 2, so it is
        /// cleared. "Ctrl + A" also has its last '+' at 5, but its length is 8, so it stays.
        /// </summary>
        private void TextBox_Combine_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e) {
            if ((sender as TextBox).Text.IndexOf("+") >= 0 
                && (sender as TextBox).Text.LastIndexOf("+") == (sender as TextBox).Text.Length - 2) {
                (sender as TextBox).Text = "";
                e.Handled = true;
            }
        }

        /// <summary>
        /// Moves the selected step one row up in both the list view and
        /// DataCenter.List_StriptRecord. The first row cannot move up, and the trailing blank row
        /// (the last item) is not moved.
        /// </summary>
        private void Button_ListViewItem_Up_Click(object sender, System.Windows.RoutedEventArgs e) {
            int _selectedIndex = ListView_ScriptRecord.SelectedIndex;
            object _selectedItem = ListView_ScriptRecord.SelectedItem;
            // Index 0 has nothing above it, and the last row is the blank insertion row, so both
            // are excluded. A SelectedIndex of -1 also fails the first test.
            if (_selectedIndex > 0 && _selectedIndex != ListView_ScriptRecord.Items.Count - 1) {
                // Removing the selected row and reinserting the same object at index - 1 swaps it
                // with the row above, and the selection is set to follow it.
                ListView_ScriptRecord.Items.RemoveAt(_selectedIndex);
                ListView_ScriptRecord.Items.Insert(_selectedIndex - 1, _selectedItem);
                ListView_ScriptRecord.SelectedIndex = _selectedIndex - 1;
                // The record list is swapped by inserting the selected record one slot up and then
                // deleting the original, which has shifted to index + 1. Example: records [A, B,
                // C] with index 2. Inserting C at 1 gives [A, C, B, C], and removing index 3 gives
                // [A, C, B].
                if (DataCenter.List_StriptRecord.Count > 0) {
                    DataCenter.List_StriptRecord.Insert(_selectedIndex - 1, DataCenter.List_StriptRecord[_selectedIndex]);
                    DataCenter.List_StriptRecord.RemoveAt(_selectedIndex + 1);
                }
            }
        }
        
        /// <summary>
        /// Moves the selected step one row down in both lists. Indexes from Count - 2 on are
        /// excluded: the last real step would only swap with the blank row below it, and the blank
        /// row itself is not moved.
        /// </summary>
        private void Button_ListViewItem_Down_Click(object sender, System.Windows.RoutedEventArgs e) {
            int _selectedIndex = ListView_ScriptRecord.SelectedIndex;
            object _selectedItem = ListView_ScriptRecord.SelectedItem;
            if ( _selectedIndex < ListView_ScriptRecord.Items.Count - 2 ) {
                ListView_ScriptRecord.Items.RemoveAt(_selectedIndex);
                ListView_ScriptRecord.Items.Insert(_selectedIndex + 1, _selectedItem);
                ListView_ScriptRecord.SelectedIndex = _selectedIndex + 1;
                if ( DataCenter.List_StriptRecord.Count > 0 ) {
                    // Inserting the selected record at index + 2 places it after the next record,
                    // and removing the original at index finishes the swap. Example: [A, B, C]
                    // with index 0. Inserting A at 2 gives [A, B, A, C], and removing index 0
                    // gives [B, A, C].
                    DataCenter.List_StriptRecord.Insert(_selectedIndex + 2, DataCenter.List_StriptRecord[_selectedIndex]);
                    DataCenter.List_StriptRecord.RemoveAt(_selectedIndex);
                }
            }
        }
        
        /// <summary>
        /// Deletes the selected step from both lists. The selection stays on the same index, so the
        /// row that slid up becomes selected. The blank last row is not deleted here.
        /// </summary>
        private void Button_ListViewItem_Delete_Click(object sender, System.Windows.RoutedEventArgs e) {
            if ( ListView_ScriptRecord.SelectedItem != null ) {
                int _selectedIndex = ListView_ScriptRecord.SelectedIndex;
                // Count - 1 is the blank row, so only real steps pass.
                if ( _selectedIndex < ListView_ScriptRecord.Items.Count - 1 ) {
                    ListView_ScriptRecord.Items.RemoveAt(_selectedIndex);
                    ListView_ScriptRecord.SelectedIndex = _selectedIndex;
                    if (DataCenter.List_StriptRecord.Count > 0)
                        DataCenter.List_StriptRecord.RemoveAt(_selectedIndex);
                }
            }
            // Once only the blank row remains, the list is emptied and the move and delete buttons
            // are disabled. The next insertion then sees an empty list and adds a new blank row
            // itself.
            if (ListView_ScriptRecord.Items.Count == 1) {
                ListView_ScriptRecord.Items.Clear();
                Button_ListViewItem_Up.IsEnabled = false;
                Button_ListViewItem_Down.IsEnabled = false;
                Button_ListViewItem_Delete.IsEnabled = false;
            }
        }

        /// <summary>
        /// Adds keyboard steps for the key in KeyCode_SingleKey. ComboBox_Keyboard_Action index 0
        /// adds a down step and an up step per repetition, Numeric_Keys times. Index 1 adds one
        /// down step, and index 2 adds one up step. An empty TextBox_Single_Key adds nothing.
        /// </summary>
        private void Button_SingleKey_Input_Click(object sender, System.Windows.RoutedEventArgs e) {
            // Captured before any insert, because the code below changes Items.Count. It decides
            // whether the trailing blank row must be added at the end.
            bool _isItemEmpty = ( ListView_ScriptRecord.Items.Count == 0 )?true:false;            
            if (ComboBox_Keyboard_Action.SelectedIndex == 0) { //按下
                if ( !TextBox_Single_Key.Text.Equals("") ) {
                    // The repeat count is read from the numeric control's text in the loop
                    // condition. Each pass adds one down/up pair, so a count of 3 adds 6 steps.
                    for (int i = 0; i < Convert.ToInt32(Numeric_Keys.TextBox_Value.Text); ++i) {
                        DataCenter.StriptStep _keyDown = new DataCenter.StriptStep();
                        // ID is the record count when the step is created, not the position where
                        // it is inserted. The down step and up step of a pair get the same ID,
                        // because neither has been added yet.
                        _keyDown.ID = DataCenter.List_StriptRecord.Count;
                        _keyDown.Type = "Key";
                        _keyDown.Action = "Down";
                        // Enum.Parse with ignoreCase turns the stored name back into a Keys value.
                        // It throws if KeyCode_SingleKey is not a valid name.
                        _keyDown.KeyCode = (System.Windows.Forms.Keys)Enum.Parse(typeof(System.Windows.Forms.Keys), KeyCode_SingleKey, true);
                        // Value is the text shown in the list view: a resource prefix plus the
                        // key's display text in quotes.
                        _keyDown.Value = (string)FindResource("ML_Step_KeyboardDown") + " \"" + TextBox_Single_Key.Text + "\"";

                        DataCenter.StriptStep _keyUp = new DataCenter.StriptStep();
                        _keyUp.ID = DataCenter.List_StriptRecord.Count;
                        _keyUp.Type = "Key";
                        _keyUp.Action = "Up";
                        _keyUp.KeyCode = (System.Windows.Forms.Keys)Enum.Parse(typeof(System.Windows.Forms.Keys), KeyCode_SingleKey, true);
                        _keyUp.Value = (string)FindResource("ML_Step_KeyboardUp") + " \"" + TextBox_Single_Key.Text + "\"";
                        
                        // Checked on every pass. In an empty list the first pair is appended as
                        // rows 0 and 1; after that the list is not empty, so later pairs take the
                        // insert path.
                        if ( ListView_ScriptRecord.Items.Count == 0 ) { //Listbox內容為空
                            DataCenter.List_StriptRecord.Add(_keyDown);
                            ListView_ScriptRecord.Items.Add(_keyDown.Value);
                            ListView_ScriptRecord.SelectedItem = ListView_ScriptRecord.Items[0];
                            DataCenter.List_StriptRecord.Add(_keyUp);
                            ListView_ScriptRecord.Items.Add(_keyUp.Value);
                            ListView_ScriptRecord.SelectedItem = ListView_ScriptRecord.Items[ListView_ScriptRecord.SelectedIndex];
                        } else {                           
                            // Each insert goes at the selected index in both lists. This keeps
                            // each record and its displayed row at matching positions and places
                            // the new step in front of the selected row.
                            DataCenter.List_StriptRecord.Insert(ListView_ScriptRecord.SelectedIndex, _keyDown);
                            ListView_ScriptRecord.Items.Insert(ListView_ScriptRecord.SelectedIndex, _keyDown.Value);
                            ListView_ScriptRecord.SelectedItem = ListView_ScriptRecord.Items[ListView_ScriptRecord.SelectedIndex];                            
                            DataCenter.List_StriptRecord.Insert(ListView_ScriptRecord.SelectedIndex, _keyUp);
                            ListView_ScriptRecord.Items.Insert(ListView_ScriptRecord.SelectedIndex, _keyUp.Value);
                            ListView_ScriptRecord.SelectedItem = ListView_ScriptRecord.Items[ListView_ScriptRecord.SelectedIndex];
                        }
                    }
                    // A list that was empty on entry gets its blank trailing row now. The blank
                    // row is selected so the next insertion lands at the end, and the move and
                    // delete buttons are enabled along with it.
                    if (_isItemEmpty) {
                        ListView_ScriptRecord.Items.Add("");
                        ListView_ScriptRecord.SelectedItem = ListView_ScriptRecord.Items[ListView_ScriptRecord.Items.Count - 1];
                        Button_ListViewItem_Up.IsEnabled = Button_ListViewItem_Down.IsEnabled = Button_ListViewItem_Delete.IsEnabled = true;
                    }
                }
            } else if (ComboBox_Keyboard_Action.SelectedIndex == 1) { //Down
                // Down only: a single step, with no repeat count.
                // ComboBox_Keyboard_Action_SelectionChanged disables the count and resets it to 1
                // for this choice.
                if ( !TextBox_Single_Key.Text.Equals("") ) {
                    DataCenter.StriptStep _keyDown = new DataCenter.StriptStep();
                    _keyDown.ID = DataCenter.List_StriptRecord.Count;
                    _keyDown.Type = "Key";
                    _keyDown.Action = "Down";
                    _keyDown.KeyCode = (System.Windows.Forms.Keys)Enum.Parse(typeof(System.Windows.Forms.Keys), KeyCode_SingleKey, true);
                    _keyDown.Value = (string)FindResource("ML_Step_KeyboardDown") + " \"" + TextBox_Single_Key.Text + "\"";
                    
                    // In an empty list the step becomes row 0; otherwise it is inserted in front
                    // of the selected row in both lists.
                    if ( _isItemEmpty ) { //Listbox內容為空
                        DataCenter.List_StriptRecord.Add(_keyDown);
                        ListView_ScriptRecord.Items.Add(_keyDown.Value);
                        ListView_ScriptRecord.SelectedItem = ListView_ScriptRecord.Items[0];
                    } else {
                        DataCenter.List_StriptRecord.Insert(ListView_ScriptRecord.SelectedIndex, _keyDown);
                        ListView_ScriptRecord.Items.Insert(ListView_ScriptRecord.SelectedIndex, _keyDown.Value);
                        ListView_ScriptRecord.SelectedItem = ListView_ScriptRecord.Items[ListView_ScriptRecord.SelectedIndex];                       
                    }

                    // Same blank-row setup as for a press, done only when the list was empty on
                    // entry.
                    if (_isItemEmpty) {
                        ListView_ScriptRecord.Items.Add("");
                        ListView_ScriptRecord.SelectedItem = ListView_ScriptRecord.Items[ListView_ScriptRecord.Items.Count - 1];
                        Button_ListViewItem_Up.IsEnabled = Button_ListViewItem_Down.IsEnabled = Button_ListViewItem_Delete.IsEnabled = true;
                    }
                }
            } else if (ComboBox_Keyboard_Action.SelectedIndex == 2) { //Up
                // Up only: a single step, built and placed exactly like the down-only case.
                if ( !TextBox_Single_Key.Text.Equals("") ) {
                    DataCenter.StriptStep _keyUp = new DataCenter.StriptStep();
                    _keyUp.ID = DataCenter.List_StriptRecord.Count;
                    _keyUp.Type = "Key";
                    _keyUp.Action = "Up";
                    _keyUp.KeyCode = (System.Windows.Forms.Keys)Enum.Parse(typeof(System.Windows.Forms.Keys), KeyCode_SingleKey, true);
                    _keyUp.Value = (string)FindResource("ML_Step_KeyboardUp") + " \"" + TextBox_Single_Key.Text + "\"";

                    if ( _isItemEmpty ) { //Listbox內容為空
                        DataCenter.List_StriptRecord.Add(_keyUp);
                        ListView_ScriptRecord.Items.Add(_keyUp.Value);
                        ListView_ScriptRecord.SelectedItem = ListView_ScriptRecord.Items[0];
                    } else {
                        DataCenter.List_StriptRecord.Insert(ListView_ScriptRecord.SelectedIndex, _keyUp);
                        ListView_ScriptRecord.Items.Insert(ListView_ScriptRecord.SelectedIndex, _keyUp.Value);
                        ListView_ScriptRecord.SelectedItem = ListView_ScriptRecord.Items[ListView_ScriptRecord.SelectedIndex];
                    }
                    if (_isItemEmpty) {
                        ListView_ScriptRecord.Items.Add("");
                        ListView_ScriptRecord.SelectedItem = ListView_ScriptRecord.Items[ListView_ScriptRecord.Items.Count - 1];
                        Button_ListViewItem_Up.IsEnabled = Button_ListViewItem_Down.IsEnabled = Button_ListViewItem_Delete.IsEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the steps for a key combination. The box text is split into its parts and modifier
        /// names are mapped to Keys names. All keys are then pressed in order and released in
        /// reverse order. Example: "Ctrl + Shift + A" becomes LControlKey down, LShiftKey down, A
        /// down, A up, LShiftKey up, LControlKey up.
        /// </summary>
        private void Button_CombineKey_Input_Click(object sender, System.Windows.RoutedEventArgs e) {
            bool _isItemEmpty = ( ListView_ScriptRecord.Items.Count == 0 )?true:false;

            // Splitting on both spaces and '+', with empty entries removed, turns "Ctrl + Shift +
            // X" into ["Ctrl", "Shift", "X"].
            string[] _str = new string[] {" ", "+"};
            if ( TextBox_Combine_Key.Text.Length > 0 ) {
                string[] _strArr = TextBox_Combine_Key.Text.Split(_str, StringSplitOptions.RemoveEmptyEntries);
                // The last token is display text, so it is replaced with the enum name in
                // KeyCode_CombineKey before Enum.Parse runs.
                _strArr[_strArr.Length - 1] = KeyCode_CombineKey;
                if ( _strArr.Length > 0 ) {
                    for ( int i = 0; i < _strArr.Length; ++i ) {
                        if ( _strArr[i] != null ) {
                            DataCenter.StriptStep _keyDown = new DataCenter.StriptStep();
                            _keyDown.ID = DataCenter.List_StriptRecord.Count;
                            _keyDown.Type = "Key";
                            _keyDown.Action = "Down";
                            string _keystr = _strArr[i];
                            // The displayed modifier names are not Keys names, so they are mapped
                            // to the left-hand keys. The mapping writes into the array, so the
                            // release loop below already sees the Keys names.
                            if ( _strArr[i] == "Shift" ) _strArr[i] = "LShiftKey";
                            if ( _strArr[i] == "Ctrl" ) _strArr[i] = "LControlKey";
                            if ( _strArr[i] == "Alt" ) _strArr[i] = "LMenu";
                            // Parsed with ignoreCase. The shown text is then rebuilt from the
                            // mapped name with GetHotKeyString.
                            _keyDown.KeyCode = (System.Windows.Forms.Keys)Enum.Parse(typeof(System.Windows.Forms.Keys), _strArr[i], true);
                            _keyDown.Value = (string)FindResource("ML_Step_KeyboardDown") + " \"" + DataCenter.GetHotKeyString(_strArr[i]) + "\"";
                            // Placement: the first step of an empty list becomes row 0. If the
                            // list was empty on entry, the later steps are appended after it.
                            // Otherwise each step goes in front of the selected row in both lists.
                            if ( ListView_ScriptRecord.Items.Count == 0 ) {
                                DataCenter.List_StriptRecord.Add(_keyDown);
                                ListView_ScriptRecord.Items.Add(_keyDown.Value);
                                ListView_ScriptRecord.SelectedItem = ListView_ScriptRecord.Items[0];
                            } else if ( _isItemEmpty ) {
                                DataCenter.List_StriptRecord.Add(_keyDown);
                                ListView_ScriptRecord.Items.Add(_keyDown.Value);
                                ListView_ScriptRecord.SelectedItem = ListView_ScriptRecord.Items[ListView_ScriptRecord.SelectedIndex++];
                            } else {
                                DataCenter.List_StriptRecord.Insert(ListView_ScriptRecord.SelectedIndex, _keyDown);
                                ListView_ScriptRecord.Items.Insert(ListView_ScriptRecord.SelectedIndex, _keyDown.Value);
                                ListView_ScriptRecord.SelectedItem = ListView_ScriptRecord.Items[ListView_ScriptRecord.SelectedIndex];
                            }
                        }
                    }
                    
                    // Releases run from the last token back to the first, so the main key is
                    // released before the modifiers that were pressed ahead of it.
                    for ( int i = _strArr.Length - 1; i >= 0; --i ) {
                        if ( _strArr[i] != null ) {
                            DataCenter.StriptStep _keyUp = new DataCenter.StriptStep();
                            _keyUp.ID = DataCenter.List_StriptRecord.Count;
                            _keyUp.Type = "Key";
                            _keyUp.Action = "Up";
                            string _keystr = _strArr[i];
                            if ( _strArr[i] == "Shift" ) _strArr[i] = "LShiftKey";
                            if ( _strArr[i] == "Ctrl" ) _strArr[i] = "LControlKey";
                            if ( _strArr[i] == "Alt" ) _strArr[i] = "LMenu";
                            if ( _keystr.Equals("LShiftKey") ) _keystr = "Shift";
                            if ( _keystr.Equals("LControlKey") ) _keystr = "Ctrl";
                            if ( _keystr.Equals("LMenu") ) _keystr = "Alt";
                            _keyUp.KeyCode = (System.Windows.Forms.Keys)Enum.Parse(typeof(System.Windows.Forms.Keys), _strArr[i], true);
                            _keyUp.Value = (string)FindResource("ML_Step_KeyboardUp") + " \"" + DataCenter.GetHotKeyString(_strArr[i]) + "\"";
                            // Release steps are appended when the list was empty on entry, and
                            // otherwise inserted in front of the selected row. The press loop has
                            // already handled the truly empty list.
                            if (_isItemEmpty) {
                                DataCenter.List_StriptRecord.Add(_keyUp);
                                ListView_ScriptRecord.Items.Add(_keyUp.Value);
                                ListView_ScriptRecord.SelectedItem = ListView_ScriptRecord.Items[ListView_ScriptRecord.SelectedIndex++];
                            } else {
                                DataCenter.List_StriptRecord.Insert(ListView_ScriptRecord.SelectedIndex, _keyUp);
                                ListView_ScriptRecord.Items.Insert(ListView_ScriptRecord.SelectedIndex, _keyUp.Value);
                                ListView_ScriptRecord.SelectedItem = ListView_ScriptRecord.Items[ListView_ScriptRecord.SelectedIndex];
                            }
                        }
                    }

                    // The blank row is added last, after both loops, for a list that was empty on
                    // entry.
                    if (_isItemEmpty) {
                        ListView_ScriptRecord.Items.Add("");
                        ListView_ScriptRecord.SelectedItem = ListView_ScriptRecord.Items[ListView_ScriptRecord.Items.Count - 1];
                        Button_ListViewItem_Up.IsEnabled = Button_ListViewItem_Down.IsEnabled = Button_ListViewItem_Delete.IsEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Adds mouse steps chosen in ComboBox_Action. Indexes 0 to 2 add Numeric_Mouse down/up
        /// pairs for the left, right and middle button. Index 3 adds two left pairs as a double
        /// click. Indexes 4 to 9 add one single event: left down, left up, right down, right up,
        /// wheel up, wheel down. No position is set on these steps.
        /// </summary>
        private void Button_Mouse_Input_Click(object sender, System.Windows.RoutedEventArgs e) {
            // Filled only by the single-event choices 4 to 9 and used by the shared block at the
            // end.
            string _type = string.Empty;
            string _action = string.Empty;
            string _str = string.Empty;
            // Left click: the same pair building and placement as a single-key press, with Type
            // MouseLeft.
            if (ComboBox_Action.SelectedIndex == 0) { //Left Click
                bool _isItemEmpty = ( ListView_ScriptRecord.Items.Count == 0 ) ? true : false;
                // The count is read from Numeric_Mouse's text; each pass adds a down step and an
                // up step.
                for ( int i = 0; i < Convert.ToInt32(Numeric_Mouse.TextBox_Value.Text); ++i ) {
                    DataCenter.StriptStep _mouseDown = new DataCenter.StriptStep();
                    _mouseDown.ID = DataCenter.List_StriptRecord.Count;
                    _mouseDown.Type = "MouseLeft";
                    _mouseDown.Action = "Down";
                    _mouseDown.Value = (string)FindResource("ML_Step_LeftDown");

                    DataCenter.StriptStep _mouseUp = new DataCenter.StriptStep();
                    _mouseUp.ID = DataCenter.List_StriptRecord.Count;
                    _mouseUp.Type = "MouseLeft";
                    _mouseUp.Action = "Up";
                    _mouseUp.Value = (string)FindResource("ML_Step_LeftUp");

                    // In an empty list the first pair becomes rows 0 and 1. Later passes insert in
                    // front of the selected row.
                    if ( ListView_ScriptRecord.Items.Count == 0 ) { //Listbox內容為空
                        DataCenter.List_StriptRecord.Add(_mouseDown);
                        ListView_ScriptRecord.Items.Add(_mouseDown.Value);
                        ListView_ScriptRecord.SelectedItem = ListView_ScriptRecord.Items[0];
                        DataCenter.List_StriptRecord.Add(_mouseUp);
                        ListView_ScriptRecord.Items.Add(_mouseUp.Value);
                        ListView_ScriptRecord.SelectedItem = ListView_ScriptRecord.Items[ListView_ScriptRecord.SelectedIndex];
                    } else {
                        DataCenter.List_StriptRecord.Insert(ListView_ScriptRecord.SelectedIndex, _mouseDown);
                        ListView_ScriptRecord.Items.Insert(ListView_ScriptRecord.SelectedIndex, _mouseDown.Value);
                        ListView_ScriptRecord.SelectedItem = ListView_ScriptRecord.Items[ListView_ScriptRecord.SelectedIndex];                        
                        DataCenter.List_StriptRecord.Insert(ListView_ScriptRecord.SelectedIndex, _mouseUp);
                        ListView_ScriptRecord.Items.Insert(ListView_ScriptRecord.SelectedIndex, _mouseUp.Value);
                        ListView_ScriptRecord.SelectedItem = ListView_ScriptRecord.Items[ListView_ScriptRecord.SelectedIndex];
                    }
                }
                // The blank row is added once, after all pairs, when the list was empty on entry.
                if (_isItemEmpty) {
                    ListView_ScriptRecord.Items.Add("");
                    ListView_ScriptRecord.SelectedItem = ListView_ScriptRecord.Items[ListView_ScriptRecord.Items.Count - 1];
                    Button_ListViewItem_Up.IsEnabled = Button_ListViewItem_Down.IsEnabled = Button_ListViewItem_Delete.IsEnabled = true;
                }
            } else if (ComboBox_Action.SelectedIndex == 1) { //Right Click
                // Right click: the MouseRight version of the left-click block.
                bool _isItemEmpty = ( ListView_ScriptRecord.Items.Count == 0 ) ? true : false;
                for ( int i = 0; i < Convert.ToInt32(Numeric_Mouse.TextBox_Value.Text); ++i ) {
                    DataCenter.StriptStep _mouseDown = new DataCenter.StriptStep();
                    _mouseDown.ID = DataCenter.List_StriptRecord.Count;
                    _mouseDown.Type = "MouseRight";
                    _mouseDown.Action = "Down";
                    _mouseDown.Value = (string)FindResource("ML_Step_RightDown");
                    
                    DataCenter.StriptStep _mouseUp = new DataCenter.StriptStep();
                    _mouseUp.ID = DataCenter.List_StriptRecord.Count;
                    _mouseUp.Type = "MouseRight";
                    _mouseUp.Action = "Up";
                    _mouseUp.Value = (string)FindResource("ML_Step_RightUp");

                    if ( ListView_ScriptRecord.Items.Count == 0 ) { //Listbox內容為空
                        DataCenter.List_StriptRecord.Add(_mouseDown);
                        ListView_ScriptRecord.Items.Add(_mouseDown.Value);
                        ListView_ScriptRecord.SelectedItem = ListView_ScriptRecord.Items[0];
                        DataCenter.List_StriptRecord.Add(_mouseUp);
                        ListView_ScriptRecord.Items.Add(_mouseUp.Value);
                        ListView_ScriptRecord.SelectedItem = ListView_ScriptRecord.Items[ListView_ScriptRecord.SelectedIndex];
                    } else {
                        DataCenter.List_StriptRecord.Insert(ListView_ScriptRecord.SelectedIndex, _mouseDown);
                        ListView_ScriptRecord.Items.Insert(ListView_ScriptRecord.SelectedIndex, _mouseDown.Value);
                        ListView_ScriptRecord.SelectedItem = ListView_ScriptRecord.Items[ListView_ScriptRecord.SelectedIndex];                        
                        DataCenter.List_StriptRecord.Insert(ListView_ScriptRecord.SelectedIndex, _mouseUp);
                        ListView_ScriptRecord.Items.Insert(ListView_ScriptRecord.SelectedIndex, _mouseUp.Value);
                        ListView_ScriptRecord.SelectedItem = ListView_ScriptRecord.Items[ListView_ScriptRecord.SelectedIndex];
                    }
                }
                if (_isItemEmpty) {
                    ListView_ScriptRecord.Items.Add("");
                    ListView_ScriptRecord.SelectedItem = ListView_ScriptRecord.Items[ListView_ScriptRecord.Items.Count - 1];
                    Button_ListViewItem_Up.IsEnabled = Button_ListViewItem_Down.IsEnabled = Button_ListViewItem_Delete.IsEnabled = true;
                }
            } else if (ComboBox_Action.SelectedIndex == 2) { //Middle Click
                // Middle click: the MouseMiddle version of the same block.
                bool _isItemEmpty = ( ListView_ScriptRecord.Items.Count == 0 ) ? true : false;
                for ( int i = 0; i < Convert.ToInt32(Numeric_Mouse.TextBox_Value.Text); ++i ) {
                    DataCenter.StriptStep _mouseDown = new DataCenter.StriptStep();
                    _mouseDown.ID = DataCenter.List_StriptRecord.Count;
                    _mouseDown.Type = "MouseMiddle";
                    _mouseDown.Action = "Down";
                    _mouseDown.Value = (string)FindResource("ML_Step_MiddleDown");
                    
                    DataCenter.StriptStep _mouseUp = new DataCenter.StriptStep();
                    _mouseUp.ID = DataCenter.List_StriptRecord.Count;
                    _mouseUp.Type = "MouseMiddle";
                    _mouseUp.Action = "Up";
                    _mouseUp.Value = (string)FindResource("ML_Step_MiddleUp");

                    if ( ListView_ScriptRecord.Items.Count == 0 ) { //Listbox內容為空
                        DataCenter.List_StriptRecord.Add(_mouseDown);
                        ListView_ScriptRecord.Items.Add(_mouseDown.Value);
                        ListView_ScriptRecord.SelectedItem = ListView_ScriptRecord.Items[0];
                        DataCenter.List_StriptRecord.Add(_mouseUp);
                        ListView_ScriptRecord.Items.Add(_mouseUp.Value);
                        ListView_ScriptRecord.SelectedItem = ListView_ScriptRecord.Items[ListView_ScriptRecord.SelectedIndex];
                    } else {
                        DataCenter.List_StriptRecord.Insert(ListView_ScriptRecord.SelectedIndex, _mouseDown);
                        ListView_ScriptRecord.Items.Insert(ListView_ScriptRecord.SelectedIndex, _mouseDown.Value);
                        ListView_ScriptRecord.SelectedItem = ListView_ScriptRecord.Items[ListView_ScriptRecord.SelectedIndex];                        
                        DataCenter.List_StriptRecord.Insert(ListView_ScriptRecord.SelectedIndex, _mouseUp);
                        ListView_ScriptRecord.Items.Insert(ListView_ScriptRecord.SelectedIndex, _mouseUp.Value);
                        ListView_ScriptRecord.SelectedItem = ListView_ScriptRecord.Items[ListView_ScriptRecord.SelectedIndex];
                    }
                }
                if (_isItemEmpty) {
                    ListView_ScriptRecord.Items.Add("");
                    ListView_ScriptRecord.SelectedItem = ListView_ScriptRecord.Items[ListView_ScriptRecord.Items.Count - 1];
                    Button_ListViewItem_Up.IsEnabled = Button_ListViewItem_Down.IsEnabled = Button_ListViewItem_Delete.IsEnabled = true;
                }
            } else if ( ComboBox_Action.SelectedIndex == 3 ) { //Double Click
                // Double click: fixed at two left-button pairs, so Numeric_Mouse is not read.
                // ComboBox_Action_SelectionChanged still leaves the count enabled for this choice.
                bool _isItemEmpty = ( ListView_ScriptRecord.Items.Count == 0 ) ? true : false;
                for ( int i = 0; i < 2; ++i ) {
                    DataCenter.StriptStep _mouseDown = new DataCenter.StriptStep();
                    _mouseDown.ID = DataCenter.List_StriptRecord.Count;
                    _mouseDown.Type = "MouseLeft";
                    _mouseDown.Action = "Down";
                    _mouseDown.Value = (string)FindResource("ML_Step_LeftDown");
                    
                    DataCenter.StriptStep _mouseUp = new DataCenter.StriptStep();
                    _mouseUp.ID = DataCenter.List_StriptRecord.Count;
                    _mouseUp.Type = "MouseLeft";
                    _mouseUp.Action = "Up";
                    _mouseUp.Value = (string)FindResource("ML_Step_LeftUp");

                    if ( ListView_ScriptRecord.Items.Count == 0 ) { //Listbox內容為空
                        DataCenter.List_StriptRecord.Add(_mouseDown);
                        ListView_ScriptRecord.Items.Add(_mouseDown.Value);
                        ListView_ScriptRecord.SelectedItem = ListView_ScriptRecord.Items[0];
                        DataCenter.List_StriptRecord.Add(_mouseUp);
                        ListView_ScriptRecord.Items.Add(_mouseUp.Value);
                        ListView_ScriptRecord.SelectedItem = ListView_ScriptRecord.Items[ListView_ScriptRecord.SelectedIndex];
                    } else {
                        DataCenter.List_StriptRecord.Insert(ListView_ScriptRecord.SelectedIndex, _mouseDown);
                        ListView_ScriptRecord.Items.Insert(ListView_ScriptRecord.SelectedIndex, _mouseDown.Value);
                        ListView_ScriptRecord.SelectedItem = ListView_ScriptRecord.Items[ListView_ScriptRecord.SelectedIndex];                        
                        DataCenter.List_StriptRecord.Insert(ListView_ScriptRecord.SelectedIndex, _mouseUp);
                        ListView_ScriptRecord.Items.Insert(ListView_ScriptRecord.SelectedIndex, _mouseUp.Value);
                        ListView_ScriptRecord.SelectedItem = ListView_ScriptRecord.Items[ListView_ScriptRecord.SelectedIndex];
                    }
                }
                if (_isItemEmpty) {
                    ListView_ScriptRecord.Items.Add("");
                    ListView_ScriptRecord.SelectedItem = ListView_ScriptRecord.Items[ListView_ScriptRecord.Items.Count - 1];
                    Button_ListViewItem_Up.IsEnabled = Button_ListViewItem_Down.IsEnabled = Button_ListViewItem_Delete.IsEnabled = true;
                }
            } else if ( ComboBox_Action.SelectedIndex == 4 ) {          
                // Indexes 4 to 9 only choose the type, action and text here; the step itself is
                // built after this chain.
                _type = "MouseLeft"; _action = "Down";
                _str = (string)FindResource("ML_Step_LeftDown");
            } else if ( ComboBox_Action.SelectedIndex == 5 ) {
                _type = "MouseLeft"; _action = "Up";
                _str = (string)FindResource("ML_Step_LeftUp");
            } else if ( ComboBox_Action.SelectedIndex == 6 ) {
                _type = "MouseRight"; _action = "Down";
                _str = (string)FindResource("ML_Step_RightDown");
            } else if ( ComboBox_Action.SelectedIndex == 7 ) {
                _type = "MouseRight"; _action = "Up";
                _str = (string)FindResource("ML_Step_RightUp");
            } else if ( ComboBox_Action.SelectedIndex == 8 ) {
                // Wheel steps use the Action field for direction: Up for index 8, Down for index
                // 9.
                _type = "MouseWheel"; _action = "Up";
                _str = (string)FindResource("ML_Step_WheelUp");
            } else if ( ComboBox_Action.SelectedIndex == 9 ) {
                _type = "MouseWheel"; _action = "Down";
                _str = (string)FindResource("ML_Step_WheelDown");
            }

            // Index 4 and above produce exactly one step. Indexes 0 to 3 were handled above, and
            // -1 (nothing selected) adds nothing.
            if ( ComboBox_Action.SelectedIndex >= 4) {
                DataCenter.StriptStep _mouse = new DataCenter.StriptStep();
                _mouse.ID = DataCenter.List_StriptRecord.Count;
                _mouse.Type = _type;
                _mouse.Action = _action;
                _mouse.Value = _str;

                // For an empty list the step and the blank row are added together and the blank
                // row is selected, so the next step is appended after this one.
                if ( ListView_ScriptRecord.Items.Count == 0 ) { //Listbox內容為空
                    DataCenter.List_StriptRecord.Add(_mouse);
                    ListView_ScriptRecord.Items.Add(_mouse.Value);
                    ListView_ScriptRecord.Items.Add("");
                    ListView_ScriptRecord.SelectedItem = ListView_ScriptRecord.Items[ListView_ScriptRecord.Items.Count - 1];
                    Button_ListViewItem_Up.IsEnabled = Button_ListViewItem_Down.IsEnabled = Button_ListViewItem_Delete.IsEnabled = true;
                } else {
                    // Otherwise the step goes in front of the selected row in both lists.
                    DataCenter.List_StriptRecord.Insert(ListView_ScriptRecord.SelectedIndex, _mouse);
                    ListView_ScriptRecord.Items.Insert(ListView_ScriptRecord.SelectedIndex, _mouse.Value);
                    ListView_ScriptRecord.SelectedItem = ListView_ScriptRecord.Items[ListView_ScriptRecord.SelectedIndex];
                }
            }
        }
                    
        /// <summary>
        /// Adds one delay step. Numeric_Delay holds the amount, and ComboBox_Units index 0
        /// multiplies it by 1000. For example, 3 with index 0 becomes DT 3000, and the row reads
        /// the delay prefix, 3000 and the millisecond unit. Any other unit index keeps the number
        /// as entered.
        /// </summary>
        private void Button_Delay_Input_Click(object sender, System.Windows.RoutedEventArgs e) {
            DataCenter.StriptStep _delay = new DataCenter.StriptStep();
            _delay.ID = DataCenter.List_StriptRecord.Count;
            _delay.Type = "Delay";
            _delay.Action = "";
            _delay.DT = Convert.ToInt32(Numeric_Delay.TextBox_Value.Text);
            if ( ComboBox_Units.SelectedIndex == 0 ) _delay.DT *= 1000;
            _delay.Value = (string)FindResource("ML_Step_Delay") + " " + ((int)_delay.DT).ToString() + " " + (string)FindResource("ML_Step_Millisecond");

            // An empty list gets the step plus the blank trailing row, with the blank row
            // selected.
            if ( ListView_ScriptRecord.Items.Count == 0 ) { //Listbox內容為空
                DataCenter.List_StriptRecord.Add(_delay);
                ListView_ScriptRecord.Items.Add(_delay.Value);
                ListView_ScriptRecord.Items.Add("");
                ListView_ScriptRecord.SelectedItem = ListView_ScriptRecord.Items[ListView_ScriptRecord.Items.Count - 1];
                Button_ListViewItem_Up.IsEnabled = Button_ListViewItem_Down.IsEnabled = Button_ListViewItem_Delete.IsEnabled = true;
            } else {
                // The record is inserted at the selected index, and then the row. Setting
                // SelectedIndex to index + 1 keeps the previously selected row selected after it
                // was pushed down. Example: with row 2 selected, the delay becomes row 2, and row
                // 3 (the old row 2) is selected.
                DataCenter.List_StriptRecord.Insert(ListView_ScriptRecord.SelectedIndex, _delay);
                int _selectedIndex = ListView_ScriptRecord.SelectedIndex;
                ListView_ScriptRecord.Items.Insert(_selectedIndex, _delay.Value);
                ListView_ScriptRecord.SelectedIndex = _selectedIndex + 1;
            }
        }
        
        /// <summary>
        /// The result of SaveScript is not checked. On failure SaveScript has already shown its
        /// message and left the editor in place.
        /// </summary>
        private void Button_Editor_Save_Click(object sender, System.Windows.RoutedEventArgs e) {
            SaveScript();
        }

        /// <summary>
        /// Leaves the editor without saving. It clears the shared record list and focus state, sets
        /// the status to idle, disables Edit and Delete on the MacroGenie page, and puts that page
        /// back into the main window's sub canvas. Nothing is written to disk, and List_Stript is
        /// unchanged.
        /// </summary>
        private void Button_Editor_Cancel_Click(object sender, System.Windows.RoutedEventArgs e) {
            DataCenter.List_StriptRecord.Clear();
            DataCenter.FocusItem = string.Empty;
            DataCenter.FocusIndex = string.Empty;
            DataCenter.Status = DataCenter.StatusFlag.Iddle;
            DataCenter._UC_Page_MacroGenie.Button_Edit.IsEnabled = false;
            DataCenter._UC_Page_MacroGenie.Button_Delete.IsEnabled = false;
            // The main canvas goes back to height 650 and Canvas_LuckTab is hidden, the same
            // restore SaveScript does after a successful save.
            DataCenter._MainWindow.Canvas_Main.Height = 650;
            DataCenter._MainWindow.Canvas_Sub.Children.Clear();
            DataCenter._MainWindow.Canvas_Sub.Children.Add(DataCenter._UC_Page_MacroGenie);
            DataCenter._MainWindow.Canvas_LuckTab.Visibility = Visibility.Hidden;
        }
        
        /// <summary>
        /// Filters keys in the cycle-time box down to digits and one decimal point. Numpad digits
        /// and the numpad decimal are allowed. Top-row digits and OemPeriod are allowed only when
        /// the modifier state is anything other than Shift alone. A second point is refused. Every
        /// other key is marked handled.
        /// </summary>
        private void TextBox_Cycle_Time_KeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            TextBox tb = (sender as TextBox);            
            if ((e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || e.Key == Key.Decimal) {
                // When the text already has a point, only the key that would add another one is
                // refused; digits still pass.
                if ( tb.Text.Contains(".") && e.Key == Key.Decimal ) {
                    e.Handled = true;
                } else
                    e.Handled = false;
            } else {
                if ( (e.Key >= Key.D0 && e.Key <= Key.D9 || e.Key == Key.OemPeriod)
                    && e.KeyboardDevice.Modifiers != ModifierKeys.Shift) {
                    if ( tb.Text.Contains(".") && e.Key == Key.OemPeriod ) {
                        e.Handled = true;
                    } else
                        e.Handled = false;
                } else {
                    e.Handled = true;
                }
            }
        }
        
        /// <summary>
        /// Undoes any insertion that leaves the whole text unparseable as a double, whatever key or
        /// command made the change. Example: typing x after "1.5" gives "1.5x", which fails
        /// TryParse, so the added character is removed and the caret returns to offset 3.
        /// </summary>
        private void TextBox_Cycle_Time_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) {
            TextBox tb = (sender as TextBox);
            TextChange[] change = new TextChange[e.Changes.Count];
            e.Changes.CopyTo(change, 0);
            // Only the first change in the event is examined.
            int offset = change[0].Offset;
            if ( change[0].AddedLength > 0 ) {
                double num = 0;
                // Double.TryParse uses the current culture, so which separators parse follows the
                // system settings.
                if ( !Double.TryParse(tb.Text, out num) ) {
                    // Assigning Text raises TextChanged again. That pass sees the restored text,
                    // and nothing more is removed unless that text also fails to parse.
                    tb.Text = tb.Text.Remove(offset, change[0].AddedLength);
                    tb.Select(offset, 0);
                }
            }
        }

        /// <summary>
        /// When the frequency box loses focus, blank text becomes 1 and an integer is rewritten in
        /// its parsed form, e.g. "007" becomes "7". Text that is not an integer is left unchanged.
        /// </summary>
        private void TextBox_Frequency_LostFocus(object sender, System.Windows.RoutedEventArgs e) {
            if ( string.IsNullOrWhiteSpace((sender as TextBox).Text) ) {
                (sender as TextBox).Text = "1";
            } else {
                int s = 0;
                if ( Int32.TryParse((sender as TextBox).Text, out s) )
                    (sender as TextBox).Text = s.ToString();
            }
        }

        /// <summary>
        /// Same normalization as the frequency box, but blank text becomes 0.
        /// </summary>
        private void TextBox_Interval_LostFocus(object sender, System.Windows.RoutedEventArgs e) {
            if ( string.IsNullOrWhiteSpace((sender as TextBox).Text) ) {
                (sender as TextBox).Text = "0";
            } else {
                int s = 0;
                if ( Int32.TryParse((sender as TextBox).Text, out s) )
                    (sender as TextBox).Text = s.ToString();
            }
        }
        
        /// <summary>
        /// Loads the script at ScriptIndex in DataCenter.List_Stript into the page. Name,
        /// description and both hotkeys go into the text boxes; steps go into the record list and
        /// the list view; cycle settings go into the radio buttons and fields. Steps are appended,
        /// so both lists are expected to be empty beforehand.
        /// </summary>
        public void Reload(int ScriptIndex) {
            TextBox_Filename.Text = DataCenter.List_Stript[ScriptIndex].FileName; //1.
            TextBox_Description.Text = DataCenter.List_Stript[ScriptIndex].Description; //2.
            TextBox_StartHotkey.Text = DataCenter.List_Stript[ScriptIndex].StartKey; //3.
            TextBox_StopHotkey.Text = DataCenter.List_Stript[ScriptIndex].StopKey; //4.
            // The original start key is kept so that SaveScript can find and replace it in
            // List_Hotkeys_Input when the edited script is saved.
            DataCenter.edit_Script_StartKey = DataCenter.List_Stript[ScriptIndex].StartKey;
            // A script with steps gets the trailing blank row and has row 0 selected, so new steps
            // go in front of the first one until another row is chosen. A script without steps
            // leaves the list empty and the move and delete buttons disabled.
            if ( DataCenter.List_Stript[ScriptIndex].Step.Count > 0 ) {
                foreach (DataCenter.StriptStep _step in DataCenter.List_Stript[ScriptIndex].Step) {
                    DataCenter.List_StriptRecord.Add(_step);
                    ListView_ScriptRecord.Items.Add(_step.Value);
                }
                ListView_ScriptRecord.Items.Add("");
                ListView_ScriptRecord.SelectedIndex = 0;
                Button_ListViewItem_Up.IsEnabled = Button_ListViewItem_Down.IsEnabled = Button_ListViewItem_Delete.IsEnabled = true;
            } else { //新增
                Button_ListViewItem_Up.IsEnabled = Button_ListViewItem_Down.IsEnabled = Button_ListViewItem_Delete.IsEnabled = false;
            }
            // The cycle type selects the radio button. Termination has no stored value, and
            // interval fills hours, minutes and seconds separately. Other fields keep whatever
            // they held before.
            switch (DataCenter.List_Stript[ScriptIndex].Cycle.Type) {
                case DataCenter.CycleType.frequency:
                    RadioButton_frequency.IsChecked = true;
                    TextBox_Cycle_Frequency.Text = DataCenter.List_Stript[ScriptIndex].Cycle.Frequency.ToString(); //Value
                    break;
                case DataCenter.CycleType.termination:
                    RadioButton_termination.IsChecked = true;
                    break;
                case DataCenter.CycleType.interval:
                    RadioButton_interval.IsChecked = true;
                    TextBox_Cycle_Hour.Text = DataCenter.List_Stript[ScriptIndex].Cycle.Hour.ToString(); //Value
                    TextBox_Cycle_Minute.Text = DataCenter.List_Stript[ScriptIndex].Cycle.Minute.ToString(); //Value
                    TextBox_Cycle_Second.Text = DataCenter.List_Stript[ScriptIndex].Cycle.Second.ToString(); //Value
                    break;
            }
        }
        
        /// <summary>
        /// Validates the two hotkeys. If they pass, it saves the script, returns to the MacroGenie
        /// page and returns true; otherwise it shows a message, changes nothing and returns false.
        /// When DataCenter.FocusItem is "ScriptList" it rewrites the script at FocusIndex;
        /// otherwise it adds a new script. Both paths write a .Q file with [General], [Cycle] and
        /// [Script] sections in the system default encoding.
        /// </summary>
        public bool SaveScript() {
            bool _result = true;
            // The start and stop keys may not equal the hotkeys stored under the DPI and Macro
            // entries of the settings file.
            string _DPIkey = DataCenter._IniProcessor.getKeyValue("DPI", "Key", "", "MouseMaster\\Setting.cfg");
            string _MacroKey = DataCenter._IniProcessor.getKeyValue("Macro", "Key", "", "MouseMaster\\Setting.cfg");
            // Checks run in order: a missing key, then identical start and stop keys, then a clash
            // with the DPI or Macro hotkey. The first failure shows its message and nothing is
            // saved.
            if (TextBox_StartHotkey.Text == string.Empty || TextBox_StopHotkey.Text == string.Empty) { // 開啟與停止其中一欄位是空的
                MessageBox.Show((string)FindResource("ML_HotkeyEmpty"), DataCenter._MainWindow.Title, System.Windows.MessageBoxButton.OK);
                _result = false;
            } else if (TextBox_StartHotkey.Text == TextBox_StopHotkey.Text) { // 開啟與停止相同
                MessageBox.Show((string)FindResource("ML_AlreadySet"), DataCenter._MainWindow.Title, System.Windows.MessageBoxButton.OK);
                _result = false;
            } else if (_DPIkey == TextBox_StartHotkey.Text ||
                _MacroKey == TextBox_StartHotkey.Text || _DPIkey == TextBox_StopHotkey.Text || _MacroKey == TextBox_StopHotkey.Text) { //有與Setting相同    
                MessageBox.Show((string)FindResource("ML_AlreadySet"), DataCenter._MainWindow.Title, System.Windows.MessageBoxButton.OK);
                _result = false;
            } else {
                #region Status = Edit
                // Edit path. The script's old start key is looked up among the main hotkey entries
                // of type Macro. If it is found, that entry is replaced by one with the new keys
                // and name, and the old start key in List_Hotkeys_Input is swapped for the new
                // one.
                if (DataCenter.FocusItem == "ScriptList") { //刪掉舊的元素                    
                    foreach (DataCenter.MyHotkeysList _hk in DataCenter.List_MyHotkeysList) { //刪除主程式對映
                        if (_hk.Type == "Macro" && _hk.Hotkey == DataCenter.List_Stript[Convert.ToInt32(DataCenter.FocusIndex)].StartKey) {
                            // Removing from the list being enumerated works here only because the
                            // loop breaks right after this block; another MoveNext on the changed
                            // list would throw.
                            DataCenter.List_MyHotkeysList.Remove(_hk);
                            if (TextBox_StartHotkey.Text != string.Empty) { //重新指定
                                DataCenter.MyHotkeysList _key = new DataCenter.MyHotkeysList();
                                _key.Type = "Macro"; _key.Hotkey = TextBox_StartHotkey.Text;_key.Stopkey = TextBox_StopHotkey.Text; _key.DisplayName = TextBox_Filename.Text;
                                DataCenter.List_MyHotkeysList.Add(_key);
                                // The main window's list page and the hotkey restore file are
                                // refreshed after the new entry is added.
                                DataCenter._MainWindow.ReLoad_Page_List();
                                DataCenter._MainWindow.WriteFile_Hotkeys_Restore();
                            }

                            //修改原本儲存的Setting Hotkeys
                            foreach (string _storeHotkeys in DataCenter.List_Hotkeys_Input) {
                                // Looks for the start key saved by Reload. The break right after
                                // the Remove ends this loop before it can continue over the
                                // changed list.
                                if (DataCenter.edit_Script_StartKey != string.Empty && _storeHotkeys == DataCenter.edit_Script_StartKey) {
                                    DataCenter.List_Hotkeys_Input.Remove(_storeHotkeys);
                                    break;
                                }
                            }
                            // The new start key is added even when the old one was not found in
                            // the list.
                            DataCenter.List_Hotkeys_Input.Add(TextBox_StartHotkey.Text);
                                                        
                            break;
                        }
                    }                    
                    // The old file is removed under its current name before the fields change, so
                    // renaming a script does not leave the previous file behind. An unchanged name
                    // is simply written again below.
                    File.Delete(DataCenter.ScriptDirectory + DataCenter.List_Stript[Convert.ToInt32(DataCenter.FocusIndex)].FileName + ".Q"); //刪除檔案

                    DataCenter.List_Stript[Convert.ToInt32(DataCenter.FocusIndex)].FileName = TextBox_Filename.Text;
                    DataCenter.List_Stript[Convert.ToInt32(DataCenter.FocusIndex)].Description = TextBox_Description.Text;
                    DataCenter.List_Stript[Convert.ToInt32(DataCenter.FocusIndex)].StartKey = TextBox_StartHotkey.Text;
                    DataCenter.List_Stript[Convert.ToInt32(DataCenter.FocusIndex)].StopKey = TextBox_StopHotkey.Text;

                    // A new cycle object replaces the old one, so values from an earlier cycle
                    // type are not kept.
                    DataCenter.List_Stript[Convert.ToInt32(DataCenter.FocusIndex)].Cycle = new DataCenter.StriptCycle();
                    if (RadioButton_frequency.IsChecked == true) {
                        DataCenter.List_Stript[Convert.ToInt32(DataCenter.FocusIndex)].Cycle.Type = DataCenter.CycleType.frequency;
                        DataCenter.List_Stript[Convert.ToInt32(DataCenter.FocusIndex)].Cycle.Frequency = int.Parse(TextBox_Cycle_Frequency.Text);
                    } else if (RadioButton_termination.IsChecked == true) {
                        DataCenter.List_Stript[Convert.ToInt32(DataCenter.FocusIndex)].Cycle.Type = DataCenter.CycleType.termination;
                    } else if (RadioButton_interval.IsChecked == true) {
                        DataCenter.List_Stript[Convert.ToInt32(DataCenter.FocusIndex)].Cycle.Type = DataCenter.CycleType.interval;
                        int _hour = string.IsNullOrWhiteSpace(TextBox_Cycle_Hour.Text) ? 0 : int.Parse(TextBox_Cycle_Hour.Text);
                        int _minute = string.IsNullOrWhiteSpace(TextBox_Cycle_Minute.Text) ? 0 : int.Parse(TextBox_Cycle_Minute.Text);
                        int _second = string.IsNullOrWhiteSpace(TextBox_Cycle_Second.Text) ? 0 : int.Parse(TextBox_Cycle_Second.Text);
                        DataCenter.List_Stript[Convert.ToInt32(DataCenter.FocusIndex)].Cycle.Hour = _hour;
                        DataCenter.List_Stript[Convert.ToInt32(DataCenter.FocusIndex)].Cycle.Minute = _minute;
                        DataCenter.List_Stript[Convert.ToInt32(DataCenter.FocusIndex)].Cycle.Second = _second;
                        // Interval length in milliseconds. For 1 h 2 min 3 s: (3600 + 120 + 3) *
                        // 1000 = 3,723,000.
                        DataCenter.List_Stript[Convert.ToInt32(DataCenter.FocusIndex)].Cycle.millisecond = (_hour * 3600 + _minute * 60 + _second) * 1000;
                    }
                    
                    StringBuilder sb = new StringBuilder();
                    // Passing false overwrites any existing file of that name. The name comes from
                    // the filename box, which the script's FileName was just set to.
                    using (StreamWriter sw = new StreamWriter(DataCenter.ScriptDirectory + TextBox_Filename.Text + ".Q", false, Encoding.Default)) {
                        sw.WriteLine("[General]");
                        // ID is the total number of scripts, not the index of the edited one.
                        sw.WriteLine("ID=" + DataCenter.List_Stript.Count.ToString());
                        sw.WriteLine("Enable=" + ((DataCenter.List_Stript[Convert.ToInt32(DataCenter.FocusIndex)].IsSelected) ? "1" : "0"));
                        sw.WriteLine("Description=" + DataCenter.List_Stript[Convert.ToInt32(DataCenter.FocusIndex)].Description);
                        sw.WriteLine("StartKey=" + DataCenter.List_Stript[Convert.ToInt32(DataCenter.FocusIndex)].StartKey);
                        sw.WriteLine("StopKey=" + DataCenter.List_Stript[Convert.ToInt32(DataCenter.FocusIndex)].StopKey);
                        sw.WriteLine("");
                        sw.WriteLine("[Cycle]");
                        // The Value line holds the run count for frequency, nothing for
                        // termination, and the interval in milliseconds.
                        if (RadioButton_frequency.IsChecked == true) {
                            sw.WriteLine("Type=" + DataCenter.List_Stript[Convert.ToInt32(DataCenter.FocusIndex)].Cycle.Type.ToString());
                            sw.WriteLine("Value=" + DataCenter.List_Stript[Convert.ToInt32(DataCenter.FocusIndex)].Cycle.Frequency);
                        } else if (RadioButton_termination.IsChecked == true) {
                            sw.WriteLine("Type=" + DataCenter.List_Stript[Convert.ToInt32(DataCenter.FocusIndex)].Cycle.Type.ToString());
                            sw.WriteLine("Value=");
                        } else if (RadioButton_interval.IsChecked == true) {
                            sw.WriteLine("Type=" + DataCenter.List_Stript[Convert.ToInt32(DataCenter.FocusIndex)].Cycle.Type.ToString());
                            sw.WriteLine("Value=" + DataCenter.List_Stript[Convert.ToInt32(DataCenter.FocusIndex)].Cycle.millisecond.ToString());
                        }

                        sw.WriteLine("");
                        sw.WriteLine("[Script]");
                        // The script's step list is rebuilt from the editor's record list while
                        // the [Script] lines are generated from it.
                        DataCenter.List_Stript[Convert.ToInt32(DataCenter.FocusIndex)].Step.Clear();
                        foreach (DataCenter.StriptStep _step in DataCenter.List_StriptRecord) {
                            DataCenter.StriptStep _item = (DataCenter.StriptStep)_step;
                            DataCenter.List_Stript[Convert.ToInt32(DataCenter.FocusIndex)].Step.Add(_item);                                                        
                            // Each step becomes one line, chosen by the first match in Type. Key
                            // steps are written as Type Action "KeyCode", e.g. Key Down "A". Mouse
                            // steps are written as Type Action (X, Y). Delay steps are written as
                            // Type and whole milliseconds, e.g. Delay 3000.
                            if (_item.Type.IndexOf("Key") >= 0)
                                sb.AppendLine(_item.Type + " " + _item.Action + " \"" + _item.KeyCode + "\"");
                            else if (_item.Type.IndexOf("Mouse") >= 0)
                                sb.AppendLine(_item.Type + " " + _item.Action + " (" + _item.X.ToString() + ", " + _item.Y.ToString() + ")");
                            else if (_item.Type.IndexOf("Delay") >= 0)
                                sb.AppendLine(_item.Type + " " + ((int)_item.DT).ToString());
                        }
                        // The collected step lines are written in one piece after the [Script]
                        // header.
                        sw.Write(sb.ToString());
                    }
                    
                    DataCenter._UC_Page_MacroGenie.Label_Script.Visibility = Visibility.Visible;
                    DataCenter._UC_Page_MacroGenie.Label_StartKey.Visibility = Visibility.Visible;
                    DataCenter._UC_Page_MacroGenie.Label_StopKey.Visibility = Visibility.Visible;
                    DataCenter._UC_Page_MacroGenie.Label_Description.Visibility = Visibility.Visible;
                }
                #endregion
                #region Status = New
                else {
                    //加入主程式對映
                    DataCenter.MyHotkeysList _key = new DataCenter.MyHotkeysList();
                    // New path. The start key is registered as a Macro entry and added to
                    // List_Hotkeys_Input, and the main window's list pages and restore file are
                    // refreshed, all before the file is written.
                    _key.Type = "Macro"; _key.Hotkey = TextBox_StartHotkey.Text; _key.Stopkey = TextBox_StopHotkey.Text; _key.DisplayName = TextBox_Filename.Text;
                    DataCenter.List_MyHotkeysList.Add(_key);
                    DataCenter.List_Hotkeys_Input.Add(TextBox_StartHotkey.Text);
                    DataCenter._MainWindow.ReLoad_Page_List();
                    DataCenter._MainWindow.ReLoad_Page_ShowAll();
                    DataCenter._MainWindow.WriteFile_Hotkeys_Restore();
                    
                    StringBuilder sb = new StringBuilder();
                    // A new script starts selected, so its file gets Enable=1.
                    DataCenter.Stript _stript = new DataCenter.Stript();
                    _stript.IsSelected = true;
                    _stript.FileName = TextBox_Filename.Text;
                    _stript.Description = TextBox_Description.Text;
                    _stript.StartKey = TextBox_StartHotkey.Text;
                    _stript.StopKey = TextBox_StopHotkey.Text;
                    // _stript.Step is a separate list, so clearing the record list at the end of
                    // SaveScript does not empty it.
                    _stript.Step = new List<DataCenter.StriptStep>();
                    
                    if (DataCenter.FocusItem == "ScriptList") { //Copy
                        foreach (DataCenter.StriptStep _step in DataCenter.List_Stript[Convert.ToInt32(DataCenter.FocusIndex)].Step) {
                            DataCenter.StriptStep _item = (DataCenter.StriptStep)_step;
                            _stript.Step.Add(_item);
                        }
                    } 
                    else { //New
                        foreach (DataCenter.StriptStep _step in DataCenter.List_StriptRecord) {
                            DataCenter.StriptStep _item = (DataCenter.StriptStep)_step;
                            _stript.Step.Add(_item);
                        }                        
                    }
                    // Counts existing scripts with exactly this name and appends that count to the
                    // file name. Example: if one script named "Macro" exists, the file becomes
                    // "Macro1.Q" and FileName is set to "Macro1".
                    int _count = 0;
                    foreach (DataCenter.Stript _scr in DataCenter.List_Stript) {
                        if (_scr.FileName.Equals(_stript.FileName)) ++_count;
                    }
                    string _filePath = DataCenter.ScriptDirectory;
                    if (_count > 0)
                        _filePath = _filePath + _stript.FileName + _count + ".Q";
                    else 
                        _filePath = _filePath + _stript.FileName + ".Q";
                    // FileName is taken back from the final path, so it carries the numeric
                    // suffix.
                    _stript.FileName = Path.GetFileNameWithoutExtension(_filePath);
                    using (StreamWriter sw = new StreamWriter(_filePath, false, Encoding.Default)) {
                        sw.WriteLine("[General]");
                        // Written before the script is added to List_Stript, so ID equals the
                        // index the script is then appended at. Example: with 3 scripts, ID=3 and
                        // the script becomes List_Stript[3].
                        sw.WriteLine("ID=" + DataCenter.List_Stript.Count.ToString());
                        sw.WriteLine("Enable=" + ((_stript.IsSelected) ? "1" : "0"));
                        sw.WriteLine("Description=" + _stript.Description);
                        sw.WriteLine("StartKey=" + _stript.StartKey);
                        sw.WriteLine("StopKey=" + _stript.StopKey);                        
                        
                        sw.WriteLine("");
                        sw.WriteLine("[Cycle]");
                        // The cycle is filled in while its section is written. The interval value
                        // is computed the same way as in the edit path.
                        _stript.Cycle = new DataCenter.StriptCycle();
                        if (RadioButton_frequency.IsChecked == true) {
                            _stript.Cycle.Type = DataCenter.CycleType.frequency;
                            _stript.Cycle.Frequency = int.Parse(TextBox_Cycle_Frequency.Text);
                            sw.WriteLine("Type=" + _stript.Cycle.Type.ToString());
                            sw.WriteLine("Value=" + _stript.Cycle.Frequency);
                        } else if (RadioButton_termination.IsChecked == true) {
                            _stript.Cycle.Type = DataCenter.CycleType.termination;
                            sw.WriteLine("Type=" + _stript.Cycle.Type.ToString());
                            sw.WriteLine("Value=");
                        } else if (RadioButton_interval.IsChecked == true) {
                            _stript.Cycle.Type = DataCenter.CycleType.interval;
                            _stript.Cycle.Hour = string.IsNullOrWhiteSpace(TextBox_Cycle_Hour.Text) ? 0 : int.Parse(TextBox_Cycle_Hour.Text);
                            _stript.Cycle.Minute = string.IsNullOrWhiteSpace(TextBox_Cycle_Minute.Text) ? 0 : int.Parse(TextBox_Cycle_Minute.Text);
                            _stript.Cycle.Second = string.IsNullOrWhiteSpace(TextBox_Cycle_Second.Text) ? 0 : int.Parse(TextBox_Cycle_Second.Text);
                            _stript.Cycle.millisecond = (_stript.Cycle.Hour * 3600 + _stript.Cycle.Minute * 60 + _stript.Cycle.Second) * 1000;
                            sw.WriteLine("Type=" + _stript.Cycle.Type.ToString());
                            sw.WriteLine("Value=" + _stript.Cycle.millisecond.ToString());
                        }
                        // The script is added to List_Stript only here, after the [Cycle] section,
                        // so the ID line above used the old count.
                        if (DataCenter.FocusItem != "ScriptList")
                            DataCenter.List_Stript.Add(_stript);
                        
                        sw.WriteLine("");
                        sw.WriteLine("[Script]");
                        // Step lines use the same three formats as the edit path.
                        foreach (DataCenter.StriptStep _step in _stript.Step) {
                            DataCenter.StriptStep _item = (DataCenter.StriptStep)_step;                            
                            if (_item.Type.IndexOf("Key") >= 0)
                                sb.AppendLine(_item.Type + " " + _item.Action + " \"" + _item.KeyCode + "\"");
                            else if (_item.Type.IndexOf("Mouse") >= 0)
                                sb.AppendLine(_item.Type + " " + _item.Action + " (" + _item.X.ToString() + ", " + _item.Y.ToString() + ")");
                            else if (_item.Type.IndexOf("Delay") >= 0)
                                sb.AppendLine(_item.Type + " " + ((int)_item.DT).ToString());
                        }
                        sw.Write(sb.ToString());
                    }

                    DataCenter._UC_Page_MacroGenie.Label_Script.Visibility = Visibility.Visible;
                    DataCenter._UC_Page_MacroGenie.Label_StartKey.Visibility = Visibility.Visible;
                    DataCenter._UC_Page_MacroGenie.Label_StopKey.Visibility = Visibility.Visible;
                    DataCenter._UC_Page_MacroGenie.Label_Description.Visibility = Visibility.Visible;
                }
                #endregion
                
                // Cleanup shared by both paths: focus and status are reset, the working record
                // list is cleared, and the main window returns to the MacroGenie page, as in
                // Cancel.
                DataCenter.FocusItem = string.Empty;
                DataCenter.FocusIndex = string.Empty;
                DataCenter.Status = DataCenter.StatusFlag.Iddle;
                DataCenter.List_StriptRecord.Clear();
                DataCenter._UC_Page_MacroGenie.Button_Edit.IsEnabled = false;
                DataCenter._UC_Page_MacroGenie.Button_Delete.IsEnabled = false;                
                DataCenter._MainWindow.Canvas_Main.Height = 650;
                DataCenter._MainWindow.Canvas_Sub.Children.Clear();
                DataCenter._MainWindow.Canvas_Sub.Children.Add(DataCenter._UC_Page_MacroGenie);
                DataCenter._MainWindow.Canvas_LuckTab.Visibility = Visibility.Hidden;
            }
            return _result;
        }

        /// <summary>
        /// Only the press action (index 0) repeats. For Down or Up the count box is disabled and
        /// reset to 1; going back to index 0 re-enables it without changing the value.
        /// </summary>
        private void ComboBox_Keyboard_Action_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            if ( (sender as ComboBox).SelectedIndex > 0 ) {
                Numeric_Keys.IsEnabled = false;
                Numeric_Keys.Value = 1;
            } else {
                Numeric_Keys.IsEnabled = true;
            }            
        }
        
        /// <summary>
        /// The count applies to click choices 0 to 3. The single events from index 4 on disable the
        /// count and reset it to 1. Double click (3) keeps the count enabled, although its block
        /// always adds two pairs.
        /// </summary>
        private void ComboBox_Action_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            if ((sender as ComboBox).SelectedIndex > 3) {
                Numeric_Mouse.IsEnabled = false;
                Numeric_Mouse.Value = 1;
            } else {
                Numeric_Mouse.IsEnabled = true;
            }
        }
	}
}
