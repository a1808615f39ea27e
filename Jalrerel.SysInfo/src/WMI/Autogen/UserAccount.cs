/*
 * Hands Create the labels User Accounts, Software, Domains and Users, the class Win32_UserAccount
 * and argument Name.
 */
namespace Jalrerel.SysInfo.WMI.Autogen
{

    public class UserAccount : WMISysInfo
    {
        public UserAccount()
        {
            Create(
                "User Accounts",
                "Software",
                "Domains and Users",
                "Win32_UserAccount",
                "Name");
        }
    }

}
