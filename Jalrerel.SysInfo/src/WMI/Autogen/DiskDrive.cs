/*
 * Hands Create the labels Hard Drives, Hardware, Drives and the WMI class Win32_DiskDrive.
 */
namespace Jalrerel.SysInfo.WMI.Autogen
{

    public class DiskDrive : WMISysInfo
    {
        public DiskDrive()
        {
            Create(
                "Hard Drives",
                "Hardware",
                "Drives",
                "Win32_DiskDrive");
        }
    }

}
