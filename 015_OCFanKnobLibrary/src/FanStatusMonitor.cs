/*
 * Reads temperature, duty and RPM for a fan group through the model's IO controller. The index
 * that drives each group is found once, by probing the configured indices, and then cached per
 * group; the controller's 0–255 duty is reported as a percentage.
 */
using System;
using System.Collections.Generic;

namespace OCFanKnobLibrary
{
    public class FanStatusMonitor
    {
        private FanConfiguration fanConfig;

        private IIOController ioController;

        /// <summary>
        /// Cache of the first responsive index per fan group. Entries are added only on a
        /// successful probe and LoadConfiguration never clears them.
        /// </summary>
        private Dictionary<FanNameType, int> fanNameIndexDictionary = new Dictionary<FanNameType, int>();

        public FanStatusMonitor()
        {
            // A missing configuration only gets logged; GetFanStatus then returns false on every
            // call.
            this.LoadConfiguration();

            if (ioController == null || fanConfig == null)
            {
                Log.WriteLine("FanStatusMonitor.ctor: fan config was not found");
                return;
            }
        }

        public void LoadConfiguration(bool isReloadXmlFile = false)
        {
            bool isCopyXmlFile;

            fanConfig = FanDataProcedure.GetCurrentModelFanConfig(isReloadXmlFile, out isCopyXmlFile);
            if (fanConfig != null)
            {
                this.ioController = fanConfig.IOController;
            }
        }

        public bool GetFanStatus(FanNameType nameType,
                                 out int temperature,
                                 out int duty,
                                 out int rpm)
        {
            // Outputs are zero on every failure path, so callers can read them even when the
            // result is false.
            temperature = 0;
            duty = 0;
            rpm = 0;

            if (ioController == null || fanConfig == null)
            {
                Log.WriteLine("FanStatusMonitor.GetFanStatus: IO controller was not found");
                return false;
            }

            FanInfo fanData = fanConfig.FanInfoList.Find(f => (f.NameType == nameType));
            if (fanData == null)
            {
                Log.WriteLine("FanStatusMonitor.GetFanStatus: " + nameType.ToString() + " does not contain any fan index");
                return false;
            }

            bool isOk = false;
            short rpmSignal = 0, dutySignal = 0;

            int indexer = -1;
            // First call for a group: indices are tried in list order and the first one with
            // positive duty and RPM is cached. If none answers, nothing is cached, isOk stays
            // false and the next call probes again.
            if (!fanNameIndexDictionary.TryGetValue(nameType, out indexer))
            {
                foreach (FanIndex index in fanData.IndexList)
                {
                    isOk = ioController.GetFanPwmRpmByFanIndex((int)index, out dutySignal, out rpmSignal);
                    if (isOk && dutySignal > 0 && rpmSignal > 0)
                    {
                        indexer = (int)index;
                        fanNameIndexDictionary.Add(nameType, indexer);
                        Log.WriteLine("FanStatusMonitor.GetFanStatus: " + nameType.ToString() + " fan is at index " + indexer.ToString());
                        break;
                    }
                    isOk = false;
                }
            }
            else
            {
                // Later calls read the cached index directly; a zero duty or RPM there still
                // counts as success.
                isOk = ioController.GetFanPwmRpmByFanIndex(indexer, out dutySignal, out rpmSignal);
            }

            short temp1 = 0;
            if (isOk)
            {
                // Temperature is read with the same index that gave duty and RPM, and only when
                // that read succeeded.
                isOk = ioController.GetFanTemperatureByFanIndex(indexer, out temp1);
            }
            if (isOk)
            {
                temperature = temp1;
                // Example: a raw duty of 128 gives 128 / 255 × 100 = 50.2, which rounds to 50.
                double d1 = (double)dutySignal / 255.0 * 100.0;
                duty = (int)Math.Round(d1);
                rpm = rpmSignal;
            }
            return isOk;
        }

        public void SetFanStatusMonitorToSilentFanController(bool isOnOff, int updateInterval = 1500)
        {
            throw new Exception("Silent fan controller project has been removed and its related function should not be used");
        }

        public bool GetFanStatusFromSilentFanController(FanNameType nameType,
                                 out int temperature,
                                 out int duty,
                                 out int rpm)
        {
            throw new Exception("Silent fan controller project has been removed and its related function should not be used");
        }
    }
}
