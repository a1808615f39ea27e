/*
 * Hands Create the labels CD/DVD Drives, Hardware, Drives and the WMI class Win32_CDROMDrive.
 */
namespace Jalrerel.SysInfo.WMI.Autogen
{

    public class CDROMDrive : WMISysInfo
    {
        public CDROMDrive()
        {
            Create(
                "CD/DVD Drives",
                "Hardware",
                "Drives",
                "Win32_CDROMDrive");
        }
    }

}
