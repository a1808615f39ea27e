/*
 * Hands Create the labels Network Connections, Software, Network and the WMI class
 * Win32_NetworkConnection.
 */
namespace Jalrerel.SysInfo.WMI.Autogen
{

    public class NetworkConnection : WMISysInfo
    {
        public NetworkConnection()
        {
            Create(
                "Network Connections",
                "Software",
                "Network",
                "Win32_NetworkConnection");
        }
    }

}
