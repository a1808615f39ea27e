/*
 * Tests for the plug-in SDK's data model: a Baseline that survives XML serialization, command
 * lookup through nested menus, how audit sub-tests combine their scores and failures, and system
 * grades computed from result values. CylerioSupportTests and ReportTests also use SampleBaseline
 * and AssertSameBaseline, storing and reloading the same sample and checking it in the same way.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Jalrerel.PluginSDK;
using Jalrerel.PluginSDK.DataModel;
using Jalrerel.PluginSDK.Diagnostics;
using NETXPF.Library;
using Xunit;

namespace Jalrerel.Tests
{
    public class PluginSdkTests
    {
        internal static Baseline SampleBaseline()
        {
            // 1 << 30 is 1,073,741,824.
            var b = new Baseline { Name = "Box", Description = "Test system", CurrentVersion = "1.0", TotalPhysicalMemory = 1 << 30 };
            var cr = new CompositeResult { ID = 0, Header = "CPU" };
            // The root result is the value FindRootResult returns for composite 0; the second
            // result only adds to Results, which AssertSameBaseline counts as 2.
            cr.Results.Add(new Result { IsRoot = true, Header = "CPU", Unit = "MIPS", Value = 1234.5 });
            cr.Results.Add(new Result { Header = "Integer", Unit = "MIPS", Value = 1000 });
            b.Results.Add(cr);
            b.SystemInfo.Add(new SystemInfoItem { Topic = "Overview", Category = "System Summary", Header = "Processor", Value = "Fast CPU" });
            // BuildKey must produce the key that AssertSameBaseline looks up, "Overview_System
            // Summary_Processor", so the two change together.
            b.SystemInfoDictionary.Add(SystemInfoDictionary.BuildKey("Overview", "System Summary", "Processor"), "The main processor.");
            b.AuditResults.Add(new AuditTestResult { AuditTestKey = "sec", Score = 3, Succeeded = true });
            return b;
        }

        internal static void AssertSameBaseline(Baseline expected, Baseline actual)
        {
            // The GUID is compared, so any round trip must keep the baseline's identity.
            Assert.Equal(expected.GUID, actual.GUID);
            Assert.Equal(expected.Name, actual.Name);
            Assert.Equal(expected.TotalPhysicalMemory, actual.TotalPhysicalMemory);
            Assert.Equal(1234.5, actual.FindRootResult(0).Value);
            Assert.Equal(2, actual.FindResult(0).Results.Count);
            Assert.Equal("Fast CPU", actual.FindSysInfo("Overview", "System Summary", 0, "Processor").Value);
            Assert.Equal("The main processor.", actual.SystemInfoDictionary["Overview_System Summary_Processor"]);
            Assert.Equal("sec", actual.AuditResults[0].AuditTestKey);
        }

        [Fact]
        public void BaselineRoundTripsThroughXml()
        {
            Baseline b = SampleBaseline();
            var serializer = new XmlSerializer(typeof(Baseline));
            var ms = new MemoryStream();
            serializer.Serialize(ms, b);
            // The stream is rewound before it is read back.
            ms.Position = 0;

            AssertSameBaseline(b, (Baseline)serializer.Deserialize(ms));
        }

        [Fact]
        public void FindSearchesNestedMenus()
        {
            var file = new JalrerelCommand { ID = "fileMenu" };
            var sub = new JalrerelCommand { ID = "fileBenchmarks" };
            sub.Commands.Add(new JalrerelCommand { ID = "fileRunAll" });
            file.Commands.Add(sub);
            var menus = new ObservableCollection<IJalrerelCommand> { file };

            // Find descends into sub-menus, and FindParentCollection returns the very collection
            // that holds the match, which is the one to insert into or remove from.
            Assert.Same(sub.Commands[0], JalrerelCommand.Find(menus, "fileRunAll"));
            Assert.Same(sub.Commands, JalrerelCommand.FindParentCollection(menus, "fileRunAll"));
            // An ID that is not found gives null.
            Assert.Null(JalrerelCommand.Find(menus, "helpMenu"));
        }

        private class Audit : AuditTest
        {
            /// <summary>
            /// Run lets the test call ExecuteSubTests directly.
            /// </summary>
            public void Run() { ExecuteSubTests(this); }
        }

        private static AuditTest Sub(double score, double max, bool required, bool fails)
        {
            // Execute either throws or records the given score as a success; MaxScore and Required
            // are set on the sub-test itself.
            return new AuditTest
            {
                MaxScore = max, Required = required,
                Execute = t =>
                {
                    if (fails) throw new InvalidOperationException("no device");
                    t.ExecuteResult.Score = score;
                    t.ExecuteResult.Succeeded = true;
                }
            };
        }

        [Fact]
        public void AuditSubTestsSumAndARequiredFailureFailsTheParent()
        {
            var audit = new Audit();
            audit.SubTests.Add(Sub(3, 5, true, false));
            // An optional sub-test that throws keeps its error message, but the parent still
            // succeeds and leaves out its score and its MaxScore of 10.
            audit.SubTests.Add(Sub(0, 10, false, true));
            audit.Run();
            // Score 3 and MaxScore 5 come only from the sub-test that succeeded.
            Assert.True(audit.ExecuteResult.Succeeded);
            Assert.Equal(3, audit.ExecuteResult.Score);
            Assert.Equal(5, audit.MaxScore);
            Assert.Contains("no device", audit.SubTests[1].ExecuteResult.ErrorMessage);

            // Adding a required sub-test that throws makes the whole audit fail on the next run.
            audit.SubTests.Add(Sub(0, 10, true, true));
            audit.Run();
            Assert.False(audit.ExecuteResult.Succeeded);
            Assert.Equal("At least one required test failed to run.", audit.ExecuteResult.ErrorMessage);
        }

        [Fact]
        public void SystemGradeWeighsLogarizedResults()
        {
            var grade = new SystemGrade();
            // Component 0 counts twice as much as component 1, and both have a normal of 100.
            grade.Components.Add(new SystemGradeComponent { ResultID = 0, Weight = 2, Normal = 100 });
            grade.Components.Add(new SystemGradeComponent { ResultID = 1, Weight = 1, Normal = 100 });
            var b = new Baseline();
            foreach (var r in new[] { Tuple.Create(0, 100.0), Tuple.Create(1, 1.0) })
            {
                var cr = new CompositeResult { ID = r.Item1 };
                cr.Results.Add(new Result { IsRoot = true, Value = r.Item2 });
                b.Results.Add(cr);
            }

            // With result 0 at its normal of 100 and result 1 at 1, the grade is 6.8366 to four
            // places, and component 1 is the lowest at 0.5097.
            Assert.Equal(6.8366, grade.ComputeGrade(b), 4);
            double lowest;
            Assert.Equal(1, grade.ComponentWithLowestGrade(b, out lowest));
            Assert.Equal(0.5097, lowest, 4);

            // Once composite 1 is removed, one component has no result; the grade is then 0 and
            // the lowest component is -1.
            b.Results.RemoveAt(1);
            Assert.Equal(0, grade.ComputeGrade(b));
            Assert.Equal(-1, grade.ComponentWithLowestGrade(b, out lowest));
        }
    }
}
