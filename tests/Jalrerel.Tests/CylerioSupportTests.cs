/*
 * Tests for CylerioApplication's per-user state, view-state serialization, licence activation and
 * trial run counting. Each test builds its application through NewApp under a product name that
 * NewProduct makes unique, so saved state from one test or run does not collide with another.
 * StateIsKeptAcrossApplications depends on two applications with the same product name sharing
 * that saved state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cylerio.Support;
using Jalrerel.PluginSDK.DataModel;
using Xunit;

namespace Jalrerel.Tests
{
    public class CylerioSupportTests
    {
        private static CylerioApplication NewApp(string product, bool trial = false)
        {
            // Start needs WPF for its error box, which Mono lacks: the folder it makes is made here.
            var app = new CylerioApplication { Product = product, IsTrial = trial, TrialTotalRuns = 2, CurrentVersion = new Version(1, 0) };
            // The application's local folder is created here so that SetState has somewhere to
            // write without calling Start.
            Directory.CreateDirectory(app.LocalPath);
            return app;
        }

        private static string NewProduct()
        {
            // The "N" format gives the GUID without hyphens, so the product name is plain letters
            // and digits.
            return "JalrerelTests-" + Guid.NewGuid().ToString("N");
        }

        [Fact]
        public void StateIsKeptAcrossApplications()
        {
            string product = NewProduct();
            var app = NewApp(product);
            var library = new Dictionary<string, BaselineLibraryItem>();
            Baseline b = PluginSdkTests.SampleBaseline();
            library.Add(b.GUID, new BaselineLibraryItem { System = b });
            app.SetState("Library", library);
            app.SetState("ToolbarVisible", false);

            // A second application with the same product reads back what the first saved, which
            // shows the state is kept outside the instance.
            var again = NewApp(product);
            var loaded = (Dictionary<string, BaselineLibraryItem>)again.GetState("Library", null);
            // ShowInReport was not set when the item was added, so true here comes from the item's
            // default.
            Assert.True(loaded[b.GUID].ShowInReport);
            PluginSdkTests.AssertSameBaseline(b, loaded[b.GUID].System);
            Assert.False((bool)again.GetState("ToolbarVisible", true));
            // A key that was never set gives back the default passed in.
            Assert.Equal(42, again.GetState("missing", 42));
        }

        [Fact]
        public void ViewStateRoundTripsWithAndWithoutCompression()
        {
            foreach (bool compress in new[] { false, true })
            {
                // UseCompression is static, so after the loop it stays true for any later code in
                // the process.
                ViewState.UseCompression = compress;
                var vs = new ViewState();
                vs.State.Add("runs", "3");
                var ms = new MemoryStream();
                ViewState.Serialize(ms, vs);
                byte[] written = ms.ToArray();
                Assert.Equal("3", ViewState.Deserialize(new MemoryStream(written)).State["runs"]);
                // With compression on, the key "runs" must not appear as plain ASCII in the
                // written bytes; with it off, it must.
                Assert.Equal(compress, !System.Text.Encoding.ASCII.GetString(written).Contains("runs"));
            }
        }

        [Fact]
        public void ActivateRefusesWhatIsNoLicence()
        {
            var app = NewApp(NewProduct());
            Assert.Equal("Please enter your license code.", app.Activate(""));
            Assert.Equal("Invalid License Code. Please enter your license code.", app.Activate("not a key"));
            // Text that decodes as Base64 but is no licence gets the same message as free text.
            Assert.Equal("Invalid License Code. Please enter your license code.", app.Activate(Convert.ToBase64String(new byte[32])));
            Assert.False(app.IsActivated);
        }

        [Fact]
        public void TrialRunsCountDownToZero()
        {
            var app = NewApp(NewProduct(), true);
            Assert.Equal(2, app.TrialRunsRemaining);
            app.SetState("runs", "1");
            Assert.Equal(1, app.TrialRunsRemaining);
            // With 2 runs allowed, 1 recorded run leaves 1; 3 recorded runs leave 0 rather than
            // -1, so the count stops at zero.
            app.SetState("runs", "3");
            Assert.Equal(0, app.TrialRunsRemaining);
        }
    }
}
