using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MouseMaster
{
    /// <summary>
    /// The mouse's two hotkeys, DPI switch and macro, kept in &lt;drive&gt;:\AIO\MouseMaster\Setting.cfg
    /// ([DPI] Key and [Macro] Key), where GamingHotkey reads them so that it binds neither.
    /// </summary>
    public partial class MainWindow : Window
    {
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern bool WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        private static readonly string SettingFile =
            Path.Combine(Path.GetPathRoot(AppDomain.CurrentDomain.BaseDirectory), "AIO", "MouseMaster", "Setting.cfg");

        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            DpiKeyTextBox.Text = ReadKey("DPI");
            MacroKeyTextBox.Text = ReadKey("Macro");
        }

        private static string ReadKey(string section)
        {
            var value = new StringBuilder(255);
            GetPrivateProfileString(section, "Key", "", value, 255, SettingFile);
            return value.ToString();
        }

        /// <summary>
        /// Shows the pressed combination as GamingHotkey writes hotkeys: the modifiers Ctrl, Alt and
        /// Shift, then the key, joined by " + ". A modifier alone is not a hotkey.
        /// </summary>
        private void HotkeyTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            e.Handled = true;
            if (key == Key.LeftCtrl || key == Key.RightCtrl || key == Key.LeftAlt || key == Key.RightAlt || key == Key.LeftShift || key == Key.RightShift)
                return;
            var text = new StringBuilder();
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0) text.Append("Ctrl + ");
            if ((Keyboard.Modifiers & ModifierKeys.Alt) != 0) text.Append("Alt + ");
            if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0) text.Append("Shift + ");
            text.Append(DalteVel.DataCenter.GetHotKeyString(((System.Windows.Forms.Keys)KeyInterop.VirtualKeyFromKey(key)).ToString()));
            ((TextBox)sender).Text = text.ToString();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingFile));
            WritePrivateProfileString("DPI", "Key", DpiKeyTextBox.Text, SettingFile);
            WritePrivateProfileString("Macro", "Key", MacroKeyTextBox.Text, SettingFile);
        }
    }
}
