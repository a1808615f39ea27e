/*
 * Hands Create the labels Keyboard, Hardware, Peripherals, the class Win32_Keyboard and the
 * argument Description.
 */
namespace Jalrerel.SysInfo.WMI.Autogen
{

    public class Keyboard : WMISysInfo
    {
        public Keyboard()
        {
            Create(
                "Keyboard",
                "Hardware",
                "Peripherals",
                "Win32_Keyboard",
                "Description");
        }
    }

}
