/*
 * Checks for sound playback and recording devices by asking winmm.dll how many of each exist, and
 * a count above zero passes. Both checks are added as sub-tests, which are then scored and run
 * together.
 */
using System;
using System.Runtime.InteropServices;
using Jalrerel.PluginSDK.Diagnostics;
using Jalrerel.Libraries.Security;

namespace Jalrerel.Libraries.Sound
{
    /// <summary>
    /// Audits this machine's sound devices: playback and recording. A check that cannot be made
    /// fails with its error.
    /// </summary>
    internal class Audit : AuditTest
    {
        /// <summary>
        /// Each import returns the number of devices of its kind. Zero means none was found, which
        /// makes that check fail.
        /// </summary>
        [DllImport("winmm.dll")]
        private static extern uint waveOutGetNumDevs();

        [DllImport("winmm.dll")]
        private static extern uint waveInGetNumDevs();

        public Audit()
        {
            UniqueKey = "Sound";
            Title = "Sound";
            Explanation = "The sound devices that this computer can play and record with.";

            SubTests.Add(SecurityAudit.Check("Sound.Playback", "Playback Devices", true,
                "A device that plays sound.", () => waveOutGetNumDevs() > 0,
                "A playback device is installed.", "No playback device is installed."));
            SubTests.Add(SecurityAudit.Check("Sound.Recording", "Recording Devices", false,
                "A device that records sound, such as a microphone.", () => waveInGetNumDevs() > 0,
                "A recording device is installed.", "No recording device is installed."));

            // This comes after both Add calls, so the score computed from SubTests counts both
            // checks.
            ComputeMaxScoreFromSubTests();
            Execute = ExecuteSubTests;
        }
    }
}
