/*
 * One row of the script list, whose Tag must hold its integer index into DataCenter.List_Stript.
 * Its focus handlers record "ScriptList" and that index in DataCenter, swap the row background,
 * and switch the MacroGenie page's Edit and Delete buttons on or off. The checkbox writes the
 * row's enable flag into the script's ".Q" INI file. A double click uses the recorded focus index
 * to load a new macro editor into the main window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

namespace DalteVel
{    
    public partial class UserControl_ScriptItem : UserControl
    {
        public UserControl_ScriptItem()
        {            
            this.InitializeComponent();
        }

        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            // GotFocus is routed, so focus on an inner element arrives with that element as
            // Source; the handler acts only when the row itself gets focus.
            UserControl_ScriptItem item = e.Source as UserControl_ScriptItem;
            if (item != null)
            {
                DataCenter.FocusItem = "ScriptList";
                // A null Tag throws here, and a non-numeric Tag later breaks the Convert.ToInt32
                // calls.
                DataCenter.FocusIndex = this.Tag.ToString ();
                Canvas_BG.ImageSource = (ImageSource)this.FindResource("BG_Script_down");
                DataCenter._UC_Page_MacroGenie.Button_Edit.IsEnabled = true;
                DataCenter._UC_Page_MacroGenie.Button_Delete.IsEnabled = true;
                                
            }
        }

        private void UserControl_LostFocus(object sender, RoutedEventArgs e)
        {
            UserControl_ScriptItem item = e.Source as UserControl_ScriptItem;
            if (item != null)
            {                                
                Canvas_BG.ImageSource = (ImageSource)this.FindResource("BG_Script_default");
                // While either DataCenter flag is set, Edit and Delete stay enabled after focus
                // leaves the row.
                if (!DataCenter.ClickEdit && !DataCenter.ClickDelete)
                {
                    DataCenter._UC_Page_MacroGenie.Button_Edit.IsEnabled = false;
                    DataCenter._UC_Page_MacroGenie.Button_Delete.IsEnabled = false;
                }
            }
        }

        private void Label_Start_Hotkey_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only single clicks repaint the background; the second release of a double click
            // leaves it unchanged.
            if (e.ClickCount == 1)
            {                
                Canvas_BG.ImageSource = (ImageSource)this.FindResource("BG_Script_down");
            }
        }

        /// <summary>
        /// 更改啟動狀態
        /// </summary>
        private void CheckBox_Valid_Click(object sender, RoutedEventArgs e)
        {
            string _file = DataCenter.ScriptDirectory;            
            // The row comes from this item's Tag, so it does not depend on GotFocus
            // having run first. For FileName "A" the file is ScriptDirectory + "A.Q".
            _file += DataCenter.List_Stript[Convert.ToInt32(this.Tag.ToString())].FileName + ".Q";
            INIFile ini = new INIFile(_file);
            // Stores "1" or "0" under [General] Enable, according to the row's IsSelected.
            ini.Write("General", "Enable", (DataCenter.List_Stript[Convert.ToInt32(this.Tag.ToString())].IsSelected) ? "1" : "0");
        }

        private void Button_MouseDoubleClick_1(object sender, MouseButtonEventArgs e)
        {
            // Opens whichever row last recorded focus, not necessarily this item. An empty index
            // or a different focus owner clears both values instead.
            if (DataCenter.FocusItem.Equals("ScriptList") && !DataCenter.FocusIndex.Equals ("")) {
                DataCenter.Status = DataCenter.StatusFlag.Stop;
                // A new editor is built on every double click and loaded with the focused row's
                // index.
                DataCenter._UC_Page_MacroEditor = new UC_Page_MacroEditor();
                DataCenter._UC_Page_MacroEditor.Reload(Convert.ToInt32(DataCenter.FocusIndex));
                DataCenter._MainWindow.Canvas_Main.Height = 655D;
                DataCenter._MainWindow.Canvas_LuckTab.Visibility = Visibility.Visible;
                // Clearing the sub canvas leaves the editor as its only child.
                DataCenter._MainWindow.Canvas_Sub.Children.Clear();
                DataCenter._MainWindow.Canvas_Sub.Children.Add(DataCenter._UC_Page_MacroEditor) ;
            } else
            {
                DataCenter.FocusItem = String.Empty;
                DataCenter.FocusIndex = String.Empty;
            }
            
        }
    }
}
