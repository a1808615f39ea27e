/*
 * Hands Create the labels Windows Product Activation, Software, Operating System and the WMI class
 * Win32_WindowsProductActivation.
 */
namespace Jalrerel.SysInfo.WMI.Autogen
{

    public class WindowsProductActivation : WMISysInfo
    {
        public WindowsProductActivation()
        {
            Create(
                "Windows Product Activation",
                "Software",
                "Operating System",
                "Win32_WindowsProductActivation");
        }
    }

}
