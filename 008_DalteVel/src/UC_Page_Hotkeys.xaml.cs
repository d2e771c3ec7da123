using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DalteVel
{
    /// <summary>
    /// The eight Hotkeys slots: a hotkey, the keys it sends (twelve at most) and the delay between
    /// them in 100 ms steps, kept in Hotkey\Hotkeys.cfg ([HK1]..[HK8]) for the hotkey service.
    /// </summary>
    public partial class UC_Page_Hotkeys : UserControl
    {
        const string HotkeysFile = @"Hotkey\Hotkeys.cfg";

        public UC_Page_Hotkeys()
        {
            InitializeComponent();
            DataCenter._UC_Page_Hotkeys = this;
            DataCenter._UC_Page_Hotkeys_Item = new UC_Page_Hotkeys_Item[8];
            for (int i = 0; i < 8; i++)
            {
                var item = new UC_Page_Hotkeys_Item(this) { Tag = i, Height = 60 };
                for (int d = 0; d < item.ComboBox_DelayTime.Items.Count; d++)
                    ((ComboBoxItem)item.ComboBox_DelayTime.Items[d]).Content = d == 0 ? "0ms" : d + "00ms";
                string section = "HK" + (i + 1);
                item.TextBox_Hotkeys_Key.Text = DataCenter._IniProcessor.getKeyValue(section, "Hotkey", "", HotkeysFile);
                item.TextBox_Hotkeys_Value.Text = DataCenter._IniProcessor.getKeyValue(section, "Defkey", "", HotkeysFile);
                int.TryParse(DataCenter._IniProcessor.getKeyValue(section, "DelayTime", "0", HotkeysFile), out DataCenter.ComboBoxSelect[i]);
                int.TryParse(DataCenter._IniProcessor.getKeyValue(section, "Count", "0", HotkeysFile), out DataCenter.byteCount[i]);
                DataCenter._UC_Page_Hotkeys_Item[i] = item;
                StackPanel_Items.Children.Add(item);
            }
            // Selecting fires the slots' change handler, which reads all eight.
            for (int i = 0; i < 8; i++)
                DataCenter._UC_Page_Hotkeys_Item[i].ComboBox_DelayTime.SelectedIndex = DataCenter.ComboBoxSelect[i];
            DataCenter.ComboBoxSelect[8] = 0;
            Button_Hotkeys_Apply.IsEnabled = false;
        }

        /// <summary>
        /// Writes every slot, puts it in the binding list and asks the service to take up the slots
        /// that hold a hotkey.
        /// </summary>
        private void Button_Hotkeys_Apply_Click(object sender, RoutedEventArgs e)
        {
            DataCenter.Focus_Item = string.Empty;
            DataCenter.Focus_Index = string.Empty;
            DataCenter._MainWindow.Canvas_Luck.Visibility = Visibility.Visible;
            Mouse.OverrideCursor = Cursors.Wait;
            for (int i = 0; i < 8; i++)
            {
                UC_Page_Hotkeys_Item item = DataCenter._UC_Page_Hotkeys_Item[i];
                string section = "HK" + (i + 1), hotkey = item.TextBox_Hotkeys_Key.Text, keys = item.TextBox_Hotkeys_Value.Text;
                bool complete = hotkey.Length > 0 && keys.Length > 0;
                DataCenter.ComboBoxSelect[i] = item.ComboBox_DelayTime.SelectedIndex;
                DataCenter._IniProcessor.setKeyValue(section, "Hotkey", complete ? hotkey : "", HotkeysFile);
                DataCenter._IniProcessor.setKeyValue(section, "Defkey", complete ? keys : "", HotkeysFile);
                DataCenter._IniProcessor.setKeyValue(section, "DelayTime", DataCenter.ComboBoxSelect[i].ToString(), HotkeysFile);
                DataCenter._IniProcessor.setKeyValue(section, "Count", complete ? DataCenter.byteCount[i].ToString() : "0", HotkeysFile);

                DataCenter.List_MyHotkeysList.RemoveAll(h => h.Type == "Hotkeys" && h.Type_index == i + 1);
                if (complete)
                {
                    DataCenter.List_MyHotkeysList.Add(new DataCenter.MyHotkeysList
                    {
                        Type = "Hotkeys", Type_index = i + 1, Hotkey = hotkey, Defkey = keys, DelayTime = DataCenter.ComboBoxSelect[i].ToString(),
                    });
                    DataCenter._ServiceClient?.Execute(ServiceCommand._HK1 + i);
                }
            }
            DataCenter.ComboBoxSelect[8] = 0;
            Button_Hotkeys_Apply.IsEnabled = false;
            DataCenter._MainWindow.ReLoad_Page_List();
            DataCenter._MainWindow.WriteFile_Hotkeys_Restore();
            Mouse.OverrideCursor = null;
            DataCenter._MainWindow.Canvas_Luck.Visibility = Visibility.Hidden;
        }
    }
}
