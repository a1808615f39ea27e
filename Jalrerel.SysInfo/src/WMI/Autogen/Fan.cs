/*
 * Hands Create the labels Cooling Fans, Hardware, Cooling and the WMI class Win32_Fan.
 */
namespace Jalrerel.SysInfo.WMI.Autogen
{

    public class Fan : WMISysInfo
    {
        public Fan()
        {
            Create(
                "Cooling Fans",
                "Hardware",
                "Cooling",
                "Win32_Fan");
        }
    }

}
