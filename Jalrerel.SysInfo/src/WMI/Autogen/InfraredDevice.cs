/*
 * Hands Create the labels Infrared, Hardware, System and the WMI class Win32_InfraredDevice.
 */
namespace Jalrerel.SysInfo.WMI.Autogen
{

    public class InfraredDevice : WMISysInfo
    {
        public InfraredDevice()
        {
            Create(
                "Infrared",
                "Hardware",
                "System",
                "Win32_InfraredDevice");
        }
    }

}
