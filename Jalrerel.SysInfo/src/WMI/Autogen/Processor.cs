/*
 * Hands Create the labels Processors, Hardware, System, the class Win32_Processor and the argument
 * Name.
 */
namespace Jalrerel.SysInfo.WMI.Autogen
{

    public class Processor : WMISysInfo
    {
        public Processor()
        {
            Create(
                "Processors",
                "Hardware",
                "System",
                "Win32_Processor",
                "Name");
        }
    }

}
