/*
 * Drives CPU and system fans from XML-defined curves. LoadConfiguration fetches the model's
 * configuration, drops fan indices that do not report both duty and RPM, sets the support flags
 * from the default mode's curves and adds a Custom curve per supported fan. ApplyKnobMode turns
 * every curve of the chosen mode into 0–255 controller points and sends them on a background task.
 * The Set methods edit curves in memory and persist only Custom ones to the registry. The chosen
 * mode is stored under "FanKnobMode" and restored on construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using Microsoft.Win32;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Security.Principal;
using Microsoft.Win32.TaskScheduler;

namespace OCFanKnobLibrary
{
    public class FanModeManager
    {
        public event EventHandler OnConfigFileLoaded;

        private FanKnobMode knobMode = FanKnobMode.Gaming;

        private FanKnobMode defaultKnobMode = FanKnobMode.Gaming;

        private FanConfiguration fanConfig;

        /// <summary>
        /// Working set of curves. After LoadConfiguration it is the same list object as
        /// fanConfig.FanCurveList, so adding Custom curves also changes the configuration.
        /// </summary>
        private List<FanCurve> fanCurveList = new List<FanCurve>();

        private bool isSupported = false;

        private bool isCpuFanSupported = false;

        private bool isSystemFanSupported = false;

        internal const uint WM_SILENTFAN_SETTING = 0x0471;

        public bool IsSupported
        {
            get { return isSupported; }
        }

        public bool IsCpuFanSupported
        {
            get { return isCpuFanSupported; }
        }

        public bool IsSystemFanSupported
        {
            get { return isSystemFanSupported; }
        }

        public FanKnobMode KnobMode
        {
            get { return knobMode; }
        }

        public FanKnobMode DefaultKnobMode
        {
            get { return defaultKnobMode; }
            set { defaultKnobMode = value; }
        }

        public string ModelName
        {
            get { return FanDataProcedure._modelName; }
        }

        public string ChipsetInfo
        {
            get { return FanDataProcedure._chipsetInfo; }
        }

        public string CpuName
        {
            get { return FanDataProcedure._cpuName; }
        }

        public string CpuType
        {
            get { return FanDataProcedure._cpuType.ToString(); }
        }

        public int FanRpm { get; private set; }

        private const string fanCtrlWindowName = "SilentFanController";

        private const string fanCtrlProcName = "mFanCtrl";

        static IntPtr fanCtrlWindowHandle = IntPtr.Zero;

        public FanModeManager()
        {
            // Configuration must load before the mode is read, because the fallback uses the XML
            // default mode. No outside handler can be attached yet, so OnConfigFileLoaded reaches
            // no subscriber from here.
            this.LoadConfiguration();

            object modeObj = null;
            // A stored DWORD takes priority; only when it is absent does the configured default
            // apply.
            RegistryUtility.GetOCFanKnobKeyValue("FanKnobMode", out modeObj, RegistryValueKind.DWord, "\\");

            if (modeObj != null)
            {
                knobMode = (FanKnobMode)(int)modeObj;
            }
            else
            {
                knobMode = defaultKnobMode;
            }

            Log.WriteLine("FanModeManager.ctor: startup mode=" + knobMode.ToString());

            // Without any curve nothing is sent to the controller, but knobMode still holds the
            // restored or default value.
            if (!isSupported)
            {
                MessageBox.Show("System tuner does not support fan control for this model", "Gaming Center", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            ApplyKnobMode(knobMode);
        }

        public void LoadConfiguration(bool isReloadXmlFile = false)
        {
            bool isCopyXmlFile;

            // isCopyXmlFile is filled by FanDataProcedure and only passed on through
            // OnConfigFileLoaded below.
            fanConfig = FanDataProcedure.GetCurrentModelFanConfig(isReloadXmlFile, out isCopyXmlFile);

            if (fanConfig != null && fanConfig.IOController != null)
            {
                this.defaultKnobMode = fanConfig.DefaultKnobMode;
                this.fanCurveList = fanConfig.FanCurveList;
                this.isSupported = fanConfig.FanCurveList.Count > 0;

                foreach (FanInfo info in fanConfig.FanInfoList)
                {
                    // The loop runs backwards so that RemoveAt does not shift indices still to be
                    // visited. An index stays only if the read succeeds and both duty and RPM are
                    // positive, so a stopped or absent fan is dropped.
                    for (int ix = info.IndexList.Count - 1; ix >= 0; ix--)
                    {
                        short duty = 0, rpm = 0;
                        if (fanConfig.IOController.GetFanPwmRpmByFanIndex((int)info.IndexList[ix], out duty, out rpm) && duty > 0 && rpm > 0)
                        {
                            Log.WriteLine("FanModeManager.ctor: " + info.NameType.ToString() + " fan is at index " + info.IndexList[ix].ToString());
                        }
                        else
                        {
                            info.IndexList.RemoveAt(ix);
                        }
                    }
                }
            }

            // Support is decided by the default mode's curves only: a fan counts as supported when
            // that curve exists and has points. These flags are only ever set to true here, so a
            // reload never clears them.
            FanCurve cpuCurve = this.fanCurveList.Find(data => (data.KnobMode == this.defaultKnobMode && data.NameType == FanNameType.Cpu));
            if (cpuCurve != null && cpuCurve.PointList.Count > 0)
            {
                isCpuFanSupported = true;
            }

            FanCurve systemCurve = this.fanCurveList.Find(data => (data.KnobMode == this.defaultKnobMode && data.NameType == FanNameType.System));
            if (systemCurve != null && systemCurve.PointList.Count > 0)
            {
                isSystemFanSupported = true;
            }

            // Custom curves are created only for supported fans, seeded from the default-mode
            // curve.
            if (isCpuFanSupported)
            {
                this.loadCustomConfiguration(cpuCurve);
            }

            if (isSystemFanSupported)
            {
                this.loadCustomConfiguration(systemCurve);
            }

            if (this.OnConfigFileLoaded != null)
            {
                // The copy flag travels as the boxed sender and the event args are null, so
                // handlers must cast sender to bool.
                this.OnConfigFileLoaded(isCopyXmlFile, null);
            }
        }

        private void loadCustomConfiguration(FanCurve defaultFanCurve)
        {
            FanNameType nameType = defaultFanCurve.NameType;
            // Lookup order for Custom: first the in-memory list, then the registry. A curve read
            // from the registry inherits tolerance and critical point from the default curve and
            // is written back at once.
            FanCurve curve = this.fanCurveList.Find(data => (data.KnobMode == FanKnobMode.Custom && data.NameType == nameType));
            if (curve == null)
            {
                curve = FanDataProcedure.GetFanCurveFromRegistry(FanKnobMode.Custom, nameType);
                curve.TemperatureTolerance = defaultFanCurve.TemperatureTolerance;
                curve.CriticalPoint = defaultFanCurve.CriticalPoint;
                FanDataProcedure.SetFanCurveToRegistry(curve);
            }

            // An empty Custom curve is replaced by a copy of the default points. If the empty one
            // came from the list it is removed first, so the Find below misses and the new curve
            // is added. Example: 0 registry points and 5 default points give a Custom curve with
            // those 5 points.
            if (curve.PointList.Count == 0)
            {
                this.fanCurveList.Remove(curve);
                curve = new FanCurve(FanKnobMode.Custom, nameType, defaultFanCurve.PointList, defaultFanCurve.TemperatureTolerance, defaultFanCurve.CriticalPoint);
                FanDataProcedure.SetFanCurveToRegistry(curve);
            }
            bool isExist = this.fanCurveList.Find(data => (data.KnobMode == FanKnobMode.Custom && data.NameType == nameType)) == null ? false : true;
            if (!isExist) this.fanCurveList.Add(curve);
        }

        public List<FanCurvePoint> GetFanCurvePointList(FanKnobMode knobMode, FanNameType nameType)
        {
            FanCurve fanCurve = this.fanCurveList.Find(data => (data.KnobMode == knobMode && data.NameType == nameType));
            if (fanCurve != null)
            {
                // Returns the curve's live list, so callers that change it change the curve
                // without any registry write.
                return fanCurve.PointList;
            }
            else
            {
                return new List<FanCurvePoint>();
            }
        }

        public FanCriticalPoint GetFanCriticalPoint(FanKnobMode knobMode, FanNameType nameType)
        {
            FanCurve fanCurve = this.fanCurveList.Find(data => (data.KnobMode == knobMode && data.NameType == nameType));
            if (fanCurve != null && fanCurve.CriticalPoint != null)
            {
                return fanCurve.CriticalPoint;
            }
            return null;
        }

        private List<IOControllerSmartFanData> createSmartFanDataListByFanCurve(FanCurve fanCurve)
        {
            List<IOControllerSmartFanData> dataList = new List<IOControllerSmartFanData>();

            FanInfo fanInfo = fanConfig.FanInfoList.Find(data => (data.NameType == fanCurve.NameType));
            if (fanInfo == null)
            {
                return dataList;
            }

            List<FanCurvePoint> smartFanPointList = new List<FanCurvePoint>();
            foreach (FanCurvePoint point in fanCurve.PointList)
            {
                // Converts percent duty to the controller's 0–255 scale. Example: 50 gives 127.5,
                // which Math.Round makes 128 by rounding half to even; 100 gives 255.
                double d1 = ((double)point.FanDuty / 100.0) * 255.0;
                smartFanPointList.Add(new FanCurvePoint()
                {
                    Temperature = point.Temperature,
                    FanDuty = (short)Math.Round(d1)
                });
            }

            FanCriticalPoint smartFanCriPoint = null;
            if (fanCurve.CriticalPoint != null)
            {
                // The constructor values are placeholders: temperature, duty and tolerance are all
                // overwritten below, with duty scaled the same way as the points.
                smartFanCriPoint = new FanCriticalPoint(99, 100, 0);
                double d2 = ((double)fanCurve.CriticalPoint.FanDuty / 100.0) * 255.0;
                smartFanCriPoint.FanDuty = (short)Math.Round(d2);
                smartFanCriPoint.Temperature = fanCurve.CriticalPoint.Temperature;
                smartFanCriPoint.Tolerance = fanCurve.CriticalPoint.Tolerance;
            }

            foreach (FanIndex fanIndex in fanInfo.IndexList)
            {
                // One entry per distinct control index. A repeated index in IndexList updates the
                // existing entry instead of adding a second one, and all entries share the same
                // converted point list.
                IOControllerSmartFanData data = dataList.Find(fanData => fanData.ControlIndex == (short)fanIndex);
                if (data == null)
                {
                    data = new IOControllerSmartFanData((short)fanIndex, smartFanPointList, fanCurve.TemperatureTolerance, smartFanCriPoint);
                    dataList.Add(data);
                }
                else
                {
                    data.PointList = smartFanPointList;
                    data.TemperatureTolerance = fanCurve.TemperatureTolerance;
                    data.CriticalPoint = smartFanCriPoint;
                }
            }

            return dataList;
        }

        public void ApplyKnobMode(FanKnobMode mode)
        {
            knobMode = mode;
            
            // Modes without curves fall back to Gaming curves, but knobMode and the registry still
            // record the requested mode.
            FanCurve[] arrCurve = this.fanCurveList.Where(data => (data.KnobMode == mode)).ToArray();

            if (arrCurve.Count() == 0)
            {
                arrCurve = this.fanCurveList.Where(data => (data.KnobMode == FanKnobMode.Gaming)).ToArray();
            }

            List<IOControllerSmartFanData> smartFanDataList = new List<IOControllerSmartFanData>();
            foreach (FanCurve curve in arrCurve)
            {
                List<IOControllerSmartFanData> list = createSmartFanDataListByFanCurve(curve);
                smartFanDataList.AddRange(list);
            }

            // fanConfig must already be set. The constructor calls this only when isSupported is
            // true, which LoadConfiguration sets only with a non-null configuration and
            // controller.
            if (fanConfig.IOController != null)
            {
                // The data list is built on the calling thread and written on a background task,
                // so this method returns before the hardware is updated. A failed write is retried
                // exactly once after 500 ms, and the result of the retry is not checked.
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    Log.WriteLine("$begin$ FanModeManager.ApplyKnobMode : SetSmartFan Start!! ");
                    if(!fanConfig.IOController.SetSmartFanData(smartFanDataList)) {
                        Thread.Sleep(500);
                        fanConfig.IOController.SetSmartFanData(smartFanDataList);
                    }
                    Log.WriteLine("$end$ FanModeManager.ApplyKnobMode : SetSmartFan End!! ");
                });
            }

            RegistryUtility.SetOCFanKnobKeyValue("FanKnobMode", (object)(int)knobMode, RegistryValueKind.DWord, "\\");
        }

        public void SetFanCurvePointList(FanKnobMode knobMode, FanNameType nameType, int fanPointIndex, short temperature, short fanDuty)
        {
            FanCurve fanCurve = this.fanCurveList.Find(data => (data.KnobMode == knobMode && data.NameType == nameType));
            if (fanCurve != null)
            {
                // An index at or past the end appends instead of filling a gap. Example: index 7
                // on a 5-point curve becomes the sixth point.
                if (fanPointIndex < fanCurve.PointList.Count)
                {
                    fanCurve.PointList[fanPointIndex] = new FanCurvePoint()
                    {
                        Temperature = temperature,
                        FanDuty = fanDuty
                    };
                }
                else
                {
                    fanCurve.PointList.Add(new FanCurvePoint()
                    {
                        Temperature = temperature,
                        FanDuty = fanDuty
                    });
                }
                if (knobMode == FanKnobMode.Custom)
                    FanDataProcedure.SetFanCurveToRegistry(fanCurve);
            }
        }

        public void SetFanCurvePointList(FanKnobMode knobMode, FanNameType nameType, List<FanCurvePoint> fanPointList)
        {
            FanCurve fanCurve = this.fanCurveList.Find(data => (data.KnobMode == knobMode && data.NameType == nameType));
            if (fanCurve != null)
            {
                // Overwrites the first N points and appends any extra ones; existing points beyond
                // N are kept. Example: 4 new points on a 6-point curve leave the last 2 old points
                // in place.
                for (int i = 0; i < fanPointList.Count; i++)
                {
                    if (i < fanCurve.PointList.Count)
                    {
                        fanCurve.PointList[i] = fanPointList[i];
                    }
                    else
                    {
                        fanCurve.PointList.Add(fanPointList[i]);
                    }
                }
            }
            // For Custom this writes the given list to the registry even when no matching curve is
            // in memory, and it writes only the given points, not the merged curve.
            if (knobMode == FanKnobMode.Custom)
                FanDataProcedure.SetFanPointListToRegistry(knobMode, nameType, fanPointList);
        }

        public void SetFanCriticalPoint(FanKnobMode knobMode, FanNameType nameType, short temperature, short fanDuty, short tolerance)
        {
            FanCurve fanCurve = this.fanCurveList.Find(data => (data.KnobMode == knobMode && data.NameType == nameType));
            if (fanCurve != null)
            {
                fanCurve.CriticalPoint = new FanCriticalPoint(temperature, fanDuty, tolerance);
                if (knobMode == FanKnobMode.Custom)
                    FanDataProcedure.SetFanCurveToRegistry(fanCurve);
            }
        }

        public void ApplyFanCurvePointList(FanKnobMode knobMode, FanNameType nameType)
        {
            // Sends one curve without changing knobMode, without persisting anything and with no
            // retry.
            FanCurve fanCurve = this.fanCurveList.Find(data => (data.KnobMode == knobMode && data.NameType == nameType));
            if (fanCurve != null)
            {
                List<IOControllerSmartFanData> smartFanDataList = createSmartFanDataListByFanCurve(fanCurve);
                if (fanConfig.IOController != null)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        fanConfig.IOController.SetSmartFanData(smartFanDataList);
                    });
                }
            }
        }

        public static bool PostMessageToSilentFanController(uint msg, int wParam, int lParam)
        {
            throw new Exception("Silent fan controller project has been removed and its related function should not be used");
        }

        public static bool StartupSilentFanController(string argument = null)
        {
            throw new Exception("Silent fan controller project has been removed and its related function should not be used");
        }

        public void CloseSilentFanController()
        {
            throw new Exception("Silent fan controller project has been removed and its related function should not be used");
        }

        public static bool TaskProcessAsUser(string procName, string argu, string workingDirectory, out int result)
        {
            bool isSuccessful = false;
            result = -1;
            // Runs a program through a one-shot scheduled task: a registration trigger makes it
            // start as soon as it is registered, under the current user with an interactive token.
            // The task's last result is polled until it leaves 0x41303, success is reported only
            // for 0x41301, and the task is always deleted before returning.
            using (TaskService ts = new TaskService())
            {
                TaskDefinition definition = ts.NewTask();
                definition.RegistrationInfo.Description = "OCFanKnobRunAsUser";
                definition.Triggers.Add(new RegistrationTrigger());
                definition.Actions.Add(new ExecAction(procName, argu, workingDirectory));
                definition.Settings.DisallowStartIfOnBatteries = false;
                definition.Settings.StopIfGoingOnBatteries = false;

                Microsoft.Win32.TaskScheduler.Task currentTask = ts.RootFolder.RegisterTaskDefinition("OCFanKnobRunAsUser", definition,
                                        TaskCreation.CreateOrUpdate, WindowsIdentity.GetCurrent().Name, null, TaskLogonType.InteractiveToken, null);

                while (currentTask.LastTaskResult == 0x41303) result = currentTask.LastTaskResult;
                result = currentTask.LastTaskResult;
                if (result == 0x41301) isSuccessful = true;

                ts.RootFolder.DeleteTask("OCFanKnobRunAsUser", true);
            }
            return isSuccessful;
        }
    }
}
