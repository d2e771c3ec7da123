/*
 * Deletes one hotkey entry when a row's delete button is pressed and updates every store that
 * depends on it. The row's Tag becomes an index into DataCenter.List_MyHotkeysList, reversed for
 * the normal list and direct while a ShowAll flag is set. That entry's Type and Hotkey select the
 * first entry with both values equal. Depending on Type, the handler clears the config section,
 * editor row and service registration, or the macro script file and list entry, or a key text box.
 * The entry is then removed, the list and ShowAll pages are reloaded, and the restore file is
 * written, in that order.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace DalteVel
{
    /// <summary>
    /// Interaction logic for UC_Page_Hotkeys_List_Item.xaml
    /// </summary>
    public partial class UC_Page_Hotkeys_List_Item : UserControl
    {
        public UC_Page_Hotkeys_List_Item()
        {
            InitializeComponent();
        }

        private void Button_Delete_Click(object sender, RoutedEventArgs e)
        {
            #region Delete Hotkeys/Macro
            int count = Convert.ToInt32(this.Tag);
            int i = 0;
            int Type_Index = 0;
            string Type = string.Empty;
            string Hotkey=string.Empty;


            // With 4 entries, Tag 0 on the normal list maps to index 3, while with a ShowAll flag
            // set, Tag 0 is index 0.
            if (DataCenter._UC_Page_Hotkeys_List.bShowAll || DataCenter._UC_Page_Hotkeys_List.bShowAll_Macro)
            {
                i = DataCenter.List_MyHotkeysList.Count;
                Type_Index = DataCenter.List_MyHotkeysList[count].Type_index;
                Type = DataCenter.List_MyHotkeysList[count].Type;
                Hotkey = DataCenter.List_MyHotkeysList[count].Hotkey;
            }
            else
            {
                i = DataCenter.List_MyHotkeysList.Count;
                Type_Index = DataCenter.List_MyHotkeysList[i - count - 1].Type_index;
                Type = DataCenter.List_MyHotkeysList[i - count - 1].Type;
                Hotkey = DataCenter.List_MyHotkeysList[i - count - 1].Hotkey;
            }

            // Only the first equal key in List_Hotkeys_Input is removed, and the loop stops at
            // once because the collection has just changed under the enumeration.
            foreach (string key in DataCenter.List_Hotkeys_Input)
            {
                if (key == Hotkey)
                {
                    DataCenter.List_Hotkeys_Input.Remove(key);
                    break;
                }
            }

            string hotkeyvalue;
            foreach (DataCenter.MyHotkeysList hotkeylist in DataCenter.List_MyHotkeysList)
            {
                hotkeyvalue = hotkeylist.Hotkey;
                // The semicolon form is what macro StartKey values are compared against below.
                if (hotkeyvalue.Equals("oem1"))
                    hotkeyvalue = ";";
                // Only the first entry whose Type and Hotkey both match is deleted.
                if (hotkeylist.Type == Type && hotkeylist.Hotkey == Hotkey)
                {
                    if (hotkeylist.Type == "Hotkeys")
                    {
                        // bDeleteHK stays true while the editor row is reset and is cleared after
                        // the unregister call.
                        DataCenter.bDeleteHK = true;
                        DataCenter.byteCount[Type_Index - 1] = 0;
                        // Type_Index is 1-based: 3 addresses section HK3 in Hotkeys.cfg, editor
                        // row 2 and command UnregisterHK0 + 2.
                        DataCenter._IniProcessor.setKeyValue("HK" + Type_Index.ToString(), "Hotkey", "", "Hotkey\\Hotkeys.cfg");
                        DataCenter._IniProcessor.setKeyValue("HK" + Type_Index.ToString(), "Defkey", "", "Hotkey\\Hotkeys.cfg");
                        DataCenter._IniProcessor.setKeyValue("HK" + Type_Index.ToString(), "DelayTime", "", "Hotkey\\Hotkeys.cfg");
                        DataCenter._IniProcessor.setKeyValue("HK" + Type_Index.ToString(), "Count", "0", "Hotkey\\Hotkeys.cfg");

                        DataCenter._UC_Page_Hotkeys_Item[Type_Index - 1].TextBox_Hotkeys_Key.Text = string.Empty;
                        DataCenter._UC_Page_Hotkeys_Item[Type_Index - 1].TextBox_Hotkeys_Value.Text = string.Empty;
                        DataCenter._UC_Page_Hotkeys_Item[Type_Index - 1].ComboBox_DelayTime.SelectedIndex = 0;
                        DataCenter._UC_Page_Hotkeys_Item[Type_Index - 1].Button_Delete.Style = (Style)this.FindResource("Button_Delete_Disable");
                        // Each slot's unregister command is UnregisterHK0 offset by the zero-based
                        // slot number.
                        DataCenter._ServiceClient.Execute(ServiceCommand.UnregisterHK0 + (hotkeylist.Type_index - 1));
                        DataCenter.bDeleteHK = false;
                    }
                    else if (hotkeylist.Type == "Macro")
                    {
                        // Only the first script whose StartKey equals the displayed key is
                        // removed, and the loop breaks because List_Stript has just been changed.
                        foreach (DataCenter.Stript macrolist in DataCenter.List_Stript)
                        {
                            if (macrolist.StartKey == hotkeyvalue)
                            {
                                // A failure while deleting the .Q file is swallowed, so the script
                                // is still dropped from the list.
                                try { if (System.IO.File.Exists(DataCenter.ScriptDirectory + macrolist.FileName + ".Q")) System.IO.File.Delete(DataCenter.ScriptDirectory + macrolist.FileName + ".Q"); }
                                catch (Exception) { }


                                DataCenter.List_Stript.Remove(macrolist);
                                // A new MacroGenie page with Edit and Delete disabled replaces the
                                // held instance; if no script matched, the earlier instance is
                                // kept and used below.
                                DataCenter._UC_Page_MacroGenie = new UC_Page_MacroGenie();
                                DataCenter._UC_Page_MacroGenie.Button_Edit.IsEnabled = false;
                                DataCenter._UC_Page_MacroGenie.Button_Delete.IsEnabled = false;

                                DataCenter.FocusItem = string.Empty;
                                DataCenter.FocusIndex = string.Empty;
                                break;
                            }
                        }
                        // When the macro ShowAll view is active, the handler also resets the
                        // status and recorded steps, puts the MacroGenie page into Canvas_Sub and
                        // hides Canvas_LuckTab.
                        if (DataCenter._UC_Page_Hotkeys_List.bShowAll_Macro)
                        {
                            DataCenter.FocusItem = string.Empty;
                            DataCenter.FocusIndex = string.Empty;
                            DataCenter.Status = DataCenter.StatusFlag.Iddle;
                            DataCenter.List_StriptRecord.Clear();

                            DataCenter._UC_Page_MacroGenie.Button_Edit.IsEnabled = false;
                            DataCenter._UC_Page_MacroGenie.Button_Delete.IsEnabled = false;

                            DataCenter._MainWindow.Canvas_Sub.Children.Clear();
                            DataCenter._MainWindow.Canvas_Sub.Children.Add(DataCenter._UC_Page_MacroGenie);

                            DataCenter._MainWindow.Canvas_LuckTab.Visibility = Visibility.Hidden;
                        }
                    }
                    else if (hotkeylist.Type == "Windows")
                    {
                        // Windows and Smart entries only clear their key text box at Type_Index -
                        // 1, and other types get no extra cleanup.
                        DataCenter._UC_Page_Windows_Item[Type_Index - 1].Textbox_Windows_Keys.Text = string.Empty;
                    }
                    else if (hotkeylist.Type == "Smart")
                    {
                        DataCenter._UC_Page_Smart_Item[Type_Index - 1].Textbox_Smart_Keys.Text = string.Empty;
                    }
                    // Removing inside the foreach works only because the loop breaks right after.
                    DataCenter.List_MyHotkeysList.Remove(hotkeylist);

                    break;
                }
            }

            // These calls run even when no entry matched, so the pages and the restore file are
            // rebuilt from the current list.
            DataCenter._MainWindow.ReLoad_Page_List();
            DataCenter._MainWindow.ReLoad_Page_ShowAll();
            DataCenter._MainWindow.WriteFile_Hotkeys_Restore();

            #endregion
        }
    }
}
