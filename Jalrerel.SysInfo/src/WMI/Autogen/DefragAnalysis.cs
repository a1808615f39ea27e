/*
 * Hands Create the labels Defrag Analysis, Software, System and the WMI class
 * Win32_DefragAnalysis.
 */
namespace Jalrerel.SysInfo.WMI.Autogen
{

    public class DefragAnalysis : WMISysInfo
    {
        public DefragAnalysis()
        {
            Create(
                "Defrag Analysis",
                "Software",
                "System",
                "Win32_DefragAnalysis");
        }
    }

}
