/*
 * Hands Create the labels Print Jobs, Software, System and the WMI class Win32_PrintJob.
 */
namespace Jalrerel.SysInfo.WMI.Autogen
{

    public class PrintJob : WMISysInfo
    {
        public PrintJob()
        {
            Create(
                "Print Jobs",
                "Software",
                "System",
                "Win32_PrintJob");
        }
    }

}
