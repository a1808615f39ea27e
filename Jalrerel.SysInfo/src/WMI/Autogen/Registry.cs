/*
 * Hands Create the labels Registry, Software, Operating System, the class Win32_Registry and
 * argument Caption.
 */
namespace Jalrerel.SysInfo.WMI.Autogen
{

    public class Registry : WMISysInfo
    {
        public Registry()
        {
            Create(
                "Registry",
                "Software",
                "Operating System",
                "Win32_Registry",
                "Caption");
        }
    }

}
