/*
 * Hands Create the labels SCSI/SATA Controllers, Hardware, Controllers and the WMI class
 * Win32_SCSIController.
 */
namespace Jalrerel.SysInfo.WMI.Autogen
{

    public class SCSIController : WMISysInfo
    {
        public SCSIController()
        {
            Create(
                "SCSI/SATA Controllers",
                "Hardware",
                "Controllers",
                "Win32_SCSIController");
        }
    }

}
