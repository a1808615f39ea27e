/*
 * Hands Create the labels Printers, Hardware, Peripherals and the WMI class Win32_Printer.
 */
namespace Jalrerel.SysInfo.WMI.Autogen
{
    public class Printer : WMISysInfo
    {
        public Printer()
        {
            Create(
                "Printers",
                "Hardware",
                "Peripherals",
                "Win32_Printer");
        }
    }

}
