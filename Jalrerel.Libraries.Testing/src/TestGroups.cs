/*
 * Builds a fixed catalog of benchmark test groups, keyed first by category name and then by group
 * ID, together with a list of test settings. The constructor creates both collections and then
 * calls the virtual Initialize, which fills six categories with TestGroup objects whose Group
 * lists hold the individual tests and their weights. SetApplication is meant to run afterwards: it
 * pushes the application reference into every group and subscribes to the application's
 * DefaultResultsRequested event. That event hands its sender, cast to Baseline, to
 * InitBaselineDefaults, which adds a zero-valued placeholder result for each group the baseline
 * does not already contain.
 */
using System;
using System.Collections.Generic;

using Jalrerel.PluginSDK.Testing;
using Jalrerel.PluginSDK;
using Jalrerel.PluginSDK.DataModel;
using Jalrerel.Libraries.Testing.CPU;

namespace Jalrerel.Libraries.Testing
{
    public class TestGroups : ITestGroups
    {
        #region Fields

        /// <summary>
        /// Outer key is the category name such as "Standard" or "User"; inner key is TestGroup.ID,
        /// so IDs must be distinct within a category because Dictionary.Add throws on a duplicate
        /// key.
        /// </summary>
        private Dictionary<String, Dictionary<Int32, TestGroup>> allTests;

        private IJalrerelApplication app;

        /// <summary>
        /// Holds TestDuration and NumberOfPasses plus an "HDD.HardDrive" setting whose Value is
        /// "0", all added by Initialize.
        /// </summary>
        private ICollection<TestSetting> allSettings;

        #endregion

        #region Properties

        /// <summary>
        /// The setter swaps in a whole new dictionary; SetApplication and InitBaselineDefaults walk
        /// whatever dictionary is current when they run.
        /// </summary>
        public Dictionary<String, Dictionary<Int32, TestGroup>> AllTests
        {
            get { return this.allTests; }
            set { this.allTests = value; }
        }

        public IJalrerelApplication App
        {
            get { return this.app; }
            set { this.app = value; }
        }

        public ICollection<TestSetting> AllSettings
        {
            get { return this.allSettings; }
            set { this.allSettings = value; }
        }

        #endregion

        /// <summary>
        /// Both collections must exist before Initialize runs, since it adds straight into them;
        /// because Initialize is virtual, an override runs before any derived constructor body.
        /// </summary>
        public TestGroups()
        {
            this.AllTests = new Dictionary<String, Dictionary<Int32, TestGroup>>();
            this.AllSettings = new List<TestSetting>();
            this.Initialize();
        }

