/*
 * Tests for the report plug-in's data and output. PublicData reads the system grades, keeps the
 * baseline library and builds the current report; ReportBuilder saves, loads and renders reports
 * as HTML and CSV pages; BaselineLoader saves the current system; and the security audit is scored
 * from registry values. DataWithTwoSystems sets up the state that most of these tests start from:
 * a PublicData attached to the TestApplication, a sample baseline saved in its library, and a
 * handler on DefaultResultsRequested that fills in the current system's defaults.
 */
using System;
using System.IO;
using System.Linq;
using Jalrerel.PluginSDK.Diagnostics;
using Jalrerel.PluginSDK.DataModel;
using Jalrerel.ReportDomain;
using Microsoft.Win32;
using Xunit;

namespace Jalrerel.Tests
{
    public class ReportTests
    {
        /// <summary>The report data as the ReportUI plug-in creates it, with a second system in the library.</summary>
        internal static PublicData DataWithTwoSystems(TestApplication app)
        {
            // The NorleTro plug-in answers the request for default results from the catalogue.
            app.DefaultResultsRequested += (s, e) => new Jalrerel.Libraries.Testing.TestGroups().InitBaselineDefaults((Baseline)s);
            var data = new PublicData(app);
            // Setting app.Data lets code that reaches the data through the application find this
            // instance.
            app.Data = data;
            Baseline other = PluginSdkTests.SampleBaseline();
            data.BaselineLibrary.Add(other.GUID, new BaselineLibraryItem { System = other });
            // SaveLibrary stores the library in the per-user state, where a later PublicData finds
            // it.
            data.SaveLibrary();
            return data;
        }

        [Fact]
        public void PublicDataReadsTheSystemGradesAndBuildsTheReport()
        {
            var app = new TestApplication();
            PublicData data = DataWithTwoSystems(app);
            int changes = 0;
            data.CurrentReportChanged += (s, e) => changes++;

            // Three grades are read, and the report holds one calculation for each grade and
            // baseline: 3 times 2 gives 6.
            Assert.Equal(new[] { "Overall", "Gaming", "Office" }, data.SystemGrades.Select(g => g.Name));
            // The third component of the Office grade refers to result 128 and has a normal of
            // 2^32.
            Assert.Equal(4294967296, data.SystemGrades[2].Components[2].Normal);
            Assert.Equal(128, data.SystemGrades[2].Components[2].ResultID);
            Assert.Equal(2, data.CurrentReport.Baselines.Count);
            Assert.Equal(6, data.CurrentReport.SystemGrades.Count);
            Assert.Equal("Current", data.CurrentBaseline.Name);
            // Building the current baseline also writes it to Temp under the application's local
            // folder.
            Assert.True(File.Exists(Path.Combine(app.LocalPath, "Temp", "CurrentBaseline.xml")));

            // Hiding the last library item and saving raises CurrentReportChanged once and removes
            // that item from the report.
            data.BaselineLibrary.Values.Last().ShowInReport = false;
            data.SaveLibrary();
            Assert.Equal(1, changes);
            Assert.Single(data.CurrentReport.Baselines);

            // A new session takes the saved baseline and library from the per-user state.
            var again = new PublicData(app);
            // The new PublicData reloads the same current baseline, by GUID, and both library
            // entries.
            Assert.Equal(data.CurrentBaseline.GUID, again.CurrentBaseline.GUID);
            Assert.Equal(2, again.BaselineLibrary.Count);
        }

        [Fact]
        public void ReportRoundTripsThroughReportBuilder()
        {
            var report = new Report { CurrentVersion = "8.1" };
            report.Baselines.Add(PluginSdkTests.SampleBaseline());
            report.SystemGrades.Add(new SystemGradeCalculation { BaselineGUID = report.Baselines[0].GUID, GradeName = "Overall", SystemGrade = 7.5 });
            var ms = new MemoryStream();
            ReportBuilder.SaveReport(ms, report);
            ms.Position = 0;

            Report back = ReportBuilder.LoadReport(ms);
            Assert.Equal("8.1", back.CurrentVersion);
            PluginSdkTests.AssertSameBaseline(report.Baselines[0], back.Baselines[0]);
            Assert.Equal(7.5, back.SystemGrades[0].SystemGrade);
        }

