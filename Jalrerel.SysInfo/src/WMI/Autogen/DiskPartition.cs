/*
 * Hands Create the labels Disk Partitions, Software, Configuration and the WMI class
 * Win32_DiskPartition.
 */
namespace Jalrerel.SysInfo.WMI.Autogen
{

    public class DiskPartition : WMISysInfo
    {
        public DiskPartition()
        {
            Create(
                "Disk Partitions",
                "Software",
                "Configuration",
                "Win32_DiskPartition");
        }
    }

}
