/*
 * Collects CPU, GPU, disk, memory and network readings on a background thread and writes them into
 * the exposed SysInfoModel. Init stops any existing worker and starts a new one. Start and Pause
 * switch a state flag that the worker loop checks, so sampling only happens after both Init and
 * Start. Close releases the GPU and performance sources and ends the worker. The worker and the
 * public methods communicate only through the CurState and IsTrdRunning fields.
 */
using GamingCenter.CtrlSystemMonitor.DefineControlUnit;
using System;

namespace GamingCenter.CtrlSystemMonitor
{
    public class SystemMonitorUpdater
    {
        private enum State
        {
            Idle,
            Updating
        }

        public SystemMonitorInfoModel SysInfoModel { get; private set; }

        System.Threading.Thread trdUpdateUsage;

        /// <summary>
        /// Defaults to Idle, so a newly started worker loops without sampling until Start is
        /// called.
        /// </summary>
        private State CurState;
        /// <summary>
        /// The worker loop runs while this is true. CloseTrdUpdate clears it, and StartUpdateThread
        /// sets it again before the new thread starts.
        /// </summary>
        private bool IsTrdRunning = true;

        private GPUInfo GpuInfo = new GPUInfo();
        private NetworkTrafficInfo NetTrafficInfo = new NetworkTrafficInfo();
        private PerformanceInfo PerfInfo = new PerformanceInfo();

        public SystemMonitorUpdater()
        {
            SysInfoModel = new SystemMonitorInfoModel();
        }

        /// <summary>
        /// Calling Init again replaces the running worker; the current state is left unchanged.
        /// </summary>
        public void Init()
        {
            CloseTrdUpdate();
            StartUpdateThread();
        }

        public void Start()
        {
            ChangeState(State.Updating);
        }

        public void Pause()
        {
            ChangeState(State.Idle);
        }

        public void Close()
        {
            GpuInfo.Close();
            PerfInfo.Dispose();
            CloseTrdUpdate();
        }

        private void ChangeState(State state)
        {
            if (state == CurState)
            {
                return;
            }
            CurState = state;
        }

        private bool IsUpdating()
        {
            if (CurState == State.Updating)
            {
                return true;
            }

            return false;
        }

        private void TrdUpdateFunc()
        {
            // The data sources are initialised on the worker thread itself, so each Init runs them
            // again when it creates a new thread.
            GpuInfo.Init();
            NetTrafficInfo.GetAllNIC();
            PerfInfo.Init();
            while (IsTrdRunning)
            {
                if (IsUpdating())
                {
                    //GetCPUInfo
                    SysInfoModel.CPULoad = PerfInfo.GetValue(PerformanceInfo.ValueType.CPU);
                    
                    //GetGPUInfo
                    SysInfoModel.GPULoad = GpuInfo.GetValue();

                    //GetDiskInfo
                    SysInfoModel.DiskLoad = PerfInfo.GetValue(PerformanceInfo.ValueType.LogicalDisk);

                    //GetMemoryInfo
                    SysInfoModel.MemoryLoad = PerfInfo.GetValue(PerformanceInfo.ValueType.Memory);

                    //GetNetWorkInfo
                    string traffic;
                    string traffic_unit;

                    // One pair of locals is reused for both adapter types, because each call
                    // assigns both out values before they are copied into the model.
                    NetTrafficInfo.GetTrafficInfo(NetworkTrafficInfo.TrafficInfoType.Wireless, out traffic, out traffic_unit);
                    SysInfoModel.WirelessInfo = traffic;
                    SysInfoModel.WirelessUnitInfo = traffic_unit;

                    NetTrafficInfo.GetTrafficInfo(NetworkTrafficInfo.TrafficInfoType.Ethernet, out traffic, out traffic_unit);
                    SysInfoModel.EthernetInfo = traffic;
                    SysInfoModel.EthernetUnitInfo = traffic_unit;
                }

                // The one-second sleep sets the sampling rate. It also means a Pause or Start
                // takes effect at the next wake-up, within about a second.
                System.Threading.Thread.Sleep(1000);
            }
        }

        private void StartUpdateThread()
        {
            IsTrdRunning = true;

            trdUpdateUsage = new System.Threading.Thread(TrdUpdateFunc);
            // As a background thread, it does not keep the process alive if Close is never called.
            trdUpdateUsage.IsBackground = true;
            trdUpdateUsage.Start();
        }
        private void CloseTrdUpdate()
        {
            // Clearing the flag lets the loop end at its next check. The Abort below ends a thread
            // that is currently sleeping or sampling.
            IsTrdRunning = false;

            if (trdUpdateUsage != null && trdUpdateUsage.IsAlive)
            {
                try
                {
                    trdUpdateUsage.Abort();
                }
                catch (Exception ex)
                {

                }
                finally
                {
                    // The reference is cleared only when the thread was alive; a finished thread
                    // keeps its reference until the next start replaces it.
                    trdUpdateUsage = null;
                }
            }
        }
    }
}
