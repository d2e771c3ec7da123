/*
 * Wraps the SDK's system-info and monitoring objects so callers can read CPU sensor values by id
 * or name. The constructor captures static CPU facts once, then builds a local list of CpuStatus
 * entries from the SDK monitor list. Later update calls refresh the SDK values and copy them into
 * the matching entries by Id. Reads never query the SDK, so values are only as fresh as the last
 * update call.
 */
using Intel.Overclocking.SDK.Monitoring;
using System;
using System.Collections.Generic;

namespace OCFanKnobLibrary
{
    public class CpuStatusMonitor
    {
        private XtuMonitoring xtuMonitoring;
        private XtuSystemInfo xtuSystemInfo;

        // 상태 목록
        private List<CpuStatus> statusList = new List<CpuStatus>();
        private string cpuFullName = "";
        private int cpuPhysicalCoreCount = 0;
        private bool isCoreRatioAdjustable = false;
        private string xtuSdkVersion = "";
        public string CpuFullName { get { return cpuFullName; } }
        public int CpuPhysicalCoreCount { get { return cpuPhysicalCoreCount; } }

        // CPU가 클럭배율 개별 조정을 지원하는지 여부
        public bool IsCoreRatioAdjustable { get { return isCoreRatioAdjustable; } }
        public string XtuSdkVersion { get { return xtuSdkVersion; } }

        public CpuStatusMonitor()
        {
            xtuSystemInfo = new XtuSystemInfo();

            // CPU Full name 저장
            this.cpuFullName = xtuSystemInfo.GetBrandString();

            // 코어의 개수 저장
            this.cpuPhysicalCoreCount = (int)xtuSystemInfo.GetPhysicalCoreCount();
            // Ratio adjustment is reported only when the system is both unlocked and
            // overclock-capable.
            this.isCoreRatioAdjustable = xtuSystemInfo.IsSystemUnlocked() && xtuSystemInfo.IsOverclockSupported();
            this.xtuSdkVersion = xtuSystemInfo.GetXtuSdkVersion();

            // Must be assigned before InitializeCpuStatusList runs, because that method returns
            // false when xtuMonitoring is null.
            xtuMonitoring = new XtuMonitoring();

            bool result = false;
            // The result is only logged, so an empty list does not stop construction.
            result = InitializeCpuStatusList();

            Log.WriteLine("CpuStatusMonitor.ctor: XTU monitoring init:" + xtuMonitoring.IsInitialized.ToString() + " list:" + result.ToString() 
                + " full:" + cpuFullName + " core:" + cpuPhysicalCoreCount.ToString() + " ver:" + xtuSdkVersion);
        }

        // CPU 상태 목록 초기화
        public bool InitializeCpuStatusList()
        {
            bool result = false;
            if (xtuMonitoring != null)
            {
                // Clearing first makes repeated calls rebuild the list instead of appending
                // duplicates.
                statusList.Clear();
                foreach (ClientMonitor monitor in xtuMonitoring.GetMonitorList(false))
                {
                    CpuStatus status = new CpuStatus(monitor.Id, monitor.Name, monitor.FormatString);
                    status.Value = monitor.Value;
                    statusList.Add(status);
                }
                // True only when at least one monitor was found, so an empty SDK list yields
                // false.
                result = (statusList.Count > 0);
            }

            return result;
        }

        // CPU 상태 변경
        public bool UpdateStatusListValue()
        {
            bool result = false;
            if (xtuMonitoring != null)
            {
                // The copy loop below runs even when this refresh returns false, copying whatever
                // values the SDK currently holds.
                result = xtuMonitoring.UpdateMonitorListValue();

                // 값 변경
                foreach (ClientMonitor monitor in xtuMonitoring.GetMonitorList(false))
                {
                    // Monitors that were absent when the list was built are skipped rather than
                    // added. Only InitializeCpuStatusList picks up new ones.
                    CpuStatus status = statusList.Find(data => data.Id == monitor.Id);
                    if (status != null)
                    {
                        status.Value = monitor.Value;
                    }
                }
            }
            return result;
        }

        // 특정 ID에 상태 변경
        public bool UpdateStatusValue(uint id)
        {
            bool result = false;
            if (xtuMonitoring != null)
            {
                result = xtuMonitoring.UpdateMonitorValue(id);

                // 값 변경
                CpuStatus status = statusList.Find(data => data.Id == id);
                ClientMonitor monitor = xtuMonitoring.GetMonitor(id);
                // The cast to object makes this a reference null check, bypassing any == overload
                // on ClientMonitor.
                if ((status != null) && ((object)monitor != null))
                {
                    status.Value = monitor.Value;
                }
            }
            return result;
        }

        // 특정 ID의 상태 반환
        public CpuStatus GetCpuStatus(uint id)
        {
            if (statusList != null)
            {
                return statusList.Find(data => data.Id == id);
            }
            return null;
        }

        // 특정 Name의 상태 반환
        public CpuStatus GetCpuStatus(string name)
        {
            if (statusList != null)
            {
                // The comparison is case-sensitive, and with duplicate names the first entry in
                // list order wins.
                return statusList.Find(data => data.Name.Equals(name));
            }
            return null;
        }

        // 특정 Name의 상태 값 반환
        public decimal GetStatusValue(string name, string format = null)
        {
            CpuStatus status = GetCpuStatus(name);

            // format == null이면 status의 기존 포맷 사용
            if (status != null)
            {
                if (String.IsNullOrWhiteSpace(format) == true)
                {
                    // The value is rounded through its format and parsed back. For example, 3.456
                    // with "0.0" becomes "3.5" and then 3.5m. A format that emits non-numeric
                    // text, such as a unit, makes Parse throw.
                    return decimal.Parse((status.Value).ToString(status.FormatString));
                }
                else
                {
                    return decimal.Parse((status.Value).ToString(format));
                }
            }
            else
            {
                // A missing name returns zero, which callers cannot tell apart from a real zero
                // reading.
                return Decimal.Zero;
            }
        }
    }

    public class CpuStatus
    {
        public CpuStatus(uint id, string name, string formatString)
        {
            Id = id;
            Name = name;
            FormatString = formatString;
        }

        public uint Id
        {
            // Outside this assembly only Value can be changed. Id, Name and FormatString are set
            // here or by the constructor.
            get; internal set;
        }
        public string Name
        {
            get; internal set;
        }
        public decimal Value
        {
            get; set;
        }
        public string FormatString
        {
            get; internal set;
        }
    }
}
