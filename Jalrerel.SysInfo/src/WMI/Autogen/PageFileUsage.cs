/*
 * Hands Create the labels Page File Usage, Software, Operating System and the class
 * Win32_PageFileUsage.
 */
namespace Jalrerel.SysInfo.WMI.Autogen
{

    public class PageFileUsage : WMISysInfo
    {
        public PageFileUsage()
        {
            Create(
                "Page File Usage",
                "Software",
                "Operating System",
                "Win32_PageFileUsage");
        }
    }

}
