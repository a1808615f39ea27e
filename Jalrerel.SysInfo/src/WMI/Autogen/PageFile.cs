/*
 * Hands Create the labels Page File, Software, Operating System and the WMI class Win32_PageFile.
 */
namespace Jalrerel.SysInfo.WMI.Autogen
{

    public class PageFile : WMISysInfo
    {
        public PageFile()
        {
            Create(
                "Page File",
                "Software",
                "Operating System",
                "Win32_PageFile");
        }
    }

}