        [Fact]
        public void GenerateEntireReportWritesEveryPage()
        {
            var app = new TestApplication();
            PublicData data = DataWithTwoSystems(app);
            // Only the Overview folder is made here; the other folders that the asserts read must
            // be created by GenerateEntireReport.
            Directory.CreateDirectory(Path.Combine(app.LocalPath, "Reports", "Overview"));

            ReportBuilder.GenerateEntireReport(app);

            string reports = Path.Combine(app.LocalPath, "Reports");
            string overview = File.ReadAllText(Path.Combine(reports, "Overview", "Report.html"));
            Assert.Contains("Current", overview);
            Assert.Contains("Box", overview);
            Assert.True(File.Exists(Path.Combine(reports, "Overview", "Logo.png")));
            // Report.csv has a header line and one row per baseline, with the current system
            // first: its CPU column reads 0, and the sample's reads 1234.5.
            string[] csv = File.ReadAllLines(Path.Combine(reports, "Overview", "Report.csv"));
            Assert.Equal(3, csv.Length);
            Assert.StartsWith("\"System\",\"CPU (MIPS)\"", csv[0]);
            Assert.StartsWith("\"Box\",1234.5,,", csv[2]);
            Assert.StartsWith("\"Current\",0,0,", csv[1]);
            Assert.Contains("Fast CPU", File.ReadAllText(Path.Combine(reports, "System Information", "Box.html")));
            Assert.Contains("Integer", File.ReadAllText(Path.Combine(reports, "System Performance", "Box.html")));
            Assert.Contains("Overall", File.ReadAllText(Path.Combine(reports, "System Performance", "Current.csv")));
            // The audit CSV has a row for the sample's "sec" result, which succeeded with a score
            // of 3.
            Assert.Contains("\"Box\",\"\",\"\",true,3", File.ReadAllText(Path.Combine(reports, "Audit", "Box.csv")));
            Assert.True(File.Exists(Path.Combine(reports, "Audit", "Current.html")));
            // The whole report is also written as Report.xml, which LoadReport reads back with
            // both baselines.
            Assert.Equal(2, ReportBuilder.LoadReport(File.OpenRead(Path.Combine(reports, "Report.xml"))).Baselines.Count);
        }

        [Fact]
        public void SavingTheCurrentSystemGivesTheFileItsOwnIdentity()
        {
            // What File > Save Results and the SaveBaseline batch call do.
            var app = new TestApplication();
            PublicData data = DataWithTwoSystems(app);
            string guid = data.CurrentBaseline.GUID;
            string file = Path.Combine(app.LocalPath, "My PC.xml");

            // The saved baseline is named after the file and gets a new GUID, while the current
            // baseline in memory keeps its GUID and its name.
            BaselineLoader.SaveCurrentBaseline(app, file);

            Baseline saved = BaselineLoader.LoadBaseline(File.OpenRead(file));
            Assert.Equal("My PC", saved.Name);
            Assert.NotEqual(guid, saved.GUID);
            Assert.Equal(guid, data.CurrentBaseline.GUID);
            Assert.Equal("Current", data.CurrentBaseline.Name);
        }

        [Fact]
        public void SecurityAuditScoresTheFirewallUacAndUpdateSettings()
        {
            // Under Mono, HKLM is a registry kept in files; on Windows this would change the machine's settings.
            if (Type.GetType("Mono.Runtime") == null)
                return;
            // The SDK refuses calls until it is activated, and the trial key is enough.
            SDK.License.Activate("TRIAL");

            // With the firewall on and AUOptions 4, the audit scores 30 out of 30.
            AuditTest audit = SecurityAudit(1, 4);
            Assert.True(audit.ExecuteResult.Succeeded);
            Assert.Equal(new[] { 30.0, 30.0 }, new[] { audit.ExecuteResult.Score, audit.MaxScore });
            // The antivirus check (WMI) fails under Mono and counts for nothing.
            Assert.False(audit.SubTests[3].ExecuteResult.Succeeded);

            // With the firewall off and AUOptions 3, only the UAC check scores, giving 10 out of
            // 30.
            audit = SecurityAudit(0, 3);
            Assert.Equal(new[] { 10.0, 30.0 }, new[] { audit.ExecuteResult.Score, audit.MaxScore });
            Assert.Equal(new[] { "The firewall is off.", "User account control is on.", "Automatic updates are off." },
                audit.SubTests.Take(3).Select(t => t.ExecuteResult.ResultDetails));

            var b = new Baseline();
            // CopyResults writes five audit results into the baseline, and the second of them has
            // Security as its parent key.
            audit.CopyResults(b);
            Assert.Equal(5, b.AuditResults.Count);
            Assert.Equal("Security", b.AuditResults[1].ParentKey);
        }

        private static AuditTest SecurityAudit(int enableFirewall, int auOptions)
        {
            // Each value is written to HKLM before the audit is fetched and run, so the audit
            // reads the values just set.
            SetMachineValue(@"SYSTEM\CurrentControlSet\Services\SharedAccess\Parameters\FirewallPolicy\StandardProfile", "EnableFirewall", enableFirewall);
            SetMachineValue(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System", "EnableLUA", 1);
            SetMachineValue(@"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update", "AUOptions", auOptions);
            AuditTest audit = SDK.Audit.GetAuditTest(SDK.AuditTestType.Security);
            // Execute takes the test itself as its argument, in the same way as the sub-tests'
            // Execute.
            audit.Execute(audit);
            return audit;
        }

        private static void SetMachineValue(string key, string name, int value)
        {
            // CreateSubKey opens the key, or creates it along with any missing parents, and the
            // using block closes it.
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(key))
                k.SetValue(name, value);
        }
    }
}
