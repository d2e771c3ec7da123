/*
 * Persists a list of file paths as an XML file of Item elements with a Path attribute. Load first
 * reads the custom file in the setting folder. If that file is absent, it reads the default file
 * in the application folder. Only paths whose files currently exist are returned. Save deletes the
 * custom file, rewrites it, and marks it hidden. Errors are swallowed, except that a failed load
 * returns null.
 */
using GamingCenter.Helper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace GamingCenter.Utility
{
    class UtilitySetting
    {
        private static readonly string SettingFolder = AppSetting.SettingFolder;

        private static readonly string DefaultSettingFilename = "utilDefaultSetting.xml";
        private static readonly string CustomSettingFilename = "utilCustomSetting.xml";
        private const string NAME_UTILITY = "Utility";
        private const string NAME_ITEM = "Item";
        private const string NAME_ATTRIBUTE_PATH = "Path";

        /// <summary>
        /// Load setting data
        /// </summary>
        /// <returns></returns>
        public static List<string> Load()
        {
            // Creating the folder here lets a later Save write the custom file.
            if (!Directory.Exists(SettingFolder))
            {
                Directory.CreateDirectory(SettingFolder);
            }

            var filepath = GetSettingFilePath();
            // When neither file exists, the path is empty, OpenRead throws, and the result is null
            // rather than an empty list.
            return LoadSettingFile(filepath);
        }

        /// <summary>
        /// Save data of custom setting
        /// </summary>
        /// <param name="fileList"></param>
        public static void Save(List<string> fileList)
        {
            // The saved file is hidden, and creating a file over an existing hidden file with
            // FileMode.Create fails. Deleting it first lets the writer create it fresh.
            ClearSettingFiles();
            SaveSettingFile(GetCustomFilePath(), fileList);
        }

        #region private function

        /// <summary>
        /// Example: three Item entries, one pointing at a deleted file, give a two-entry list. Any
        /// exception returns null for the whole file, including an element without a Path
        /// attribute, whose null attribute throws on .Value.
        /// </summary>
        private static List<string> LoadSettingFile(string filePath)
        {
            var fileList = new List<string>();
            try
            {
                using (var fs = File.OpenRead(filePath))
                {
                    XElement root = XElement.Load(fs);

                    // Every child element of the root is read, whatever its name.
                    foreach (var item in root.Elements().ToList())
                    {
                        var xattribute = item.Attribute(NAME_ATTRIBUTE_PATH);
                        if (File.Exists(xattribute.Value))
                        {
                            fileList.Add(xattribute.Value);
                        }
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }

            return fileList;
        }

        private static void SaveSettingFile(string filePath, List<string> fileList)
        {
            try
            {
                // Writes a UTF-8 document of the form <Utility><Item Path="..."/>...</Utility>.
                using (var xw = new XmlTextWriter(filePath, System.Text.Encoding.UTF8))
                {
                    xw.WriteStartDocument();
                    xw.WriteStartElement(NAME_UTILITY);
                    // A null list still writes an empty Utility root, which later loads as an
                    // empty list.
                    if (fileList != null)
                    {
                        for (int i = 0; i < fileList.Count; i++)
                        {
                            xw.WriteStartElement(NAME_ITEM);
                            xw.WriteAttributeString(NAME_ATTRIBUTE_PATH, fileList[i]);
                            xw.WriteEndElement();
                        }
                    }
                    xw.WriteEndElement();
                    xw.WriteEndDocument();
                }

                // Applied after the writer is disposed. Setting Hidden alone replaces the file's
                // other attributes.
                File.SetAttributes(filePath, FileAttributes.Hidden);
            }
            catch (Exception)
            {
            }
        }

        private static void ClearSettingFiles()
        {
            string filePath = GetCustomFilePath();

            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Order of choice: the custom file in SettingFolder, then the default file in APPFolder,
        /// then an empty string.
        /// </summary>
        private static string GetSettingFilePath()
        {
            string filePath = GetCustomFilePath();
            if (!File.Exists(filePath))
            {
                // APPFolder is concatenated directly, so it must end with a backslash.
                filePath = AppSetting.APPFolder + DefaultSettingFilename;
                if (!File.Exists(filePath))
                {
                    // error
                    return string.Empty;
                }
            }

            return filePath;
        }

        private static string GetCustomFilePath()
        {
            return SettingFolder + "\\" + CustomSettingFilename;
        }
        #endregion //private function
    }
}
