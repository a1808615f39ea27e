/*
 * Hands Create the labels Monitor, Hardware, Peripherals and the WMI class Win32_DesktopMonitor.
 */
namespace Jalrerel.SysInfo.WMI.Autogen
{

    public class DesktopMonitor : WMISysInfo
    {
        public DesktopMonitor()
        {
            Create(
                "Monitor",
                "Hardware",
                "Peripherals",
                "Win32_DesktopMonitor");
        }
    }

}
