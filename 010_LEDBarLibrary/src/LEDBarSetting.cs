/*
 * Persists LED bar settings as string values under a LEDBar registry key in HKEY_LOCAL_MACHINE,
 * with a few HDD LED, VR and monitor values one level up in the parent key. It also keeps per-LED
 * colours and user-defined effect steps in two XML files. Setters write value.ToString() through
 * SetKeyValue. Getters read through GetKeyValue, which yields an empty string when the key or
 * value is absent, then convert the text and fall back to a per-setting default whenever
 * conversion throws. Two public static collections hold what the XML loaders read, and
 * SaveLEDNumList writes LEDNumList back to its file.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Debug = System.Diagnostics.Debug;
using System.Diagnostics;
using System.Windows.Media;
using System.IO;
using System.Xml;

namespace LEDBarLibrary
{
    public class LEDBarSetting
    {
        /// <summary>
        /// Registry value names shared by each getter and setter pair; renaming one stops reading
        /// values already stored under the old name.
        /// </summary>
        static string ModelKeyName = "ModelName";
        static string LedColorKeyName = "LEDColor";
        static string LedModeKeyName = "LEDMode";
        static string LedBarEnableKeyName = "LEDBarEnable";
        static string LedS3ModeKeyName = "LEDS3Mode";
        static string MCULednumber = "MCULedNumber";
        static string LedSelectAll = "LEDSelectAll";
        static string VGASupport = "VGASupport";
        static string LedRemoteKeyName = "LEDRemoteEnable";
        static string VRDeviceKeyName = "VRDeviceEnable";
        static string VRReadyKeyName = "VRready";
        /// <summary>
        /// The stored value name is spelled MoniterEnable, and both the reader and the writer
        /// depend on that exact spelling.
        /// </summary>
        static string MonitorKeyName = "MoniterEnable";
        static string LEDColorBarIndex = "LEDBarIndex";
        static string HDDLEDKeyName = "HDDLED";

        /// <summary>
        /// These two settings hold Mode numbers, judging by their getters' defaults.
        /// </summary>
        static string LEDAudioSettingName = "AudioSettingStatus";
        static string LEDDynamicSettingName = "DynamicSettingStatus";

        static string HDDLEDSettingKeyName = "HDDLEDEnable";

        static string ServerLEDColorStaticSetting = "ServerLEDColorStaticEnable";
        static string ClientLEDColorStaticSetting = "ClientLEDColorStaticEnable";

        /// <summary>
        /// Parent key, read for VRready, HDDLED, HDDLEDEnable and MoniterEnable. Path is its LEDBar
        /// subkey, which the one-argument helpers use.
        /// </summary>
        static string WMIHookPath = @"Software\PELRAVEL\WMIHookBtnFn";
        static string Path = @"Software\PELRAVEL\WMIHookBtnFn\LEDBar";

        /// <summary>
        /// Fixed paths under Program Files; writing there normally needs elevated rights, and a
        /// failed save throws to the caller of SaveLEDNumList.
        /// </summary>
        static string fileName = @"C:\Program Files\WMIHook\WMIHookBtnFn\LEDSetting.xml";
        static string UserdefinefileName = @"C:\Program Files\WMIHook\WMIHookBtnFn\defaultLEDs.xml";
        /// <summary>
        /// Red until SetDefaultColor changes it, which LEDFactory does for the B906 controller. The
        /// change is held only in memory, and SyncLEDNumList seeds new files with this colour.
        /// </summary>
        static Color DefaultLEDColor = Colors.Red;
        public static Color GetDefaultColor()
        {
            return DefaultLEDColor;
        }

        /// <summary>
        /// Passes the stored hex string, or an empty string when none is stored, to
        /// HexStrHelper.ToColor and returns its result. SetSelectedColor writes the value through
        /// HexStrHelper.ToHex.
        /// </summary>
        public static bool GetSelectedColor(out Color _color)
        {
            return HexStrHelper.ToColor(GetKeyValue(LedColorKeyName), out _color);
        }

        public static int GetMode()
        {
            // Defaults to Mode.Color (1) when the value is missing or not an integer, because
            // Convert.ToInt32 throws on the empty string that GetKeyValue returns.
            int result = (int)LEDBarMsg.Mode.Color;
            try
            {
                result = Convert.ToInt32(GetKeyValue(LedModeKeyName));
            }
            catch { }

            return result;
        }

        public static bool GetLedBarEnable()
        {
            // Missing or unparsable values leave the default true. Stored values are the
            // "True"/"False" text from bool.ToString, which Convert.ToBoolean parses
            // case-insensitively.
            bool isEnable = true;
            try
            {
                isEnable = Convert.ToBoolean(GetKeyValue(LedBarEnableKeyName));
            }
            catch { }

            return isEnable;
        }
        public static bool GetS3Mode()
        {
            bool isTurnOn = false;
            try
            {
                isTurnOn = Convert.ToBoolean(GetKeyValue(LedS3ModeKeyName));
            }
            catch { }

            return isTurnOn;
        }

        public static int GetLedNum()
        {
            // SetLedNumber stores any string it is given, so a non-numeric count reads back as 0,
            // just like a missing one.
            int result = 0;

            try
            {
                result = Convert.ToInt32(GetKeyValue(MCULednumber));
            }
            catch { }
            return result;
        }

        public static bool GetLedSelectAll()
        {
            bool isEnable = false;
            try
            {
                isEnable = Convert.ToBoolean(GetKeyValue(LedSelectAll));
            }
            catch { }
            return isEnable;
        }

        /// <summary>
        /// Queries CheckVGAList.GetWMI on every call rather than reading the registry. It returns
        /// true when any listed adapter's VID exactly matches, case-sensitively, either of two
        /// fixed strings, so an empty list gives false.
        /// </summary>
        public static bool GetVGASupport()
        {
            bool isSupport = false;
            List<CheckVGAList.WMI_VGA> vga_list = CheckVGAList.GetWMI();
            for (int i = 0; i < vga_list.Count; i++)
            {
                if (vga_list[i].VID.Equals("10DE")||vga_list[i].VID.Equals("1002"))
                {
                    isSupport = true;
                }
            }
            return isSupport;
        }

        public static bool GetLEDRemoteEnable()
        {
            bool isEnable = true;
            try
            {
                isEnable = Convert.ToBoolean(GetKeyValue(LedRemoteKeyName));
            }
            catch { }
            return isEnable;
        }

        public static bool GetVRDeviceEnable()
        {
            bool isEnable = false;
            try
            {
                isEnable = Convert.ToBoolean(GetKeyValue(VRDeviceKeyName));
            }
            catch { }
            return isEnable;
        }

        /// <summary>
        /// Reads VRready from the parent key, and only 1 returns true. Any other integer also
        /// stores VRDeviceEnable as False. A missing or non-numeric value throws before that write,
        /// which leaves VRDeviceEnable untouched.
        /// </summary>
        public static bool GetVRreadyIsSupport()
        {
            bool isSupport = false;
            try
            {
                if (Convert.ToInt32(GetKeyValue(VRReadyKeyName, WMIHookPath)) == 1)
                {
                    isSupport = true;
                }
                else
                {
                    SetVRDeviceEnable(false);
                }
            }
            catch { }
            return isSupport;
        }
        public static int GetLEDBarIndex()
        {

            // 0 when no index is stored or the text is not an integer.
            int result = 0;
            try
            {
                result = Convert.ToInt32(GetKeyValue(LEDColorBarIndex));
            }
            catch { }
            return result;

        }

        public static bool GetServerLEDStaticEnable()
        {
            bool isEnable = true;
            try
            {
                isEnable = Convert.ToBoolean(GetKeyValue(ServerLEDColorStaticSetting));
            }
            catch { }
            return isEnable;
        }

        public static bool GetClientLEDStaticEnable()
        {
            bool isEnable = true;
            try
            {
                isEnable = Convert.ToBoolean(GetKeyValue(ClientLEDColorStaticSetting));
            }
            catch { }
            return isEnable;
        }

        /// <summary>
        /// Only the integer 1 under HDDLED in the parent key counts as supported; 0, 2 or a missing
        /// value give false.
        /// </summary>
        public static bool GetHDDLEDSupported()
        {
            bool isEnable = false;
            try
            {
                int HDDSetting = Convert.ToInt32(GetKeyValue(HDDLEDKeyName, WMIHookPath));
                if (HDDSetting == 1)
                {
                    isEnable = true;
                }
            }
            catch { }
            return isEnable;
        }

        public static bool GetHDDLEDEnabled()
        {
            bool isEnable = true;
            try
            {
                // Reads the parent key, the same place SetHDDLEDEnable writes, and defaults to
                // true.
                isEnable = Convert.ToBoolean(GetKeyValue(HDDLEDSettingKeyName, WMIHookPath));
            }
            catch { }
            return isEnable;
        }

        public static bool GetMonitorEnable()
        {
            bool result = false;
            try
            {
                // Reads the parent key, where SetMonitorEnable writes through SetKeyValue_M.
                result = Convert.ToBoolean(GetKeyValue(MonitorKeyName, WMIHookPath));
            }
            catch { }
            return result;
        }

        public static int GetAudioSettingState()
        {
            // Default is Mode.AudioPop (12), a Mode number rather than the CmdType number 18.
            int result = (int)LEDBarMsg.Mode.AudioPop;
            try
            {
                result = Convert.ToInt32(GetKeyValue(LEDAudioSettingName));
            }
            catch { }
            return result;
        }
        public static int GetDynamicSettingState()
        {
            // Default is Mode.Ranbow (7), which has the same number as CmdType.Ranbow.
            int result = (int)LEDBarMsg.Mode.Ranbow;
            try
            {
                result = Convert.ToInt32(GetKeyValue(LEDDynamicSettingName));
            }
            catch { }
            return result;
        }

        /// <summary>
        /// On first run, when the file does not exist, adds entries "1" to "8", each set to
        /// DefaultLEDColor.ToString() ("#FFFF0000" for red), and saves them. Otherwise it replaces
        /// LEDNumList with the file's contents. Calling it after SetDefaultColor seeds a new file
        /// with that colour.
        /// </summary>
        public static void SyncLEDNumList()
        {
            if (!File.Exists(fileName))
            {
                for (int i = 1; i <= 8; i++)
                {
                    LEDNumList.Add(i.ToString(), DefaultLEDColor.ToString());
                }
                SaveLEDNumList();
            }
            else
            {
                LoadLEDNumList();
            }
        }

        /// <summary>
        /// Changes only the in-memory default; nothing is written to the registry or XML.
        /// </summary>
        public static void SetDefaultColor(Color defcolor)
        {
            DefaultLEDColor = defcolor;
        }

        public static void SetSelectedColor(Color _color)
        {
            SetKeyValue(LedColorKeyName, HexStrHelper.ToHex(_color));
        }

        public static void SetMode(int mode)
        {
            SetKeyValue(LedModeKeyName, mode.ToString());
        }

        public static void SetLedBarEnable(bool isEnable)
        {
            SetKeyValue(LedBarEnableKeyName, isEnable.ToString());
        }
        public static void SetS3Mode(bool isTurnOn)
        {
            SetKeyValue(LedS3ModeKeyName, isTurnOn.ToString());
        }

        public static void SetLedNumber(string num)
        {
            SetKeyValue(MCULednumber, num);
        }

        public static void SetLedSelectAll(bool isSetAll)
        {
            SetKeyValue(LedSelectAll, isSetAll.ToString());
        }

        public static void SetVGASupport(bool isSupport)
        {
            SetKeyValue(VGASupport,isSupport.ToString());
        }

        public static void SetLEDRemoteEnable(bool isEnable)
        {
            SetKeyValue(LedRemoteKeyName, isEnable.ToString());
        }

        public static void SetVRDeviceEnable(bool isEnable)
        {
            SetKeyValue(VRDeviceKeyName, isEnable.ToString());
        }

        public static void SetColorBarIndex(int index)
        {
            SetKeyValue(LEDColorBarIndex, index.ToString());
        }

        public static void SetServerLEDStaticEnable(bool isEnable)
        {
            SetKeyValue(ServerLEDColorStaticSetting, isEnable.ToString());
        }

        public static void SetClientLEDStaticEnable(bool isEnable)
        {
            SetKeyValue(ClientLEDColorStaticSetting, isEnable.ToString());
        }

        public static void SetHDDLEDEnable(bool isEnable)
        {
            // Writes to the parent key instead of the LEDBar subkey, matching where
            // GetHDDLEDEnabled reads.
            SetKeyValue(WMIHookPath, HDDLEDSettingKeyName, isEnable.ToString());
        }

        public static void SetMonitorEnable(bool isEnable)
        {
            // SetKeyValue_M writes the same way as the three-argument SetKeyValue; its bool result
            // is not used here.
            SetKeyValue_M(WMIHookPath, MonitorKeyName, isEnable.ToString());
        }

        public static void SetAudioSettingStatus(int mode)
        {
            SetKeyValue(LEDAudioSettingName, mode.ToString());
        }
        public static void SetDynamicSettingStatus(int mode)
        {
            SetKeyValue(LEDDynamicSettingName, mode.ToString());
        }
        
        /// <summary>
        /// Rebuilds the whole file from LEDNumList: a LEDNumList root with one Client element per
        /// entry, carrying Number and Color attributes in dictionary enumeration order.
        /// XmlDocument.Save overwrites any existing file.
        /// </summary>
        public static void SaveLEDNumList()
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlElement root = xmlDoc.CreateElement("LEDNumList");
            xmlDoc.AppendChild(root);

            XmlElement clientinfo;

            foreach (KeyValuePair<string, string> pair in LEDNumList)
            {
                clientinfo = xmlDoc.CreateElement("Client");
                clientinfo.SetAttribute("Number", pair.Key);
                clientinfo.SetAttribute("Color", pair.Value);
                root.AppendChild(clientinfo);
            }
            xmlDoc.Save(fileName);

        }

        public static void  LoadLEDNumList()
        {
            if (File.Exists(fileName))
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, Load fetches no external DTDs or entities.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(fileName);
                XmlElement root = (XmlElement)xmlDoc.SelectSingleNode("LEDNumList");

                // Entries are cleared only after Load succeeds, so a missing or unreadable file
                // leaves the current list in place.
                if (LEDNumList.Count > 0)
                {
                    LEDNumList.Clear();
                }

                // Each child is cast to XmlElement, and Dictionary.Add throws if a Number repeats.
                // A missing attribute reads as an empty string.
                foreach (XmlElement clientinfo in root.ChildNodes)
                {
                    LEDNumList.Add(clientinfo.GetAttribute("Number"), clientinfo.GetAttribute("Color"));
                }
            }
        }

        /// <summary>
        /// Expects a UserDefineSetting root holding a UserDefineList element. Each child element
        /// gives LEDMode, Time, StartColor and StopColor attributes, passed as strings in that
        /// order to UserDefineInfo. The list is replaced only when the file exists.
        /// </summary>
        public static void LoadUserdefineSetting()
        {
            if (File.Exists(UserdefinefileName))
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(UserdefinefileName);
                XmlNode root = xmlDoc.SelectSingleNode("UserDefineSetting");
                XmlElement listelement = (XmlElement)root.SelectSingleNode("UserDefineList");
                if (UserDefineList.Count > 0)
                {
                    UserDefineList.Clear();
                }
                foreach (XmlElement clientinfo in listelement.ChildNodes)
                {
                    UserDefineList.Add(new UserDefineInfo(clientinfo.GetAttribute("LEDMode"),                                     
                                                            clientinfo.GetAttribute("Time"),
                                                            clientinfo.GetAttribute("StartColor"),
                                                            clientinfo.GetAttribute("StopColor")));
                }
            }
        }
        static void SetKeyValue(string keyName, string value)
        {
            // Targets the LEDBar subkey and discards the overload's success flag.
            SetKeyValue(Path, keyName, value);
        }

        /// <summary>
        /// CreateSubKey opens the key or creates it, so the first write also creates the key.
        /// Writing under HKEY_LOCAL_MACHINE normally needs administrator rights, and any exception
        /// becomes a false return.
        /// </summary>
        static bool SetKeyValue(string subKeyName, string keyName, string value)
        {
            bool result = true;

            try
            {
                using (RegistryKey regKey = Registry.LocalMachine.CreateSubKey(subKeyName))
                {
                    if (regKey != null)
                        regKey.SetValue(keyName, value);
                }
            }
            catch
            {
                result = false;
            }

            return result;
        }

        static bool SetKeyValue_M(string subKeyName, string keyName, string value)
        {

            bool result = false;

            try
            {
                using (RegistryKey regKey = Registry.LocalMachine.CreateSubKey(subKeyName))
                {
                    if (regKey != null)
                        regKey.SetValue(keyName, value);
                }
            }
            catch
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// GetValue returns null for a missing value, so the ToString call throws into the empty
        /// catch. A missing value or key therefore yields an empty string.
        /// </summary>
        static string GetKeyValue(string keyName)
        {
            string keyValue = string.Empty;
            using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(Path))
            {
                if (regKey != null)
                {
                    try
                    {
                        keyValue = regKey.GetValue(keyName).ToString();
                    }
                    catch { }
                }
            }
            return keyValue;
        }

        /// <summary>
        /// Same lookup for any subkey. Its arguments are value name then path, the reverse of the
        /// three-argument SetKeyValue.
        /// </summary>
        static string GetKeyValue(string keyName, string path)
        {
            string keyValue = string.Empty;
            using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(path))
            {
                if (regKey != null)
                {
                    try
                    {
                        keyValue = regKey.GetValue(keyName).ToString();
                    }
                    catch { }
                }
            }
            return keyValue;
        }

        /// <summary>
        /// Maps an LED number string ("1", "2", ...) to a colour string. SyncLEDNumList and
        /// LoadLEDNumList fill it, and SaveLEDNumList writes it out.
        /// </summary>
        static public Dictionary<string, string> LEDNumList = new Dictionary<string, string>();
        /// <summary>
        /// Filled by LoadUserdefineSetting; nothing in this class writes these entries back to a
        /// file.
        /// </summary>
        static public List<UserDefineInfo> UserDefineList = new List<UserDefineInfo>();
    }
}
