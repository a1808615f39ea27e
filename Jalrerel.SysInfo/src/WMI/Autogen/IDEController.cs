/*
 * Hands Create the labels IDE/ATA Controllers, Hardware, Controllers and the WMI class
 * Win32_IDEController.
 */
namespace Jalrerel.SysInfo.WMI.Autogen
{

    public class IDEController : WMISysInfo
    {
        public IDEController()
        {
            Create(
                "IDE/ATA Controllers",
                "Hardware",
                "Controllers",
                "Win32_IDEController");
        }
    }

}
