/*
 * Hands Create the labels PCMCIA Slots, Hardware, Controllers and the WMI class
 * Win32_PCMCIAController.
 */
namespace Jalrerel.SysInfo.WMI.Autogen
{

    public class PCMCIAController : WMISysInfo
    {
        public PCMCIAController()
        {
            Create(
                "PCMCIA Slots",
                "Hardware",
                "Controllers",
                "Win32_PCMCIAController");
        }
    }

}
