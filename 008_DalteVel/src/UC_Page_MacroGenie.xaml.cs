/*
 * Shows the macro-script page: on load it either disables Edit and Delete and hides the column
 * labels when DataCenter.List_Stript is empty, or stacks one UserControl_ScriptItem per script,
 * each bound to its script, tagged with its index and offset 32 px below the last (the third row
 * sits at top margin 64, and three rows make the container 96 px tall). The toolbar buttons pass
 * straight to DataCenter's record methods. Create and Edit put a new UC_Page_MacroEditor into the
 * main window's Canvas_Sub. Edit and Delete act only when DataCenter.FocusItem is "ScriptList" and
 * FocusIndex is non-empty. Delete removes the script's start-key hotkeys, its ".Q" file and its
 * list entry, then rebuilds this page.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace DalteVel
{
    /// <summary>
    /// UC_Page_MacroGenie.xaml 的互動邏輯
    /// </summary>
    public partial class UC_Page_MacroGenie : UserControl
    {
        #region 建構/解構函式
        /// <summary>
        /// Builds the page; the script rows are added later by UserControl_Loaded, not here.
        /// </summary>
        public UC_Page_MacroGenie()
        {
            // Creates the XAML-named controls such as Button_Edit and
            // ScrollViewer_ScriptList_Child; the handlers below rely on them existing.
            InitializeComponent();
        }
        #endregion


        #region UserControl 事件
        // 當 UC_Page_MacroGenie 載入時
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // 若腳本清單的數量為零
            if (DataCenter.List_Stript.Count == 0)
            {
                // 編輯按鈕禁用
                DataCenter._UC_Page_MacroGenie.Button_Edit.IsEnabled = false;
                // 刪除按鈕禁用
                DataCenter._UC_Page_MacroGenie.Button_Delete.IsEnabled = false;

                // 設置各標籤為隱藏
                DataCenter._UC_Page_MacroGenie.Label_Script.Visibility = Visibility.Hidden;
                // These changes go to the instance stored in DataCenter._UC_Page_MacroGenie;
                // Button_Delete_Click stores the new page there before adding it to Canvas_Sub, so
                // for that page it is the one being loaded.
                DataCenter._UC_Page_MacroGenie.Label_StartKey.Visibility = Visibility.Hidden;
                DataCenter._UC_Page_MacroGenie.Label_StopKey.Visibility = Visibility.Hidden;
                DataCenter._UC_Page_MacroGenie.Label_Description.Visibility = Visibility.Hidden;
            }
            // 若腳本清單的數量大於零
            else
            {
                // 創建 UC_ScriptItem 陣列物件
                UserControl_ScriptItem[] uc_ScriptItem = new UserControl_ScriptItem[DataCenter.List_Stript.Count];

                // 創建迭代器
                int iIndex = 0;
                // 遍歷各項腳本物件
                foreach (DataCenter.Stript sStript in DataCenter.List_Stript)
                {
                    // 實例化 UC_ScriptItem 陣列
                    uc_ScriptItem[iIndex] = new UserControl_ScriptItem();

                    // 設置 UC_ScriptItem 的間距
                    uc_ScriptItem[iIndex].Margin = new Thickness(0, iIndex * 32, 0, 0);
                    // 設置 UC_ScriptItem 的標籤
                    uc_ScriptItem[iIndex].Tag = iIndex;
                    // 綁定 UC_ScriptItem 的數據內容
                    uc_ScriptItem[iIndex].DataContext = sStript;

                    // 將新創建的 UC_ScriptItem 加進容器內
                    ScrollViewer_ScriptList_Child.Children.Add(uc_ScriptItem[iIndex++]);
                    // 設置容器的高度為格數 * 項的高度
                    ScrollViewer_ScriptList_Child.Height = 32 * DataCenter.List_Stript.Count;
                }
            }
        }
        #endregion

        #region 功能區
        #region 工具選項
        // 當 Button_Start 按鈕按下時
        private void Button_Start_Click(object sender, RoutedEventArgs e)
        {
            // 開始錄製
            DataCenter.Record_Start();
        }

        // 當 Button_Stop 按鈕按下時
        private void Button_Stop_Click(object sender, RoutedEventArgs e)
        {
            // 停止錄製
            DataCenter.Record_Stop();
        }

        // 當 Button_Option 按鈕按下時
        private void Button_Option_Click(object sender, RoutedEventArgs e)
        {
            // 打開創意設定
            DataCenter.Record_Option();
        }
        #endregion

        #region 創意區塊
        // 當 Button_Create 按鈕按下時
        private void Button_Create_Click(object sender, RoutedEventArgs e)
        {
            // 設置錄製狀態為停止
            DataCenter.Status = DataCenter.StatusFlag.Stop;

            // 實例化 創意腳本編輯器 的實體
            DataCenter._UC_Page_MacroEditor = new UC_Page_MacroEditor();
            // 原子座標系 Y = 655px
            DataCenter._MainWindow.Canvas_Main.Height = 655;
            // 顯示萬用頁
            DataCenter._MainWindow.Canvas_LuckTab.Visibility = Visibility.Visible;
            // 清空 主視窗上的 Canvas_Sub 的子代元素
            DataCenter._MainWindow.Canvas_Sub.Children.Clear();
            // 將 UC_Page_MacroEditor 加入 主視窗上的 Canvas_Sub 的後代元素
            DataCenter._MainWindow.Canvas_Sub.Children.Add(DataCenter._UC_Page_MacroEditor);
        }
        #endregion

        #region 編輯區塊
        // 當 Button_Edit 按鈕按下時
        private void Button_Edit_Click(object sender, RoutedEventArgs e)
        {
            // 若 選項 項目為 ScriptList 並且 索引號碼 不是空的
            if (DataCenter.FocusItem.Equals("ScriptList") && !DataCenter.FocusIndex.Equals(string.Empty))
            {
                // 設置錄製狀態為停止
                DataCenter.Status = DataCenter.StatusFlag.Stop;

                // 實例化 創意腳本編輯器 的實體
                DataCenter._UC_Page_MacroEditor = new UC_Page_MacroEditor();
                // 重新裝載
                DataCenter._UC_Page_MacroEditor.Reload(Convert.ToInt32(DataCenter.FocusIndex));

                // 原子座標系 Y = 655px
                DataCenter._MainWindow.Canvas_Main.Height = 655;
                // 顯示萬用頁
                DataCenter._MainWindow.Canvas_LuckTab.Visibility = Visibility.Visible;
                // 清空 主視窗上的 Canvas_Sub 的子代元素
                DataCenter._MainWindow.Canvas_Sub.Children.Clear();
                // 將 UC_Page_MacroEditor 加入 主視窗上的 Canvas_Sub 的後代元素
                DataCenter._MainWindow.Canvas_Sub.Children.Add(DataCenter._UC_Page_MacroEditor);
            }
            // 若 選項 項目不是 ScriptList 或 索引號碼 是空的
            else
            {
                // Without a valid selection the focus is wiped, so a later click needs a fresh
                // pick from the script list.
                DataCenter.FocusItem = string.Empty;
                DataCenter.FocusIndex = string.Empty;
            }
        }

        // 當 Button_Edit 滑鼠進入時
        private void Button_Edit_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The flag is true only while the pointer is over Button_Edit.
            DataCenter.ClickEdit = true;
        }
        // 當 Button_Edit 滑鼠離開時
        private void Button_Edit_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Cleared on leave so the flag never outlives the hover.
            DataCenter.ClickEdit = false;
        }
        #endregion

        #region 刪除區塊
        // 當 Button_Delete 按鈕按下時
        private void Button_Delete_Click(object sender, RoutedEventArgs e)
        {
            // 若 選項 項目為 ScriptList 並且 索引號碼 不是空的
            if (DataCenter.FocusItem.Equals("ScriptList") && !DataCenter.FocusIndex.Equals(string.Empty))
            {
                // sInput holds each stored key name after normalising, so "oem1" can compare equal
                // to a StartKey of ";".
                string sInput = string.Empty;
                // Looks for the first plain hotkey entry equal to the selected script's StartKey.
                foreach (string sItem in DataCenter.List_Hotkeys_Input)
                {
                    sInput = sItem;
                    // Example: a stored "oem1" becomes ";" and matches a script whose StartKey is
                    // ";".
                    if (sInput.Equals("oem1")) sInput = ";";
                    if (sInput == DataCenter.List_Stript[Convert.ToInt32(DataCenter.FocusIndex)].StartKey)
                    {
                        // 將 [GamingHotkeys_Hotkeys.txt] 內容快捷鍵以及腳本名稱 對應的 啟動按鍵 刪除
                        DataCenter.List_Hotkeys_Input.Remove(sItem);
                        // Leaving right after Remove means only the first match goes and the loop
                        // never steps on through the changed collection.
                        break;
                    }
                }
                // Same search over the hotkey records, but only those whose Type is "Macro" can
                // match.
                foreach (DataCenter.MyHotkeysList sItem in DataCenter.List_MyHotkeysList)
                {
                    sInput = sItem.Hotkey;
                    if (sInput.Equals("oem1")) sInput = ";";
                    if ((sItem.Type == "Macro") && (sInput == DataCenter.List_Stript[Convert.ToInt32(DataCenter.FocusIndex)].StartKey))
                    {
                        // 同時將陣列內的 [GamingHotkeys_Hotkeys.txt] 內容快捷鍵以及腳本名稱 對應的 啟動按鍵 刪除
                        DataCenter.List_MyHotkeysList.Remove(sItem);
                        // As above, one record at most is removed and the loop ends before
                        // iterating the modified list.
                        break;
                    }
                }


                // 重新裝載
                DataCenter._MainWindow.ReLoad_Page_List();
                // Both reloads and the file write run while the script is still in List_Stript,
                // since it is removed only further down.
                DataCenter._MainWindow.ReLoad_Page_ShowAll();

                // 將清單寫入 [GamingHotkeys_Hotkeys.txt] 檔
                DataCenter._MainWindow.WriteFile_Hotkeys_Restore();


                // 刪除 腳本檔
                try
                {
                    // The path is ScriptDirectory + FileName + ".Q", so FileName "Run" gives
                    // ScriptDirectory + "Run.Q"; any exception from the check or delete is
                    // swallowed and the removal carries on.
                    if (System.IO.File.Exists(DataCenter.ScriptDirectory + DataCenter.List_Stript[Convert.ToInt32(DataCenter.FocusIndex)].FileName + ".Q")) System.IO.File.Delete(DataCenter.ScriptDirectory + DataCenter.List_Stript[Convert.ToInt32(DataCenter.FocusIndex)].FileName + ".Q");
                }
                catch (Exception) { }


                // Removed only after the file path was read through the same index; removing first
                // would shift the list and point FocusIndex at another script.
                DataCenter.List_Stript.RemoveAt(Convert.ToInt32(DataCenter.FocusIndex));
                // 若腳本清單的數量為零
                if (DataCenter.List_Stript.Count == 0)
                {
                    // 設置各標籤為隱藏
                    DataCenter._UC_Page_MacroGenie.Label_Script.Visibility = Visibility.Hidden;
                    // Labels are hidden only when the last script has just been deleted; otherwise
                    // the rebuilt page shows them.
                    DataCenter._UC_Page_MacroGenie.Label_StartKey.Visibility = Visibility.Hidden;
                    DataCenter._UC_Page_MacroGenie.Label_StopKey.Visibility = Visibility.Hidden;
                    DataCenter._UC_Page_MacroGenie.Label_Description.Visibility = Visibility.Hidden;
                }

                // 重設 焦點項目 與 索引號碼
                DataCenter.FocusItem = string.Empty;
                // Clearing focus here pairs with disabling Edit and Delete below, so neither acts
                // again until a row is chosen.
                DataCenter.FocusIndex = string.Empty;

                // 設置錄製狀態為等待
                DataCenter.Status = DataCenter.StatusFlag.Iddle;

                // 編輯按鈕禁用
                DataCenter._UC_Page_MacroGenie.Button_Edit.IsEnabled = false;
                // 刪除按鈕禁用
                DataCenter._UC_Page_MacroGenie.Button_Delete.IsEnabled = false;

                // 重新實例化 UC_Page_MacroGenie 的實體
                DataCenter._UC_Page_MacroGenie = new UC_Page_MacroGenie();

                // 清空 主視窗上 Canvas_Sub 的子代元素
                DataCenter._MainWindow.Canvas_Sub.Children.Clear();
                // 將 UC_Page_MacroGenie 加入 主視窗上 Canvas_Sub 的後代元素
                DataCenter._MainWindow.Canvas_Sub.Children.Add(DataCenter._UC_Page_MacroGenie);

                // 隱藏萬用頁
                DataCenter._MainWindow.Canvas_LuckTab.Visibility = Visibility.Hidden;
            }
            // 若 選項 項目不是 ScriptList 或 索引號碼 是空的
            else
            {
                // Same reset as in Button_Edit_Click when no script row is selected.
                DataCenter.FocusItem = string.Empty;
                DataCenter.FocusIndex = string.Empty;
            }
        }

        // 當 Button_Delete 滑鼠進入時
        private void Button_Delete_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // True only while the pointer is over Button_Delete.
            DataCenter.ClickDelete = true;
        }
        // 當 Button_Delete 滑鼠離開時
        private void Button_Delete_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Reset on leave, mirroring Button_Edit_MouseLeave.
            DataCenter.ClickDelete = false;
        }
        #endregion

        #region 總檢區塊
        // 當 Button_ShowAll 按鈕按下時
        private void Button_ShowAll_Click(object sender, RoutedEventArgs e)
        {
            // 重設 焦點項目 與 索引號碼
            DataCenter.Focus_Item = string.Empty;
            // This handler clears Focus_Item and Focus_Index, which are separate members from
            // FocusItem and FocusIndex used by Edit and Delete.
            DataCenter.Focus_Index = string.Empty;
            // 打開總檢的宏遊記開關
            DataCenter._UC_Page_Hotkeys_List.bShowAll_Macro = true;
            // 原子座標系 Y = 650px
            DataCenter._MainWindow.Canvas_Luck.Visibility = Visibility.Visible;
            // Both overlay canvases become visible before the overview page is placed in
            // Canvas_ShowAll.
            DataCenter._MainWindow.Canvas_ShowAll.Visibility = Visibility.Visible;
            // A new UC_Page_ShowAll is built on each click, after bShowAll_Macro is set, so the
            // flag is already true when it is created.
            DataCenter._UC_Page_ShowAll = new UC_Page_ShowAll();
            // The overview uses height 650, while the editor opened by Create and Edit uses 655.
            DataCenter._MainWindow.Canvas_Main.Height = 650;
            // Clearing first keeps only one overview page in Canvas_ShowAll after repeated clicks.
            DataCenter._MainWindow.Canvas_ShowAll.Children.Clear();
            DataCenter._MainWindow.Canvas_ShowAll.Children.Add(DataCenter._UC_Page_ShowAll);
        }

        #endregion
        #endregion
    }
}
