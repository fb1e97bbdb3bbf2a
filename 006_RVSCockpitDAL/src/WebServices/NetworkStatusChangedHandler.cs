/*
 * Delegate signature for network status change events, carrying NetworkStatusChangedArgs.
 */
using System.Net.NetworkInformation;

namespace RVSCockpit.DAL.WebServices
{
    public delegate void NetworkStatusChangedHandler(object sender, NetworkStatusChangedArgs e);
}
