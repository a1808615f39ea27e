/*
 * Tests the benchmark engine end to end. TestDispatcher is driven through the Run helper, which
 * starts it and blocks until Complete fires. It runs over real catalogue groups and over groups of
 * FixedTest, whose passes return preset numbers so that averages, weights, cancellation and errors
 * can be checked exactly. Further tests run the video decoding and CPU math tests directly, check
 * the PICalc digits and cancellation, and check the TestGroups catalogue and the baseline defaults
 * it writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Jalrerel.Libraries.PICalc;
using Jalrerel.Libraries.Testing;
using Jalrerel.Libraries.Testing.CPU;
using Jalrerel.PluginSDK;
using Jalrerel.PluginSDK.DataModel;
using Jalrerel.PluginSDK.Testing;
using NETXPF.Library;
using Xunit;

namespace Jalrerel.Tests
{
    public class TestingEngineTests
    {
        /// <summary>A test whose passes give the listed results in turn.</summary>
        private class FixedTest : ITest
        {
            /// <summary>
            /// Holds one value per pass, taken in order; Run needs at least as many values as there
            /// are passes, since Dequeue on an empty queue throws InvalidOperationException.
            /// </summary>
            private readonly Queue<double> results;
            public FixedTest(params double[] passResults) { results = new Queue<double>(passResults); Errors = new ObservableCollection<string>(); }
            public string InitError;
            public double Interval { get; set; }
            public double Counter { get; set; }
            public double Result { get; private set; }
            public double Weight { get; set; }
            public string Header { get; set; }
            public string Unit { get; set; }
            public bool IsMultiThreaded { get { return false; } }
            public ObservableCollection<string> Errors { get; set; }
            public IJalrerelApplication Application { get; set; }
            public List<TestSetting> Settings { get; set; }
            public void Reset() { }
            /// <summary>
            /// Clearing first keeps errors from an earlier run from piling up; a set InitError
            /// makes the test report that one error on each initialization.
            /// </summary>
            public void Initialize() { Errors.Clear(); if (InitError != null) Errors.Add(InitError); }
            /// <summary>
            /// A pass only counts when a progress operation is given, so Run(null) leaves Result
            /// unchanged and keeps the queue intact.
            /// </summary>
            public void Run(IProgressOperation op) { if (op != null) Result = results.Dequeue(); }
        }

        /// <summary>
        /// Builds the two global settings as text under the names the dispatcher reads; for
        /// example, Settings(10, 2) gives "10" and "2".
        /// </summary>
        internal static List<TestSetting> Settings(int duration, int passes)
        {
            return new List<TestSetting>
            {
                new TestSetting { Name = "Global.TestDuration", Value = duration.ToString() },
                new TestSetting { Name = "Global.NumberOfPasses", Value = passes.ToString() }
            };
        }

        /// <summary>
        /// Starts the dispatcher on the given baseline and blocks for up to 60 seconds waiting for
        /// Complete, failing the test if it does not fire; each call adds one more Complete handler
        /// to the dispatcher.
        /// </summary>
        private static Baseline Run(TestDispatcher dispatcher, Baseline b)
        {
            var done = new ManualResetEvent(false);
            dispatcher.CurrentBaseline = b;
            dispatcher.Complete += (s, e) => done.Set();
            dispatcher.Start();
            Assert.True(done.WaitOne(60000));
            return b;
        }

        [Fact]
        public void DispatcherRunsAGroupAndWritesItsRootResult()
        {
            TestGroup video = new TestGroups().AllTests["Real-World CPU"][24];
            var dispatcher = new TestDispatcher(null, new List<TestGroup> { video }) { Settings = Settings(300, 1) };
            int statusChanges = 0;
            dispatcher.StatusChanged += (s, e) => statusChanges++;

            Baseline b = Run(dispatcher, new Baseline());

            Assert.True(b.FindRootResult(24).Value > 0);
            Assert.Equal("MP/s", b.FindRootResult(24).Unit);
            Assert.Equal(2, b.FindResult(24).Results.Count);
            // One run is expected to raise StatusChanged at least twice.
            Assert.True(statusChanges >= 2);
            Assert.Equal("Video Decoding", dispatcher.Status);
        }

        [Fact]
        public void DispatcherAveragesPassesAndWeighsTests()
        {
            var group = new TestGroup { ID = 7, Header = "Fake", Unit = "u" };
            group.Group.Add(new FixedTest(2, 4) { Weight = 0.5, Header = "a" });
            group.Group.Add(new FixedTest(10, 20) { Weight = 0.25, Header = "b" });
            var dispatcher = new TestDispatcher(null, new List<TestGroup> { group }) { Settings = Settings(10, 2) };

            Baseline b = Run(dispatcher, new Baseline());

            // Each test's passes are averaged: (2 + 4) / 2 = 3 for a and (10 + 20) / 2 = 15 for b.
            Assert.Equal(3, b.FindResult(7).Results[1].Value);
            Assert.Equal(15, b.FindResult(7).Results[2].Value);
            // The root result is the weighted sum, 0.5 × 3 + 0.25 × 15 = 5.25.
            Assert.Equal(0.5 * 3 + 0.25 * 15, b.FindRootResult(7).Value);
            // The expected Total works out to 210 × 2 × 2 = 840.
            Assert.Equal((200 + 10) * 2 * 2, dispatcher.Total);
        }

        [Fact]
        public void DispatcherStoresNothingWhenCancelledFailedOrInError()
        {
            var zero = new TestGroup { ID = 8 };
            // A first pass of 0 is expected to cancel the whole run, so this group stores nothing
            // even though its second pass would give 5.
            zero.Group.Add(new FixedTest(0, 5) { Weight = 1 });
            var broken = new TestGroup { ID = 9, Header = "Broken" };
            // InitError makes Initialize report an error, which the test expects to come through
            // the Error event with the group's Header in the message.
            broken.Group.Add(new FixedTest(5) { Weight = 1, InitError = "no drive" });
            var later = new TestGroup { ID = 10 };
            later.Group.Add(new FixedTest(5) { Weight = 1 });
            var dispatcher = new TestDispatcher(null, new List<TestGroup> { zero, broken, later }) { Settings = Settings(10, 2) };
            string error = null;
            dispatcher.Error += (s, e) => error = ((Exception)e.ExceptionObject).Message;

            Baseline b = Run(dispatcher, new Baseline());

            // The test expects no group to be stored: the zero group and the broken group fail,
            // and later gets no result once Cancel is set.
            Assert.Null(b.FindResult(8));
            Assert.Null(b.FindResult(9));
            Assert.Null(b.FindResult(10));
            Assert.True(dispatcher.Cancel);
            Assert.Equal("Error in Broken test: no drive", error);

            // The user cancels as the group starts.
            var cancelled = new TestDispatcher(null, new List<TestGroup> { later }) { Settings = Settings(10, 1) };
            bool cancel = true;
            // Cancelling from StatusChanged stops the run as the group reports its status; the
            // flag lets the same handler stay attached for the second run.
            cancelled.StatusChanged += (s, e) => { if (cancel) cancelled.CancelAsync(); };
            Assert.Null(Run(cancelled, new Baseline()).FindResult(10));
            // The next start runs again and stores its result.
            cancel = false;
            // The same dispatcher object is started again, and this time the group's single pass
            // of 5 becomes its root result.
            Assert.Equal(5, Run(cancelled, new Baseline()).FindRootResult(10).Value);
        }

        [Fact]
        public void DispatcherTakesTheUsersOptionsAndTheBatchSettingsToItsTests()
        {
            var app = new TestApplication();
            app.Data = new Jalrerel.ReportDomain.PublicData(app);
            // Tools > Options
            app.Data.Settings.Global_TestDuration = 7000;
            app.Data.Settings.Global_NumberOfPasses = 3;
            app.Data.Settings.HDD_HardDrive = 1;
            var test = new FixedTest(5) { Weight = 1 };
            var group = new TestGroup { ID = 11, Header = "Fake" };
            group.Group.Add(test);
            var dispatcher = new TestDispatcher(app, new List<TestGroup> { group });
            // A dispatcher built with an application takes its duration, number of passes and
            // drive from the user's settings.
            Assert.Equal(new[] { 7000, 3, 1 }, new[] { dispatcher.TestDuration, dispatcher.NumberOfPasses, dispatcher.HardDiskDrive });

            // The batch calls SetTestDuration, SetNumberOfPasses and SetHardDiskDrive
            dispatcher.TestDuration = 2000;
            dispatcher.NumberOfPasses = 1;
            // 'e' is 101, so this sets the drive to 2, the value read back from the test's
            // settings below.
            dispatcher.HardDiskDrive = 'e' - 99;
            var done = new ManualResetEvent(false);
            dispatcher.Complete += (s, e) => done.Set();
            dispatcher.Start();
            Assert.True(done.WaitOne(60000));

            // The batch's duration reaches the test as its Interval.
            Assert.Equal(2000, test.Interval);
            Assert.Equal(2, TestSetting.FindNumericSetting(test.Settings, "HDD.HardDrive", "0"));
            Assert.Equal(5, app.Data.CurrentBaseline.FindRootResult(11).Value);
            // The overrides apply only to this dispatcher; the user's stored duration stays 7000.
            Assert.Equal(7000, app.Data.Settings.Global_TestDuration);
        }

        /// <summary>A stream that hands out at most 100 bytes a read, as a network stream may.</summary>
        private class TrickleStream : System.IO.MemoryStream
        {
            public TrickleStream(byte[] data) : base(data) { }
            /// <summary>
            /// Capping each read at 100 bytes means a reader that expects a full buffer from a
            /// single Read call would not get the whole frame.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count) { return base.Read(buffer, offset, Math.Min(count, 100)); }
        }

        [Fact]
        public void VideoTestDecodesTheEmbeddedFrames()
        {
            var test = new VideoTest { Interval = 200 };
            test.Reset();
            test.Run(null);
            Assert.Empty(test.Errors);
            // Four 640x480 frames count 0.3072 MP each, times 1.6.
            Assert.Equal(0, Math.Round(test.Counter / (4 * 0.3072 * 1.6), 6) % 1);
            Assert.True(test.Result > 0);

            // A frame is stored whole however its stream hands it out.
            var jpeg = new System.IO.MemoryStream();
            using (var image = new System.Drawing.Bitmap(64, 48))
                image.Save(jpeg, System.Drawing.Imaging.ImageFormat.Jpeg);
            var video = new JLSVideo();
            video.StartSession(1, 64, 48);
            // The JPEG made from a 64 × 48 bitmap is fed in at most 100 bytes at a time, and the
            // frame read back must keep its 64-pixel width.
            video.EncodeFrame(new TrickleStream(jpeg.ToArray()), 0);
            using (var frame = video.GetFrameImage(0))
                Assert.Equal(64, frame.Width);
        }

        [Fact]
        public void CpuMathTestGivesAFinitePositiveResult()
        {
            // One thread and a one-second interval keep the run short while still checking that
            // Result is positive and not infinite.
            var test = new MathTest { Interval = 1000, NumThreads = 1 };
            test.Reset();
            test.Run(null);
            Assert.Empty(test.Errors);
            Assert.True(test.Result > 0 && !double.IsInfinity(test.Result));
        }

        [Fact]
        public void PICalcGivesPi()
        {
            var calc = new PICalc(1000);
            int iterations = 0;
            calc.IterationComplete += (s, e) => iterations++;
            calc.Initialize();
            string pi = calc.CalculateGauss();
            // The result holds the digits without a decimal point, so it starts with 3141592.
            Assert.StartsWith("31415926535897932384626433832795028841971693993751058209749445923078164062862089986280348253421170679", pi);
            // IterationComplete fires once for each iteration, NumIterations times in all.
            Assert.Equal(calc.NumIterations, iterations);

            // Initialize is called again before reuse; the first handler stays attached alongside
            // the one added next.
            calc.Initialize();
            calc.IterationComplete += (s, e) => ((PICalc)s).Cancel = true;
            // Setting Cancel from IterationComplete makes CalculateGauss stop and return an empty
            // string.
            Assert.Equal("", calc.CalculateGauss());
        }

        [Fact]
        public void CatalogueHoldsTheGroupsAndSettingsTheProgramLooksUp()
        {
            var groups = new TestGroups();
            // The Standard set is keyed 0 to 4, in that order.
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, groups.AllTests["Standard"].Keys);
            foreach (var set in new[] { "Memory Throughput", "Multi-Core CPU", "Single-Core CPU", "Real-World CPU", "User" })
                Assert.NotEmpty(groups.AllTests[set]);
            Assert.Equal(new[] { 19, 21 }, groups.AllTests["User"].Keys);
            foreach (var name in new[] { "Global.TestDuration", "Global.NumberOfPasses", "HDD.HardDrive" })
                Assert.NotNull(TestSetting.FindSetting(groups.AllSettings, name));

            var b = new Baseline();
            // InitBaselineDefaults is expected to write one result for each test group in every
            // set, with group 4's root value starting at 0.
            groups.InitBaselineDefaults(b);
            Assert.Equal(0, b.FindRootResult(4).Value);
            Assert.Equal(groups.AllTests.Values.Sum(d => d.Count), b.Results.Count);
        }
    }
}
