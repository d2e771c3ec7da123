/*
 * Picks and builds the LED controller object for this machine from its model name. The static
 * constructor reads ModelName once from the registry. FindLEDType upper-cases that name and looks
 * it up in ModelDictionary, and newInstance or newMCUInstance then creates the matching ILED or
 * IMCU_LED object or returns null. For any model, at most one of the two factory methods returns
 * an object. An unknown or missing model makes both return null. Some branches also change
 * settings in LEDBarSetting as a side effect.
 */
using LEDBarLibrary.Interface;
using Microsoft.Win32;
using System;
using System.Collections.Generic;

namespace LEDBarLibrary
{
    class LEDFactory
    {
        /// <summary>
        /// None is also the result for an empty or unlisted model name.
        /// </summary>
        enum LEDType
        {
            None = 0,
            Nuvoton = 1,
            Nuvoton_DualColor = 2,
            MCULED = 3,
            FinTek = 4,
            Nuvoton_B906 = 5,
            ElmerexLED = 6
        }
        /// <summary>
        /// Keys must be upper case because lookups upper-case the model name first. Models mapped
        /// to MCULED, FinTek or ElmerexLED are built by newMCUInstance; the others by newInstance.
        /// </summary>
        private static  Dictionary<string, LEDType> ModelDictionary = new Dictionary<string, LEDType>
                                                                    {
                                                                        {"B106",    LEDType.Nuvoton},  
                                                                        {"B09011",  LEDType.Nuvoton_DualColor}, 
                                                                        {"B901",    LEDType.Nuvoton_DualColor},
                                                                        {"B902",    LEDType.Nuvoton_DualColor},
                                                                        {"B903",    LEDType.MCULED},
                                                                        {"B905",    LEDType.FinTek},
                                                                        {"7998",    LEDType.FinTek},
                                                                        {"7996",    LEDType.FinTek},
                                                                        {"7971",    LEDType.FinTek},

                                                                        {"B906",    LEDType.Nuvoton_B906},
                                                                        {"B907",    LEDType.Nuvoton_DualColor},
                                                                        {"B908",    LEDType.Nuvoton},
                                                                        {"B910",    LEDType.ElmerexLED},
                                                                        {"B909",    LEDType.ElmerexLED},
                                                                        {"B912",    LEDType.ElmerexLED}
                                                                    };

        /// <summary>
        /// Empty when the registry value is missing. The field is public, so assigning it later
        /// changes what the factory methods build.
        /// </summary>
        public static string ModelName;

        /// <summary>
        /// Runs once before LEDFactory is first used, so registry changes made after that point are
        /// not seen.
        /// </summary>
        static LEDFactory()
        {

            ModelName = string.Empty;

            ModelName = GetModelName();

        }

        public static ILED newInstance()
        {
            LEDType ledType = FindLEDType();
            switch (ledType)
            {
                case LEDType.Nuvoton:
                    {
                        return new NuvotonLED();
                    }
                case LEDType.Nuvoton_DualColor:
                    {
                        NuvotonLED led = new NuvotonLED();
                        // Dual-colour models reuse the single-colour class, switched over by
                        // SetDualColor before it is returned.
                        led.SetDualColor();
                        return led;
                    }
                case LEDType.Nuvoton_B906:
                    {
                        NuvotonLED_B906 led = new NuvotonLED_B906();
                        // The B906 controller supplies its own default colour, which replaces
                        // LEDBarSetting's red default for the rest of the process, including files
                        // that SyncLEDNumList seeds afterwards.
                        LEDBarSetting.SetDefaultColor(led.CheckDefaultColor());
                        return led;
                    }
                default:
                    {
                        return null;
                    }

            }
        }

        public static IMCU_LED newMCUInstance()
        {
            LEDType ledType = FindLEDType();
            switch (ledType)
            {
                case LEDType.MCULED:
                    {
                        return new MCULED();
                    }
                case LEDType.FinTek:
                    {
                        FinTek led = new FinTek();

                        // A device whose DeviceReady is 0 counts as absent, so the caller gets
                        // null exactly as for an unknown model.
                        if (led.DeviceReady == 0)
                            return null;

                        return led;

                    }
                case LEDType.ElmerexLED:
                    {
                        // Compared case-sensitively, unlike the dictionary lookup, so a lower-case
                        // "b910" gets the generic Elmerex controller.
                        if (ModelName == "B910")
                        {
                            // For B910, every call also stores LEDSelectAll as True in the
                            // registry.
                            LEDBarSetting.SetLedSelectAll(true);
                            ElmerexLED led = new ElmerexLED();
                            led.SetChiptype(Chiptype.Elmerex_B910);
                            return led;
                        }
                        else if (ModelName == "B909")
                        {
                            ElmerexLED led = new ElmerexLED();
                            led.SetChiptype(Chiptype.Elmerex_B909);
                            return led;
                        }
                        else
                            return new ElmerexLED();
                    }
                default:
                    {
                        return null;
                    }
            }
        }

        private static LEDType FindLEDType()
        {
            try
            {

                if (!string.IsNullOrEmpty(ModelName))
                {
                    // Upper-casing with the invariant culture makes "b906" and "B906" pick the
                    // same type.
                    if (ModelDictionary.ContainsKey(ModelName.ToUpperInvariant()))
                    {
                        return ModelDictionary[ModelName.ToUpperInvariant()];
                    }
                }
            }
            catch (Exception)
            {

            }

            return LEDType.None;
        }

        private static string GetModelName()
        {
            // Reads the parent key that LEDBarSetting calls WMIHookPath. A missing key or value
            // gives an empty name and therefore LEDType.None.
            return GetKeyValue(@"Software\PELRAVEL\WMIHookBtnFn\", "ModelName");
        }

        private static string GetKeyValue(string path, string keyName)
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
    }
}
