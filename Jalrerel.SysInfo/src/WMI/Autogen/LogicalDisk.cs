/*
 * Hands Create the labels Disk Volumes, Software, Drives and the WMI class Win32_LogicalDisk.
 */
namespace Jalrerel.SysInfo.WMI.Autogen
{

    public class LogicalDisk : WMISysInfo
    {
        public LogicalDisk()
        {
            Create(
                "Disk Volumes",
                "Software",
                "Drives",
                "Win32_LogicalDisk");
        }
    }

}