        /// <summary>
        /// The six category keys are added first because every later line indexes AllTests by one
        /// of these names and would throw KeyNotFoundException otherwise; running this method a
        /// second time would throw ArgumentException on the repeated keys.
        /// </summary>
        protected virtual void Initialize()
        {
            this.AllSettings.Add(TestSetting.TestDuration);
            this.AllSettings.Add(TestSetting.NumberOfPasses);

            this.AllTests.Add("Standard", new Dictionary<Int32, TestGroup>());
            this.AllTests.Add("Memory Throughput", new Dictionary<Int32, TestGroup>());
            this.AllTests.Add("Multi-Core CPU", new Dictionary<Int32, TestGroup>());
            this.AllTests.Add("Single-Core CPU", new Dictionary<Int32, TestGroup>());
            this.AllTests.Add("Real-World CPU", new Dictionary<Int32, TestGroup>());
            this.AllTests.Add("User", new Dictionary<Int32, TestGroup>());

            // User Tests

            // Reaction Time
            TestGroup TestRT = new TestGroup() { ID = 19, HasFactors = false, FullHeader = "Reaction Time", Header = "Reaction Time", AccelHeader = "_Reaction Time", 
                Description = "This test measures how fast you can react. In the window that comes up, as soon as you see the black background change to white, click inside the window.",
                Unit = "ms", UnitDescription = "The results are measured in ms (milliseconds). Lower results are better." };
            // The user groups have HasFactors false and get no entries in their Group list.
            this.AllTests["User"].Add(TestRT.ID, TestRT);

            // Click Time
            TestGroup TestCT = new TestGroup() { ID = 21, HasFactors = false, FullHeader = "Precision Click Time", Header = "Precision Click Time", AccelHeader = "_Precision Click Time",
                Description = "This test measures how fast you can click inside a small area. Immediately click inside the red area of the window that comes up.",
                Unit = "ms", UnitDescription = "The results are measured in ms (milliseconds). Lower results are better." };
            this.AllTests["User"].Add(TestCT.ID, TestCT);

            // Memory Duration Tests

            // large blocks
            TestGroup TestMemDurationLarge = new TestGroup() { ID = 13, HasFactors = true, Logarithmic = true, FullHeader = "Memory Transfer Rate (Large Blocks)", SeriesTitle = "Transfer Rate", FactorUnit = "Block Size (KB)", Duration = 5000,
                Header = "Large Blocks", AccelHeader = "_Large Blocks", Description = "Display a graph of memory bandwidth by block size (KB). This helps identify memory bottlenecks.",
                Unit = "MB/s", UnitDescription = "The results of this test are measured in MB/s (megabytes per second). Higher results are better.", };
            // Block sizes double from 512 to 16384, matching the FactorUnit of KB and the
            // logarithmic axis; each Header is just the BufferSize written as text.
            TestMemDurationLarge.Group.Add(new BaseMemoryTest() { BufferSize = 512, Header = "512", Unit = "MB/s", Weight = 0.15 });
            TestMemDurationLarge.Group.Add(new BaseMemoryTest() { BufferSize = 1024, Header = "1024", Unit = "MB/s", Weight = 0.15 });
            TestMemDurationLarge.Group.Add(new BaseMemoryTest() { BufferSize = 2048, Header = "2048", Unit = "MB/s", Weight = 0.15 });
            TestMemDurationLarge.Group.Add(new BaseMemoryTest() { BufferSize = 4096, Header = "4096", Unit = "MB/s", Weight = 0.15 });
            TestMemDurationLarge.Group.Add(new BaseMemoryTest() { BufferSize = 8192, Header = "8192", Unit = "MB/s", Weight = 0.15 });
            TestMemDurationLarge.Group.Add(new BaseMemoryTest() { BufferSize = 16384, Header = "16384", Unit = "MB/s", Weight = 0.15 });
            this.AllTests["Memory Throughput"].Add(TestMemDurationLarge.ID, TestMemDurationLarge);

            // small blocks
            TestGroup TestMemDurationSmall = new TestGroup() { ID = 20, HasFactors = true, Logarithmic = true, FullHeader = "Memory Transfer Rate (Small Blocks)", SeriesTitle = "Transfer Rate", FactorUnit = "Block Size (KB)", Duration = 5000,
                Header = "Small Blocks", AccelHeader = "_Small Blocks", Description = "Display a graph of memory bandwidth by block size (KB). This helps identify memory bottlenecks.",
                Unit = "MB/s", UnitDescription = "The results of this test are measured in MB/s (megabytes per second). Higher results are better." };
            // Same doubling pattern as the large-block group, covering 8 to 256 KB.
            TestMemDurationSmall.Group.Add(new BaseMemoryTest() { BufferSize = 8, Header = "8", Unit = "MB/s", Weight = 0.15 });
            TestMemDurationSmall.Group.Add(new BaseMemoryTest() { BufferSize = 16, Header = "16", Unit = "MB/s", Weight = 0.15 });
            TestMemDurationSmall.Group.Add(new BaseMemoryTest() { BufferSize = 32, Header = "32", Unit = "MB/s", Weight = 0.15 });
            TestMemDurationSmall.Group.Add(new BaseMemoryTest() { BufferSize = 64, Header = "64", Unit = "MB/s", Weight = 0.15 });
            TestMemDurationSmall.Group.Add(new BaseMemoryTest() { BufferSize = 128, Header = "128", Unit = "MB/s", Weight = 0.15 });
            TestMemDurationSmall.Group.Add(new BaseMemoryTest() { BufferSize = 256, Header = "256", Unit = "MB/s", Weight = 0.15 });
            this.AllTests["Memory Throughput"].Add(TestMemDurationSmall.ID, TestMemDurationSmall);

            // Parallel scaling
            TestGroup TestConcurrency = new TestGroup() { ID = 14, HasFactors = true, Logarithmic = false, FullHeader = "Parallel Scaling", SeriesTitle = "CPU Speed", FactorUnit = "Number of Threads", Duration = 5000,
                Header = "Parallel Scaling", AccelHeader = "_Parallel Scaling", Description = "Display a graph of CPU speed by number of threads. This helps you see how multiple cores scale.",
                Unit = "MIPS", UnitDescription = "The results of this test are measured in MIPS (millions of floating point operations per second). Higher results are better."};

            // Thread counts 1 to 4 are always added; the nested checks below add more only as the
            // reported processor count grows.
            TestConcurrency.Group.Add(new MathTest() { Header = "1", Unit = "MIPS", Weight = 0.1, NumThreads = 1 });
            TestConcurrency.Group.Add(new MathTest() { Header = "2", Unit = "MIPS", Weight = 0.1, NumThreads = 2 });
            TestConcurrency.Group.Add(new MathTest() { Header = "3", Unit = "MIPS", Weight = 0.1, NumThreads = 3 });
            TestConcurrency.Group.Add(new MathTest() { Header = "4", Unit = "MIPS", Weight = 0.1, NumThreads = 4 });
            // With ProcessorCount of 2, the counts are 1, 2, 3, 4, 6, 8; with 4 they become 1, 2,
            // 3, 4, 6, 8, 12, 16; with more than 4, 24 and 32 are added too, giving ten points,
            // while a single processor gives only four.
            if (Environment.ProcessorCount > 1)
            {
                TestConcurrency.Group.Add(new MathTest() { Header = "6", Unit = "MIPS", Weight = 0.1, NumThreads = 6 });
                TestConcurrency.Group.Add(new MathTest() { Header = "8", Unit = "MIPS", Weight = 0.1, NumThreads = 8 });
                if (Environment.ProcessorCount > 2)
                {
                    TestConcurrency.Group.Add(new MathTest() { Header = "12", Unit = "MIPS", Weight = 0.1, NumThreads = 12 });
                    TestConcurrency.Group.Add(new MathTest() { Header = "16", Unit = "MIPS", Weight = 0.1, NumThreads = 16 });
                    if (Environment.ProcessorCount > 4)
                    {
                        TestConcurrency.Group.Add(new MathTest() { Header = "24", Unit = "MIPS", Weight = 0.1, NumThreads = 24 });
                        TestConcurrency.Group.Add(new MathTest() { Header = "32", Unit = "MIPS", Weight = 0.1, NumThreads = 32 });
                    }
                }
            }

            this.AllTests["Multi-Core CPU"].Add(TestConcurrency.ID, TestConcurrency);

            // Pi calculation
            TestGroup TestPiCalculation = new TestGroup() { ID = 23, HasFactors = true, Logarithmic = true, FullHeader = "Pi Calculation", SeriesTitle = "Seconds", FactorUnit = "Millions of Digits", Duration = 10000,
                Header = "Pi Calculation", AccelHeader = "P_i Calculation", Description = "Calculates Pi to millions of decimal digits using the Gauss-Legendre algorithm (the same algorithm as SuperPI).",
                Unit = "seconds", UnitDescription = "The results of this test are measured in seconds. Lower results are better." };

            // Each Header is NumDigits in millions, so 500000 becomes "0.5"; the weights 0.25, 0.5
            // and 0.25 add up to 1.
            TestPiCalculation.Group.Add(new PiTest() { Header = "0.5", Unit = "seconds", Weight = 0.25, NumDigits = 500000 });
            TestPiCalculation.Group.Add(new PiTest() { Header = "1.0", Unit = "seconds", Weight = 0.5, NumDigits = 1000000 });
            TestPiCalculation.Group.Add(new PiTest() { Header = "2.0", Unit = "seconds", Weight = 0.25, NumDigits = 2000000 });
            this.AllTests["Single-Core CPU"].Add(TestPiCalculation.ID, TestPiCalculation);

            // Video Decoding
            TestGroup TestVideoDecoding = new TestGroup()
            {
                ID = 24,
                HasFactors = false,
                Logarithmic = true,
                FullHeader = "Video Decoding",
                SeriesTitle = "MP/s",
                FactorUnit = "Frame Resolution (MP)",
                Duration = 30000,
                Header = "Video Decoding",
                AccelHeader = "_Video Decoding",
                Description = "Decodes video by loading a sample video file that was compressed to a bit rate of 1.6 Mbps.\nHere are the MP/s levels at which CPU usage would be 100% for 24 fps playback:\n320x200 -- 1.5 MP/s\n480x360 -- 4.1 MP/s\n720p -- 22.1 MP/s\n1080p -- 49.8 MP/s\n2160p -- 212 MP/s",
                Unit = "MP/s",
                UnitDescription = "The results of this test are measured in millions of pixels per second (MP/s). Higher results are better."
            };

            // A single test with Weight 1 and HasFactors false, so this group yields one value
            // rather than a series.
            TestVideoDecoding.Group.Add(new VideoTest() { Header = "0.3072", Unit = "MP/s", Weight = 1 });
            this.AllTests["Real-World CPU"].Add(TestVideoDecoding.ID, TestVideoDecoding);

            // scores

            TestGroup CPUScore = new TestGroup() { ID = 0, Header = "CPU",AccelHeader = "_CPU", Description = "Test the speed of your computer's processor.", Unit = "MIPS", UnitDescription = "CPU speed is measured in MIPS: millions of instructions per second. Higher scores are better." };
            // The five score groups get IDs 0 to 4 and go into the "Standard" category; the 2D
            // group is given no tests in its Group list.
            TestGroup MemoryScore = new TestGroup() { ID = 1, Header = "Memory", AccelHeader = "_Memory", Description = "Test the transfer rate of your computer's memory (RAM and cache).", Unit = "MB/s", UnitDescription = "Memory speed is measured in MB/s: megabytes per second. Higher scores are better." };
            TestGroup HDDScore = new TestGroup() { ID = 2, Header = "Hard Drive", AccelHeader = "_Hard Drive", Description = "Test the transfer rate of your computer's hard drive.", Unit = "MB/s", UnitDescription = "Hard drive speed is measured in MB/s: megabytes per second. Higher scores are better." };
            TestGroup TestScore2 = new TestGroup() { ID = 3, Header = "2D Video", AccelHeader = "_2D Video", Description = "Test the 2D shading speed of your computer's video card using pixel shaders.", Unit = "MP/s", UnitDescription = "Video (2D) speed is measured in MP/s: millions of pixels per second. Higher scores are better." };
            TestGroup TestScore3 = new TestGroup() { ID = 4, Header = "3D Video", AccelHeader = "_3D Video", Description = "Test the 3D rendering performance of your computer's video card.", Unit = "TTP/s", UnitDescription = "Video (3D) speed is measured in TTP/s: trillions of triangle-pixels per second. Higher scores are better." };

            // setup CPU scores
            CPUScore.Group.Add(new MathTest() { Header = "Math (Sequential)", Unit = "MIPS", Weight = 0.5, NumThreads = 1 });
            // NumThreads is left unset here, so this entry runs with whatever default MathTest
            // supplies, unlike the sequential entry pinned to one thread.
            CPUScore.Group.Add(new MathTest() { Header = "Math (Parallel)", Unit = "MIPS", Weight = 0.5});

            // setup Memory scores
            MemoryScore.Group.Add(new BaseMemoryTest() { BufferSize = 128, Header = "Tiny Blocks (128 KB)", Unit = "MB/s", Weight = 0.02 });
            // The weights 0.02, 0.06 and 0.92 add up to 1, so the 32 MB block result dominates the
            // memory score.
            MemoryScore.Group.Add(new BaseMemoryTest() { BufferSize = 2048, Header = "Small Blocks (2 MB)", Unit = "MB/s", Weight = 0.06 });
            MemoryScore.Group.Add(new BaseMemoryTest() { BufferSize = 32768, Header = "Large Blocks (32 MB)", Unit = "MB/s", Weight = 0.92 });

            // setup HDD scores
            HDDScore.Group.Add(new Jalrerel.Libraries.Testing.HDD.DirectSeekTest() { Header = "Small File Read, Multi-Threaded", Unit = "MB/s", Weight = 0.5 });
            // Drive weights 0.5, 0.2 and 0.3 add up to 1, with small-file multi-threaded reads
            // counting most.
            HDDScore.Group.Add(new Jalrerel.Libraries.Testing.HDD.DirectTransferTest() { Header = "Large File Read, Single-Threaded", Unit = "MB/s", Weight = 0.2 });
            HDDScore.Group.Add(new Jalrerel.Libraries.Testing.HDD.DirectWriteTest() { Header = "File Write, Multi-Threaded", Unit = "MB/s", Weight = 0.3 });

            // add the required data
            this.AllSettings.Add(new TestSetting()
                {
                    Name = "HDD.HardDrive",
                    Value = "0"
                });

            // setup video scores
            TestScore3.Group.Add(new Jalrerel.Libraries.Testing.V3D.GameTest() { Header = "Polygon Overload (XNA)", Unit = "TTP/s", Weight = 0.4, FileName = "PolyTest.exe" });
            // The two game tests weigh 0.4 and 0.6; FileName names the executable each test refers
            // to.
            TestScore3.Group.Add(new Jalrerel.Libraries.Testing.V3D.GameTest() { Header = "Racing Game (XNA)", Unit = "TTP/s", Weight = 0.6, FileName = "GameTest.exe" });

            // add all tests to the dictionary
            this.AllTests["Standard"].Add(CPUScore.ID, CPUScore);
            // The score groups are registered only after their tests are attached, under keys 0 to
            // 4.
            this.AllTests["Standard"].Add(MemoryScore.ID, MemoryScore);
            this.AllTests["Standard"].Add(HDDScore.ID, HDDScore);
            this.AllTests["Standard"].Add(TestScore2.ID, TestScore2);
            this.AllTests["Standard"].Add(TestScore3.ID, TestScore3);
        }

