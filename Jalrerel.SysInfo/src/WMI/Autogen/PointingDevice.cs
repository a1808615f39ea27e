/*
 * Hands Create the labels Mouse, Hardware, Peripherals and the WMI class Win32_PointingDevice.
 */
namespace Jalrerel.SysInfo.WMI.Autogen
{

    public class PointingDevice : WMISysInfo
    {
        public PointingDevice()
        {
            Create(
                "Mouse",
                "Hardware",
                "Peripherals",
                "Win32_PointingDevice");
        }
    }

}
