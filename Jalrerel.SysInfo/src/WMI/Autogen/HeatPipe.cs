/*
 * Hands Create the labels Heat Pipes, Hardware, Cooling and the WMI class Win32_HeatPipe.
 */
namespace Jalrerel.SysInfo.WMI.Autogen
{

    public class HeatPipe : WMISysInfo
    {
        public HeatPipe()
        {
            Create(
                "Heat Pipes",
                "Hardware",
                "Cooling",
                "Win32_HeatPipe");
        }
    }

}
