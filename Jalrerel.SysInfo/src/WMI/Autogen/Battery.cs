/*
 * Hands Create the labels Battery, Hardware, System and the WMI class Win32_Battery.
 */
namespace Jalrerel.SysInfo.WMI.Autogen
{

    public class Battery : WMISysInfo
    {
        public Battery()
        {
            Create(
                "Battery",
                "Hardware",
                "System",
                "Win32_Battery");
        }
    }

}
