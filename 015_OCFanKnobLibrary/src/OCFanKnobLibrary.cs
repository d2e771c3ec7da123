/*
 * Resolves the CPU power configuration for the running machine and stores per-mode CPU settings in
 * the registry. GetCurrentModelCpuConfig reads model, chipset and CPU name strings from the
 * registry. It prefers a single-model XML cache under the machine-wide application data folder,
 * and otherwise searches an all-models XML beside the executable, picking the first entry whose
 * names are substrings of the machine strings and whose cooler type covers the machine's. A chosen
 * entry is written back as the single-model file, so later runs skip the search. Both XML readers
 * share parseCpuConfigFromXmlElement, and the writer emits the same attribute names the reader
 * expects. The registry methods store each knob mode's values under names built from "CpuKnob"
 * plus the mode, scaling doubles to thousandths.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Win32.TaskScheduler;
using System.Linq;
using System.ServiceProcess;
using System.Xml;
using System.Windows.Forms;
using System.Management;
using System.IO;
using Microsoft.Win32;

namespace OCFanKnobLibrary
{
    internal class CommonReference
    {
    }

    /// <summary>
    /// All state lives in static fields shared by every caller in the process; the registry methods
    /// do not touch the XML cache fields.
    /// </summary>
    public static class CpuDataProcedure
    {
        /// <summary>
        /// Holds the uppercased registry string from the latest GetCurrentModelCpuConfig call;
        /// matching tests whether XML names are contained in it.
        /// </summary>
        private static string _modelName = "";
        private static string _chipsetInfo = "";
        private static string _cpuFullName = "";
        /// <summary>
        /// Holds the entries parsed from the all-models file; it is null until the first load and
        /// is replaced whole on each reload.
        /// </summary>
        private static List<CpuConfiguration> _allModelsCpuConfigList = null;
        /// <summary>
        /// Caches the result of GetCurrentModelCpuConfig for every caller in the process; setting
        /// it to null forces a new search.
        /// </summary>
        private static CpuConfiguration _currentModelCpuConfig = null;
        /// <summary>
        /// The all-models file sits in the executable's base directory.
        /// </summary>
        private static string _allModelsXmlFilePath = AppDomain.CurrentDomain.BaseDirectory + @"\CpuConfig.xml";
        /// <summary>
        /// The single-model cache lives under the machine-wide application data folder, so any
        /// account on the machine resolves the same path.
        /// </summary>
        private static string _currentModelXmlFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\MSI\OCFanKnob\CpuConfig_CurrentModel.xml";
        private static Version _allModelsConfigVersion = new Version(0, 0, 0, 0);
        /// <summary>
        /// Version read from the single-model file, or the one assigned when a config is selected
        /// or synthesized.
        /// </summary>
        private static Version _currentModelConfigVersion = new Version(0, 0, 0, 0);

        /// <summary>
        /// Tries the invariant culture first, then the current culture, then falls back to
        /// splitting on '.', so "12.5" still parses as 12 + 5/10^1 = 12.5 where the culture's
        /// decimal separator is a comma. Only the first two pieces are used, so "1.2.3" becomes
        /// 1.2. Both pieces must parse or the result is false.
        /// </summary>
        private static bool doubleTryParseInvariant(string s, out double result)
        {
            // NumberStyles.Float allows white space, a sign, a decimal point and an exponent but
            // no group separators, so "1,000" fails the invariant pass. The second attempt uses
            // the current culture with the default style, which also allows group separators.
            bool success = double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out result) || double.TryParse(s, out result);
            // The split fallback runs only after both culture attempts fail. An absent attribute
            // arrives as an empty string, fails every attempt and returns false, which callers
            // treat as "not given".
            if (success == false && s.Contains("."))
            {
                string[] split = s.Split('.');
                if (split.Length > 0)
                {
                    success = double.TryParse(split[0], out result);
                }
                if (split.Length > 1 && success == true)
                {
                    double fraction = 0;
                    success = double.TryParse(split[1], out fraction);
                    // Divides by 10 to the digit count, so a fraction piece "05" gives 5/10^2 =
                    // 0.05 and "12.05" becomes 12.05 rather than 12.5.
                    fraction = fraction / Math.Pow(10, split[1].Length);
                    result = result + fraction;
                }
            }
            return success;
        }

        /// <summary>
        /// Builds one CpuConfiguration from a CpuConfig element. Missing or unparsable top-level
        /// attributes leave the constructor's defaults. Problems that reject the entry are appended
        /// to failedString, which the caller checks after each call, while bad power numbers are
        /// only logged. The string is passed by ref and never cleared here.
        /// </summary>
        private static CpuConfiguration parseCpuConfigFromXmlElement(XmlElement configElement, ref string failedString)
        {
            bool parsingResult = false;
            uint parsingUnitResult = 0;
            double parsingPowerResult = 0;
            ushort parsingHwButtonResult = 0;

            CpuConfiguration parsingModelCpuConfig = new CpuConfiguration();
            parsingModelCpuConfig.ModelName = configElement.GetAttribute("modelName");
            parsingModelCpuConfig.ChipsetInfo = configElement.GetAttribute("chipsetInfo");
            parsingModelCpuConfig.CpuName = configElement.GetAttribute("cpuName");
            string ioController = configElement.GetAttribute("ioController");
            // Only these four names create a controller object; any other value, including an
            // absent attribute, leaves IOController as the constructor set it.
            if (ioController.Equals("NCT6685D"))
            {
                parsingModelCpuConfig.IOController = new IOControllerNCT6685D();
            }
            else if (ioController.Equals("NCT6795D"))
            {
                parsingModelCpuConfig.IOController = new IOControllerNCT6795D();
            }
            else if (ioController.Equals("NCT5565D"))
            {
                parsingModelCpuConfig.IOController = new IOControllerNCT6795D();
            }
            else if (ioController.Equals("NCT5563D"))
            {
                parsingModelCpuConfig.IOController = new IOControllerNCT6795D();
            }

            // cooler
            string coolerType = configElement.GetAttribute("coolerType");
            FanCoolerType parsingCooler = FanCoolerType.All;
            // Enum.TryParse is case-sensitive and also accepts numeric strings; on failure
            // CoolerType keeps its constructed value, not this local's initializer.
            if (Enum.TryParse(coolerType, out parsingCooler))
            {
                parsingModelCpuConfig.CoolerType = parsingCooler;
            }

            // DefaultKnobMode
            string defaultKnobMode = configElement.GetAttribute("defaultKnobMode");
            CpuKnobMode knobMode = CpuKnobMode.Gaming;
            // As with the cooler type, an unknown or missing defaultKnobMode leaves the
            // constructed default without rejecting the entry.
            if (Enum.TryParse(defaultKnobMode, out knobMode))
            {
                parsingModelCpuConfig.DefaultKnobMode = knobMode;
            }

            // Child elements other than CpuSetting and GpioHardwareButton are ignored, and the
            // XmlElement test skips text and comment nodes. Each CpuSetting appends one list
            // entry, while a later GpioHardwareButton replaces an earlier one.
            foreach (var item in configElement.ChildNodes)
            {
                if (item is XmlElement)
                {
                    XmlElement settingElement = item as XmlElement;
                    if (settingElement.Name.Equals("CpuSetting"))
                    {
                        CpuSetting cpuSetting = new CpuSetting();

                        // KnobMode
                        string knobModeAttribute = settingElement.GetAttribute("knobMode");
                        CpuKnobMode knobModeValue = CpuKnobMode.Gaming;
                        // A missing or unknown knobMode rejects the whole configuration through
                        // failedString. The setting itself keeps its default mode and is still
                        // added to this object.
                        if (Enum.TryParse(knobModeAttribute, out knobModeValue))
                        {
                            cpuSetting.KnobMode = knobModeValue;
                        }
                        else
                        {
                            failedString += "CpuSetting mode=<format> invalid!\r\n";
                        }

                        // other numberic parameters
                        string parsingString = "";

                        // An absent power attribute is skipped silently. One that is present but
                        // unparsable is logged and leaves the CpuSetting default, without
                        // rejecting the entry.
                        parsingString = settingElement.GetAttribute("coreIccMax");
                        if (doubleTryParseInvariant(parsingString, out parsingPowerResult))
                        {
                            cpuSetting.ProcessorCoreIccMax = parsingPowerResult;
                        }
                        else if (!string.IsNullOrEmpty(parsingString))
                        {
                            Log.WriteLine("parseCpuConfigFromXmlElement failed: coreIccMax=" + parsingString);
                        }

                        parsingString = settingElement.GetAttribute("powerTimeWindow");
                        if (doubleTryParseInvariant(parsingString, out parsingPowerResult))
                        {
                            cpuSetting.TurboBoostPowerTimeWindow = parsingPowerResult;
                        }
                        else if (!string.IsNullOrEmpty(parsingString))
                        {
                            Log.WriteLine("parseCpuConfigFromXmlElement failed: powerTimeWindow=" + parsingString);
                        }

                        parsingString = settingElement.GetAttribute("powerMax");
                        if (doubleTryParseInvariant(parsingString, out parsingPowerResult))
                        {
                            cpuSetting.TurboBoostPowerMax = parsingPowerResult;
                        }
                        else if (!string.IsNullOrEmpty(parsingString))
                        {
                            Log.WriteLine("parseCpuConfigFromXmlElement failed: powerMax=" + parsingString);
                        }

                        parsingString = settingElement.GetAttribute("shortPowerMax");
                        if (doubleTryParseInvariant(parsingString, out parsingPowerResult))
                        {
                            cpuSetting.TurboBoostShortPowerMax = parsingPowerResult;
                        }
                        else if (!string.IsNullOrEmpty(parsingString))
                        {
                            Log.WriteLine("parseCpuConfigFromXmlElement failed: shortPowerMax=" + parsingString);
                        }

                        parsingString = settingElement.GetAttribute("isShortPowerMaxEnabled");
                        // bool.TryParse accepts "true" and "false" in any letter case, with
                        // surrounding white space.
                        if (bool.TryParse(parsingString, out parsingResult))
                        {
                            cpuSetting.IsTurboBoostShortPowerMaxEnabled = parsingResult;
                        }
                        else if (!string.IsNullOrEmpty(parsingString))
                        {
                            Log.WriteLine("parseCpuConfigFromXmlElement failed: shortPowerMax=" + parsingString);
                        }

                        // list parameters
                        string parsingStringList = settingElement.GetAttribute("activeCoresRatio");
                        if (!string.IsNullOrWhiteSpace(parsingStringList))
                        {
                            // Reads comma-separated unsigned ratios in order, so "45,45,43" adds
                            // 45, 45 and 43. Empty pieces, as in "45,,43", are skipped, but any
                            // other unparsable piece such as "-1" rejects the configuration.
                            foreach (var singleString in parsingStringList.Split(','))
                            {
                                if (uint.TryParse(singleString, out parsingUnitResult))
                                {
                                    cpuSetting.ActiveCoresRatioList.Add(parsingUnitResult);
                                }
                                else if (!string.IsNullOrEmpty(singleString))
                                {
                                    failedString += "parseCpuConfigFromXmlElement failed: activeCoresRatio=" + parsingStringList + "\r\n";
                                }
                            }
                        }

                        // PowerPlan
                        string powerPlanString = settingElement.GetAttribute("powerPlan");
                        PowerPlanType powerPlanValue = PowerPlanType.Default;
                        // Unlike the numeric values, a missing powerPlan rejects the
                        // configuration, because an empty string does not parse as an enum.
                        if (Enum.TryParse(powerPlanString, out powerPlanValue))
                        {
                            cpuSetting.PowerPlan = powerPlanValue;
                        }
                        else
                        {
                            failedString += "CpuSetting powerPlan=<format> invalid!\r\n";
                        }

                        // add knob to list
                        parsingModelCpuConfig.SettingList.Add(cpuSetting);
                    }

                    if (settingElement.Name.Equals("GpioHardwareButton"))
                    {
                        GpioHardwareButton hwButton = new GpioHardwareButton();
                        try
                        {
                            // Offsets are parsed in base 16, so "0x1A" and "1A" both give 26. Any
                            // conversion exception is caught and recorded in failedString, and the
                            // field keeps its default.
                            hwButton.GetPageOffset = Convert.ToInt16(settingElement.GetAttribute("getPageOffset"), 16);
                        }
                        catch (Exception)
                        {
                            failedString += "getPageOffset=<hex> invalid!\r\n";
                        }
                        try
                        {
                            hwButton.GetIndexOffset = Convert.ToInt16(settingElement.GetAttribute("getIndexOffset"), 16);
                        }
                        catch (Exception)
                        {
                            failedString += "getIndexOffset=<hex> invalid!\r\n";
                        }
                        try
                        {
                            hwButton.GetDataOffset = Convert.ToUInt16(settingElement.GetAttribute("getDataOffset"), 16);
                        }
                        catch (Exception)
                        {
                            failedString += "getDataOffset=<hex> invalid!\r\n";
                        }
                        // The verify bit is read as a decimal number, not hex. A missing attribute
                        // fails the parse and rejects the configuration.
                        if (UInt16.TryParse(settingElement.GetAttribute("getDataVerifyBit"), out parsingHwButtonResult))
                        {
                            hwButton.GetDataVerifyBit = parsingHwButtonResult;
                        }
                        else
                        {
                            failedString += "getDataVerifyBit=<0/1> invalid!\r\n";
                        }

                        try
                        {
                            hwButton.SetPageOffset = Convert.ToInt16(settingElement.GetAttribute("setPageOffset"), 16);
                        }
                        catch (Exception)
                        {
                            failedString += "getPageOffset=<hex> invalid!\r\n";
                        }
                        try
                        {
                            hwButton.SetIndexOffset = Convert.ToInt16(settingElement.GetAttribute("setIndexOffset"), 16);
                        }
                        catch (Exception)
                        {
                            failedString += "getIndexOffset=<hex> invalid!\r\n";
                        }
                        try
                        {
                            hwButton.SetDataOffset = Convert.ToUInt16(settingElement.GetAttribute("setDataOffset"), 16);
                        }
                        catch (Exception)
                        {
                            failedString += "getDataOffset=<hex> invalid!\r\n";
                        }
                        if (UInt16.TryParse(settingElement.GetAttribute("setDataSettingBit"), out parsingHwButtonResult))
                        {
                            hwButton.SetDataSettingBit = parsingHwButtonResult;
                        }
                        else
                        {
                            failedString += "setDataSettingBit=<0/1> invalid!\r\n";
                        }

                        // The button is attached after all eight fields were attempted, so a
                        // partly parsed button is still set even when failedString grew.
                        parsingModelCpuConfig.HardwareButton = hwButton;
                    }
                }
            }

            return parsingModelCpuConfig;
        }

        /// <summary>
        /// Never returns null: the list is empty when the file is missing or unreadable, when any
        /// version attribute fails to parse, or when no list is compatible. On an entry failure it
        /// returns the configurations read before the failing one.
        /// </summary>
        internal static List<CpuConfiguration> LoadAllModelsCpuConfigListFromXml()
        {
            List<CpuConfiguration> resultList = new List<CpuConfiguration>();

            if (File.Exists(_allModelsXmlFilePath) == false)
            {
                return resultList;
            }

            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(_allModelsXmlFilePath);
            }
            catch (Exception ex)
            {
                Log.WriteLine("LoadAllModelsCpuConfigListFromXml: ERROR!! xml loading failed " + ex.Message + "\n" + ex.StackTrace);
                return resultList;
            }

            // find config matches version
            XmlElement findVersionMatchConfigElement = null;
            Version findVersionMatchResultVersion = new Version(0, 0, 1, 0);
            foreach (var item in doc.SelectNodes("root/CpuConfigList"))
            {
                if (item is XmlElement)
                {
                    XmlElement configElement = item as XmlElement;
                    string versionString = configElement.GetAttribute("version");

                    Version parsingVersion = new Version();
                    // A single unparsable version attribute aborts the whole load, even if a
                    // compatible list came before it.
                    if (Version.TryParse(versionString, out parsingVersion))
                    {
                        if (findVersionMatchResultVersion.Major == parsingVersion.Major &&
                            findVersionMatchResultVersion.Minor == parsingVersion.Minor &&
                            findVersionMatchResultVersion.Build == parsingVersion.Build &&
                            findVersionMatchResultVersion.Revision <= parsingVersion.Revision)
                        {
                            findVersionMatchResultVersion = parsingVersion;
                            findVersionMatchConfigElement = configElement;
                        }
                    }
                    else
                    {
                        Log.WriteLine("LoadAllModelsCpuConfigListFromXml: ERROR!! xml parsing failed version=" + versionString);
                        return resultList;
                    }
                }
            }

            if (findVersionMatchConfigElement == null)
            {
                Log.WriteLine("LoadAllModelsCpuConfigListFromXml: ERROR!! xml does not contain compatible version");
                return resultList;
            }

            // parse the valid element
            string failedString = "";
            // Stops at the first configuration that extends failedString and drops that
            // configuration; the ones before it stay in the result.
            foreach (var item in findVersionMatchConfigElement.ChildNodes)
            {
                if (item is XmlElement)
                {
                    XmlElement configElement = item as XmlElement;
                    CpuConfiguration config = parseCpuConfigFromXmlElement(configElement, ref failedString);
                    if (failedString.Length > 0)
                    {
                        break;
                    }

                    resultList.Add(config);
                }
            }

            if (failedString.Length > 0)
            {
                Log.WriteLine("LoadAllModelsCpuConfigListFromXml: ERROR!! xml parsing failed with " + failedString);
            }
            // Recorded even after a partial parse, so GetCurrentModelCpuConfig compares against
            // this version however many entries were read.
            _allModelsConfigVersion = findVersionMatchResultVersion;

            return resultList;
        }

        /// <summary>
        /// Returns null when the file is missing or unreadable, has a bad version, or its entry is
        /// rejected. Only the first CpuConfig under root/CpuConfigList is read.
        /// </summary>
        internal static CpuConfiguration LoadCurrentModelCpuConfigFromXml()
        {
            if (File.Exists(_currentModelXmlFilePath) == false)
            {
                return null;
            }

            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(_currentModelXmlFilePath);
            }
            catch (Exception ex)
            {
                Log.WriteLine("LoadCurrentModelCpuConfigFromXml: ERROR!! xml loading failed " + ex.Message + "\n" + ex.StackTrace);
                return null;
            }

            // version
            var versionNode = doc.SelectSingleNode(@"root/CpuConfigList");
            // A missing CpuConfigList element skips this step and leaves
            // _currentModelConfigVersion unchanged. A present element whose version is empty or
            // unparsable makes the method return null.
            if (versionNode != null && versionNode is XmlElement)
            {
                XmlElement configElement = versionNode as XmlElement;
                Version parsingVersion = new Version();
                if (Version.TryParse(configElement.GetAttribute("version"), out parsingVersion))
                {
                    _currentModelConfigVersion = parsingVersion;
                }
                else
                {
                    Log.WriteLine("LoadCurrentModelCpuConfigFromXml: ERROR!! xml parsing failed version");
                    return null;
                }
            }

            // parse the valid element
            string failedString = "";
            var configListNode = doc.SelectSingleNode(@"root/CpuConfigList/CpuConfig");
            if (configListNode != null && configListNode is XmlElement)
            {
                XmlElement configElement = configListNode as XmlElement;
                CpuConfiguration config = parseCpuConfigFromXmlElement(configElement, ref failedString);
                if (failedString.Length == 0)
                {
                    return config;
                }
            }

            if (failedString.Length > 0)
            {
                Log.WriteLine("LoadCurrentModelCpuConfigFromXml: ERROR!! xml parsing failed with " + failedString);
            }

            return null;
        }

        /// <summary>
        /// Writes config as the only entry of the single-model file, replacing any existing file.
        /// If either argument is null it deletes the file and returns false instead;
        /// GetCurrentModelCpuConfig uses this when the hardware strings are unknown.
        /// </summary>
        internal static bool WriteCurrentModelCpuConfigToXml(CpuConfiguration config, Version version)
        {
            bool success = false;

            if (config == null || version == null)
            {
                try
                {
                    if (Directory.Exists(Path.GetDirectoryName(_currentModelXmlFilePath)) == false)
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(_currentModelXmlFilePath));
                    }

                    if (File.Exists(_currentModelXmlFilePath))
                    {
                        File.Delete(_currentModelXmlFilePath);
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLine("WriteCurrentModelCpuConfigToXml: failed " + ex.Message + "\n" + ex.StackTrace);
                }

                return success;
            }

            XmlDocument doc = new XmlDocument();
            XmlElement rootNode = doc.CreateElement("root");
            XmlElement configListNode = doc.CreateElement("CpuConfigList");
            XmlAttribute versionAttribute = doc.CreateAttribute("version");
            versionAttribute.Value = version.ToString();
            configListNode.Attributes.Append(versionAttribute);

            XmlElement configNode = doc.CreateElement("CpuConfig");
            XmlAttribute modelNameAttribute = doc.CreateAttribute("modelName");
            XmlAttribute chipsetInfoAttribute = doc.CreateAttribute("chipsetInfo");
            XmlAttribute cpuNameAttribute = doc.CreateAttribute("cpuName");
            XmlAttribute ioControllerAttribute = doc.CreateAttribute("ioController");
            XmlAttribute coolerTypeAttribute = doc.CreateAttribute("coolerType");
            XmlAttribute defaultKnobModeAttribute = doc.CreateAttribute("defaultKnobMode");
            modelNameAttribute.Value = config.ModelName;
            chipsetInfoAttribute.Value = config.ChipsetInfo;
            cpuNameAttribute.Value = config.CpuName;
            coolerTypeAttribute.Value = config.CoolerType.ToString();
            defaultKnobModeAttribute.Value = config.DefaultKnobMode.ToString();
            configNode.Attributes.Append(modelNameAttribute);
            configNode.Attributes.Append(chipsetInfoAttribute);
            configNode.Attributes.Append(cpuNameAttribute);
            // The ioController attribute is left out when there is no controller, and the reader
            // then leaves IOController unset.
            if (config.IOController != null)
            {
                ioControllerAttribute.Value = config.IOController.Name;
                configNode.Attributes.Append(ioControllerAttribute);
            }
            configNode.Attributes.Append(coolerTypeAttribute);
            configNode.Attributes.Append(defaultKnobModeAttribute);

            // hardware button
            if (config.HardwareButton != null)
            {
                XmlElement buttonNode = doc.CreateElement("GpioHardwareButton");
                XmlAttribute getPageOffsetAttribute = doc.CreateAttribute("getPageOffset");
                XmlAttribute getIndexOffsetAttribute = doc.CreateAttribute("getIndexOffset");
                XmlAttribute getDataOffsetAttribute = doc.CreateAttribute("getDataOffset");
                XmlAttribute getDataVerifyBitAttribute = doc.CreateAttribute("getDataVerifyBit");
                XmlAttribute setPageOffsetAttribute = doc.CreateAttribute("setPageOffset");
                XmlAttribute setIndexOffsetAttribute = doc.CreateAttribute("setIndexOffset");
                XmlAttribute setDataOffsetAttribute = doc.CreateAttribute("setDataOffset");
                XmlAttribute setDataSettingBitAttribute = doc.CreateAttribute("setDataSettingBit");
                // Offsets are written as "0x" plus at least two hex digits, which the base-16
                // conversion accepts on reload. A negative short prints as four digits, so -1
                // becomes 0xFFFF and reads back as -1.
                getPageOffsetAttribute.Value = "0x" + config.HardwareButton.GetPageOffset.ToString("X2");
                getIndexOffsetAttribute.Value = "0x" + config.HardwareButton.GetIndexOffset.ToString("X2");
                getDataOffsetAttribute.Value = "0x" + config.HardwareButton.GetDataOffset.ToString("X2");
                // Verify and setting bits are written in decimal to match the UInt16.TryParse used
                // when reading.
                getDataVerifyBitAttribute.Value = config.HardwareButton.GetDataVerifyBit.ToString();
                setPageOffsetAttribute.Value = "0x" + config.HardwareButton.SetPageOffset.ToString("X2");
                setIndexOffsetAttribute.Value = "0x" + config.HardwareButton.SetIndexOffset.ToString("X2");
                setDataOffsetAttribute.Value = "0x" + config.HardwareButton.SetDataOffset.ToString("X2");
                setDataSettingBitAttribute.Value = config.HardwareButton.SetDataSettingBit.ToString();
                buttonNode.Attributes.Append(getPageOffsetAttribute);
                buttonNode.Attributes.Append(getIndexOffsetAttribute);
                buttonNode.Attributes.Append(getDataOffsetAttribute);
                buttonNode.Attributes.Append(getDataVerifyBitAttribute);
                buttonNode.Attributes.Append(setPageOffsetAttribute);
                buttonNode.Attributes.Append(setIndexOffsetAttribute);
                buttonNode.Attributes.Append(setDataOffsetAttribute);
                buttonNode.Attributes.Append(setDataSettingBitAttribute);
                configNode.AppendChild(buttonNode);
            }

            foreach (var item in config.SettingList)
            {
                // Settings in Custom mode are never written, so they are absent when this file is
                // read back; every other mode is saved.
                if (item.KnobMode != CpuKnobMode.Custom)
                {
                    XmlElement settingNode = doc.CreateElement("CpuSetting");

                    XmlAttribute knobModeAttribute = doc.CreateAttribute("knobMode");
                    XmlAttribute coreIccMaxAttribute = doc.CreateAttribute("coreIccMax");
                    XmlAttribute powerTimeWindowAttribute = doc.CreateAttribute("powerTimeWindow");
                    XmlAttribute powerMaxAttribute = doc.CreateAttribute("powerMax");
                    XmlAttribute shortPowerMaxAttribute = doc.CreateAttribute("shortPowerMax");
                    XmlAttribute isShortPowerMaxEnabledAttribute = doc.CreateAttribute("isShortPowerMaxEnabled");
                    XmlAttribute powerPlanAttribute = doc.CreateAttribute("powerPlan");
                    knobModeAttribute.Value = item.KnobMode.ToString();
                    // The invariant culture keeps '.' as the decimal separator, which the
                    // invariant-first parse reads back exactly.
                    coreIccMaxAttribute.Value = item.ProcessorCoreIccMax.ToString(CultureInfo.InvariantCulture);
                    powerTimeWindowAttribute.Value = item.TurboBoostPowerTimeWindow.ToString(CultureInfo.InvariantCulture);
                    powerMaxAttribute.Value = item.TurboBoostPowerMax.ToString(CultureInfo.InvariantCulture);
                    shortPowerMaxAttribute.Value = item.TurboBoostShortPowerMax.ToString(CultureInfo.InvariantCulture);
                    isShortPowerMaxEnabledAttribute.Value = item.IsTurboBoostShortPowerMaxEnabled.ToString();
                    powerPlanAttribute.Value = item.PowerPlan.ToString();
                    settingNode.Attributes.Append(knobModeAttribute);
                    settingNode.Attributes.Append(coreIccMaxAttribute);
                    settingNode.Attributes.Append(powerTimeWindowAttribute);
                    settingNode.Attributes.Append(powerMaxAttribute);
                    settingNode.Attributes.Append(shortPowerMaxAttribute);
                    settingNode.Attributes.Append(isShortPowerMaxEnabledAttribute);
                    settingNode.Attributes.Append(powerPlanAttribute);

                    string activeCoresRatioString = "";
                    foreach (var activeRatio in item.ActiveCoresRatioList)
                    {
                        if (activeCoresRatioString.Length > 0)
                        {
                            activeCoresRatioString += ",";
                        }
                        activeCoresRatioString += activeRatio.ToString();
                    }
                    // An empty ratio list writes no attribute, which reads back as an empty list.
                    if (string.IsNullOrEmpty(activeCoresRatioString) == false)
                    {
                        XmlAttribute activeCoresRatioAttribute = doc.CreateAttribute("activeCoresRatio");
                        activeCoresRatioAttribute.Value = activeCoresRatioString;
                        settingNode.Attributes.Append(activeCoresRatioAttribute);
                    }

                    configNode.AppendChild(settingNode);
                }
            }

            configListNode.AppendChild(configNode);
            rootNode.AppendChild(configListNode);
            doc.AppendChild(rootNode);
            // The directory is created if needed and the old file deleted before Save. Any I/O
            // exception is logged and reported as false rather than thrown.
            try
            {
                if (Directory.Exists(Path.GetDirectoryName(_currentModelXmlFilePath)) == false)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(_currentModelXmlFilePath));
                }

                if (File.Exists(_currentModelXmlFilePath))
                {
                    File.Delete(_currentModelXmlFilePath);
                }
                doc.Save(_currentModelXmlFilePath);
                success = true;
            }
            catch (Exception ex)
            {
                Log.WriteLine("WriteCurrentModelCpuConfigToXml: failed " + ex.Message + "\n" + ex.StackTrace);
            }

            return success;
        }

        /// <summary>
        /// Does not return null. The order matters: load the cache file while the cache is empty,
        /// refresh the hardware strings, drop a cache that no longer matches them, load the
        /// all-models list only when needed, then compare versions. hasReloadNewVersion is true
        /// only when isReloadXmlFile is set and a match is found in the all-models list.
        /// </summary>
        public static CpuConfiguration GetCurrentModelCpuConfig(Boolean isReloadXmlFile, out Boolean hasReloadNewVersion)
        {
            hasReloadNewVersion = false;

            // load one-time per OCFanKnobSvc process lifetime
            if (_currentModelCpuConfig == null)
            {
                // After the first call the cache is never null again, because the fallback below
                // fills it. This file read therefore happens once per process, unless a hardware
                // mismatch clears the cache.
                _currentModelCpuConfig = LoadCurrentModelCpuConfigFromXml();
            }

            // Uppercased so that the Contains checks below compare against the uppercased XML
            // names without regard to letter case.
            _modelName = RegistryUtility.GetWmiHookKeyValue("ModelName");
            _modelName = _modelName.ToUpperInvariant();

            _chipsetInfo = RegistryUtility.GetWmiHookKeyValue("ChipSetInfo");
            _chipsetInfo = _chipsetInfo.ToUpperInvariant();

            _cpuFullName = RegistryUtility.GetWmiHookKeyValue("FullCpuName");
            _cpuFullName = _cpuFullName.ToUpperInvariant();

            // The mismatch check runs only when both model and CPU strings are known; if either is
            // blank, the cached config is kept as is.
            if (_currentModelCpuConfig != null && string.IsNullOrWhiteSpace(_modelName) == false && string.IsNullOrWhiteSpace(_cpuFullName) == false)
            {
                // Matching is by containment: a cached model name "ABC" stays valid for a registry
                // model "XYZ ABC 2". An empty cached name is contained in any string, so it always
                // matches.
                if (_modelName.Contains(_currentModelCpuConfig.ModelName.ToUpperInvariant()) == false ||
                    _cpuFullName.Contains(_currentModelCpuConfig.CpuName.ToUpperInvariant()) == false ||
                    (string.IsNullOrWhiteSpace(_chipsetInfo) == false && _chipsetInfo.Contains(_currentModelCpuConfig.ChipsetInfo.ToUpperInvariant()) == false))
                {
                    Log.WriteLine("CpuDataProcedure.GetCurrentModelCpuConfig: cleanup current config because hardware changed modelName=" + _modelName + " chipsetInfo=" + _chipsetInfo + " cpuFullName=" + _cpuFullName);
                    _currentModelCpuConfig = null;
                    _currentModelConfigVersion = new Version(0, 0, 0, 0);
                }
            }

            if (_currentModelCpuConfig == null || isReloadXmlFile == true)
            {
                _allModelsCpuConfigList = LoadAllModelsCpuConfigListFromXml();
            }

            // return xml(current) config
            if (_currentModelCpuConfig != null && _currentModelConfigVersion >= _allModelsConfigVersion)
            {
                return _currentModelCpuConfig;
            }

            // find current model config in xml(all)
            CpuConfiguration findSingleModelResult = null;

            // Both the XML model name and the XML CPU name must be contained in the registry
            // strings.
            var linqResult = _allModelsCpuConfigList.Where(data => _modelName.Contains(data.ModelName.ToUpperInvariant()) && _cpuFullName.Contains(data.CpuName.ToUpperInvariant()));
            if (string.IsNullOrWhiteSpace(_chipsetInfo) == false)
            {
                // The chipset filter applies only when the registry chipset string is not blank;
                // otherwise entries match on model and CPU name alone.
                linqResult = linqResult.Where(data => _chipsetInfo.Contains(data.ChipsetInfo.ToUpperInvariant()));
            }

            FanCoolerType findCoolerType = FanDataProcedure.GetCurrentModelCoolerType(_modelName, _chipsetInfo, null);
            // Flag test: an entry qualifies when its CoolerType has every bit of the machine's
            // type. Machine bits 0b01 against entry bits 0b11 give 0b01 and match; against 0b10
            // they give 0 and do not. A machine type of zero matches every entry.
            linqResult = linqResult.Where(data => findCoolerType == (findCoolerType & data.CoolerType));
            if (linqResult.Count() > 0)
            {
                // When several entries qualify, the first in file order wins.
                findSingleModelResult = linqResult.First();
            }

            if (findSingleModelResult != null)
            {
                _currentModelCpuConfig = findSingleModelResult;
                _currentModelConfigVersion = _allModelsConfigVersion;
                // Persists the pick with the all-models version, so the next process returns it
                // without searching; the write's result is not checked.
                WriteCurrentModelCpuConfigToXml(_currentModelCpuConfig, _currentModelConfigVersion);
                if (isReloadXmlFile == true)
                {
                    hasReloadNewVersion = true;
                }
            }

            // Reached with a null cache only when no cache existed and no entry matched. If a
            // cache existed but a newer all-models file has no match, the older cache is kept and
            // returned.
            if (_currentModelCpuConfig == null)
            {
                _currentModelCpuConfig = new CpuConfiguration(_modelName, _chipsetInfo, _cpuFullName, null, null, FanCoolerType.All, new List<CpuSetting>());
                // With this version the empty config ties with any all-models list of revision 0
                // and beats it on later runs; only a higher revision replaces it.
                _currentModelConfigVersion = new Version(0, 0, 1, 0);
                if (string.IsNullOrWhiteSpace(_modelName) == false && string.IsNullOrWhiteSpace(_cpuFullName) == false)
                {
                    WriteCurrentModelCpuConfigToXml(_currentModelCpuConfig, _currentModelConfigVersion);
                }
                else
                {
                    // Without a model or CPU name the fallback is not persisted, and any old cache
                    // file is deleted.
                    WriteCurrentModelCpuConfigToXml(null, null);
                }
            }

            Log.WriteLine("CpuDataProcedure.GetCurrentModelCpuConfig: modelName=" + _modelName + " chipsetInfo=" + _chipsetInfo + " cpuFullName=" + _cpuFullName + " settingListCount=" + _currentModelCpuConfig.SettingList.Count);
            return _currentModelCpuConfig;
        }

        /// <summary>
        /// Stores each value as a DWORD of thousandths, so a PowerMax of 125.5 in Gaming mode
        /// becomes 125500 under CpuKnobGamingPowerMax. The cast truncates, so 1.2345 becomes 1234.
        /// success is overwritten by every write, so it reports only the last one:
        /// ActiveCoresRatioList when the list is non-empty, otherwise PowerPlanType.
        /// </summary>
        public static Boolean SetCpuSettingToRegistry(CpuSetting setting)
        {
            bool success = false;
            if (setting == null)
            {
                return success;
            }

            // Value names are built from the enum member's name, so renaming a CpuKnobMode member
            // changes which registry values are read and written.
            string keyPrefixString = "CpuKnob" + setting.KnobMode.ToString();
            success = RegistryUtility.SetOCFanKnobKeyValue(keyPrefixString + "CoreIccMax", (int)(setting.ProcessorCoreIccMax * 1000), RegistryValueKind.DWord, @"\");
            success = RegistryUtility.SetOCFanKnobKeyValue(keyPrefixString + "PowerTimeWindow", (int)(setting.TurboBoostPowerTimeWindow * 1000), RegistryValueKind.DWord, @"\");
            success = RegistryUtility.SetOCFanKnobKeyValue(keyPrefixString + "PowerMax", (int)(setting.TurboBoostPowerMax * 1000), RegistryValueKind.DWord, @"\");
            success = RegistryUtility.SetOCFanKnobKeyValue(keyPrefixString + "ShortPowerMax", (int)(setting.TurboBoostShortPowerMax * 1000), RegistryValueKind.DWord, @"\");
            success = RegistryUtility.SetOCFanKnobKeyValue(keyPrefixString + "IsShortPowerMaxEnabled", (setting.IsTurboBoostShortPowerMaxEnabled == true) ? (1) : (0), RegistryValueKind.DWord, @"\");
            success = RegistryUtility.SetOCFanKnobKeyValue(keyPrefixString + "PowerPlanType", (int)setting.PowerPlan, RegistryValueKind.DWord, @"\");

            // activeCoresStringRatio
            string activeCoresStringRatio = "";
            foreach (var item in setting.ActiveCoresRatioList)
            {
                if (activeCoresStringRatio.Length == 0)
                {
                    activeCoresStringRatio += item.ToString();
                }
                else
                {
                    activeCoresStringRatio += "," + item.ToString();
                }
            }
            // An empty list writes nothing, so a ratio list stored earlier stays in the registry.
            if (activeCoresStringRatio.Length > 0)
            {
                success = RegistryUtility.SetOCFanKnobKeyValue(keyPrefixString + "ActiveCoresRatioList", activeCoresStringRatio, RegistryValueKind.String, @"\");
            }
            return success;
        }

        /// <summary>
        /// Reads the values written by SetCpuSettingToRegistry and divides them by 1000. CoreIccMax
        /// and PowerMax below 1000 (1.0) and PowerTimeWindow below 250 (0.25) are ignored and stay
        /// 0, so a stored 500 for PowerMax reads back as 0. ShortPowerMax is taken at any value.
        /// Absent values keep the defaults set here.
        /// </summary>
        public static CpuSetting GetCpuSettingFromRegistry(CpuKnobMode knobMode)
        {
            string keyPrefixString = "CpuKnob" + knobMode.ToString();
            double coreIccMax = (double)0;
            double powerTimeWindow = (double)0;
            double powerMax = (double)0;
            double shortPowerMax = (double)0;
            bool isShortPowerMaxEnabled = false;
            PowerPlanType powerPlan = PowerPlanType.Default;

            object keyValue = null;
            RegistryUtility.GetOCFanKnobKeyValue(keyPrefixString + "CoreIccMax", out keyValue, RegistryValueKind.DWord, @"\");
            if (keyValue != null && (int)keyValue >= 1000)
            {
                coreIccMax = (int)keyValue / 1000.0;
            }

            RegistryUtility.GetOCFanKnobKeyValue(keyPrefixString + "PowerTimeWindow", out keyValue, RegistryValueKind.DWord, @"\");
            if (keyValue != null && (int)keyValue >= 250)
            {
                powerTimeWindow = (int)keyValue / 1000.0;
            }

            RegistryUtility.GetOCFanKnobKeyValue(keyPrefixString + "PowerMax", out keyValue, RegistryValueKind.DWord, @"\");
            if (keyValue != null && (int)keyValue >= 1000)
            {
                powerMax = (int)keyValue / 1000.0;
            }

            RegistryUtility.GetOCFanKnobKeyValue(keyPrefixString + "ShortPowerMax", out keyValue, RegistryValueKind.DWord, @"\");
            if (keyValue != null)
            {
                shortPowerMax = (int)keyValue / 1000.0;
            }

            RegistryUtility.GetOCFanKnobKeyValue(keyPrefixString + "IsShortPowerMaxEnabled", out keyValue, RegistryValueKind.DWord, @"\");
            if (keyValue != null)
            {
                // Only exactly 1 counts as enabled; any other stored number reads as false.
                isShortPowerMaxEnabled = ((int)keyValue == 1);
            }

            RegistryUtility.GetOCFanKnobKeyValue(keyPrefixString + "PowerPlanType", out keyValue, RegistryValueKind.DWord, @"\");
            if (keyValue != null)
            {
                // The cast accepts any integer, including numbers that match no named
                // PowerPlanType member.
                powerPlan = (PowerPlanType)(int)keyValue;
            }

            List<uint> activeCoresRatioList = new List<uint>();
            RegistryUtility.GetOCFanKnobKeyValue(keyPrefixString + "ActiveCoresRatioList", out keyValue, RegistryValueKind.String, @"\");
            if (keyValue != null)
            {
                // UInt32.Parse throws on a piece that is not a number, so a stored "45,,43" or an
                // empty string makes this method throw instead of returning.
                foreach (var item in ((string)keyValue).Split(','))
                {
                    activeCoresRatioList.Add(UInt32.Parse(item));
                }
            }

            return new CpuSetting(knobMode, coreIccMax, powerTimeWindow, powerMax, shortPowerMax, isShortPowerMaxEnabled, powerPlan) { ActiveCoresRatioList = activeCoresRatioList };
        }

        /// <summary>
        /// Writes only the ratio list, joined with commas, so 45 and 44 become "45,44". A null or
        /// empty list writes nothing and returns false, leaving the stored value unchanged.
        /// </summary>
        public static Boolean SetActiveCoresRatioToRegistry(CpuKnobMode knobMode, List<uint> activeCoresRatioList)
        {
            bool success = false;
            if (activeCoresRatioList == null || activeCoresRatioList.Count == 0)
            {
                return success;
            }

            string keyPrefixString = "CpuKnob" + knobMode.ToString();

            // activeCoresStringRatio
            string activeCoresStringRatio = "";
            foreach (var item in activeCoresRatioList)
            {
                if (activeCoresStringRatio.Length == 0)
                {
                    activeCoresStringRatio += item.ToString();
                }
                else
                {
                    activeCoresStringRatio += "," + item.ToString();
                }
            }
            if (activeCoresStringRatio.Length > 0)
            {
                success = RegistryUtility.SetOCFanKnobKeyValue(keyPrefixString + "ActiveCoresRatioList", activeCoresStringRatio, RegistryValueKind.String, @"\");
            }
            return success;
        }

        /// <summary>
        /// Returns an empty list when the value is absent. It uses the same parsing as
        /// GetCpuSettingFromRegistry, so a malformed string throws.
        /// </summary>
        public static List<uint> GetActiveCoresRatioFromRegistry(CpuKnobMode knobMode)
        {
            string keyPrefixString = "CpuKnob" + knobMode.ToString();

            object keyValue = null;
            List<uint> activeCoresRatioList = new List<uint>();
            RegistryUtility.GetOCFanKnobKeyValue(keyPrefixString + "ActiveCoresRatioList", out keyValue, RegistryValueKind.String, @"\");
            if (keyValue != null)
            {
                foreach (var item in ((string)keyValue).Split(','))
                {
                    activeCoresRatioList.Add(UInt32.Parse(item));
                }
            }

            return activeCoresRatioList;
        }

        /// <summary>
        /// Writes the same PowerPlanType value that SetCpuSettingToRegistry writes, so whichever
        /// call runs last sets the plan for that mode.
        /// </summary>
        public static Boolean SetPowerPlanToRegistry(CpuKnobMode knobMode, PowerPlanType powerPlan)
        {
            return RegistryUtility.SetOCFanKnobKeyValue("CpuKnob" + knobMode.ToString() + "PowerPlanType", (int)powerPlan, RegistryValueKind.DWord, @"\");
        }

        /// <summary>
        /// Returns PowerPlanType.Default when the value is absent; a stored number is cast without
        /// a range check.
        /// </summary>
        public static PowerPlanType GetPowerPlanFromRegistry(CpuKnobMode knobMode)
        {
            string keyPrefixString = "CpuKnob" + knobMode.ToString();

            PowerPlanType powerPlan = PowerPlanType.Default;
            object keyValue = null;
            RegistryUtility.GetOCFanKnobKeyValue(keyPrefixString + "PowerPlanType", out keyValue, RegistryValueKind.DWord, @"\");
            if (keyValue != null)
            {
                powerPlan = (PowerPlanType)(int)keyValue;
            }

            return powerPlan;
        }
    }
}
