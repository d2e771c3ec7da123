/*
 * Measures current network throughput in bytes per second, summed separately over wireless and
 * Ethernet adapters, and scales it to bytes, kilobytes or megabytes for display. GetAllNIC matches
 * each adapter in the NICs snapshot to an instance of the "Network Interface" performance
 * category. For each kind it keeps a list of adapters and a list of "Bytes Total/sec" counters
 * that share indexes. Readings count only adapters whose status is Up. Address changes take a
 * fresh snapshot and rebuild the lists; until GetAllNIC has run once, every reading is "0"
 * "Bytes/sec".
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.NetworkInformation;


namespace GamingCenter.CtrlSystemMonitor
{
    class NetworkTrafficInfo
    {
        public enum TrafficInfoType
        {
            Wireless,
            Ethernet,            
        }

        private const string CategoryName_Network = "Network Interface";
        private const string CounterName_Network_Total = "Bytes Total/sec";

        /// <summary>
        /// Used only to check that an instance name exists before a counter is created for it.
        /// </summary>
        private PerformanceCounterCategory m_PerformanceCounterCategory = new PerformanceCounterCategory("Network Interface");

        /// <summary>
        /// Counter i in each counter list belongs to adapter i in the matching adapter list. Both
        /// are appended together in GetAllNIC, and the reading loops rely on that pairing.
        /// </summary>
        private List<PerformanceCounter> ListNetTotalPerformanceCounter_LAN = new List<PerformanceCounter>();
        private List<PerformanceCounter> ListNetTotalPerformanceCounter_WIFI = new List<PerformanceCounter>();
        /// <summary>
        /// Snapshot taken once at construction. It changes only when the address-change handler
        /// calls GetAllNetworkInterfaces.
        /// </summary>
        private NetworkInterface[] NICs = NetworkInterface.GetAllNetworkInterfaces();

        private List<NetworkInterface> ListNicEthernet = new List<NetworkInterface>();
        private List<NetworkInterface> ListNicWireless = new List<NetworkInterface>();

        /// <summary>
        /// Unit from the last string-returning GetTrafficInfo call. It is held for one GetUnitInfo
        /// call and then reset to null.
        /// </summary>
        private string m_LastWirelessUnit = null;
        private string m_LastEthernetUnit = null;

        public NetworkTrafficInfo()
        {
            // Address changes re-enumerate the adapters, so later readings include new adapters
            // and drop removed ones.
            NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(NetworkChange_NetworkAddressChanged);
        }

        public void GetAllNIC()
        {
            string InstanceName = "";
            // All four lists are cleared together so the pairing between adapters and counters
            // starts fresh.
            this.ListNetTotalPerformanceCounter_WIFI.Clear();
            this.ListNicWireless.Clear();
            this.ListNetTotalPerformanceCounter_LAN.Clear();
            this.ListNicEthernet.Clear();
            foreach (NetworkInterface networkInterface in NICs)
            {
                // An exception skips only the adapter that caused it; the loop carries on with the
                // rest.
                try
                {
                    // Skipped: an adapter whose converted name has no counter instance, and any
                    // adapter that is neither wireless nor Ethernet.
                    InstanceName = ConvertToPerformanceCounterInstanceName(networkInterface.Description);
                    if (m_PerformanceCounterCategory.InstanceExists(InstanceName))
                    {
                        if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                        {
                            ListNetTotalPerformanceCounter_WIFI.Add(new PerformanceCounter(CategoryName_Network, CounterName_Network_Total, InstanceName));
                            ListNicWireless.Add(networkInterface);
                        }
                        else if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                        {
                            ListNetTotalPerformanceCounter_LAN.Add(new PerformanceCounter(CategoryName_Network, CounterName_Network_Total, InstanceName));
                            ListNicEthernet.Add(networkInterface);                            
                        }
                    }
                }
                catch { }

            }
        }

        /// <summary>
        /// Fills value and unit from a single sample of the chosen kind; the defaults remain only
        /// for a type outside the two cases. Unlike the single-result overload, this one leaves the
        /// stored last units untouched.
        /// </summary>
        public void GetTrafficInfo(TrafficInfoType type, out string value, out string unit)
        {
            value = "0";
            unit = "Bytes/sec";

            switch (type)
            {
                case TrafficInfoType.Wireless:
                    GetWirelessTrafficInfo(out value, out unit);
                    break;
                case TrafficInfoType.Ethernet:
                    GetEthernetTrafficInfo(out value, out unit);
                    break;
            }
        }

        /// <summary>
        /// Sums the current rate of every wireless adapter that is Up, truncating each rate to int
        /// before adding it. A rate counter's first NextValue after creation returns 0, so the
        /// first reading after GetAllNIC is 0.
        /// </summary>
        private void GetWirelessTrafficInfo(out string value, out string unit)
        {
            string info = "0";
            string uits = "Bytes/sec";

            try
            {
                int nrConnections = 0;
                for (int i = 0; i < ListNicWireless.Count; i++)
                {
                    if (ListNicWireless[i].OperationalStatus == OperationalStatus.Up)
                        nrConnections += (int)ListNetTotalPerformanceCounter_WIFI[i].NextValue();
                }

                int kbSize = 1024;
                int mbSize = kbSize * kbSize;


                // Uses strict comparisons with integer division: 3,500,000 gives "3" MBytes/sec,
                // 2,048 gives "2" KBytes/sec, and exactly 1,024 stays "1024" Bytes/sec.
                if (nrConnections > mbSize)
                {
                    info = (nrConnections / mbSize).ToString();
                    uits = "MBytes/sec";
                }
                else if (nrConnections > kbSize)
                {
                    info = (nrConnections / kbSize).ToString();
                    uits = "KBytes/sec";
                }
                else
                {
                    info = nrConnections.ToString();
                    uits = "Bytes/sec";
                }
            }
            catch (Exception) { }

            value = info;
            unit = uits;
        }

        /// <summary>
        /// Same summing and scaling as the wireless version, applied to the Ethernet pairs.
        /// </summary>
        private void GetEthernetTrafficInfo(out string value, out string unit)
        {
            string info = "0";
            string uits = "Bytes/sec";

            try
            {
                int nrConnections = 0;
                for (int i = 0; i < ListNicEthernet.Count; i++)
                {
                    if (ListNicEthernet[i].OperationalStatus == OperationalStatus.Up)
                        nrConnections += (int)ListNetTotalPerformanceCounter_LAN[i].NextValue();
                }

                int kbSize = 1024;
                int mbSize = kbSize * kbSize;


                if (nrConnections > mbSize)
                {
                    info = (nrConnections / mbSize).ToString();
                    uits = "MBytes/sec";
                }
                else if (nrConnections > kbSize)
                {
                    info = (nrConnections / kbSize).ToString();
                    uits = "KBytes/sec";
                }
                else
                {
                    info = nrConnections.ToString();
                    uits = "Bytes/sec";
                }
            }
            catch (Exception) { }

            value = info;
            unit = uits;
        }

        /// <summary>
        /// Reads the counters once and keeps the unit of that reading for the next GetUnitInfo
        /// call of the same type.
        /// </summary>
        public string GetTrafficInfo(TrafficInfoType type)
        {
            // Passing the field as the out argument means no second counter sample is needed for
            // the unit.
            string info = "0";
            switch (type)
            {
                case TrafficInfoType.Wireless:
                    GetWirelessTrafficInfo(out info, out m_LastWirelessUnit);
                    break;
                case TrafficInfoType.Ethernet:
                    GetEthernetTrafficInfo(out info, out m_LastEthernetUnit);
                    break;
            }            

            return info;
        }

        /// <summary>
        /// Returns the stored unit once, then clears it. A second call, or a call with no preceding
        /// GetTrafficInfo, takes a new counter sample. That sample also advances the counters, so
        /// its unit may not match the number last shown.
        /// </summary>
        public string GetUnitInfo(TrafficInfoType type)
        {
            string unit = "Bytes/sec";
            switch (type)
            {
                case TrafficInfoType.Wireless:
                    unit = m_LastWirelessUnit ?? GetWirelessUnitInfo();
                    m_LastWirelessUnit = null;
                    break;
                case TrafficInfoType.Ethernet:
                    unit = m_LastEthernetUnit ?? GetEthernetUnitInfo();
                    m_LastEthernetUnit = null;
                    break;
            }

            return unit;
        }

        private void GetAllNetworkInterfaces()
        {
            NICs = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
        }

        /// <summary>
        /// Number-only variant: the same sum and scaling as the out overload, without the unit.
        /// </summary>
        private string GetEthernetTrafficInfo()
        {
            string ethernetInfo = "0";

            try
            {
                int nrConnections = 0;
                for (int i = 0; i < this.ListNicEthernet.Count; i++)
                {
                    if (this.ListNicEthernet[i].OperationalStatus == OperationalStatus.Up)
                        nrConnections += (int)this.ListNetTotalPerformanceCounter_LAN[i].NextValue();
                }

                int kbSize = 1024;
                int mbSize = kbSize * kbSize;

                if (nrConnections > mbSize)
                    ethernetInfo = (nrConnections / mbSize).ToString();
                else if (nrConnections > kbSize)
                    ethernetInfo = (nrConnections / kbSize).ToString();
                else
                    ethernetInfo = nrConnections.ToString();

            }
            catch (Exception) { }

            return ethernetInfo;
        }

        /// <summary>
        /// Unit-only variant that GetUnitInfo uses when no unit is stored. It takes its own sample,
        /// so calling it right after a number variant reads a different interval.
        /// </summary>
        private string GetEthernetUnitInfo()
        {
            string ethernetUnitInfo = "Bytes/sec";

            try
            {
                int nrConnections = 0;
                for (int i = 0; i < this.ListNicEthernet.Count; i++)
                {
                    if (this.ListNicEthernet[i].OperationalStatus == OperationalStatus.Up)
                        nrConnections += (int)this.ListNetTotalPerformanceCounter_LAN[i].NextValue();
                }

                int kbSize = 1024;
                int mbSize = kbSize * kbSize;

                if (nrConnections > mbSize)
                    ethernetUnitInfo = "MBytes/sec";
                else if (nrConnections > kbSize)
                    ethernetUnitInfo = "KBytes/sec";
                else
                    ethernetUnitInfo = "Bytes/sec";


            }
            catch (Exception) { }

            return ethernetUnitInfo;
        }

        private string GetWirelessTrafficInfo()
        {
            string wirelessInfo = "0";

            try
            {
                int nrConnections = 0;
                for (int i = 0; i < ListNicWireless.Count; i++)
                {
                    if (this.ListNicWireless[i].OperationalStatus == OperationalStatus.Up)
                        nrConnections += (int)this.ListNetTotalPerformanceCounter_WIFI[i].NextValue();
                }

                int kbSize = 1024;
                int mbSize = kbSize * kbSize;

                if (nrConnections > mbSize)
                    wirelessInfo = (nrConnections / mbSize).ToString();
                else if (nrConnections > kbSize)
                    wirelessInfo = (nrConnections / kbSize).ToString();
                else
                    wirelessInfo = nrConnections.ToString();

            }
            catch (Exception) { }

            return wirelessInfo;

        }

        private string GetWirelessUnitInfo()
        {
            string wirelessUnitInfo = "Bytes/sec";

            try
            {
                int nrConnections = 0;
                for (int i = 0; i < ListNicWireless.Count; i++)
                {
                    if (this.ListNicWireless[i].OperationalStatus == OperationalStatus.Up)
                        nrConnections += (int)this.ListNetTotalPerformanceCounter_WIFI[i].NextValue();
                }

                int kbSize = 1024;
                int mbSize = kbSize * kbSize;

                if (nrConnections > mbSize)
                    wirelessUnitInfo = "MBytes/sec";
                else if (nrConnections > kbSize)
                    wirelessUnitInfo = "KBytes/sec";
                else
                    wirelessUnitInfo = "Bytes/sec";
                

            }
            catch (Exception) { }

            return wirelessUnitInfo;
        }

        #region Event
        /// <summary>
        /// Re-enumerates first so GetAllNIC works from the new adapter snapshot rather than the one
        /// taken at construction.
        /// </summary>
        void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
        {
            GetAllNetworkInterfaces();
            GetAllNIC();
        }
        #endregion

        #region util method
        /// <summary>
        /// Rewrites an adapter description into counter-instance form: parentheses become square
        /// brackets, and '#', '\' and '/' become '_'. For example, "Net Adapter (2) #3" becomes
        /// "Net Adapter [2] _3".
        /// </summary>
        private string ConvertToPerformanceCounterInstanceName(string input)
        {
            input = input.Replace('(', '[');
            input = input.Replace(')', ']');
            input = input.Replace('#', '_');
            input = input.Replace('\\', '_');
            input = input.Replace('/', '_');

            return input;
        }
        #endregion

    }
}
