/*
 * Hands Create the labels Chassis, Hardware, System and the WMI class Win32_SystemEnclosure.
 */
namespace Jalrerel.SysInfo.WMI.Autogen
{

    public class SystemEnclosure : WMISysInfo
    {
        public SystemEnclosure()
        {
            Create(
                "Chassis",
                "Hardware",
                "System",
                "Win32_SystemEnclosure");
        }
    }

}
