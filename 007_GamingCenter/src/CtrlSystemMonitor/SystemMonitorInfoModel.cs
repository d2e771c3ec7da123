/*
 * Holds the latest system-monitor readings as bindable properties. There are four load
 * percentages, plus a traffic number and its unit as strings for both wireless and Ethernet. Each
 * setter stores the value and raises PropertyChanged with its own property name every time, even
 * when the new value equals the old one, so bound views refresh on each update. The network
 * strings start at "0" and "Bytes/sec", the same defaults the traffic reader returns when it has
 * nothing to report.
 */
using System.ComponentModel;

namespace GamingCenter.CtrlSystemMonitor
{
    public class SystemMonitorInfoModel : INotifyPropertyChanged
    {
        private int curCpuLoad;
        private int curGpuLoad;
        private int curDiskLoad;
        private int curMemLoad;

        /// <summary>
        /// Stores the percentage exactly as given; no clamping happens here, so the caller decides
        /// the range.
        /// </summary>
        public int CPULoad
        {
            get 
            {
                return curCpuLoad; 
            }
            set 
            {
                curCpuLoad = value;
                RaisePropertyChanged("CPULoad");
            }
        }

        public int GPULoad
        {
            get 
            {
                return curGpuLoad; 
            }
            set 
            {
                curGpuLoad = value;
                RaisePropertyChanged("GPULoad");
            }
        }

        public int DiskLoad
        {
            get 
            {
                return curDiskLoad; 
            }
            set 
            {
                curDiskLoad = value;
                RaisePropertyChanged("DiskLoad");
            }
        }

        public int MemoryLoad
        {
            get 
            {
                return curMemLoad; 
            }
            set 
            {
                curMemLoad = value;
                RaisePropertyChanged("MemoryLoad");
            }
        }

        /// <summary>
        /// Number and unit are kept as separate strings so a view can show "3" beside "MBytes/sec".
        /// Set both from the same sample so they agree.
        /// </summary>
        private string curWirelessInfo = "0";
        private string curWirelessUnitInfo = "Bytes/sec"; 
        private string curEthernetInfo = "0";
        private string curEthernetUnitInfo = "Bytes/sec"; 
        public string WirelessInfo 
        {
            get
            {
                return curWirelessInfo;
            }
            set
            {
                curWirelessInfo = value;
                RaisePropertyChanged("WirelessInfo");
            }
        }
        public string WirelessUnitInfo 
        {
            get
            {
                return curWirelessUnitInfo;
            }
            set
            {
                curWirelessUnitInfo = value;
                RaisePropertyChanged("WirelessUnitInfo");
            }
        }
        public string EthernetInfo 
        {
             get
            {
                return curEthernetInfo;
            }
            set
            {
                curEthernetInfo = value;
                RaisePropertyChanged("EthernetInfo");
            }
        }
        public string EthernetUnitInfo 
        {
            get
            {
                return curEthernetUnitInfo;
            }
            set
            {
                curEthernetUnitInfo = value;
                RaisePropertyChanged("EthernetUnitInfo");
            }
        }


        #region INotifyPropertyChanged Members

        /// <summary>
        /// The name string must match the property name exactly, or bindings to that property won't
        /// update.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if(PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

        }

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
