/*
 * Loads per-model fan configurations from an XML catalogue shipped beside the program and picks
 * the entry that fits the detected hardware. It also keeps the chosen entry in a single-model XML
 * cache under the common application data folder, and stores custom fan curves as registry values.
 * GetCurrentModelFanConfig drives the flow. It reads model, chipset and CPU names from the
 * registry and drops a cached choice that no longer fits. It reloads the catalogue, filters it by
 * model, CPU, chipset, cooler and GPU, then writes the winner to the cache file. Detected hardware
 * and the selected config live in static fields shared by these steps, and none of them is
 * synchronised.
 */
using IntelOverclockingSDK;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace OCFanKnobLibrary
{
    public static class FanDataProcedure
    {
        #region AllModels fan config function

        // Private memeber

        // XML file's path
        private static List<FanConfiguration> _allModelsFanConfigList = null;
        /// <summary>
        /// Config chosen for this machine; a non-null value lets GetCurrentModelFanConfig return
        /// early instead of searching the catalogue again.
        /// </summary>
        private static FanConfiguration _currentModelFanConfig = null;
        /// <summary>
        /// Catalogue of all models, read from the application's base directory.
        /// </summary>
        private static String _allModelsXmlFilePath = AppDomain.CurrentDomain.BaseDirectory + @"\FanConfig.xml";
        /// <summary>
        /// Single-model cache file, rewritten or deleted by WriteCurrentModelFanConfigToXml.
        /// </summary>
        private static String _currentModelXmlFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\MSI\OCFanKnob\FanConfig_CurrentModel.xml";
        private static Version _allModelsConfigVersion = new Version(0, 0, 0, 0);
        /// <summary>
        /// Version tied to _currentModelFanConfig. A cached config is kept only while this is at
        /// least _allModelsConfigVersion.
        /// </summary>
        private static Version _currentModelConfigVersion = new Version(0, 0, 0, 0);

        /// <summary>
        /// Parse XmlElement to FanConfiguration object
        /// </summary>
        /// <param name="configElement"> xml element </param>
        /// <param name="failedString"> parsing errors are appended to this string </param>
        private static FanConfiguration parseFanConfigFromXmlElement(XmlElement configElement, ref String failedString)
        {
            // Enum attributes that are missing or empty fail TryParse without adding an error, so
            // the matching property keeps the value FanConfiguration starts with. Enum.TryParse
            // also accepts numeric text and comma-joined flag names.
            FanConfiguration fanConfig = new FanConfiguration();
            // FanConfig attributes
            fanConfig.ModelName = configElement.GetAttribute("modelName");
            fanConfig.ChipsetInfo = configElement.GetAttribute("chipsetInfo");
            String cpuType = configElement.GetAttribute("cpuType");
            FanCpuType fanCpuType = FanCpuType.All;
            if (Enum.TryParse<FanCpuType>(cpuType, out fanCpuType))
            {
                fanConfig.CpuType = fanCpuType;
            }
            else if (!String.IsNullOrWhiteSpace(cpuType))
            {
                // Errors only accumulate in failedString here. Nothing stops until the first
                // FanInfo or FanCurve child checks the string, so a bad top-level attribute also
                // cuts off parsing of the child elements.
                failedString += "cpuType=<format> invalid!\r\n";
            }
            String coolerType = configElement.GetAttribute("coolerType");
            FanCoolerType fanCoolerType = FanCoolerType.All;
            if (Enum.TryParse<FanCoolerType>(coolerType, out fanCoolerType))
            {
                fanConfig.CoolerType = fanCoolerType;
            }
            else if (!String.IsNullOrWhiteSpace(coolerType))
            {
                failedString += "coolerType=<format> invalid!\r\n";
            }
            String ioControllerName = configElement.GetAttribute("ioController");
            // Names are compared case-sensitively. NCT5565D and NCT5563D create the same
            // controller object as NCT6795D. Any other value, including a missing attribute, is
            // reported as invalid.
            if (ioControllerName.Equals("NCT6685D"))
            {
                fanConfig.IOController = new IOControllerNCT6685D();
            }
            else if (ioControllerName.Equals("NCT6795D"))
            {
                fanConfig.IOController = new IOControllerNCT6795D();
            }
            else if (ioControllerName.Equals("NCT5565D"))
            {
                fanConfig.IOController = new IOControllerNCT6795D();
            }
            else if (ioControllerName.Equals("NCT5563D"))
            {
                fanConfig.IOController = new IOControllerNCT6795D();
            }
            else
            {
                failedString += "ioController=<format> invalid!\r\n";
            }
            // No error is recorded for an unparseable defaultKnobMode; the property just keeps its
            // initial value.
            String defaultKnobMode = configElement.GetAttribute("defaultKnobMode");
            FanKnobMode fanKnobMode = FanKnobMode.Gaming;
            if (Enum.TryParse<FanKnobMode>(defaultKnobMode, out fanKnobMode))
            {
                fanConfig.DefaultKnobMode = fanKnobMode;
            }

            // Children are handled in document order, so FanInfoList and FanCurveList keep the XML
            // order. Text and comment nodes are skipped.
            foreach (Object node in configElement.ChildNodes)
            {
                if (node is XmlElement)
                {
                    XmlElement element = node as XmlElement;

                    // FanInfo element
                    if (element.Name.Equals("FanInfo"))
                    {
                        FanInfo info = new FanInfo();
                        String nameType = element.GetAttribute("nameType");
                        FanNameType fanNameType = FanNameType.Cpu;
                        if (Enum.TryParse<FanNameType>(nameType, out fanNameType))
                        {
                            info.NameType = fanNameType;
                        }
                        else
                        {
                            failedString += "nameType=<format> invalid!\r\n";
                        }
                        // A missing indexList attribute comes back as an empty string, which
                        // splits into one empty entry that fails TryParse. A FanInfo without
                        // indices is therefore reported as invalid.
                        foreach (String indexName in element.GetAttribute("indexList").Split(new Char[] { ',' }))
                        {
                            String name = indexName.Trim();
                            FanIndex fanIndex = FanIndex.Fan0;
                            if (Enum.TryParse<FanIndex>(name, out fanIndex))
                            {
                                info.IndexList.Add(fanIndex);
                            }
                            else
                            {
                                failedString += "index=<format> invalid!\r\n";
                            }
                        }
                        // Each entry has the form temperature_weight; for example "45_2" adds key
                        // 45 with value 2. Entries without an underscore or with non-numeric parts
                        // are skipped silently, and a repeated temperature keeps its first value.
                        foreach (String tempWeight in element.GetAttribute("temperatureWeightList").Split(new Char[] { ',' }))
                        {
                            String tempIndex = tempWeight.Trim();
                            Int16 temp = -1;
                            Int16 index = 0;
                            if (tempIndex.Contains('_') &&
                                Int16.TryParse(tempIndex.Split(new Char[] { '_' })[0], out temp) &&
                                Int16.TryParse(tempIndex.Split(new Char[] { '_' })[1], out index))
                            {
                                if (!info.TemperatureWeightList.ContainsKey(temp))
                                {
                                    info.TemperatureWeightList.Add(temp, index);
                                }
                            }
                        }

                        // failedString is shared with the caller and never cleared here. Any
                        // earlier error, even from a top-level attribute, stops the loop before
                        // this FanInfo is added.
                        if (failedString.Length > 0)
                        {
                            break;
                        }
                        else
                        {
                            fanConfig.FanInfoList.Add(info);
                        }
                    }

                    // GpuInfo element
                    if (element.Name.Equals("GpuInfo"))
                    {
                        // GpuInfo attributes are copied as text without checks, so this branch
                        // never adds to failedString. Empty values act as wildcards in
                        // PassGpuInfoFilter.
                        GpuConfiguration info = new GpuConfiguration();
                        info.VendorId = element.GetAttribute("vendorId");
                        info.DeviceId = element.GetAttribute("deviceId");
                        info.SubSystemId = element.GetAttribute("subSystemId");
                        info.SubVendorId = element.GetAttribute("subVendorId");
                        info.BiosVersion = element.GetAttribute("biosVersion");
                        fanConfig.GpuInfoList.Add(info);
                    }

                    // FanCurve element
                    if (element.Name.Equals("FanCurve"))
                    {
                        FanCurve fanCurve = new FanCurve();

                        String knobMode = element.GetAttribute("knobMode");
                        FanKnobMode nKnobMode = FanKnobMode.Gaming;
                        if (Enum.TryParse<FanKnobMode>(knobMode, out nKnobMode))
                        {
                            fanCurve.KnobMode = nKnobMode;
                        }
                        else
                        {
                            failedString += "knobMode=<format> invalid!\r\n";
                        }
                        String nameType = element.GetAttribute("nameType");
                        FanNameType nNameType = FanNameType.Cpu;
                        if (Enum.TryParse<FanNameType>(nameType, out nNameType))
                        {
                            fanCurve.NameType = nNameType;
                        }
                        else
                        {
                            failedString += "nameType=<format> invalid!\r\n";
                        }
                        // An unparseable or missing tolerance leaves TemperatureTolerance unset.
                        // WriteCurrentModelFanConfigToXml uses HasValue to decide whether to write
                        // the attribute back.
                        String temperatureTolerance = element.GetAttribute("temperatureTolerance");
                        Int16 tolerance = 0;
                        if (Int16.TryParse(temperatureTolerance, out tolerance))
                        {
                            fanCurve.TemperatureTolerance = tolerance;
                        }

                        foreach (Object pointNode in element.ChildNodes)
                        {
                            if (pointNode is XmlElement)
                            {
                                XmlElement pointElement = pointNode as XmlElement;
                                // FanCurvePoint
                                if (pointElement.Name.Equals("FanCurvePoint"))
                                {
                                    FanCurvePoint fanCurvePoint = new FanCurvePoint();
                                    String temperature = pointElement.GetAttribute("temperature");
                                    String duty = pointElement.GetAttribute("duty");
                                    // A point is added only when both attributes parse as Int16.
                                    // Otherwise it is dropped and an error is recorded, which
                                    // later keeps the whole curve out of the list.
                                    if (Int16.TryParse(temperature, out fanCurvePoint.Temperature) &&
                                        Int16.TryParse(duty, out fanCurvePoint.FanDuty))
                                    {
                                        fanCurve.PointList.Add(fanCurvePoint);
                                    }
                                    else
                                    {
                                        failedString += "FanCurvePoint temperature=<int> duty=<int> invalid!\r\n";
                                    }
                                }
                                // FanCriticalPoint
                                if (pointElement.Name.Equals("FanCriticalPoint"))
                                {
                                    // The constructor supplies fallback values. Each attribute
                                    // that fails to parse keeps the constructor's value instead of
                                    // raising an error. A later FanCriticalPoint element replaces
                                    // an earlier one.
                                    FanCriticalPoint criticalPoint = new FanCriticalPoint(99, 100, 0);
                                    String temperature = pointElement.GetAttribute("temperature");
                                    String duty = pointElement.GetAttribute("duty");
                                    String criticalTolerance = pointElement.GetAttribute("tolerance");
                                    Int16 nValue = 0;
                                    if (Int16.TryParse(temperature, out nValue))
                                    {
                                        criticalPoint.Temperature = nValue;
                                    }
                                    if (Int16.TryParse(duty, out nValue))
                                    {
                                        criticalPoint.FanDuty = nValue;
                                    }
                                    if (Int16.TryParse(criticalTolerance, out nValue))
                                    {
                                        criticalPoint.Tolerance = nValue;
                                    }
                                    fanCurve.CriticalPoint = criticalPoint;
                                }
                            }
                        }

                        // As with FanInfo, an error from anywhere earlier in this element or
                        // config ends the child loop, and the failing curve is not added.
                        if (failedString.Length > 0)
                        {
                            break;
                        }
                        else
                        {
                            fanConfig.FanCurveList.Add(fanCurve);
                        }

                    }
                }
            }

            // The config is returned even when failedString is non-empty. Callers must check the
            // string to tell whether the result is usable.
            return fanConfig;
        }

        /// <summary>
        /// Load all models FanConfig data from xml file
        /// </summary>
        /// <returns> list of parsed FanConfig; empty if loading failed </returns>
        internal static List<FanConfiguration> LoadAllModelsFanConfigListFromXml()
        {
            // Every failure path returns this list, possibly empty, and never null.
            // GetCurrentModelFanConfig relies on that when it runs LINQ over the result.
            List<FanConfiguration> fanConfigList = new List<FanConfiguration>();

            // No xml file path
            if (!File.Exists(_allModelsXmlFilePath))
            {
                return fanConfigList;
            }

            // Load all models xml file
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(_allModelsXmlFilePath);
            }
            catch (Exception ex)
            {
                Log.WriteLine("LoadAllModelsFanConfigListFromXml: ERROR!! xml loading failed " + ex.Message + "\n" + ex.StackTrace);
                return fanConfigList;
            }

            // Check xml version
            XmlElement compatibleList = null;
            Version libVersion = new Version(0, 0, 1, 0);
            foreach (Object node in doc.SelectNodes("root/FanConfigList"))
            {
                if (node is XmlElement)
                {
                    XmlElement element = node as XmlElement;
                    String version = element.GetAttribute("version");
                    Version xmlVersion = new Version();
                    // Version parse failed
                    if (!Version.TryParse(version, out xmlVersion))
                    {
                        // One unparseable version attribute aborts the whole load, even if another
                        // FanConfigList would have qualified.
                        Log.WriteLine("LoadAllModelsFanConfigListFromXml: ERROR!! xml parsing failed version=" + version);
                        return fanConfigList;
                    }
                    // Compare xml verion
                    if (libVersion.Major == xmlVersion.Major &&
                        libVersion.Minor == xmlVersion.Minor &&
                        libVersion.Build == xmlVersion.Build &&
                        libVersion.Revision <= xmlVersion.Revision)
                    {
                        libVersion = xmlVersion;
                        compatibleList = element;
                    }
                }
            }
            // Xml is not compatible
            if (compatibleList == null)
            {
                Log.WriteLine("LoadAllModelsFanConfigListFromXml: ERROR!! xml does not contain compatible version");
                return fanConfigList;
            }

            // Parse element list
            String failedString = "";
            // Configs are added until the first one reports an error. The list then holds only the
            // configs before it, and the failing config and those after it are dropped.
            foreach (Object node in compatibleList.ChildNodes)
            {
                if (node is XmlElement)
                {
                    XmlElement element = node as XmlElement;
                    FanConfiguration fanConfig = parseFanConfigFromXmlElement(element, ref failedString);
                    if (failedString.Length > 0)
                    {
                        break;
                    }
                    else
                    {
                        fanConfigList.Add(fanConfig);
                    }
                }
            }
            if (failedString.Length > 0)
            {
                Log.WriteLine("LoadAllModelsFanConfigListFromXml: ERROR!! xml parsing failed with " + failedString);
            }

            // The chosen version is recorded even after a partial parse failure. The early returns
            // above leave the previous value in place.
            _allModelsConfigVersion = libVersion;
            return fanConfigList;
        }

        /// <summary>
        /// Load current model FanConfig from xml file
        /// </summary>
        /// <returns> cache file successful load FanConfig; otherwise, null </returns>
        internal static FanConfiguration LoadCurrentModelFanConfigFromXml()
        {
            // No xml file path
            if (!File.Exists(_currentModelXmlFilePath))
            {
                return null;
            }

            // Load current model xml file
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(_currentModelXmlFilePath);
            }
            catch (Exception ex)
            {
                Log.WriteLine("LoadCurrentModelFanConfigFromXml: ERROR!! xml loading failed " + ex.Message + "\n" + ex.StackTrace);
                return null;
            }

            // Get config version
            XmlNode compatibleList = doc.SelectSingleNode("root/FanConfigList");
            // Without a FanConfigList element the version is left alone, and the FanConfig lookup
            // below then finds nothing and returns null.
            if (compatibleList != null && compatibleList is XmlElement)
            {
                XmlElement element = compatibleList as XmlElement;
                Version version = new Version();
                // Only the cache's version is stored here; the parsed config is handed back to the
                // caller and not assigned to _currentModelFanConfig.
                if (Version.TryParse(element.GetAttribute("version"), out version))
                {
                    _currentModelConfigVersion = version;
                }
                else
                {
                    Log.WriteLine("LoadCurrentModelFanConfigFromXml: ERROR!! xml parsing failed version");
                    return null;
                }
            }

            // Parse element list
            String failedString = "";
            // Only the first FanConfig in the cache file is read. Any parsing error makes the
            // method log it and return null.
            XmlNode node = doc.SelectSingleNode("root/FanConfigList/FanConfig");
            if (node != null && node is XmlElement)
            {
                FanConfiguration fanConfig = parseFanConfigFromXmlElement(node as XmlElement, ref failedString);
                if (failedString.Length == 0)
                {
                    return fanConfig;
                }
            }
            if (failedString.Length > 0)
            {
                Log.WriteLine("LoadCurrentModelFanConfigFromXml: ERROR!! xml parsing failed with " + failedString);
            }

            return null;
        }

        /// <summary>
        /// Write current model FanConfig to xml file
        /// </summary>
        /// <param name="config"> current model FanConfig; null to clear cache file </param>
        internal static bool WriteCurrentModelFanConfigToXml(FanConfiguration config, Version version)
        {
            // Returns true only after the cache file has been saved. Clearing the cache returns
            // false even when the delete succeeds.
            bool isSuccess = false;

            // Clear current model FanConfig cache file
            if (config == null || version == null)
            {
                // A null config or version deletes the cache file. The directory is created first,
                // so a later save has a place to go.
                try
                {
                    // Remove cache file
                    if (!Directory.Exists(Path.GetDirectoryName(_currentModelXmlFilePath)))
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
                    Log.WriteLine("WriteCurrentModelFanConfigToXml: failed " + ex.Message + "\n" + ex.StackTrace);
                }
                return isSuccess;
            }

            // New XmlDocument
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("root");
            XmlElement fanConfigList = doc.CreateElement("FanConfigList");
            // The version is written with Version.ToString, so LoadCurrentModelFanConfigFromXml
            // can read it back with Version.TryParse.
            XmlAttribute xmlVersion = doc.CreateAttribute("version");
            xmlVersion.Value = version.ToString();
            fanConfigList.Attributes.Append(xmlVersion);
            XmlElement fanConfig = doc.CreateElement("FanConfig");
            // Append FanConfig attributes
            XmlAttribute modelName = doc.CreateAttribute("modelName");
            XmlAttribute chipsetInfo = doc.CreateAttribute("chipsetInfo");
            XmlAttribute cpuType = doc.CreateAttribute("cpuType");
            XmlAttribute coolerType = doc.CreateAttribute("coolerType");
            XmlAttribute ioController = doc.CreateAttribute("ioController");
            XmlAttribute defaultKnobMode = doc.CreateAttribute("defaultKnobMode");
            modelName.Value = config.ModelName;
            chipsetInfo.Value = config.ChipsetInfo;
            // Enum values are written as their names, the same form parseFanConfigFromXmlElement
            // expects from Enum.TryParse.
            cpuType.Value = config.CpuType.ToString();
            coolerType.Value = config.CoolerType.ToString();
            // The controller's Name becomes the ioController attribute. On reading back, only the
            // four names tested in parseFanConfigFromXmlElement are accepted.
            ioController.Value = config.IOController.Name;
            defaultKnobMode.Value = config.DefaultKnobMode.ToString();
            fanConfig.Attributes.Append(modelName);
            fanConfig.Attributes.Append(chipsetInfo);
            fanConfig.Attributes.Append(cpuType);
            fanConfig.Attributes.Append(coolerType);
            fanConfig.Attributes.Append(ioController);
            fanConfig.Attributes.Append(defaultKnobMode);

            // Append FanInfo
            foreach (FanInfo info in config.FanInfoList)
            {
                XmlElement element = doc.CreateElement("FanInfo");
                XmlAttribute nameType = doc.CreateAttribute("nameType");
                XmlAttribute indexList = doc.CreateAttribute("indexList");
                XmlAttribute weightList = doc.CreateAttribute("temperatureWeightList");
                nameType.Value = info.NameType.ToString();
                // Indices are joined with commas and no spaces, for example "Fan0,Fan2", matching
                // the comma split used when parsing.
                String index = "";
                foreach (FanIndex fanIndex in info.IndexList)
                {
                    if (index.Length == 0)
                    {
                        index = fanIndex.ToString();
                    }
                    else
                    {
                        index += "," + fanIndex.ToString();
                    }
                }
                indexList.Value = index;
                element.Attributes.Append(nameType);
                element.Attributes.Append(indexList);
                // The weight attribute is written only when there are entries, as "key_value"
                // pairs joined by commas, for example "40_1,60_2". Parsing treats a missing
                // attribute as an empty list.
                if (info.TemperatureWeightList.Count > 0)
                {
                    String temperatureList = "";
                    foreach (KeyValuePair<Int16, Int16> temperature in info.TemperatureWeightList)
                    {
                        if (temperatureList.Length == 0)
                        {
                            temperatureList = temperature.Key.ToString() + "_" + temperature.Value.ToString();
                        }
                        else
                        {
                            temperatureList += "," + temperature.Key.ToString() + "_" + temperature.Value.ToString();
                        }
                    }
                    if (temperatureList.Length > 0)
                    {
                        weightList.Value = temperatureList;
                        element.Attributes.Append(weightList);
                    }
                }
                fanConfig.AppendChild(element);
            }

            // Append GpuInfo
            foreach (GpuConfiguration info in config.GpuInfoList)
            {
                XmlElement element = doc.CreateElement("GpuInfo");
                XmlAttribute vendorId = doc.CreateAttribute("vendorId");
                XmlAttribute deviceId = doc.CreateAttribute("deviceId");
                XmlAttribute subSystemId = doc.CreateAttribute("subSystemId");
                XmlAttribute subVendorId = doc.CreateAttribute("subVendorId");
                XmlAttribute biosVersion = doc.CreateAttribute("biosVersion");
                vendorId.Value = info.VendorId;
                deviceId.Value = info.DeviceId;
                subSystemId.Value = info.SubSystemId;
                subVendorId.Value = info.SubVendorId;
                biosVersion.Value = info.BiosVersion;
                element.Attributes.Append(vendorId);
                element.Attributes.Append(deviceId);
                element.Attributes.Append(subSystemId);
                element.Attributes.Append(subVendorId);
                element.Attributes.Append(biosVersion);
                fanConfig.AppendChild(element);
            }

            // Append FanCurve
            foreach (FanCurve fanCurve in config.FanCurveList)
            {
                // Custom curves are left out of the cache file; they are kept in the registry
                // through SetFanCurveToRegistry.
                if (fanCurve.KnobMode == FanKnobMode.Custom)
                {
                    continue;
                }

                XmlElement element = doc.CreateElement("FanCurve");
                XmlAttribute knobMode = doc.CreateAttribute("knobMode");
                XmlAttribute nameType = doc.CreateAttribute("nameType");
                knobMode.Value = fanCurve.KnobMode.ToString();
                nameType.Value = fanCurve.NameType.ToString();
                element.Attributes.Append(knobMode);
                element.Attributes.Append(nameType);
                if (fanCurve.TemperatureTolerance.HasValue)
                {
                    XmlAttribute temperatureTolerance = doc.CreateAttribute("temperatureTolerance");
                    temperatureTolerance.Value = fanCurve.TemperatureTolerance.ToString();
                    element.Attributes.Append(temperatureTolerance);
                }

                foreach (FanCurvePoint point in fanCurve.PointList)
                {
                    XmlElement elementPoint = doc.CreateElement("FanCurvePoint");
                    XmlAttribute attributeTemperature = doc.CreateAttribute("temperature");
                    XmlAttribute attributeDuty = doc.CreateAttribute("duty");
                    attributeTemperature.Value = point.Temperature.ToString();
                    attributeDuty.Value = point.FanDuty.ToString();
                    elementPoint.Attributes.Append(attributeTemperature);
                    elementPoint.Attributes.Append(attributeDuty);
                    element.AppendChild(elementPoint);
                }

                if (fanCurve.CriticalPoint != null)
                {
                    XmlElement elementPoint = doc.CreateElement("FanCriticalPoint");
                    XmlAttribute attributeTemperature = doc.CreateAttribute("temperature");
                    XmlAttribute attributeDuty = doc.CreateAttribute("duty");
                    XmlAttribute attributeTolerance = doc.CreateAttribute("tolerance");
                    attributeTemperature.Value = fanCurve.CriticalPoint.Temperature.ToString();
                    attributeDuty.Value = fanCurve.CriticalPoint.FanDuty.ToString();
                    attributeTolerance.Value = fanCurve.CriticalPoint.Tolerance.ToString();
                    elementPoint.Attributes.Append(attributeTemperature);
                    elementPoint.Attributes.Append(attributeDuty);
                    elementPoint.Attributes.Append(attributeTolerance);
                    element.AppendChild(elementPoint);
                }

                fanConfig.AppendChild(element);
            }

            // Save to xml
            fanConfigList.AppendChild(fanConfig);
            root.AppendChild(fanConfigList);
            doc.AppendChild(root);
            // The old file is deleted before saving, and the directory is created if needed. Any
            // IO error is logged and leaves isSuccess false.
            try
            {
                if (!Directory.Exists(Path.GetDirectoryName(_currentModelXmlFilePath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(_currentModelXmlFilePath));
                }
                if (File.Exists(_currentModelXmlFilePath))
                {
                    File.Delete(_currentModelXmlFilePath);
                }
                doc.Save(_currentModelXmlFilePath);
                isSuccess = true;
            }
            catch (Exception ex)
            {
                Log.WriteLine("WriteCurrentModelFanConfigToXml: failed " + ex.Message + "\n" + ex.StackTrace);
            }

            return isSuccess;
        }

        #endregion

        #region Function of parsing model name and get FanConfiguration object

        /// <summary>
        /// Returns the config for the detected hardware, or null when nothing matches and no
        /// earlier choice is cached. hasReloadNewVersion is true only when isReloadXmlFile was set
        /// and a config was selected and written to the cache. The hardware fields set here are
        /// read later by the LINQ filters below.
        /// </summary>
        internal static FanConfiguration GetCurrentModelFanConfig(bool isReloadXmlFile, out Boolean hasReloadNewVersion)
        {
            hasReloadNewVersion = false;

            _modelName = RegistryUtility.GetWmiHookKeyValue("ModelName");
            _modelName = _modelName.ToUpperInvariant();
            _chipsetInfo = RegistryUtility.GetWmiHookKeyValue("ChipSetInfo");
            _chipsetInfo = _chipsetInfo.ToUpperInvariant();
            _cpuName = RegistryUtility.GetWmiHookKeyValue("CpuName");
            // Only the exact CPU names "i7k" and "i5k" count as K-series. Any other value,
            // including an empty one, is treated as Normal.
            if (_cpuName.Equals("i7k") || _cpuName.Equals("i5k"))
            {
                _cpuType = FanCpuType.KSeries;
            }
            else
            {
                _cpuType = FanCpuType.Normal;
            }

            // Hardware no longer matches the current model fan config
            // Need to clear previous fetched config
            if (_currentModelFanConfig != null && !String.IsNullOrWhiteSpace(_modelName) &&
                (!_modelName.Contains(_currentModelFanConfig.ModelName.ToUpperInvariant()) ||
                 (_cpuType & _currentModelFanConfig.CpuType) != _cpuType ||
                 String.IsNullOrWhiteSpace(_chipsetInfo) ||
                 !_chipsetInfo.Contains(_currentModelFanConfig.ChipsetInfo)))
            {
                Log.WriteLine("FanDataProcedure.GetCurrentModelFanConfig: cleanup current config because hardware changed modelName=" + _modelName
                    + " chipsetInfo=" + _chipsetInfo + " cpuType=" + _cpuType.ToString());
                _currentModelFanConfig = null;
                _currentModelConfigVersion = new Version(0, 0, 0, 0);
            }

            // Without isReloadXmlFile, a cached config keeps the catalogue list and
            // _allModelsConfigVersion from the last load.
            if(_currentModelFanConfig == null || isReloadXmlFile)
            {
                // Load all models FanConfig from xml file
                _allModelsFanConfigList = LoadAllModelsFanConfigListFromXml();
            }

            // If current model FanConfig is not null
            // and the version is greater than or equal to all models FanConfig version ; return current model FanConfig
            if (_currentModelFanConfig != null && _currentModelConfigVersion >= _allModelsConfigVersion)
            {
                return _currentModelFanConfig;
            }

            // Get default FanConfig
            FanConfiguration fanConfig2 = null;

            // First filter: the detected model name must contain the entry's ModelName
            // (case-insensitive), and the entry's CpuType must include every bit of the detected
            // CPU type. The query is deferred and runs when Count() or First() enumerates it.
            IEnumerable<FanConfiguration> fanConfigL0 = _allModelsFanConfigList.Where(data =>
            {
                return _modelName.Contains(data.ModelName.ToUpperInvariant()) &&
                    (_cpuType & data.CpuType) == _cpuType;
            });
            // Entries with a chipset must match by substring. Only when none match are entries
            // without any chipset used instead, so a specific chipset entry always beats a generic
            // one.
            IEnumerable<FanConfiguration> fanConfigL1 = fanConfigL0.Where(data =>
                {
                    return !String.IsNullOrEmpty(data.ChipsetInfo) && !String.IsNullOrEmpty(_chipsetInfo) &&
                        _chipsetInfo.Contains(data.ChipsetInfo.ToUpperInvariant());
                });
            if (fanConfigL1.Count() == 0) // try configs without chipset info
            {
                fanConfigL1 = fanConfigL0.Where(data =>
                {
                    return String.IsNullOrEmpty(data.ChipsetInfo);
                });
            }

            // The cooler type must be assigned before the next filter is enumerated, because its
            // lambda reads the static _coolerType field at enumeration time.
            _coolerType = GetCurrentModelCoolerType(_modelName, _chipsetInfo);
            fanConfigL1 = fanConfigL1.Where(data =>
                {
                    return (_coolerType & data.CoolerType) == _coolerType;
                });
            fanConfigL1 = PassGpuInfoFilter(fanConfigL1);

            // When several entries survive, the first in catalogue order wins.
            if (fanConfigL1.Count() > 0)
            {
                fanConfig2 = fanConfigL1.First();
            }

            // A new selection takes the catalogue's version, so the early-return test above holds
            // on later calls until the catalogue gains a higher revision or the hardware changes.
            if (fanConfig2 != null)
            {
                _currentModelFanConfig = fanConfig2;
                _currentModelConfigVersion = _allModelsConfigVersion;
                WriteCurrentModelFanConfigToXml(_currentModelFanConfig, _currentModelConfigVersion);
                if (isReloadXmlFile)
                {
                    hasReloadNewVersion = true;
                }

                Log.WriteLine("FanConfig: " + _currentModelFanConfig.ModelName + ", " + _currentModelFanConfig.ChipsetInfo + ", "
                    + _currentModelFanConfig.CpuType.ToString() + ", " + _currentModelFanConfig.CoolerType.ToString() + ", " + _currentModelFanConfig.IOController.Name);
                foreach (GpuConfiguration device in _currentModelFanConfig.GpuInfoList)
                {
                    Log.WriteLine("FanConfig: GpuInfo=" + device.VendorId + "," + device.DeviceId + "," +
                        device.SubSystemId + "," + device.SubVendorId + "," + device.BiosVersion);
                }

                // info is reset for each FanInfo and keeps a trailing comma, for example
                // "Cpu=Fan0,Fan1,".
                String info = "";
                foreach (FanInfo node in _currentModelFanConfig.FanInfoList)
                {
                    info = node.NameType.ToString() + "=";
                    foreach (FanIndex index in node.IndexList)
                    {
                        info += index.ToString() + ",";
                    }
                    Log.WriteLine("FanConfig: " + info);
                }
            }

            // If no new match is found but a cached config with an older version survived the
            // hardware check, that older config is returned and this message is not logged.
            if (_currentModelFanConfig == null)
            {
                Log.WriteLine("Model not support fan knob: " + _modelName + ", " + _chipsetInfo + ", " + _cpuType + ", " + _coolerType);
            }
            return _currentModelFanConfig;
        }

        /// <summary>
        /// When no entry carries GpuInfo, the input is returned unchanged. Otherwise the result is
        /// either one GPU entry matching an installed GPU, or only the entries that have no
        /// GpuInfo. GPU-specific entries that do not match are dropped.
        /// </summary>
        internal static IEnumerable<FanConfiguration> PassGpuInfoFilter(IEnumerable<FanConfiguration> fanConfigList)
        {
            IEnumerable<FanConfiguration> fanConfigListL1 = fanConfigList.Where(data =>
                {
                    return data.GpuInfoList.Count > 0;
                });

            if (fanConfigListL1.Count() == 0)
            {
                return fanConfigList;
            }

            // GPU monitors are only queried when some entry needs a GPU match, which avoids the
            // hardware query for most models.
            List<GpuStatusMonitor> monitorList = GpuStatusMonitor.GetAllStatusMonitorList(false);
            IEnumerable<FanConfiguration> fanConfigListL2 = null;

            foreach (GpuStatusMonitor monitor in monitorList)
            {
                Log.WriteLine("FanDataProcedure get GPU monitor: " + monitor.VendorId + "," + monitor.DeviceId + "," + monitor.SubSystemId
                    + "," + monitor.SubVendorId + "," + monitor.BiosVersion);
                // BIOS versions are normalised by removing dots, uppercasing, and keeping the
                // first four and last two characters when longer than six. For example
                // "86.04.1A.00.5B" becomes "86041A005B" and then "86045B".
                String monitorBiosVersion = String.IsNullOrEmpty(monitor.BiosVersion) ? "" : monitor.BiosVersion.Replace(".", "").ToUpperInvariant();
                if (monitorBiosVersion.Length > 6)
                {
                    monitorBiosVersion = monitorBiosVersion.Substring(0, 4) + monitorBiosVersion.Substring(monitorBiosVersion.Length - 2, 2);
                }

                foreach (FanConfiguration config in fanConfigListL1)
                {
                    foreach (GpuConfiguration gpu in config.GpuInfoList)
                    {
                        String gpuBiosVersion = String.IsNullOrEmpty(gpu.BiosVersion) ? "" : gpu.BiosVersion.Replace(".", "").ToUpperInvariant();
                        if (gpuBiosVersion.Length > 6)
                        {
                            gpuBiosVersion = gpuBiosVersion.Substring(0, 4) + gpuBiosVersion.Substring(gpuBiosVersion.Length - 2, 2);
                        }

                        // Empty config fields act as wildcards, and the monitor's IDs must contain
                        // the config's uppercased IDs. An empty BIOS version on either side
                        // matches any version.
                        if ((String.IsNullOrEmpty(gpu.VendorId) || monitor.VendorId.Contains(gpu.VendorId.ToUpperInvariant())) &&
                            (String.IsNullOrEmpty(gpu.DeviceId) || monitor.DeviceId.Contains(gpu.DeviceId.ToUpperInvariant())) &&
                            (String.IsNullOrEmpty(gpu.SubSystemId) || monitor.SubSystemId.Contains(gpu.SubSystemId.ToUpperInvariant())) &&
                            (String.IsNullOrEmpty(gpu.SubVendorId) || monitor.SubVendorId.Contains(gpu.SubVendorId.ToUpperInvariant())) &&
                            (String.IsNullOrEmpty(gpuBiosVersion) || String.IsNullOrEmpty(monitorBiosVersion) || monitorBiosVersion.Contains(gpuBiosVersion)))
                        {
                            Log.WriteLine("FanDataProcedure find GPU match: " + gpu.VendorId + "," + gpu.DeviceId + "," + gpu.SubSystemId
                                + "," + gpu.SubVendorId + "," + gpu.BiosVersion);
                            // Monitors form the outer loop and entries the inner one. The first
                            // pair that matches ends all three loops, so later matches are
                            // ignored.
                            fanConfigListL2 = new List<FanConfiguration> { config };
                            break;
                        }
                    }
                    if (fanConfigListL2 != null)
                    {
                        break;
                    }
                }
                if (fanConfigListL2 != null)
                {
                    break;
                }
            }

            if (fanConfigListL2 != null)
            {
                return fanConfigListL2;
            }
            // Try to get GpuInfo=0 configuration
            return fanConfigList.Where(data =>
                {
                    return data.GpuInfoList.Count == 0;
                });
        }

        #endregion

        // Get cooler type of current model, for some models by reading fan rpm from hardware
        internal static FanCoolerType GetCurrentModelCoolerType(String modelName, String chipsetInfo, IIOController ioController = null)
        {
            FanCoolerType coolerType = FanCoolerType.All;
            if (String.IsNullOrWhiteSpace(modelName))
            {
                return coolerType;
            }

            // A B913 model needs a Z270 chipset to get this check. For other chipsets it falls
            // through to the B905 test and usually ends as All.
            if (modelName.Contains("B913") && chipsetInfo.Contains("Z270"))
            {
                if (ioController == null)
                {
                    // When no controller is passed in, a new NCT6795D controller is created for
                    // this single read.
                    ioController = new IOControllerNCT6795D();
                }
                Int16 rpm = 0;
                // Fan index 0 spinning means Water. A failed read or a zero RPM means Air.
                if (ioController.GetFanRpmByFanIndex(0, out rpm) && rpm > 0)
                {
                    coolerType = FanCoolerType.Water;
                }
                else
                {
                    coolerType = FanCoolerType.Air;
                }
            }
            else if (modelName.Contains("B905"))
            {
                // For B905 the chipset alone decides: Z170 means Water and anything else means
                // Air, with no hardware read.
                if (chipsetInfo.Contains("Z170"))
                {
                    coolerType = FanCoolerType.Water;
                }
                else
                {
                    coolerType = FanCoolerType.Air;
                }
            }
            return coolerType;
        }

        /// <summary>
        /// Hardware detected by the last GetCurrentModelFanConfig call. The deferred filters there
        /// read these fields, so their values must be set before the queries are enumerated.
        /// </summary>
        internal static String _modelName = "";
        internal static String _chipsetInfo = "";
        internal static String _cpuName = "";
        internal static FanCpuType _cpuType = FanCpuType.All;
        internal static FanCoolerType _coolerType = FanCoolerType.All;

        /// <summary>
        /// Every call throws an exception, so this method never returns a list.
        /// </summary>
        public static List<FanCurve> GetCurrentModelFanCurveListFromSilentFanController()
        {
            throw new Exception("Silent fan controller project has been removed and its related function should not be used");
            
        }

        #region Get FanCurve from Registry

        /// <summary>
        /// Points, tolerance and critical point are read from registry values named "FanKnob" +
        /// knob mode + fan name type + a suffix, for example
        /// "FanKnobCustomCpuTemperatureTolerance". Values that are missing leave the matching
        /// FanCurve member at its default.
        /// </summary>
        public static FanCurve GetFanCurveFromRegistry(FanKnobMode knobMode, FanNameType nameType)
        {
            FanCurve fanCurve = new FanCurve();
            fanCurve.KnobMode = knobMode;
            fanCurve.NameType = nameType;
            fanCurve.PointList = GetFanPointListFromRegistry(knobMode, nameType);

            Object result = null;
            if (RegistryUtility.GetOCFanKnobKeyValue("FanKnob" + knobMode.ToString() + nameType.ToString() + "TemperatureTolerance",
                out result, RegistryValueKind.DWord))
            {
                fanCurve.TemperatureTolerance = Int16.Parse(result.ToString());
            }
            // The critical point is stored as "temperature,duty,tolerance". It is used only when
            // the string splits into exactly three parts, and Int16.Parse then requires each part
            // to be numeric.
            if (RegistryUtility.GetOCFanKnobKeyValue("FanKnob" + knobMode.ToString() + nameType.ToString() + "CriticalPoint",
                out result, RegistryValueKind.String))
            {
                if (((String)result).Split(new Char[] { ',' }).Count() == 3)
                {
                    fanCurve.CriticalPoint = new FanCriticalPoint(99, 100, 0);
                    fanCurve.CriticalPoint.Temperature = Int16.Parse(((String)result).Split(new Char[] { ',' })[0]);
                    fanCurve.CriticalPoint.FanDuty = Int16.Parse(((String)result).Split(new Char[] { ',' })[1]);
                    fanCurve.CriticalPoint.Tolerance = Int16.Parse(((String)result).Split(new Char[] { ',' })[2]);
                }
            }
            return fanCurve;
        }

        /// <summary>
        /// Only Custom curves are written; any other mode returns false without touching the
        /// registry. The point list is written first, then the tolerance, then the critical point.
        /// </summary>
        public static bool SetFanCurveToRegistry(FanCurve fanCurve)
        {
            if (fanCurve.KnobMode != FanKnobMode.Custom)
            {
                return false;
            }

            bool isSuccess = false;
            isSuccess = SetFanPointListToRegistry(fanCurve.KnobMode, fanCurve.NameType, fanCurve.PointList);
            String name = "FanKnob" + fanCurve.KnobMode.ToString() + fanCurve.NameType.ToString() + "TemperatureTolerance";
            // A missing tolerance is passed as null, with the same value name and kind as a
            // present one.
            if (fanCurve.TemperatureTolerance.HasValue)
            {
                isSuccess = RegistryUtility.SetOCFanKnobKeyValue(name, fanCurve.TemperatureTolerance, RegistryValueKind.DWord);
            }
            else
            {
                isSuccess = RegistryUtility.SetOCFanKnobKeyValue(name, null, RegistryValueKind.DWord);
            }

            name = "FanKnob" + fanCurve.KnobMode.ToString() + fanCurve.NameType.ToString() + "CriticalPoint";
            // The critical point uses the same comma format that GetFanCurveFromRegistry splits.
            // For example 95, 100 and 3 are stored as "95,100,3".
            if (fanCurve.CriticalPoint != null)
            {
                String value = fanCurve.CriticalPoint.Temperature.ToString() + "," + fanCurve.CriticalPoint.FanDuty.ToString()
                    + "," + fanCurve.CriticalPoint.Tolerance.ToString();
                isSuccess = RegistryUtility.SetOCFanKnobKeyValue(name, value, RegistryValueKind.String);
            }
            else
            {
                isSuccess = RegistryUtility.SetOCFanKnobKeyValue(name, null, RegistryValueKind.String);
            }

            // isSuccess is overwritten by each write, so the returned flag is the result of the
            // critical-point write alone.
            return isSuccess;
        }

        /// <summary>
        /// Returns an empty list when the value is absent. The stored string is a flat list of
        /// temperature and duty pairs; for example "30,20,60,50" gives the points (30,20) and
        /// (60,50).
        /// </summary>
        public static List<FanCurvePoint> GetFanPointListFromRegistry(FanKnobMode knobMode, FanNameType nameType)
        {
            List<FanCurvePoint> fanCurvePoint = new List<FanCurvePoint>();
            Object result = null;
            RegistryUtility.GetOCFanKnobKeyValue("FanKnob" + knobMode.ToString() + nameType.ToString() + "FanPoints",
                out result, RegistryValueKind.String);
            if (result != null)
            {
                String[] pointList = ((String)result).Split(new Char[] { ',' });
                // The loop steps by two and reads pointList[i + 1], so the string is expected to
                // hold an even number of numeric entries.
                for (int i = 0; i < pointList.Length; i += 2)
                {
                    fanCurvePoint.Add(new FanCurvePoint() { Temperature = Int16.Parse(pointList[i]), FanDuty = Int16.Parse(pointList[i + 1]) });
                }
            }
            return fanCurvePoint;
        }

        /// <summary>
        /// Rejects non-Custom modes and null or empty lists with false. Otherwise it joins the
        /// points as temperature,duty pairs in list order, the format GetFanPointListFromRegistry
        /// reads.
        /// </summary>
        public static bool SetFanPointListToRegistry(FanKnobMode knobMode, FanNameType nameType, List<FanCurvePoint> pointList)
        {
            if (knobMode != FanKnobMode.Custom)
            {
                return false;
            }
            if (pointList == null || pointList.Count == 0)
            {
                return false;
            }

            bool isSuccess = false;
            String value = "";
            foreach (FanCurvePoint point in pointList)
            {
                if (value.Length == 0)
                {
                    value = point.Temperature.ToString() + "," + point.FanDuty.ToString();
                }
                else
                {
                    value += "," + point.Temperature.ToString() + "," + point.FanDuty.ToString();
                }
            }
            String name = "FanKnob" + knobMode.ToString() + nameType.ToString() + "FanPoints";
            // A non-empty list always yields a non-empty string, so this test passes whenever the
            // loop above has run.
            if (!String.IsNullOrWhiteSpace(value))
            {
                isSuccess = RegistryUtility.SetOCFanKnobKeyValue(name, value, RegistryValueKind.String);
            }
            return isSuccess;
        }

        #endregion
	}
}
