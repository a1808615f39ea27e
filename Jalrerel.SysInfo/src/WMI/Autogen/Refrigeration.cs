/*
 * Hands Create the labels Refrigeration, Hardware, Cooling and the WMI class Win32_Refrigeration.
 */
namespace Jalrerel.SysInfo.WMI.Autogen
{

    public class Refrigeration : WMISysInfo
    {
        public Refrigeration()
        {
            Create(
                "Refrigeration",
                "Hardware",
                "Cooling",
                "Win32_Refrigeration");
        }
    }

}
