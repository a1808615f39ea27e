/*
 * Hands Create the labels Mapped Network Drives, Software, Network and the WMI class
 * Win32_MappedLogicalDisk.
 */
namespace Jalrerel.SysInfo.WMI.Autogen
{

    public class MappedLogicalDisk : WMISysInfo
    {
        public MappedLogicalDisk()
        {
            Create(
                "Mapped Network Drives",
                "Software",
                "Network",
                "Win32_MappedLogicalDisk");
        }
    }

}
