/*
 * Fills in the test catalogue. After the base setup, it adds two user tests and two WPF video
 * tests to fixed groups, then loads each standard group's tips from Tips\<ID>.txt, one tip per
 * line. The groups with keys 19 and 21 under "User" and key 3 under "Standard" must exist, or the
 * indexers throw.
 */
using System.IO;
using Jalrerel.NorleTro.Advanced.User;
using Jalrerel.NorleTro.V2D;
using Jalrerel.NorleTro.V3D;
using Jalrerel.Libraries.Testing;
using Jalrerel.PluginSDK.Testing;

namespace Jalrerel.NorleTro
{
    internal sealed class SealedTests : Libraries.Testing.TestGroups
    {
        protected override void Initialize()
        {
            // The base call must come first because it fills AllTests, which every lookup below
            // reads.
            base.Initialize();

            // Add this test to Advanced
            TestGroup tgReactionTime = AllTests["User"][19];
            tgReactionTime.Group.Add(new UserTest() { Header = "Reaction Time", Unit = "ms", Weight = 1 });

            TestGroup tgClickPrecision = AllTests["User"][21];
            tgClickPrecision.Group.Add(new UserTest() { Header = "Precision Click Time", Unit = "ms", Weight = 1, TestWindowType = typeof(ClickPrecision) });

            // Add these tests to the default set
            AllTests["Standard"][3].Group.Add(new VideoTest() { Header = "WPF Pixel Shaders and Text Rendering", Unit = "MP/s", Weight = 0.6, WPFImpl = new V2D.WPFTest() });
            // The two video test weights, 0.6 and 0.4, add up to 1.
            AllTests["Standard"][3].Group.Add(new VideoTest() { Header = "WPF 3D Geometry Rendering", Unit = "MP/s", Weight = 0.4, WPFImpl = new V3D.WPFTest() });

            foreach (TestGroup tg in AllTests["Standard"].Values)
            {
                // The relative path resolves against the current directory, and a missing tip file
                // makes ReadAllLines throw.
                tg.InfoTips = File.ReadAllLines("Tips\\" + tg.ID + ".txt");
            }
        }
    }
}
