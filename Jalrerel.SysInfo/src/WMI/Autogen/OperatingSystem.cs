/*
 * Hands Create the labels Operating System, Software, Operating System, the class
 * Win32_OperatingSystem and the extra argument Caption.
 */
using System;

namespace Jalrerel.SysInfo.WMI.Autogen
{

    public class OperatingSystem : WMISysInfo
    {
        public OperatingSystem()
        {
            Create(
                "Operating System",
                "Software",
                "Operating System",
                "Win32_OperatingSystem",
                "Caption");
        }
    }

}
