/*
 * Hands Create the labels Quota Settings, Software, Operating System and the class
 * Win32_QuotaSetting.
 */
namespace Jalrerel.SysInfo.WMI.Autogen
{

    public class QuotaSetting : WMISysInfo
    {
        public QuotaSetting()
        {
            Create(
                "Quota Settings",
                "Software",
                "Operating System",
                "Win32_QuotaSetting");
        }
    }

}
