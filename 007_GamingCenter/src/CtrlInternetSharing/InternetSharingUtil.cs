using System.Linq;
using System.Net.NetworkInformation;

namespace GamingCenter.CtrlInternetSharing
{
    static class InternetSharingUtil
    {
        /// <summary>Whether the hosted network's virtual adapter is up.</summary>
        public static bool IsSharing()
        {
            return NetworkInterface.GetAllNetworkInterfaces().Any(nic =>
                nic.OperationalStatus == OperationalStatus.Up && NetshCommand.IsPrivateSharingDevice(nic.Description));
        }
    }
}
