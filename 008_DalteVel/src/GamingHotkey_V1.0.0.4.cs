/*
 * Holds the shared state of a hotkey and macro tool together with two helpers: FileIO, which reads
 * and writes whole text files or fixed-size binary blocks, and IniProcessor, which reads and
 * writes INI keys under a folder at the drive root of the running assembly. DataCenter keeps page
 * references, flags, hotkey lists and the recorder's Status in static fields that every caller
 * shares. Recording moves Status from Iddle to Record in Record_Start and from Record to Edit in
 * Record_Stop. Record_Stop strips the recorder's own hotkey presses from List_StriptRecord, merges
 * runs of delays and loads the remaining steps into a new macro editor page. Record_Save and
 * Record_Option also start only from Iddle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Input;

namespace DalteVel {
    public static class DataCenter {
        [Flags]
        public enum MouseEventFlag {
            Move = 1,
            LeftDown = 2,
            LeftUp = 4,
            RightDown = 8,
            RightUp = 0x10,
            MiddleDown = 0x20,
            MiddleUp = 0x40,
            XDown = 0x80,
            XUp = 0x100,
            Wheel = 0x800,
            VirtualDesk = 0x4000,
            Absolute = 0x8000
        };

        /// <summary>
        /// Recorder states. Record_Start, Record_Save and Record_Option act only from Iddle,
        /// Record_Stop acts only from Record, and each of them returns without effect in any other
        /// state.
        /// </summary>
        public enum StatusFlag {
            Iddle,
            Record,
            Stop,
            Play,
            Setting,
            Edit
        };

        public enum CycleType {
            frequency,
            termination,
            interval,
            none
        };

        public class PageName {
            private string pn;

            public string _PageName {
                get {
                    return pn;
                }
                set {
                    pn = value;
                }
            }
        };

        /// <summary>
        /// One hotkey entry with every field stored as a string, including DelayTime and TabCount,
        /// so readers have to parse the numeric ones themselves.
        /// </summary>
        public struct MyHotkeysList {
            public int Type_index;
            public string Type;
            public string Hotkey;
            public string Stopkey;
            public string Defkey;
            public string DelayTime;
            public string DisplayName;
            public string FilePath;
            public string ID;
            public string Password;
            public string TabCount;
        };

        /// <summary>
        /// A macro made of ordered steps plus repeat settings and its start and stop keys. Step and
        /// Cycle are plain fields and stay null until something assigns them.
        /// </summary>
        public class Stript {
            public bool IsSelected { get; set; }

            public List<StriptStep> Step;

            public StriptCycle Cycle;

            public string FileName { get; set; }

            public string Description { get; set; }

            public string StartKey { get; set; }

            public string StopKey { get; set; }
        };

        /// <summary>
        /// One recorded step. Record_Stop reads two members: Type, where "Delay" marks a pause
        /// step, and Value, the text shown in the editor list and searched for the recorder's
        /// hotkey names.
        /// </summary>
        public class StriptStep {
            public int ID { get; set; }

            public int X { get; set; }

            public int Y { get; set; }

            public double DT { get; set; }

            public System.Windows.Forms.Keys KeyCode { get; set; }

            public string Type { get; set; }

            public string Action { get; set; }

            public string Value { get; set; }
        };

        public class StriptCycle {
            public CycleType Type;

            public int Frequency { get; set; }

            public int Hour { get; set; }

            public int Minute { get; set; }

            public int Second { get; set; }

            public int millisecond { get; set; }
        };

        /// <summary>
        /// HotKey and Press are parallel arrays in which Press[i] tracks whether HotKey[i] is held.
        /// Both are null until assigned. Record_Start and Record_Stop index Press by HotKey.Length,
        /// so Press must be at least that long whenever the matching recorder key string is
        /// non-empty.
        /// </summary>
        public class RecHotkeys {
            public string[] HotKey { get; set; }

            public bool[] Press { get; set; }
        };

        public static MainWindow _MainWindow = null;
        public static UC_Page_Hotkeys _UC_Page_Hotkeys = null;
        public static UC_Page_Windows _UC_Page_Windows = null;
        public static UC_Page_Login _UC_Page_Login = null;
        public static UC_Page_Smart _UC_Page_Smart = null;
        public static UC_Page_ShowAll _UC_Page_ShowAll = null;
        public static UC_Page_Hotkeys_List _UC_Page_Hotkeys_List = null;
        public static UC_Page_MacroGenie _UC_Page_MacroGenie = null;
        public static UC_Page_MacroEditor _UC_Page_MacroEditor = null;
        public static Window_Setting Win_Setting = null;
        public static int themeGUI = 0;
        public static int maxBytes = 12;
        public static int[] byteCount = new int[8];
        public static int[] ComboBoxSelect = new int[9];
        public static bool stop_hook = false;
        public static bool NoMessageWait = true;
        public static bool HotKeys_Support = true;
        public static bool HotKeys_Status = true;
        public static bool Info_Status = false;
        public static bool pressLShift = false;
        public static bool pressRShift = false;
        public static bool pressLCtrl = false;
        public static bool pressRCtrl = false;
        public static bool pressLAlt = false;
        public static bool pressRAlt = false;
        public static bool snapshot = false;
        public static bool bosskey = false;
        public static bool CommandCenter = false;
        public static bool GamingAPP = true;
        public static bool LiveUpdate = false;
        public static bool Fastboot = false;
        public static bool bDeleteHK = false;
        public static bool bStopRecord = false;
        public static string Current_LCID = string.Empty;
        public static string Focus_Item = string.Empty;
        public static string Focus_Index = string.Empty;
        public static string DefineOutput = string.Empty;
        public static string edit_Script_StartKey = string.Empty;
        public static IniProcessor _IniProcessor = new IniProcessor();
        public static DalteVel.Service.ServiceClient _ServiceClient = null;
        public static UC_Page_Hotkeys_Item[] _UC_Page_Hotkeys_Item = null;
        public static UC_Page_Windows_Open_Item _UC_Page_Windows_Open_Item = null;
        public static UC_Page_Windows_Item[] _UC_Page_Windows_Item = null;
        public static UC_Page_Smart_Item[] _UC_Page_Smart_Item = null;

        /// <summary>
        /// Parallel to Page_Windows_Item_Image. Both arrays have 27 entries that pair by index,
        /// e.g. ML_PlayPause with icon_play and ML_ShowDesktop with icon_show_desktop, so both must
        /// be edited together.
        /// </summary>
        public static string[] Page_Windows_Item_Name = { "ML_PlayPause", "ML_Mail", "ML_Mute", "ML_Copy", "ML_ZoomIn",
                                                              "ML_Stop", "ML_Browser", "ML_Boss", "ML_Cut", "ML_ZoomOut",
                                                              "ML_PreviousTrack", "ML_MediaPlayer", "ML_CloseWindows", "ML_Paste", "ML_1_1",
                                                              "ML_NextTrack", "ML_Calculator", "ML_Maximize", "ML_Undo", "ML_PreviousTab",
                                                              "ML_VolumeDown", "ML_MyComputer", "ML_Minimize", "ML_Redo", "ML_NextTab",
                                                              "ML_VolumeUp", "ML_ShowDesktop"
                                                        };

        public static string[] Page_Windows_Item_Image = { "icon_play", "icon_mail", "icon_mute", "icon_copy", "icon_zoom_in",
                                                               "icon_stop", "icon_browser", "icon_boss", "icon_cut", "icon_zoom_out",
                                                               "icon_previous_track", "icon_media_player", "icon_close_windows", "icon_paste", "icon_1-1",
                                                               "icon_next_track", "icon_calculator", "icon_maximize", "icon_undo", "icon_tab_last",
                                                               "icon_volume_-", "icon_my_computer", "icon_minimize", "icon_redo", "icon_tab_next",
                                                               "icon_volume_+", "icon_show_desktop"
                                                        };

        public static string[] Page_Smart_Item_Name = { "CPU base clock +", "CPU base clock -", "OC Genie", "OC Mode", "Gaming Mode", "Silent Mode", "Scan", "Go to BIOS" };

        public static List<string> List_HookBuffer = new List<string>();

        public static List<string> List_Hotkeys_Input = new List<string>();

        public static List<DataCenter.MyHotkeysList> List_MyHotkeysList = new List<DataCenter.MyHotkeysList>();

        public static List<Stript> List_Stript = new List<Stript>();

        /// <summary>
        /// Steps gathered while Status is Record. Record_Stop replaces this list with a new
        /// simplified one, so any reference kept to the old list stops seeing later changes.
        /// </summary>
        public static List<StriptStep> List_StriptRecord = new List<StriptStep>();

        public static Stript PlayScript = new Stript();

        public static StatusFlag Status = DataCenter.StatusFlag.Iddle;

        /// <summary>
        /// Set by Record_Start when recording begins.
        /// </summary>
        public static DateTime time_start;

        public static System.Threading.Thread Thread_Playback = null;

        public static RecHotkeys RecStartKeys = new RecHotkeys();

        public static RecHotkeys RecStopKeys = new RecHotkeys();

        public static bool ClickEdit = false;

        public static bool ClickDelete = false;

        public static bool PressCtrl = false;

        public static bool PressAlt = false;

        public static bool PressShift = false;

        public static string sLCID = string.Empty;

        public static string OptionDirectory = string.Empty;

        public static string ScriptDirectory = string.Empty;

        public static string FocusItem = string.Empty;

        public static string FocusIndex = string.Empty;

        /// <summary>
        /// When non-empty, RecStartKeys must already hold its key names; otherwise Record_Start and
        /// Record_Stop never touch RecStartKeys. It starts as an empty string rather than null
        /// because Record_Option passes it to GetHotKeyString, which calls ToLower on its input.
        /// </summary>
        public static string Recoeder_StartKey = string.Empty;

        public static string Recoeder_StopKey = string.Empty;

        public static CycleType PlayCycle = DataCenter.CycleType.none;

        public static int iPlayCount = 0;

        public static int iPlayMillisecond = 0;

        /// <summary>
        /// Turns a key name into display text. The match ignores case because of ToLower, e.g. "D1"
        /// becomes "1", "OemMinus" becomes "-", "Next" becomes "PageDown" and "LControlKey" becomes
        /// "Ctrl". Media, volume and browser keys map to an empty string and so display nothing. A
        /// name that is not listed comes back unchanged with its original case, e.g. "F5". A null
        /// input throws at ToLower.
        /// </summary>
        public static string GetHotKeyString(string str) {
            switch (str.ToLower()) {
                case "d1":
                    str = "1";
                    break;

                case "d2":
                    str = "2";
                    break;

                case "d3":
                    str = "3";
                    break;

                case "d4":
                    str = "4";
                    break;

                case "d5":
                    str = "5";
                    break;

                case "d6":
                    str = "6";
                    break;

                case "d7":
                    str = "7";
                    break;

                case "d8":
                    str = "8";
                    break;

                case "d9":
                    str = "9";
                    break;

                case "d0":
                    str = "0";
                    break;

                case "numpad0":
                    str = "NumPad 0";
                    break;

                case "numpad1":
                    str = "NumPad 1";
                    break;

                case "numpad2":
                    str = "NumPad 2";
                    break;

                case "numpad3":
                    str = "NumPad 3";
                    break;

                case "numpad4":
                    str = "NumPad 4";
                    break;

                case "numpad5":
                    str = "NumPad 5";
                    break;

                case "numpad6":
                    str = "NumPad 6";
                    break;

                case "numpad7":
                    str = "NumPad 7";
                    break;

                case "numpad8":
                    str = "NumPad 8";
                    break;

                case "numpad9":
                    str = "NumPad 9";
                    break;

                case "oemminus":
                    str = "-";
                    break;

                case "oemplus":
                    str = "=";
                    break;

                // Both spellings of each OEM key map to the same symbol, so either name gives the
                // same display.
                case "oemsemicolon":
                case "oem1":
                    str = ";";
                    break;

                case "oemquestion":
                case "oem2":
                    str = "/";
                    break;

                case "oemtilde":
                case "oem3":
                    str = "`";
                    break;

                case "oemopenbrackets":
                case "oem4":
                    str = "[";
                    break;

                case "oempipe":
                case "oem5":
                    str = "\\";
                    break;

                case "oemclosebrackets":
                case "oem6":
                    str = "]";
                    break;

                case "oemquotes":
                case "oem7":
                    str = "'";
                    break;

                case "oemcomma":
                    str = ",";
                    break;

                case "oemperiod":
                    str = ".";
                    break;

                case "divide":
                    str = "NumPad /";
                    break;

                case "multiply":
                    str = "NumPad *";
                    break;

                case "subtract":
                    str = "NumPad -";
                    break;

                case "add":
                    str = "NumPad +";
                    break;

                case "decimal":
                    str = "NumPad .";
                    break;

                case "pause":
                    str = "Break";
                    break;

                case "snapshot":
                    str = "PRINTSCREEN";
                    break;

                case "next":
                    str = "PageDown";
                    break;

                case "browserhome":
                    str = string.Empty;
                    break;

                case "browsersearch":
                    str = string.Empty;
                    break;

                case "launchmail":
                    str = string.Empty;
                    break;

                case "mediastop":
                    str = string.Empty;
                    break;

                case "medianexttrack":
                    str = string.Empty;
                    break;

                case "mediaplaypause":
                    str = string.Empty;
                    break;

                case "mediaprevioustrack":
                    str = string.Empty;
                    break;

                case "volumemute":
                    str = string.Empty;
                    break;

                case "volumedown":
                    str = string.Empty;
                    break;

                case "volumeup":
                    str = string.Empty;
                    break;

                case "ctrl":
                case "lcontrolkey":
                case "rcontrolkey":
                    str = "Ctrl";
                    break;

                case "menu":
                case "lmenu":
                case "rmenu":
                    str = "Alt";
                    break;

                case "shift":
                case "lshiftkey":
                case "rshiftkey":
                    str = "Shift";
                    break;
            }

            return str;
        }

        /// <summary>
        /// Clears every press flag so that a combination held before recording cannot carry over
        /// into it. It then records the start time, locks the UI by disabling Start and Option,
        /// enabling Stop and showing both lock canvases, and switches Status to Record.
        /// _UC_Page_MacroGenie and _MainWindow must already be set.
        /// </summary>
        public static void Record_Start() {
            if (Status == DataCenter.StatusFlag.Iddle) {
                if (!string.IsNullOrEmpty(Recoeder_StartKey)) {
                    for (int r = 0; r < RecStartKeys.HotKey.Length; r++) {
                        RecStartKeys.Press[r] = false;
                    }
                }

                if (!string.IsNullOrEmpty(Recoeder_StopKey)) {
                    for (int r = 0; r < RecStopKeys.HotKey.Length; r++) {
                        RecStopKeys.Press[r] = false;
                    }
                }

                FocusItem = string.Empty;
                FocusIndex = string.Empty;
                Status = DataCenter.StatusFlag.Record;
                time_start = DateTime.Now;
                _UC_Page_MacroGenie.Button_Start.IsEnabled = false;
                _UC_Page_MacroGenie.Button_Stop.IsEnabled = true;
                _UC_Page_MacroGenie.Button_Option.IsEnabled = false;
                _MainWindow.Canvas_LuckTab.Visibility = Visibility.Visible;
                _UC_Page_MacroGenie.Canvas_Locked.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Ends recording, leaves Status at Edit and unlocks the buttons. It cleans
        /// List_StriptRecord in three passes: it drops start-key presses from the front, drops
        /// stop-key presses from the back, then collapses runs of delays. Finally it shows the
        /// result in a newly created MacroEditor page.
        /// </summary>
        public static void Record_Stop() {
            if (Status == DataCenter.StatusFlag.Record) {
                _UC_Page_MacroGenie.Canvas_Locked.Visibility = Visibility.Hidden;
                FocusItem = string.Empty;
                FocusIndex = string.Empty;
                Status = DataCenter.StatusFlag.Edit;
                _UC_Page_MacroGenie.Button_Start.IsEnabled = true;
                _UC_Page_MacroGenie.Button_Stop.IsEnabled = false;
                _UC_Page_MacroGenie.Button_Option.IsEnabled = true;
                // StriptStep is a class, so this starts as null. It only serves as the loop
                // variable for the passes below.
                StriptStep list = default(StriptStep);

                // For each start-key name, removes the first recorded step whose Value contains
                // that name. The break is required because removing from a list during foreach
                // would make the next iteration throw. The match is a substring search, so "F1"
                // also matches a Value that contains "F10". Every Value must be non-null or
                // IndexOf throws.
                if (!string.IsNullOrEmpty(Recoeder_StartKey)) {
                    for (int i = 0; i < RecStartKeys.HotKey.Length; i++) {
                        RecStartKeys.Press[i] = false;

                        foreach (StriptStep s in List_StriptRecord) {
                            list = s;

                            if (list.Value.IndexOf(RecStartKeys.HotKey[i]) >= 0) {
                                List_StriptRecord.Remove(list);
                                break;
                            }
                        }
                    }
                }

                if (!string.IsNullOrEmpty(Recoeder_StopKey)) {
                    // Reversing first makes each search hit the last matching step, which is the
                    // stop-key press at the end of the recording. The second Reverse restores
                    // chronological order.
                    List_StriptRecord.Reverse();

                    for (int i = 0; i < RecStopKeys.HotKey.Length; i++) {
                        RecStopKeys.Press[i] = false;

                        foreach (StriptStep s in List_StriptRecord) {
                            list = s;

                            if (list.Value.IndexOf(RecStopKeys.HotKey[i]) >= 0) {
                                List_StriptRecord.Remove(list);
                                break;
                            }
                        }
                    }

                    List_StriptRecord.Reverse();
                }

                // Copies each step but keeps only the first step of a run of consecutive Delay
                // steps, keeping that step's own DT without adding the others. Trace with types
                // [Key, Delay, Delay, Delay, Key]: at i=1 the Delay is added, j scans 1..3 and
                // stops at the Key at j=4, which sets i=3. The loop's i++ then moves to 4, giving
                // [Key, Delay, Key].
                List<StriptStep> SimplifyList = new List<StriptStep>();

                for (int i = 0; i < List_StriptRecord.Count; i++) {
                    SimplifyList.Add(List_StriptRecord[i]);

                    if (i + 1 < List_StriptRecord.Count) {
                        if (List_StriptRecord[i].Type == "Delay" && List_StriptRecord[i + 1].Type == "Delay") {
                            for (int j = i; j < List_StriptRecord.Count; j++) {
                                if (List_StriptRecord[j].Type != "Delay") {
                                    i = j - 1;
                                    break;
                                }
                                else if (j == List_StriptRecord.Count - 1) {
                                    i = List_StriptRecord.Count - 1;
                                }
                            }
                        }
                    }
                }

                List_StriptRecord = SimplifyList;
                // A new editor page is built on every stop, and the previous instance is dropped
                // from the field.
                _UC_Page_MacroEditor = new UC_Page_MacroEditor();

                foreach (StriptStep s in List_StriptRecord) {
                    list = s;
                    _UC_Page_MacroEditor.ListView_ScriptRecord.Items.Add((object)list.Value);
                }

                // Up, Down and Delete are only switched on when steps exist. The new page's own
                // defaults apply when the list is empty.
                if (List_StriptRecord.Count > 0) {
                    _UC_Page_MacroEditor.Button_ListViewItem_Up.IsEnabled = true;
                    _UC_Page_MacroEditor.Button_ListViewItem_Down.IsEnabled = true;
                    _UC_Page_MacroEditor.Button_ListViewItem_Delete.IsEnabled = true;
                }

                // The blank row appended after the steps means the list always has at least one
                // row, so SelectedIndex 0 stays valid even with zero steps.
                _UC_Page_MacroEditor.ListView_ScriptRecord.Items.Add((object)"");
                _UC_Page_MacroEditor.ListView_ScriptRecord.SelectedIndex = 0;
                _MainWindow.Canvas_Main.Height = 655.0;
                // Swaps the sub-area's content to the editor page, removing whatever page was
                // shown there before.
                _MainWindow.Canvas_Sub.Children.Clear();
                _MainWindow.Canvas_Sub.Children.Add((UIElement)_UC_Page_MacroEditor);
            }
        }

        /// <summary>
        /// Starts from Iddle, sets Status to Stop and shows a fresh, empty editor page. It leaves
        /// List_StriptRecord as it is.
        /// </summary>
        public static void Record_Save() {
            if (Status == DataCenter.StatusFlag.Iddle) {
                FocusItem = string.Empty;
                FocusIndex = string.Empty;
                Status = DataCenter.StatusFlag.Stop;
                _UC_Page_MacroEditor = new UC_Page_MacroEditor();
                _MainWindow.Canvas_Sub.Children.Clear();
                _MainWindow.Canvas_Sub.Children.Add((UIElement)_UC_Page_MacroEditor);
            }
        }

        /// <summary>
        /// Fills the setting window with the current recorder keys in display form and sets Status
        /// to Setting. ShowDialog blocks this call until the window closes, and this method leaves
        /// Status at Setting afterwards. Win_Setting must already be created.
        /// </summary>
        public static void Record_Option() {
            if (Status == DataCenter.StatusFlag.Iddle) {
                Win_Setting.TextBox_StartHotkey.Text = GetHotKeyString(Recoeder_StartKey);
                Win_Setting.TextBox_StopHotkey.Text = GetHotKeyString(Recoeder_StopKey);
                Status = DataCenter.StatusFlag.Setting;
                FocusItem = string.Empty;
                FocusIndex = string.Empty;
                Win_Setting.ShowDialog();
            }
        }
    };
}namespace DalteVel {
    /// <summary>
    /// Static file helpers that report success as a bool. Every exception is caught and turned into
    /// false, so callers see no error detail.
    /// </summary>
    public static class FileIO {
        /// <summary>
        /// Reads all lines with Encoding.Default, the same encoding both WriteFile overloads use.
        /// It returns false when the file is missing or any read fails. After a mid-read failure,
        /// List_ReadData still holds the lines read so far.
        /// </summary>
        internal static bool ReadFile(string ReadFilePath, out List<string> List_ReadData) {
            List_ReadData = new List<string>();
            string line;

            if (File.Exists(ReadFilePath)) {
                try {
                    using (StreamReader sr = new StreamReader(ReadFilePath, Encoding.Default)) {
                        while ((line = sr.ReadLine()) != null) {
                            List_ReadData.Add(line);
                        }
                    }

                    return true;
                }
                catch (Exception ex) {}
            }

            return false;
        }

        /// <summary>
        /// Returns block number BlockID, counted from zero, of size BufferSize. A file shorter than
        /// BufferSize is returned whole whatever BlockID is. BinaryReader.ReadBytes returns fewer
        /// bytes at end of stream, e.g. a 2500-byte file with BufferSize 1000 and BlockID 2 seeks
        /// to 2000 and yields 500 bytes. A BufferSize of 0 throws in the division, which is caught,
        /// so the method returns false.
        /// </summary>
        internal static bool ReadBinaryFile(string ReadFilePath, int BufferSize, int BlockID, out byte[] ReadData) {
            ReadData = new byte[0];

            if (File.Exists(ReadFilePath)) {
                try {
                    using (FileStream fsRead = new FileStream(ReadFilePath, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                        using (BinaryReader br = new BinaryReader(fsRead)) {
                            // num_block rounds up, e.g. 2500/1000 gives 2 with remainder 500, so
                            // num_block is 3.
                            int num_block = Convert.ToInt32(fsRead.Length / BufferSize);
                            int block_rem = Convert.ToInt32(fsRead.Length % BufferSize);
                            if (block_rem > 0) num_block++;

                            if (fsRead.Length < BufferSize) {
                                br.BaseStream.Seek(0, SeekOrigin.Begin);
                                ReadData = br.ReadBytes(Convert.ToInt32(fsRead.Length));
                            }
                            else {
                                br.BaseStream.Seek(0, SeekOrigin.Begin);
                                // Seeking BlockID times by BufferSize from the start lands at
                                // offset BlockID*BufferSize.
                                for (int i = 0; i < BlockID; i++) br.BaseStream.Seek(BufferSize, SeekOrigin.Current);

                                if (num_block == BlockID) ReadData = br.ReadBytes(block_rem);
                                else ReadData = br.ReadBytes(BufferSize);
                            }
                        }
                    }

                    return true;
                }
                catch (Exception ex) { }
            }
            return false;
        }

        /// <summary>
        /// Deletes the target first and writes nothing if that fails, including for a null or empty
        /// path. If the path names a directory, DeleteFile removes it recursively before the file
        /// is created. Each line is flushed as it is written, so a failure partway leaves the
        /// earlier lines on disk and returns false.
        /// </summary>
        internal static bool WriteFile(string WriteFilePath, List<string> List_WriteData) {
            if (DeleteFile(WriteFilePath)) {
                try {
                    using (StreamWriter sw = new StreamWriter(WriteFilePath, false, Encoding.Default)) {
                        foreach (string write_text in List_WriteData) {
                            sw.WriteLine(write_text);
                            sw.Flush();
                        }
                    }
                    return true;
                }
                catch (Exception ex) { }
            }

            return false;
        }

        /// <summary>
        /// Writes the single string followed by a newline, with the same delete-first rule as the
        /// list overload.
        /// </summary>
        internal static bool WriteFile(string WriteFilePath, string WriteData) {
            if (DeleteFile(WriteFilePath)) {
                try {
                    using (StreamWriter sw = new StreamWriter(WriteFilePath, false, Encoding.Default)) {
                        sw.WriteLine(WriteData);
                        sw.Flush();
                    }
                    return true;
                }
                catch (Exception ex) { }
            }

            return false;
        }

        /// <summary>
        /// Returns true when nothing remains at the path: after deleting a file, after removing a
        /// directory with all its contents, or when nothing existed there. It returns false for an
        /// empty path or on any exception.
        /// </summary>
        internal static bool DeleteFile(string FullPath) {
            if (!string.IsNullOrEmpty(FullPath)) {
                try {
                    if (File.Exists(FullPath))
                        File.Delete(FullPath);
                    else if (Directory.Exists(FullPath))
                        Directory.Delete(FullPath, true);
                    return true;
                }
                catch (Exception ex) { }
            }

            return false;
        }

        internal static bool FileExist(string FileFullPath) {
            return File.Exists(FileFullPath);
        }

        internal static bool DirectoryExist(string FolderFullPath) {
            return Directory.Exists(FolderFullPath);
        }
    };
}

namespace DalteVel {
    /// <summary>
    /// Reads and writes INI keys through the kernel32 private-profile functions. setKeyValue and
    /// both getKeyValue overloads resolve the file name against _FilePath, while getKeyValue2 uses
    /// the given path as is.
    /// </summary>
    public class IniProcessor : IDisposable {
        #region 文件门牌设置
        /// <summary>
        /// The getter never returns null, falling back to an empty string. Changing this redirects
        /// setKeyValue and getKeyValue, since they prepend it to the file name, so a new value
        /// needs a trailing backslash.
        /// </summary>
        public string FilePath {
            get {
                if (_FilePath == null) {
                    return string.Empty;
                }
                else {
                    return _FilePath;
                }
            }
            set {
                if (_FilePath != value) {
                    _FilePath = value;
                }
            }
        }

        private bool bDisposed = false;
        #endregion

        #region 门牌常量

        private string _FilePath = string.Empty;
        private string m_fileName = string.Empty;

        #endregion

        #region 执行外部操作实例化

        /// <summary>
        /// Builds the base folder from the drive root of the running assembly. For example, an
        /// assembly in D:\Apps\Tool gives a root of "D:\", so _FilePath becomes "D:\AIO\". The
        /// constructor also creates "D:\AIO\Hotkey\", together with any missing parent folders,
        /// unless a file or folder already has that name.
        /// </summary>
        public IniProcessor() {
            _FilePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            _FilePath = Path.GetPathRoot(_FilePath);
            _FilePath += "AIO\\";

            string opdirectory = _FilePath;
            opdirectory += "Hotkey\\";

            if (!File.Exists(opdirectory)) {
                if (!Directory.Exists(opdirectory)) Directory.CreateDirectory(opdirectory);
            }
        }
        #endregion

        #region 基本操作方法

        #region 解构函数
        /// <summary>
        /// The finalizer and Dispose both end in Dispose(bool), which only sets bDisposed.
        /// </summary>
        ~IniProcessor() {
            Dispose(false);
        }
        #endregion

        #region 释放方法
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool IsDisposing) {
            bDisposed = true;
        }

        #region 外部方法(DLLImport)

        /// <summary>
        /// Declared without a CharSet, so strings are marshalled as ANSI and pass through the
        /// system code page, matching Encoding.Default in FileIO.
        /// </summary>
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        #endregion

        #endregion

        #region 将值写入指定INI档的功能
        /// <summary>
        /// The file name is relative to _FilePath. The native return value is discarded, so a
        /// failed write goes unnoticed.
        /// </summary>
        public void setKeyValue(string IN_Section, string IN_Key, string IN_Value, string IN_File) {
            WritePrivateProfileString(IN_Section, IN_Key, IN_Value, _FilePath + IN_File);
        }

        #endregion

        #region 读取INI档指定键的值
        /// <summary>
        /// The buffer holds 255 characters, so longer values come back cut short. A missing key or
        /// file yields an empty string, and the native result count in i is not used.
        /// </summary>
        public string getKeyValue(string IN_Section, string IN_Key, string IN_File) {
            StringBuilder temp = new StringBuilder(255);
            int i = GetPrivateProfileString(IN_Section, IN_Key, "", temp, 255, _FilePath + IN_File);

            return temp.ToString();
        }

        #endregion

        #region 读取INI档指定键的值(如果键是错的传回传入的预设值)

        /// <summary>
        /// Returns DefaultValue whenever the read text is empty, so a key that is present but empty
        /// also yields the default. If an exception is raised, it returns an empty string rather
        /// than DefaultValue.
        /// </summary>
        public string getKeyValue(string Section, string Key, string DefaultValue, string IN_File) {
            StringBuilder temp = null;

            try {
                temp = new StringBuilder(255);
                GetPrivateProfileString(Section, Key, "", temp, 255, _FilePath + IN_File);

                return temp.Length > 0 ? temp.ToString() : DefaultValue;
            }
            catch {
                return string.Empty;
            }
        }

        /// <summary>
        /// Same as the overload above, except IN_File is passed through unchanged instead of being
        /// joined to _FilePath.
        /// </summary>
        public string getKeyValue2(string Section, string Key, string DefaultValue, string IN_File) {
            StringBuilder temp = null;

            try {
                temp = new StringBuilder(255);
                GetPrivateProfileString(Section, Key, "", temp, 255, IN_File);

                return temp.Length > 0 ? temp.ToString() : DefaultValue;
            }
            catch {
                return string.Empty;
            }
        }

        #endregion
        #endregion
    };
}
