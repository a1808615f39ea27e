/*
 * Hands Create the labels User Groups, Software, Domains and Users, the class Win32_Group and the
 * argument Name.
 */
namespace Jalrerel.SysInfo.WMI.Autogen
{

    public class Group : WMISysInfo
    {
        public Group()
        {
            Create(
                "User Groups",
                "Software",
                "Domains and Users",
                "Win32_Group",
                "Name");
        }
    }

}
