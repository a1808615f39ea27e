/*
 * Hands Create the labels Computer, Hardware, System and the WMI class Win32_ComputerSystem.
 */
namespace Jalrerel.SysInfo.WMI.Autogen
{

    public class ComputerSystem : WMISysInfo
    {
        public ComputerSystem()
        {
            Create(
                "Computer",
                "Hardware",
                "System",
                "Win32_ComputerSystem");
        }
    }

}
