/*
 * Hands Create the labels BIOS, Software, System and the WMI class Win32_BIOS.
 */
namespace Jalrerel.SysInfo.WMI.Autogen
{

    public class BIOS : WMISysInfo
    {
        public BIOS()
        {
            Create(
                "BIOS",
                "Software",
                "System",
                "Win32_BIOS");
        }
    }

}
