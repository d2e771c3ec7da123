/*
 * Stores a hotspot SSID, a target device name and a password across runs in two hidden files in
 * the application's setting folder. Save deletes both files and has ProtectedDataLib write the
 * password bytes to the data file, which hands back a byte array. It then writes that array as
 * Base64 into a small XML settings file next to the SSID and device name. GetPassword reverses
 * this: it reads the XML, passes the decoded array and the data file path back to
 * ProtectedDataLib, and turns the result into a string. Failures are swallowed, so callers see
 * only an unchanged state or an empty password.
 */
using System;
using System.Xml;
using System.IO;
using System.Text;

namespace GamingCenter.CtrlInternetSharing
{
    class InternetSharingSetting
    {
        private const string NAME_SSID = "ssid";
        private const string NAME_DATA = "data";
        private const string NAME_TARGET = "target";
        private const string NAME_APP = "Application";

        static readonly string SettingFolder = AppSetting.SettingFolder;
        static readonly string SettingFilename = "internetSharingSetting.xml";
        static readonly string DataFilename = "internetSharingData.dat";


        /// <summary>
        /// Returns without writing anything if an old file could not be deleted; errors while
        /// writing are caught here and not reported, so a caller cannot tell whether the save took
        /// place.
        /// </summary>
        public static void Save(string ssid, string plaintext, string targetDevName)
        {
            // clear last
            if (!CleanSettingFiles())
                return;
            // new, set
            if (!Directory.Exists(SettingFolder))
            {
                Directory.CreateDirectory(SettingFolder);
            }
            try
            {
                // The data file must be written first because the settings file stores the array
                // it returns; if that write fails the array is null, Convert.ToBase64String
                // throws, and the catch below absorbs it.
                SaveSettingFile(SaveDataFile(plaintext), ssid, targetDevName);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// ssid and targetDevname are overwritten only when the settings file has the matching
        /// element; otherwise they keep the caller's values. Returns an empty string when the file
        /// is missing or unreadable, or when ProtectedDataLib yields null.
        /// </summary>
        public static string GetPassword(ref string ssid, ref string targetDevname)
        {
            string dataFilepath = GetDataFilePath();
            string password = string.Empty;
            try
            {
                byte[] encryptedData = LoadSettingFile(ref ssid, ref targetDevname);
                if (encryptedData != null)
                {
                    byte[] passwordData = ProtectedDataLib.ReadDecryptDataFromFile(dataFilepath, encryptedData);
                    if (passwordData != null)
                    {
                        // The bytes were produced from UTF-8 in SaveDataFile, so the same encoding
                        // restores the text.
                        password = UTF8Encoding.UTF8.GetString(passwordData);
                    }
                }
            }
            catch (Exception)
            {
            }
            return password;
        }

        /// <summary>
        /// Both files end up hidden, and Windows refuses to create a file over an existing hidden
        /// one unless the new file is also hidden, so they are removed before each save. A missing
        /// file counts as success; the first failed delete stops the loop and returns false,
        /// possibly after the settings file is already gone.
        /// </summary>
        private static bool CleanSettingFiles()
        {
            string[] files = new string[] { SettingFilename, DataFilename };
            string folder = SettingFolder + "\\";
            for (int i = 0; i < files.Length; i++)
            {
                if (File.Exists(folder + files[i]))
                {
                    try
                    {
                        File.Delete(folder + files[i]);
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private static byte[] SaveDataFile(string plaintext)
        {
            string strFilepath = GetDataFilePath();
            byte[] encryptedData = null;
            if (!ProtectedDataLib.WriteEncryptDataToFile(strFilepath, UTF8Encoding.UTF8.GetBytes(plaintext), out encryptedData))
            {
                return null;
            }
            File.SetAttributes(strFilepath, FileAttributes.Hidden);
            return encryptedData;
        }

        private static void SaveSettingFile(byte[] data, string ssid, string targetDevName)
        {
            string strFilepath = GetSettingFilePath();
            
            using (XmlTextWriter writer = new XmlTextWriter(strFilepath, Encoding.UTF8))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement(NAME_APP);
                createNode(ssid, Convert.ToBase64String(data), targetDevName, writer);
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
            
            File.SetAttributes(strFilepath, FileAttributes.Hidden);
        }

        private static byte[] LoadSettingFile(ref string ssid, ref string targetDevname)
        {
            string strFilepath = GetSettingFilePath();
            try
            {
                using (XmlTextReader reader = new XmlTextReader(strFilepath))
                {
                    // A document containing a DTD makes Load throw, which the catch turns into a
                    // null result.
                    reader.DtdProcessing = DtdProcessing.Prohibit;
                    XmlDocument doc = new XmlDocument();
                    doc.Load(reader);

                    string sData = "";
                    // Elements are found by path, so their order in the file does not matter; only
                    // the first match of each is used.
                    XmlNodeList oldNodeList = doc.SelectNodes("/Application/" + NAME_DATA);
                    if (oldNodeList != null)
                    {
                        if (oldNodeList.Count > 0)
                        {
                            sData = oldNodeList[0].InnerText;
                        }
                    }
                    oldNodeList = doc.SelectNodes("/Application/" + NAME_TARGET);
                    if (oldNodeList != null)
                    {
                        if (oldNodeList.Count > 0)
                        {
                            targetDevname = oldNodeList[0].InnerText;
                        }
                    }

                    oldNodeList = doc.SelectNodes("/Application/" + NAME_SSID);
                    if (oldNodeList != null)
                    {
                        if (oldNodeList.Count > 0)
                        {
                            ssid = oldNodeList[0].InnerText;
                        }
                    }
                    
                    byte[] data;
                    // Invalid Base64 throws here, which also ends in a null result.
                    data = Convert.FromBase64String(sData);
                    return data;
                }
            }
            catch(Exception)
            {
            }
            return null;
        }

        private static void createNode(string ssid, string data, string targetDevname, XmlTextWriter writer)
        {
            writer.WriteStartElement(NAME_SSID);
            writer.WriteString(ssid);
            writer.WriteEndElement();

            writer.WriteStartElement(NAME_TARGET);
            writer.WriteString(targetDevname);
            writer.WriteEndElement();

            writer.WriteStartElement(NAME_DATA);
            writer.WriteString(data);
            writer.WriteEndElement();
        }

        private static string GetDataFilePath()
        {
            return SettingFolder + "\\" + DataFilename;
        }

        private static string GetSettingFilePath()
        {
            return SettingFolder + "\\" + SettingFilename;
        }
    }
}
