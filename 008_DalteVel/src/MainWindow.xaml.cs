using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;

namespace DalteVel
{
    /// <summary>
    /// The Gaming Hotkey window: the pages behind its tabs, the list of bindings beside them, and
    /// the start-up that loads the bindings, scripts and recorder keys from the AIO folder.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>The vendor service that carries out the Smart and Hotkeys commands.</summary>
        public const string HotkeyServiceName = "GamingHotkeyService";

        static string HotkeyFolder => DataCenter._IniProcessor.FilePath + "Hotkey\\";

        /// <summary>The bindings, one a line, their eleven fields separated by tabs.</summary>
        public static string RestoreFile => HotkeyFolder + "GamingHotkeys_Hotkeys.txt";

        public MainWindow()
        {
            InitializeComponent();
            DataCenter._MainWindow = this;
            DataCenter.ScriptDirectory = HotkeyFolder + "Script\\";
            DataCenter.OptionDirectory = HotkeyFolder + "Option.cfg";
            Directory.CreateDirectory(DataCenter.ScriptDirectory);
            try
            {
                DataCenter._ServiceClient = new Service.ServiceClient(HotkeyServiceName);
            }
            catch (Exception)
            {
                // Without the service the Smart and Hotkeys commands are not carried out.
            }
            DataCenter.CommandCenter = ProductInstalled("CommandCenter");
            DataCenter.LiveUpdate = ProductInstalled("Live Update Series");
            DataCenter.Fastboot = ProductInstalled("FastBoot");

            DataCenter.List_MyHotkeysList = ReadHotkeysRestore(RestoreFile);
            DataCenter.List_Hotkeys_Input = DataCenter.List_MyHotkeysList.Select(h => h.Hotkey).Where(h => !string.IsNullOrEmpty(h)).ToList();
            DataCenter.List_Stript = Directory.GetFiles(DataCenter.ScriptDirectory, "*.Q").Select(MacroPlayer.ReadScript).ToList();
            LoadRecorderKeys();

            DataCenter.Win_Setting = new Window_Setting();
            DataCenter._UC_Page_Hotkeys = new UC_Page_Hotkeys();
            DataCenter._UC_Page_Windows = new UC_Page_Windows();
            DataCenter._UC_Page_Login = new UC_Page_Login();
            DataCenter._UC_Page_Smart = new UC_Page_Smart();
            DataCenter._UC_Page_MacroGenie = new UC_Page_MacroGenie();
            ReLoad_Page_List();
            ShowPage(DataCenter._UC_Page_Hotkeys);
            StartKeyboardHook();
            Closed += (sender, e) =>
            {
                StopKeyboardHook();
                Application.Current.Shutdown(); // the settings window is only hidden, so no last-window shutdown comes
            };
        }

        static bool ProductInstalled(string product) =>
            CRegistry.IsKeyExist(Registry.LocalMachine, (Environment.Is64BitOperatingSystem ? @"SOFTWARE\Wow6432Node\PELRAVEL\" : @"SOFTWARE\PELRAVEL\") + product);

        void ShowPage(UIElement page)
        {
            Canvas_Main.Height = 650;
            Canvas_Sub.Children.Clear();
            Canvas_Sub.Children.Add(page);
        }

        private void Tab_Click(object sender, RoutedEventArgs e)
        {
            DataCenter.Focus_Item = string.Empty;
            DataCenter.Focus_Index = string.Empty;
            switch ((string)((Button)sender).Tag)
            {
                case "Hotkeys": ShowPage(DataCenter._UC_Page_Hotkeys); break;
                case "Windows": ShowPage(DataCenter._UC_Page_Windows); break;
                case "Login": ShowPage(DataCenter._UC_Page_Login); break;
                case "Smart": ShowPage(DataCenter._UC_Page_Smart); break;
                default: ShowPage(DataCenter._UC_Page_MacroGenie); break;
            }
        }

        /// <summary>The recorder's start and stop keys from the option file, with their parts.</summary>
        static void LoadRecorderKeys()
        {
            var options = new INIFile(DataCenter.OptionDirectory);
            DataCenter.Recoeder_StartKey = options.Read("Record", "StartKey");
            DataCenter.Recoeder_StopKey = options.Read("Record", "StopKey");
            DataCenter.RecStartKeys = KeyParts(DataCenter.Recoeder_StartKey);
            DataCenter.RecStopKeys = KeyParts(DataCenter.Recoeder_StopKey);
        }

        static DataCenter.RecHotkeys KeyParts(string hotkey)
        {
            string[] parts = (hotkey ?? "").Split(new[] { " + " }, StringSplitOptions.RemoveEmptyEntries);
            return new DataCenter.RecHotkeys { HotKey = parts, Press = new bool[parts.Length] };
        }

        public static List<DataCenter.MyHotkeysList> ReadHotkeysRestore(string file)
        {
            var list = new List<DataCenter.MyHotkeysList>();
            if (!FileIO.ReadFile(file, out List<string> lines))
                return list;
            foreach (string line in lines)
            {
                string[] f = line.Split('\t');
                if (f.Length < 11 || !int.TryParse(f[0], out int index))
                    continue;
                list.Add(new DataCenter.MyHotkeysList
                {
                    Type_index = index, Type = f[1], Hotkey = f[2], Stopkey = f[3], Defkey = f[4], DelayTime = f[5],
                    DisplayName = f[6], FilePath = f[7], ID = f[8], Password = f[9], TabCount = f[10],
                });
            }
            return list;
        }

        public void WriteFile_Hotkeys_Restore()
        {
            FileIO.WriteFile(RestoreFile, DataCenter.List_MyHotkeysList.Select(h => string.Join("\t", h.Type_index.ToString(), h.Type, h.Hotkey,
                h.Stopkey, h.Defkey, h.DelayTime, h.DisplayName, h.FilePath, h.ID, h.Password, h.TabCount)).ToList());
        }

        /// <summary>
        /// The binding list beside the pages, made anew; whether it shows all bindings stays as it was.
        /// </summary>
        public void ReLoad_Page_List()
        {
            UC_Page_Hotkeys_List old = DataCenter._UC_Page_Hotkeys_List;
            DataCenter._UC_Page_Hotkeys_List = new UC_Page_Hotkeys_List { bShowAll = old?.bShowAll ?? false, bShowAll_Macro = old?.bShowAll_Macro ?? false };
            Canvas_List.Children.Clear();
            Canvas_List.Children.Add(DataCenter._UC_Page_Hotkeys_List);
        }

        public void ReLoad_Page_ShowAll()
        {
            if (Canvas_ShowAll.Children.Count == 0)
                return;
            DataCenter._UC_Page_ShowAll = new UC_Page_ShowAll();
            Canvas_ShowAll.Children.Clear();
            Canvas_ShowAll.Children.Add(DataCenter._UC_Page_ShowAll);
        }

        static string ModifierPrefix()
        {
            string prefix = "";
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0) prefix += "Ctrl + ";
            if ((Keyboard.Modifiers & ModifierKeys.Alt) != 0) prefix += "Alt + ";
            if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0) prefix += "Shift + ";
            return prefix;
        }

