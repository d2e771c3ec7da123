using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using Keys = System.Windows.Forms.Keys;

namespace DalteVel
{
    /// <summary>
    /// The system-wide keyboard hook: a bound hotkey runs its binding, a script's start and stop
    /// keys play and stop it, the recorder's keys start and stop recording, and while recording
    /// every key is kept as a step. Keys that this program sends itself are passed over.
    /// </summary>
    public partial class MainWindow
    {
        const int WH_KEYBOARD_LL = 13, WM_KEYDOWN = 0x100, WM_SYSKEYDOWN = 0x104, LLKHF_INJECTED = 0x10;

        [StructLayout(LayoutKind.Sequential)]
        struct KBDLLHOOKSTRUCT
        {
            public int vkCode, scanCode, flags, time;
            public IntPtr dwExtraInfo;
        }

        delegate IntPtr LowLevelKeyboardProc(int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr SetWindowsHookEx(int idHook, LowLevelKeyboardProc lpfn, IntPtr hMod, uint dwThreadId);

        [DllImport("user32.dll")]
        static extern bool UnhookWindowsHookEx(IntPtr hhk);

        [DllImport("user32.dll")]
        static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll")]
        static extern IntPtr GetModuleHandle(string lpModuleName);

        [DllImport("user32.dll")]
        static extern short GetAsyncKeyState(int vKey);

        readonly KeyboardCenter keyboardCenter = new KeyboardCenter();
        LowLevelKeyboardProc hookProc;
        IntPtr hookHandle;
        DispatcherTimer hookBufferTimer;

        void StartKeyboardHook()
        {
            hookProc = KeyboardHookProc;
            hookHandle = SetWindowsHookEx(WH_KEYBOARD_LL, hookProc, GetModuleHandle(null), 0);
            hookBufferTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
            hookBufferTimer.Tick += (sender, e) => TakeHookBuffer();
            hookBufferTimer.Start();
        }

        void StopKeyboardHook()
        {
            hookBufferTimer?.Stop();
            MacroPlayer.Stop();
            if (hookHandle != IntPtr.Zero)
                UnhookWindowsHookEx(hookHandle);
            hookHandle = IntPtr.Zero;
        }

        static bool Held(int virtualKey) => (GetAsyncKeyState(virtualKey) & 0x8000) != 0;

        /// <summary>
        /// The hotkey string of a key with the modifiers held, as the editor and the settings write
        /// it (a key alone is its label); "" for a modifier.
        /// </summary>
        static string HotkeyOf(Keys key)
        {
            string label = DataCenter.GetHotKeyString(key.ToString());
            if (label == "Ctrl" || label == "Alt" || label == "Shift")
                return "";
            return (Held(0x11) ? "Ctrl + " : "") + (Held(0x12) ? "Alt + " : "") + (Held(0x10) ? "Shift + " : "") + label;
        }

        IntPtr KeyboardHookProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode >= 0)
            {
                var info = (KBDLLHOOKSTRUCT)Marshal.PtrToStructure(lParam, typeof(KBDLLHOOKSTRUCT));
                if ((info.flags & LLKHF_INJECTED) == 0 && !DataCenter.stop_hook)
                {
                    var key = (Keys)info.vkCode;
                    bool down = wParam == (IntPtr)WM_KEYDOWN || wParam == (IntPtr)WM_SYSKEYDOWN;
                    string hotkey = down ? HotkeyOf(key) : "";
                    Dispatcher.BeginInvoke((Action)(() => OnKey(key, down, hotkey)));
                }
            }
            return CallNextHookEx(hookHandle, nCode, wParam, lParam);
        }

        void OnKey(Keys key, bool down, string hotkey)
        {
            if (DataCenter.Status == DataCenter.StatusFlag.Record)
            {
                DateTime now = DateTime.Now;
                // Record_Start sets time_start; each step's delay runs from the step before.
                DataCenter.List_StriptRecord.AddRange(MacroPlayer.RecordKey(key, down, (now - DataCenter.time_start).TotalMilliseconds,
                    (string)FindResource("ML_Step_KeyboardDown"), (string)FindResource("ML_Step_KeyboardUp")));
                DataCenter.time_start = now;
                if (hotkey.Length > 0 && hotkey == DataCenter.Recoeder_StopKey)
                    DataCenter.Record_Stop();
                return;
            }
            if (hotkey.Length == 0)
                return;
            if (DataCenter.Status == DataCenter.StatusFlag.Play && hotkey == DataCenter.PlayScript.StopKey)
            {
                MacroPlayer.Stop();
                return;
            }
            if (DataCenter.Status == DataCenter.StatusFlag.Iddle && hotkey == DataCenter.Recoeder_StartKey && DataCenter._UC_Page_MacroGenie != null)
            {
                DataCenter.List_StriptRecord.Clear();
                DataCenter.Record_Start();
                return;
            }
            DataCenter.Stript script = DataCenter.List_Stript.FirstOrDefault(s => s.IsSelected && s.StartKey == hotkey);
            if (script != null && (DataCenter.Status == DataCenter.StatusFlag.Iddle || DataCenter.Status == DataCenter.StatusFlag.Play))
            {
                MacroPlayer.Start(script);
                return;
            }
            // The binding runs off the window's thread: it may wait for another program.
            if (DataCenter.List_MyHotkeysList.Any(binding => binding.Hotkey == hotkey))
                System.Threading.Tasks.Task.Run(() => keyboardCenter.Analysis_InputKey(hotkey));
        }

        /// <summary>
        /// The keys captured in a Hotkeys slot's value box go in, one a key, up to twelve.
        /// </summary>
        void TakeHookBuffer()
        {
            if (DataCenter.List_HookBuffer.Count == 0)
                return;
            if (DataCenter.Focus_Item == "Textbox_DefKey" && int.TryParse(DataCenter.Focus_Index, out int index))
            {
                UC_Page_Hotkeys_Item item = DataCenter._UC_Page_Hotkeys_Item[index];
                foreach (string key in DataCenter.List_HookBuffer.Where(k => k.Length > 0))
                {
                    if (DataCenter.byteCount[index] + 1 >= DataCenter.maxBytes)
                        break;
                    item.TextBox_Hotkeys_Value.Text += (item.TextBox_Hotkeys_Value.Text.Length > 0 ? ", " : "") + key;
                    DataCenter.byteCount[index]++;
                }
                item.TextBox_Hotkeys_Value.CaretIndex = item.TextBox_Hotkeys_Value.Text.Length;
                if (item.TextBox_Hotkeys_Key.Text.Length > 0)
                {
                    DataCenter._UC_Page_Hotkeys.Button_Hotkeys_Apply.IsEnabled = true;
                    DataCenter.ComboBoxSelect[8] = 1;
                }
            }
            DataCenter.List_HookBuffer.Clear();
        }
    }
}
