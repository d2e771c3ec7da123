/*
 * Builds the Windows hotkey page: 27 item controls laid out in a five-column grid, each filled
 * from the shared hotkey list, plus one "Open" row that pairs a hotkey with a file path. The items
 * are stored in DataCenter._UC_Page_Windows_Item by index, and each item finds itself there
 * through its Tag, so the page and its items share that array. Apply merges the edited texts back
 * into DataCenter.List_MyHotkeysList, then reloads the page list and writes the hotkeys out
 * through the main window. In that list, "Windows" entries carry a 1-based Type_index that matches
 * the 0-based item index.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Input;

namespace DalteVel
{
    public partial class UC_Page_Windows : UserControl
    {
        public UC_Page_Windows()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because items are added to Canvas_Page_Windows and
            // labels are read with FindResource.
            Initialize_Item();
        }

        private void Initialize_Item()
        {
            // Replacing the shared array means the page built last owns the items that every item
            // handler reaches by Tag.
            DataCenter._UC_Page_Windows_Item = new UC_Page_Windows_Item[27];

            for (int i = 0; i < 27; i++)
            {
                string strText = string.Empty;

                // The first matching entry wins, and Type_index is 1-based: an entry with
                // Type_index 3 fills item i = 2. With no match the text box starts empty.
                foreach (DataCenter.MyHotkeysList MyH in DataCenter.List_MyHotkeysList)
                {
                    if (MyH.Type == "Windows" && MyH.Type_index - 1 == i)
                    {
                        strText = MyH.Hotkey;
                        break;
                    }
                }

                DataCenter._UC_Page_Windows_Item[i] = new UC_Page_Windows_Item(this);

                // i % 5 picks the column and i / 5 picks the row, with rows 37 px apart from y =
                // 97. For example, i = 12 lands in column 2 (x 355) at y 97 + 2 * 37 = 171. The 27
                // items fill five rows of five and two cells of a sixth row.
                switch (i % 5)
                {
                    case 0:
                        DataCenter._UC_Page_Windows_Item[i].Margin = new Thickness(17, 97 + (i / 5 * 37), 0, 0);
                        DataCenter._UC_Page_Windows_Item[i].Label_Windows_Keys.Margin = new Thickness(68, 0, 100, 30);
                        break;
                    case 1:
                        DataCenter._UC_Page_Windows_Item[i].Margin = new Thickness(185, 97 + (i / 5 * 37), 0, 0);
                        DataCenter._UC_Page_Windows_Item[i].Label_Windows_Keys.Margin = new Thickness(68, 0, 102, 18);
                        break;
                    case 2:
                        DataCenter._UC_Page_Windows_Item[i].Margin = new Thickness(355, 97 + (i / 5 * 37), 0, 0);
                        DataCenter._UC_Page_Windows_Item[i].Label_Windows_Keys.Margin = new Thickness(68, 0, 99, 18);
                        break;
                    case 3:
                        DataCenter._UC_Page_Windows_Item[i].Margin = new Thickness(522, 97 + (i / 5 * 37), 0, 0);
                        DataCenter._UC_Page_Windows_Item[i].Label_Windows_Keys.Margin = new Thickness(68, 0, 83, 18);
                        break;
                    case 4:
                        DataCenter._UC_Page_Windows_Item[i].Margin = new Thickness(673, 97 + (i / 5 * 37), 0, 0);
                        DataCenter._UC_Page_Windows_Item[i].Label_Windows_Keys.Margin = new Thickness(68, 0, 71, 18);
                        break;
                }

                // Item handlers convert this Tag back to an int to index the shared array, so it
                // must match i.
                DataCenter._UC_Page_Windows_Item[i].Tag = i;
                DataCenter._UC_Page_Windows_Item[i].Textbox_Windows_Keys.Text = strText;
                // Page_Windows_Item_Name and Page_Windows_Item_Image need at least 27 entries
                // each, and every name must exist as a string resource.
                DataCenter._UC_Page_Windows_Item[i].Label_Windows_Keys.Text = (string)FindResource(DataCenter.Page_Windows_Item_Name[i]);
                DataCenter._UC_Page_Windows_Item[i].Image_Windows_Icon.ToolTip = (string)FindResource(DataCenter.Page_Windows_Item_Name[i]);
                // Stays hidden until the item gets focus while holding a hotkey.
                DataCenter._UC_Page_Windows_Item[i].Button_Delete.Visibility = Visibility.Hidden;
                DataCenter._UC_Page_Windows_Item[i].Image_Windows_Icon.Source = new BitmapImage(new Uri("pack://application:,,,/Images/GamingAPP/Pages/Windows/icon/" + DataCenter.Page_Windows_Item_Image[i] + ".png"));

                Canvas_Page_Windows.Children.Add(DataCenter._UC_Page_Windows_Item[i]);
            }

            // The open row starts with an empty key and path, which Apply reads as "nothing to
            // add".
            DataCenter._UC_Page_Windows_Open_Item = new UC_Page_Windows_Open_Item(this)
            {
                Margin = new Thickness(40, 36, 0, 0),
                TextBox_Open_Key = { Text = string.Empty },
                Label_Open_Path = { Content = string.Empty }
            };

            Canvas_Page_Windows.Children.Add(DataCenter._UC_Page_Windows_Open_Item);
        }

        private void Button_Windows_Apply_Click(object sender, RoutedEventArgs e)
        {
            DataCenter.Focus_Item = string.Empty;
            DataCenter.Focus_Index = string.Empty;
            // The overlay and wait cursor are undone at the end of both branches below.
            DataCenter._MainWindow.Canvas_Luck.Visibility = Visibility.Visible;

            Mouse.OverrideCursor = Cursors.Wait;
            bool save_flag = true;

            string strHotKey_Open = DataCenter._UC_Page_Windows_Open_Item.TextBox_Open_Key.Text;
            // Content is set to a string at creation and after each add, so ToString yields the
            // path text.
            string strPath_Open = DataCenter._UC_Page_Windows_Open_Item.Label_Open_Path.Content.ToString();

            // If exactly one of key and path is filled, the whole apply is refused, and no Windows
            // item is saved either. If both are empty, the open row is skipped and saving goes on.
            if ((strHotKey_Open == string.Empty && strPath_Open != string.Empty) || (strHotKey_Open != string.Empty && strPath_Open == string.Empty))
            {
                save_flag = false;
            }
            else if (strHotKey_Open != string.Empty && strPath_Open != string.Empty)
            {
                // Added as a new entry, and earlier "Open" entries are left as they are.
                var MyH = new DataCenter.MyHotkeysList { Type = "Open", Hotkey = strHotKey_Open, FilePath = strPath_Open };
                DataCenter.List_MyHotkeysList.Add(MyH);

                // Clearing the row keeps the next Apply from adding the same entry again.
                DataCenter._UC_Page_Windows_Open_Item.TextBox_Open_Key.Text = string.Empty;
                DataCenter._UC_Page_Windows_Open_Item.Label_Open_Path.Content = string.Empty;
            }

            if (save_flag)
            {
                // Reconciles each item with its entry. If the text is unchanged, the entry is
                // kept. If it changed, the entry is removed and replaced when the text is
                // non-empty, so an emptied box deletes it. If there was no entry and the text is
                // non-empty, a new one is added.
                for (int i = 0; i < 27; i++)
                {
                    bool found = false;
                    string currentText = DataCenter._UC_Page_Windows_Item[i].Textbox_Windows_Keys.Text;

                    foreach (DataCenter.MyHotkeysList MyH in DataCenter.List_MyHotkeysList)
                    {
                        if (MyH.Type == "Windows" && MyH.Type_index - 1 == i)
                        {
                            found = true;
                            if (MyH.Hotkey != currentText)
                            {
                                // The break right after this change means the enumerator never
                                // advances over the modified list.
                                DataCenter.List_MyHotkeysList.Remove(MyH);
                                if (currentText != string.Empty)
                                {
                                    var newItem = new DataCenter.MyHotkeysList { Type = "Windows", Type_index = i + 1, Hotkey = currentText };
                                    DataCenter.List_MyHotkeysList.Add(newItem);
                                }
                            }
                            break;
                        }
                    }

                    if (!found && currentText != string.Empty)
                    {
                        var newItem = new DataCenter.MyHotkeysList { Type = "Windows", Type_index = i + 1, Hotkey = currentText };
                        DataCenter.List_MyHotkeysList.Add(newItem);
                    }
                }

                // Stays disabled until an item captures or deletes a key, which turns it on again.
                Button_Windows_Apply.IsEnabled = false;
                DataCenter._MainWindow.ReLoad_Page_List();
                DataCenter._MainWindow.WriteFile_Hotkeys_Restore();
            }
            else
            {
                // NoMessageWait is cleared while the box is open so other handlers show no second
                // message, and it is restored afterwards.
                if (DataCenter.NoMessageWait)
                {
                    DataCenter.NoMessageWait = false;
                    MessageBox.Show((string)FindResource("ML_NoEmpty"), DataCenter._MainWindow.Title, MessageBoxButton.OK);
                    DataCenter.NoMessageWait = true;
                }
            }

            Mouse.OverrideCursor = null;
            DataCenter._MainWindow.Canvas_Luck.Visibility = Visibility.Hidden;
        }
    }
}