        static System.Windows.Forms.Keys FormsKey(KeyEventArgs e) =>
            (System.Windows.Forms.Keys)KeyInterop.VirtualKeyFromKey(e.Key == Key.System ? e.SystemKey : e.Key);

        /// <summary>
        /// "Ctrl + Alt + Shift + key" with the modifiers held; "" without one, for a hotkey needs one.
        /// </summary>
        public string GetHotKeyString(KeyEventArgs e)
        {
            string prefix = ModifierPrefix();
            string label = DataCenter.GetHotKeyString(FormsKey(e).ToString());
            return prefix.Length == 0 || label.Length == 0 ? "" : prefix + label;
        }

        /// <summary>
        /// The key a Hotkeys slot sends, with the left or right modifiers held: "LCtrl + C", or "C".
        /// </summary>
        public string GetDefKeyString(KeyEventArgs e)
        {
            string prefix = "";
            if (DataCenter.pressLCtrl) prefix += "LCtrl + ";
            if (DataCenter.pressRCtrl) prefix += "RCtrl + ";
            if (DataCenter.pressLAlt) prefix += "LAlt + ";
            if (DataCenter.pressRAlt) prefix += "RAlt + ";
            if (DataCenter.pressLShift) prefix += "LShift + ";
            if (DataCenter.pressRShift) prefix += "RShift + ";
            string label = DataCenter.GetHotKeyString(FormsKey(e).ToString());
            return label.Length == 0 ? "" : prefix + label;
        }

        /// <summary>
        /// A key the text boxes do not take as text (navigation keys, Space, PrintScreen) goes into
        /// the box that has the focus, with the modifiers held.
        /// </summary>
        public void SetSpecialKey(string name)
        {
            bool indexed = int.TryParse(DataCenter.Focus_Index, out int index);
            string hotkey = ModifierPrefix() + name;
            if (!indexed && DataCenter.Focus_Item != "Textbox_LoginKey")
                return;
            switch (DataCenter.Focus_Item)
            {
                case "Textbox_Hotkey":
                    if (ModifierPrefix().Length > 0 && !DataCenter.List_Hotkeys_Input.Contains(hotkey))
                    {
                        DataCenter._UC_Page_Hotkeys_Item[index].TextBox_Hotkeys_Key.Text = hotkey;
                        DataCenter._UC_Page_Hotkeys.Button_Hotkeys_Apply.IsEnabled = true;
                    }
                    break;
                case "Textbox_DefKey":
                    DataCenter.List_HookBuffer.Add(name);
                    break;
                case "Textbox_WindowsKey":
                    if (ModifierPrefix().Length > 0 && !DataCenter.List_Hotkeys_Input.Contains(hotkey))
                        DataCenter._UC_Page_Windows_Item[index].Textbox_Windows_Keys.Text = hotkey;
                    break;
                case "Textbox_OpenKey":
                    if (ModifierPrefix().Length > 0 && !DataCenter.List_Hotkeys_Input.Contains(hotkey))
                        DataCenter._UC_Page_Windows_Open_Item.TextBox_Open_Key.Text = hotkey;
                    break;
                case "Textbox_SmartKey":
                    if (ModifierPrefix().Length > 0 && !DataCenter.List_Hotkeys_Input.Contains(hotkey))
                        DataCenter._UC_Page_Smart_Item[index].Textbox_Smart_Keys.Text = hotkey;
                    break;
                case "Textbox_LoginKey":
                    if (ModifierPrefix().Length > 0 && !DataCenter.List_Hotkeys_Input.Contains(hotkey))
                        DataCenter._UC_Page_Login.TextBox_Hotkey_Text.Text = hotkey;
                    break;
            }
        }
    }
}
