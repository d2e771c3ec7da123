/*
 * Fills the show-all overlay with one row per stored hotkey, grouped by type. Initialize_Item
 * makes up to six passes over DataCenter.List_MyHotkeysList, one per type in the order Hotkeys,
 * Macro, Windows, Open, Login, Smart, appending each matching entry below the previous row. It
 * stops once as many rows as entries have been placed. Button_Close_Click hides the overlay and
 * clears the show-all flags on the hotkey list page.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DalteVel
{
    /// <summary>
    /// UC_Page_ShowAll.xaml 的互動邏輯
    /// </summary>
    public partial class UC_Page_ShowAll : UserControl
    {
        public UC_Page_ShowAll()
        {
            InitializeComponent();
            Initialize_Item();
        }

        void Initialize_Item()
        {
            // One slot per stored entry; MyHotkeys_i counts the rows placed so far, so it is both
            // the next free slot and the row number.
            UC_Page_Hotkeys_List_Item[] _HotkeysItem = new UC_Page_Hotkeys_List_Item[DataCenter.List_MyHotkeysList.Count];
            int MyHotkeys_i = 0;
            int Index_i = 0;
            // The pass number selects the type shown: 0 Hotkeys, 1 Macro, 2 Windows, 3 Open, 4
            // Login, 5 Smart.
            for (int index = 0; index < 6; index++)
            {
                Index_i = 0;
                if (MyHotkeys_i == DataCenter.List_MyHotkeysList.Count)
                {
                    break;
                }
                foreach (DataCenter.MyHotkeysList itemMyHotkeysList in DataCenter.List_MyHotkeysList)
                {
                    bool boolNew = false;
                    // A fresh row is built for each entry visited; when the entry does not match
                    // this pass, the next entry overwrites the same slot.
                    _HotkeysItem[MyHotkeys_i] = new UC_Page_Hotkeys_List_Item();
                    // Rows stack 32 units apart, so the third row placed gets a top margin of 64.
                    _HotkeysItem[MyHotkeys_i].Margin = new Thickness(0, MyHotkeys_i * 32, 0, 0);
                    // Index_i restarts at 0 each pass and counts every entry visited, matched or
                    // not, so the Tag is the entry's position in List_MyHotkeysList, not its row.
                    _HotkeysItem[MyHotkeys_i].Tag = Index_i++;
                    string itedalteVel = itemMyHotkeysList.Hotkey;
                    // The stored name oem1 is shown as a semicolon.
                    if (itedalteVel.Equals("oem1")) itedalteVel = ";";
                    if (index == 0 && itemMyHotkeysList.Type == "Hotkeys")
                    {
                        _HotkeysItem[MyHotkeys_i].Label_List_Type.Content = (string)FindResource("ML_Type_Hotkey");
                        _HotkeysItem[MyHotkeys_i].Label_List_Kay.Content = itedalteVel;
                        _HotkeysItem[MyHotkeys_i].Label_List_Value.Content = itemMyHotkeysList.Defkey;
                        // DelayTime is joined as text with "00ms", so a stored "5" appears as
                        // "(500ms)", and "0" shows no delay.
                        if (itemMyHotkeysList.DelayTime != "0")
                        {
                            _HotkeysItem[MyHotkeys_i].Label_List_Value.Content +=
                                " (" + itemMyHotkeysList.DelayTime + "00ms)";
                        }
                        boolNew = true;
                    }
                    else if (index == 1 && itemMyHotkeysList.Type == "Macro")
                    {
                        _HotkeysItem[MyHotkeys_i].Label_List_Type.Content = (string)FindResource("ML_MacroGenie");
                        _HotkeysItem[MyHotkeys_i].Label_List_Kay.Content = itedalteVel;
                        _HotkeysItem[MyHotkeys_i].Label_List_Value.Content = itemMyHotkeysList.DisplayName;
                        boolNew = true;
                    }
                    else if (index == 2 && itemMyHotkeysList.Type == "Windows")
                    {
                        _HotkeysItem[MyHotkeys_i].Label_List_Type.Content = (string)FindResource("ML_Type_Windows");
                        _HotkeysItem[MyHotkeys_i].Label_List_Kay.Content = itedalteVel;
                        // Type_index is one-based: 1 selects the first name in
                        // Page_Windows_Item_Name, which is then looked up as a resource key.
                        _HotkeysItem[MyHotkeys_i].Label_List_Value.Content = (string)FindResource(DataCenter.Page_Windows_Item_Name[itemMyHotkeysList.Type_index - 1]);
                        boolNew = true;
                    }
                    else if (index == 3 && itemMyHotkeysList.Type == "Open")
                    {
                        _HotkeysItem[MyHotkeys_i].Label_List_Type.Content = (string)FindResource("ML_Type_Windows");
                        _HotkeysItem[MyHotkeys_i].Label_List_Kay.Content = itedalteVel;
                        _HotkeysItem[MyHotkeys_i].Label_List_Value.Content = itemMyHotkeysList.FilePath;
                        boolNew = true;
                    }
                    else if (index == 4 && itemMyHotkeysList.Type == "Login")
                    {
                        _HotkeysItem[MyHotkeys_i].Label_List_Type.Content = (string)FindResource("ML_Type_Login");
                        _HotkeysItem[MyHotkeys_i].Label_List_Kay.Content = itedalteVel;
                        _HotkeysItem[MyHotkeys_i].Label_List_Value.Content = itemMyHotkeysList.DisplayName;
                        boolNew = true;
                    }
                    else if (index == 5 && itemMyHotkeysList.Type == "Smart")
                    {
                        _HotkeysItem[MyHotkeys_i].Label_List_Type.Content = (string)FindResource("ML_Type_Smart");
                        _HotkeysItem[MyHotkeys_i].Label_List_Kay.Content = itedalteVel;
                        // Smart names are shown as stored, with no resource lookup.
                        _HotkeysItem[MyHotkeys_i].Label_List_Value.Content = DataCenter.Page_Smart_Item_Name[itemMyHotkeysList.Type_index - 1];
                        boolNew = true;
                    }
                    if (boolNew)
                    {
                        ScrollViewer_ShowAll_Child.Children.Add(_HotkeysItem[MyHotkeys_i++]);
                        // Once every entry has a row, the inner loop stops, and the check at the
                        // top of the outer loop ends the passes.
                        if (MyHotkeys_i == DataCenter.List_MyHotkeysList.Count)
                        {
                            break;
                        }
                    }
                }
            }
            // Height counts every entry at 32 units, including any whose type no pass shows.
            ScrollViewer_ShowAll_Child.Height = 32 * DataCenter.List_MyHotkeysList.Count;
        }

        /// <summary>
        /// Clears both show-all flags on the list page and hides Canvas_Luck along with
        /// Canvas_ShowAll.
        /// </summary>
        void Button_Close_Click(object sender, RoutedEventArgs e)
        {
            DataCenter._UC_Page_Hotkeys_List.bShowAll = false;
            DataCenter._UC_Page_Hotkeys_List.bShowAll_Macro = false;
            DataCenter._MainWindow.Canvas_Luck.Visibility = Visibility.Hidden;
            DataCenter._MainWindow.Canvas_ShowAll.Visibility = Visibility.Hidden;
        }
    }
}
