/*
 * Hands Create the labels RAM, Hardware, Memory and the WMI class Win32_PhysicalMemory.
 */
namespace Jalrerel.SysInfo.WMI.Autogen
{

    public class PhysicalMemory : WMISysInfo
    {
        public PhysicalMemory()
        {
            Create(
                "RAM",
                "Hardware",
                "Memory",
                "Win32_PhysicalMemory");
        }
    }

}
