/*
 * Hands Create the labels Onboard Devices, Hardware, System, the class Win32_OnBoardDevice and the
 * extra argument Description.
 */
namespace Jalrerel.SysInfo.WMI.Autogen
{

    public class OnBoardDevice : WMISysInfo
    {
        public OnBoardDevice()
        {
            Create(
                "Onboard Devices",
                "Hardware",
                "System",
                "Win32_OnBoardDevice",
                "Description");
        }
    }

}
