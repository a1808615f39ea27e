/*
 * Hands Create the labels Temperature, Hardware, System, the class Win32_TemperatureProbe and the
 * extra argument DeviceID.
 */
namespace Jalrerel.SysInfo.WMI.Autogen
{

    public class TemperatureProbe : WMISysInfo
    {
        public TemperatureProbe()
        {
            Create(
                "Temperature",
                "Hardware",
                "System",
                "Win32_TemperatureProbe",
                "DeviceID");
        }
    }

}
