// Example: a program written against the Cylerio Benchmarks SDK.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Jalrerel.PluginSDK;
using Jalrerel.PluginSDK.DataModel;
using Jalrerel.PluginSDK.Diagnostics;
using Jalrerel.PluginSDK.Testing;
using Jalrerel.SDK;

static class Program
{
    static void Main()
    {
        // Every SDK call needs an activated licence; TRIAL is the SDK's own trial.
        License.Activate("TRIAL");

        // Run the video decoding benchmark for two seconds, one pass.
        TestGroup group = Benchmark.Tests.AllTests["Real-World CPU"][24];
        var settings = new List<TestSetting>
        {
            new TestSetting { Name = TestSetting.TestDuration.Name, Value = "2000" },
            new TestSetting { Name = TestSetting.NumberOfPasses.Name, Value = "1" }
        };
        var baseline = new Baseline { Name = "Example", Description = "Measured by the SDK example" };
        IProgressOperation dispatcher = Benchmark.GetDispatcher(baseline, new List<TestGroup> { group }, settings);
        var done = new ManualResetEvent(false);
        dispatcher.Complete += (s, e) => done.Set();
        dispatcher.Start();
        done.WaitOne();
        Result result = baseline.FindRootResult(group.ID);
        Console.WriteLine("{0}: {1:0.##} {2}", group.FullHeader, result.Value, result.Unit);

        // Save the baseline and a report, and read both back.
        string folder = Path.Combine(Path.GetTempPath(), "JalrerelSdkExample");
        Directory.CreateDirectory(folder);
        string baselineFile = Path.Combine(folder, "Example.xml");
        using (Stream s = File.Create(baselineFile))
            Reporting.SaveBaseline(s, baseline);
        using (Stream s = File.OpenRead(baselineFile))
            Console.WriteLine("Baseline read back: {0}, {1} results", Reporting.LoadBaseline(s).Name, baseline.Results.Count);

        var report = new Report { CurrentVersion = "SDK" };
        report.Baselines.Add(baseline);
        string reportFile = Path.Combine(folder, "Report.xml");
        using (Stream s = File.Create(reportFile))
            Reporting.SaveReport(s, report);
        using (Stream s = File.OpenRead(reportFile))
            Console.WriteLine("Report read back: {0} system(s)", Reporting.LoadReport(s).Baselines.Count);

        // Run the audit tests on this machine.
        foreach (AuditTest test in Audit.GetAllAuditTests())
        {
            test.Execute(test);
            Console.WriteLine("Audit {0}: {1}", test.Title, test.ScoreDescriptor);
            foreach (AuditTest sub in test.SubTests)
                Console.WriteLine("  {0}: {1}", sub.Title, sub.ResultVerdict.Split('\n')[0].Trim());
        }
    }
}