        /// <summary>
        /// Every group in every category receives the application, even a null one; the event
        /// subscription happens only for a non-null app, and each call adds another handler without
        /// removing one added by an earlier call.
        /// </summary>
        public void SetApplication(IJalrerelApplication app)
        {
            this.App = app;

            foreach (Dictionary<Int32, TestGroup> allTestsDict in this.AllTests.Values)
            {
                foreach(TestGroup group in allTestsDict.Values)
                {
                    group.Application = app;
                }
            }

            if (app != null)
            {
                app.DefaultResultsRequested += new EventHandler(Data_DefaultResultsRequested);
            }
        }

        /// <summary>
        /// The event's sender must be the Baseline to fill in; the direct cast throws
        /// InvalidCastException for any other type.
        /// </summary>
        void Data_DefaultResultsRequested(object sender, EventArgs e)
        {
            this.InitBaselineDefaults((Baseline)sender);
        }

        /// <summary>
        /// For every group in every category, checks the baseline for a result with the group's ID
        /// and, when none exists, appends a CompositeResult holding one root Result with Value 0
        /// and the group's Unit and UnitDescription. Groups already present are left untouched. For
        /// example, a baseline holding only ID 0 gains eleven entries: 1 to 4, 13, 14, 19, 20, 21,
        /// 23 and 24.
        /// </summary>
        public void InitBaselineDefaults(Baseline b)
        {
            // Default values and missing values.
            foreach (Dictionary<Int32, TestGroup> dict in this.AllTests.Values)
            {
                foreach (TestGroup tg in dict.Values)
                {
                    // The composite is built for every group but is only added when the lookup
                    // below finds nothing; otherwise it is discarded.
                    CompositeResult cr = new CompositeResult()
                    {
                        ID = tg.ID,
                        Header = tg.Header
                    };

                    if (b.FindResult(tg.ID) == null)
                    {
                        // The single placeholder entry is marked IsRoot and carries the group's
                        // Header, so it stands in for the whole group until a real value replaces
                        // it.
                        cr.Results.Add(new Result()
                        {
                            IsRoot = true,
                            Header = tg.Header,
                            Unit = tg.Unit,
                            Value = 0.0,
                            Description = tg.UnitDescription
                        });

                        b.Results.Add(cr);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the total physical memory in bytes, divides by 1024 to get kilobytes, and narrows
        /// to Int32; 8 GiB gives 8589934592 / 1024 = 8388608. The unchecked cast wraps once the
        /// kilobyte count passes Int32.MaxValue, about 2 TiB of memory.
        /// </summary>
        private Int32 GetPhysicalMemory()
        {
            Microsoft.VisualBasic.Devices.ComputerInfo info = new Microsoft.VisualBasic.Devices.ComputerInfo();
            Int64 bytes = (Int64)(info.TotalPhysicalMemory);
            return (Int32)(bytes / 1024);
        }
    }
}
