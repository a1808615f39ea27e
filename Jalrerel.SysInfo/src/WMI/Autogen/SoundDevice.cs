/*
 * Hands Create the labels Sound Cards, Hardware, Adapters and the WMI class Win32_SoundDevice.
 */
namespace Jalrerel.SysInfo.WMI.Autogen
{

    public class SoundDevice : WMISysInfo
    {
        public SoundDevice()
        {
            Create(
                "Sound Cards",
                "Hardware",
                "Adapters",
                "Win32_SoundDevice");
        }
    }

}
