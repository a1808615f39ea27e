/*
 * Hands Create the labels Network Cards, Hardware, Adapters, the class Win32_NetworkAdapter and
 * the extra argument Name.
 */
namespace Jalrerel.SysInfo.WMI.Autogen
{

    public class NetworkAdapter : WMISysInfo
    {
        public NetworkAdapter()
        {
            Create(
                "Network Cards",
                "Hardware",
                "Adapters",
                "Win32_NetworkAdapter",
                "Name");
        }
    }

}
