/*
 * Hands Create the labels UPS, Hardware, System and the WMI class
 * Win32_UninterruptiblePowerSupply.
 */
namespace Jalrerel.SysInfo.WMI.Autogen
{

    public class UninterruptiblePowerSupply : WMISysInfo
    {
        public UninterruptiblePowerSupply()
        {
            Create(
                "UPS",
                "Hardware",
                "System",
                "Win32_UninterruptiblePowerSupply");
        }
    }

}
