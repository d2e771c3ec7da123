/*
 * Builds the hotkey list page from DataCenter.List_MyHotkeysList and opens the ShowAll overlay.
 * The constructor fills ScrollViewer_Child once, newest entry first, with one row control per
 * entry. Each row keeps its display position in Tag, and the row's delete handler maps that
 * position back to a list index. The ShowAll button sets bShowAll, which the same handler reads to
 * switch to direct indexing, and puts a fresh ShowAll page into the main window.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DalteVel
{
    /// <summary>
    /// Interaction logic for UC_Page_Hotkeys_List.xaml
    /// </summary>
    public partial class UC_Page_Hotkeys_List : UserControl
    {
        /// <summary>
        /// While either flag is true, row deletion treats a row's Tag as a direct list index
        /// instead of a reversed one.
        /// </summary>
        public bool bShowAll = false;
        public bool bShowAll_Macro = false;
        public UC_Page_Hotkeys_List()
        {
            InitializeComponent();
            Initialize_Item();
        }

        private void Initialize_Item()
        {
            #region HotKeyList
            UC_Page_Hotkeys_List_Item[] uc_Page_Hotkeys_List_Item = new UC_Page_Hotkeys_List_Item[DataCenter.List_MyHotkeysList.Count];
            // Rows are built back to front: row j shows entry i - j - 1, so with 4 entries row 0
            // shows entry 3 and row 3 shows entry 0.
            for (int i = DataCenter.List_MyHotkeysList.Count, j = 0; j < i; j++)
            {
                uc_Page_Hotkeys_List_Item[j] = new UC_Page_Hotkeys_List_Item();
                // Rows are stacked by top margin, 32 pixels apart, so row 2 sits at y = 64.
                uc_Page_Hotkeys_List_Item[j].Margin = new Thickness(0, j * 32, 0, 0);

                // Tag holds the display position, not the list index, and the delete handler
                // reverses it with Count - Tag - 1.
                uc_Page_Hotkeys_List_Item[j].Tag = j;

                // A key stored as oem1 is shown as a semicolon, but the Hotkeys case below shows
                // the stored key unchanged.
                string hotkeyvalue = DataCenter.List_MyHotkeysList[i - j - 1].Hotkey;
                if (hotkeyvalue.Equals("oem1"))
                    hotkeyvalue = ";";

                // A Type that matches no case still gets a row, and its labels keep whatever the
                // row control defines.
                switch (DataCenter.List_MyHotkeysList[i - j - 1].Type)
                {
                    case "Hotkeys":
                        uc_Page_Hotkeys_List_Item[j].Label_List_Type.Content = this.FindResource("ML_Type_Hotkey");
                        uc_Page_Hotkeys_List_Item[j].Label_List_Kay.Content = DataCenter.List_MyHotkeysList[i - j - 1].Hotkey;
                        uc_Page_Hotkeys_List_Item[j].Label_List_Value.Content = DataCenter.List_MyHotkeysList[i - j - 1].Defkey;
                        // DelayTime is shown by appending two zeros before ms, so a value of 5
                        // reads (500ms), and a value of 0 adds nothing.
                        if (DataCenter.List_MyHotkeysList[i - j - 1].DelayTime != "0")
                        {
                            uc_Page_Hotkeys_List_Item[j].Label_List_Value.Content = uc_Page_Hotkeys_List_Item[j].Label_List_Value.Content + " (" + DataCenter.List_MyHotkeysList[i - j - 1].DelayTime + "00ms)";
                        }
                        break;
                    case "Macro":
                        uc_Page_Hotkeys_List_Item[j].Label_List_Type.Content = this.FindResource("ML_MacroGenie");
                        uc_Page_Hotkeys_List_Item[j].Label_List_Kay.Content = hotkeyvalue;
                        uc_Page_Hotkeys_List_Item[j].Label_List_Value.Content = DataCenter.List_MyHotkeysList[i - j - 1].DisplayName;
                        break;
                    case "Windows":
                        uc_Page_Hotkeys_List_Item[j].Label_List_Type.Content = this.FindResource("ML_Type_Windows");
                        uc_Page_Hotkeys_List_Item[j].Label_List_Kay.Content = hotkeyvalue;
                        // Type_index is 1-based, so 1 picks the first Page_Windows_Item_Name
                        // entry, and that name is then looked up as a resource key.
                        uc_Page_Hotkeys_List_Item[j].Label_List_Value.Content = this.FindResource(DataCenter.Page_Windows_Item_Name[DataCenter.List_MyHotkeysList[i - j - 1].Type_index - 1]);
                        break;
                    case "Open":
                        uc_Page_Hotkeys_List_Item[j].Label_List_Type.Content = this.FindResource("ML_Type_Windows");
                        uc_Page_Hotkeys_List_Item[j].Label_List_Kay.Content = hotkeyvalue;
                        uc_Page_Hotkeys_List_Item[j].Label_List_Value.Content = DataCenter.List_MyHotkeysList[i - j - 1].FilePath;
                        break;
                    case "Login":
                        uc_Page_Hotkeys_List_Item[j].Label_List_Type.Content = this.FindResource("ML_Type_Login");
                        uc_Page_Hotkeys_List_Item[j].Label_List_Kay.Content = hotkeyvalue;
                        uc_Page_Hotkeys_List_Item[j].Label_List_Value.Content = DataCenter.List_MyHotkeysList[i - j - 1].DisplayName;
                        break;
                    case "Smart":
                        uc_Page_Hotkeys_List_Item[j].Label_List_Type.Content = this.FindResource("ML_Type_Smart");
                        uc_Page_Hotkeys_List_Item[j].Label_List_Kay.Content = hotkeyvalue;
                        // Unlike the Windows case, the Smart name is shown as stored rather than
                        // looked up as a resource.
                        uc_Page_Hotkeys_List_Item[j].Label_List_Value.Content = DataCenter.Page_Smart_Item_Name[DataCenter.List_MyHotkeysList[i-j-1].Type_index - 1];
                        break;

                }
                ScrollViewer_Child.Children.Add(uc_Page_Hotkeys_List_Item[j]);
            }
            // The height matches the rows' margins so the scroller covers every row: 5 entries
            // give 160.
            ScrollViewer_Child.Height = 32 * DataCenter.List_MyHotkeysList.Count;
            #endregion
        }

        private void Button_ShowAll_Click(object sender, RoutedEventArgs e)
        {
            #region ShowAll

            // Clears the shared focus selection before a new ShowAll page is created.
            DataCenter.Focus_Item = string.Empty;
            DataCenter.Focus_Index = string.Empty;
            bShowAll = true;

            // The overlay canvases are shown and the main canvas is set to 650 high, and any
            // earlier ShowAll page is removed so only the new instance is hosted.
            DataCenter._MainWindow.Canvas_Luck.Visibility = Visibility.Visible;
            DataCenter._MainWindow.Canvas_ShowAll.Visibility = Visibility.Visible;
            DataCenter._UC_Page_ShowAll = new UC_Page_ShowAll();
            DataCenter._MainWindow.Canvas_Main.Height = 650;
            DataCenter._MainWindow.Canvas_ShowAll.Children.Clear();
            DataCenter._MainWindow.Canvas_ShowAll.Children.Add(DataCenter._UC_Page_ShowAll);

            #endregion
        }
    }
}
