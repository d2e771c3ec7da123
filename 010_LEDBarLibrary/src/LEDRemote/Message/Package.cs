/*
 * Parses and builds the text messages of the LED remote protocol and keeps the pairing state
 * between client devices and this machine. A TCP message is a newline-separated list: its first
 * line is a decimal command code and the next eight lines update shared static fields. A UDP
 * message yields only its command. Pairing uses a dictionary from device ID to PIN code;
 * LoadPairedList fills it from an XML file, SavePairedList writes it back, and CheckDevicePaired
 * looks up the deviceID left by the last TCP parse. All state is static, so every caller shares
 * one set of values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;



namespace LEDBarLibrary.LEDRemote.Message
{
    class Package
    {
        //Command
        public const int ClientBroadCastCommand = 0x01;
        public const int ClientQuestionCommand = 0x02;
        public const int ClientAnswerCommand = 0x03;
        public const int ClientConnectCommand = 0x04;

        public const int ClientStaticOpenCommand = 0x05;
        public const int ClientStaticCloseCommand = 0x06;
        public const int ClientCheckAliveCommand = 0x07;
        public const int ClientLEDSettingCommand = 0x08;
        public const int ClientLEDSettingSingleCommand = 0x09;
        public const int ClientCheckContentedCommand = 0x10;

        public const int CLientStopConnectCommand  = 0x32;

        public const int ServerBroadCastCommand = 0x11;
        public const int ServerQuestionCommand = 0x12;
        public const int ServerAnswerCommand = 0x13;
        public const int ServerPinCodeCommand = 0x14;
        public const int ServerPairedCommand = 0x15;
        public const int ServerCheckPairedCommand = 0x16;
        public const int ServerLEDSettingCommand = 0x17;
        public const int ServerLEDSettingSingleCommand = 0x18;
        public const int ServerLEDSettingACKCommand = 0x19;
        public const int ServerCheckConnectedACKCommand = 0x30;
        public const int ServerDisableRemoteCommand = 0x031;

        public const int FailCommand = 0x00;

        //LED Mode
        public const int LED_REMOTE = 0x20;
        public const int LED_GRADIENT = 0x21;
        public const int LED_STATIC = 0x22;
        public const int LED_AUDIO = 0x23;
        public const int LED_BREATHING = 0x24;
        public const int LED_SETTING = 0x25;
        public const int LED_SETTINGSINGLE = 0x26;
        public const int LED_ALIVE = 0x27;
        public const int LED_ALIVE_CHECKED = 0x28;

        public String question = String.Empty;
        /// <summary>
        /// Absolute path used by both SavePairedList and LoadPairedList.
        /// </summary>
        static string fileName = @"C:\Program Files\WMIHook\WMIHookBtnFn\Setting.xml";

        /// <summary>
        /// The fields below are overwritten by AnalysisMessage_TCP, except pairedPinCode, which
        /// CheckDevicePaired sets.
        /// </summary>
        public static string deviceID = String.Empty;
        public static string pairedPinCode = String.Empty;
        public static string pinCodeEnabled = String.Empty;
        public static string pinCodeChecked = String.Empty;
        public static string RemoteLEDMode = String.Empty;
        public static string RemoteLEDColor = String.Empty;
        public static string SelectAllEnable = String.Empty;


        /// <summary>
        /// Maps device ID to PIN code; shared by LoadPairedList, SavePairedList and
        /// CheckDevicePaired.
        /// </summary>
        public static Dictionary<string, string> PairedList = new Dictionary<string, string>();
        public static String rdata = String.Empty;
        public static int Command = 0x00;
        public static string ColorBarIndex = string.Empty;
        public static string LEDNumber = string.Empty;



        /// <summary>
        /// Analysis the Received data package from TCP.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static int AnalysisMessage_TCP(byte[] data)
        {
            try
            {
                string[] InfoArray = System.Text.Encoding.UTF8.GetString(data).Split('\n');

                if (!InfoArray[1].Equals("@FF"))
                    deviceID = InfoArray[1];

                if (!InfoArray[2].Equals("@FF"))
                    pinCodeEnabled = InfoArray[2];

                if (!InfoArray[3].Equals("@FF"))
                    pinCodeChecked = InfoArray[3];

                if (!InfoArray[4].Equals("@FF"))
                    RemoteLEDMode = InfoArray[4];

                if (!InfoArray[5].Equals("@FF"))
                    RemoteLEDColor = InfoArray[5];

                if (!InfoArray[6].Equals("@FF"))
                    ColorBarIndex = InfoArray[6];

                if (!InfoArray[7].Equals("@FF"))
                    SelectAllEnable = InfoArray[7];

                if (!InfoArray[8].Equals("@FF"))
                    LEDNumber = InfoArray[8];

                // The command is parsed as decimal text, so "17" yields 0x11,
                // ServerBroadCastCommand; a non-numeric first line returns FailCommand.
                Command = Int32.Parse(InfoArray[0]);

                return Command;
            }
            catch (Exception)
            {
                return FailCommand;
            }
        }

        /// <summary>
        /// Analysis the Received data package from UDP.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static int AnalysisMessage_UDP(byte[] data)
        {
            try
            {
                // rdata joins every line except the last, each followed by a space: "1\nhello\n"
                // splits into "1", "hello" and "", giving "1 hello ".
                rdata = String.Empty;

                String[] dataString = System.Text.Encoding.UTF8.GetString(data).Split('\n');

                for (int i = 0; i < dataString.Count() - 1; i++)
                {
                    rdata = rdata + dataString[i] + ' ';
                }

                Console.WriteLine(rdata);

                return Int32.Parse(dataString[0]);
            }
            catch (Exception)
            {
                return FailCommand;
            }
        }
    
        public static string CreatePinCode()
        {
            string randomString = String.Empty;

            using (System.Security.Cryptography.RNGCryptoServiceProvider rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
            {
                byte[] buffer = new byte[1];

                // Builds six decimal digits. Bytes 250-255 are drawn again, so the 250 accepted
                // values cover each digit exactly 25 times; for example, byte 137 gives digit 7.
                for (int i = 0; i < 6; i++)
                {
                    do
                    {
                        rng.GetBytes(buffer);
                    }
                    while (buffer[0] >= 250);

                    randomString += (buffer[0] % 10).ToString();
                }
            }

            return randomString;
        }

        /// <summary>
        /// Save paired List.
        /// </summary>
        public static void SavePairedList()
        {
            XmlDocument xml = new XmlDocument();

            XmlElement root = xml.CreateElement("PairedList");
            xml.AppendChild(root);

            // Rewrites the whole file as a PairedList root with one Client element per entry, each
            // carrying ID and PinCode attributes.
            foreach (KeyValuePair<string, string> Info in PairedList)
            {
               XmlElement Client = xml.CreateElement("Client");
               Client.SetAttribute("ID", Info.Key);
               Client.SetAttribute("PinCode", Info.Value);
               root.AppendChild(Client);
            }

            xml.Save(fileName);
        }

        /// <summary>
        /// Load paired List
        /// </summary>
        public static void LoadPairedList()
        {
            if (File.Exists(fileName))
            {
                XmlDocument xml = new XmlDocument();
                // With no resolver, external resources referenced by the file are not fetched
                // during Load.
                xml.XmlResolver = null;
                xml.Load(fileName);
                XmlElement root = (XmlElement)xml.SelectSingleNode("PairedList");

                // Entries are added to the existing dictionary without clearing it, and
                // Dictionary.Add throws if an ID is already present.
                foreach (XmlElement Info in root.ChildNodes)
                {
                    PairedList.Add(Info.GetAttribute("ID"), Info.GetAttribute("PinCode"));
                }

            }
        }

        private static void CreateXmlFile(XmlDocument xml)
        {
            XmlElement root = xml.CreateElement("PairedList");
            xml.AppendChild(root);
            // Saves to a relative path, so the file is written in the current working directory
            // rather than at fileName.
            xml.Save("Setting.xml");
        }

        /// <summary>
        /// Check whether the device have been paired. 
        /// </summary>
        /// <returns></returns>
        public static bool CheckDevicePaired()
        {
            foreach (KeyValuePair<string, string> Info in PairedList)
            {
                Console.WriteLine(Info.Key);
            }

            // Relies on deviceID from the last AnalysisMessage_TCP call; on a match, that device's
            // PIN is copied into pairedPinCode.
            if (PairedList.ContainsKey(deviceID))
            {
                pairedPinCode = PairedList[deviceID];
                Console.WriteLine("CheckDevicePaired " + deviceID);
                return true;
            }
            else
            {
                return false;
            }        
        }
    }
}
