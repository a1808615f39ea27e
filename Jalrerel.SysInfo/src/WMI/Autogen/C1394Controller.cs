/*
 * Hands Create the labels IEEE 1394 Firewire, Hardware, Controllers and the WMI class
 * Win32_1394Controller.
 */
namespace Jalrerel.SysInfo.WMI.Autogen
{

    public class C1394Controller : WMISysInfo
    {
        public C1394Controller()
        {
            Create(
                "IEEE 1394 Firewire",
                "Hardware",
                "Controllers",
                "Win32_1394Controller");
        }
    }

}
