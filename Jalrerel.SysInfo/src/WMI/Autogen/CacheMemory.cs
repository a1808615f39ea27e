/*
 * Hands Create the labels Cache, Hardware, Memory, the class Win32_CacheMemory and the argument
 * DeviceID.
 */
namespace Jalrerel.SysInfo.WMI.Autogen
{

    public class CacheMemory : WMISysInfo
    {
        public CacheMemory()
        {
            Create(
                "Cache",
                "Hardware",
                "Memory",
                "Win32_CacheMemory",
                "DeviceID");
        }
    }

}
