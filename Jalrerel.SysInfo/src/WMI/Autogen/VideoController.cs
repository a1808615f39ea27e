/*
 * Hands Create the labels Video Cards, Hardware, Adapters and the WMI class Win32_VideoController.
 */
namespace Jalrerel.SysInfo.WMI.Autogen
{

    public class VideoController : WMISysInfo
    {
        public VideoController()
        {
            Create(
                "Video Cards",
                "Hardware",
                "Adapters",
                "Win32_VideoController");
        }
    }

}
