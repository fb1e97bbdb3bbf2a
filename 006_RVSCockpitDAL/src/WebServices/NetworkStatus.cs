/*
 * Tells whether this machine has a working network connection before a download is tried.
 */
using System.Net.NetworkInformation;

namespace RVSCockpit.DAL.WebServices
{
    public static class NetworkStatus
    {
        public static bool IsAvailable => NetworkInterface.GetIsNetworkAvailable();
    }
}
