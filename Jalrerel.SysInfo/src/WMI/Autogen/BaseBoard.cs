/*
 * Hands Create the labels Motherboard, Hardware, System, the class Win32_BaseBoard and the
 * argument Product.
 */
namespace Jalrerel.SysInfo.WMI.Autogen
{

    public class BaseBoard : WMISysInfo
    {
        public BaseBoard()
        {
            Create(
                "Motherboard",
                "Hardware",
                "System",
                "Win32_BaseBoard",
                "Product");
        }
    }

}
