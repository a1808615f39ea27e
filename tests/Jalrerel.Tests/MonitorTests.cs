/*
 * Tests for the system monitor: snapshots of this machine, the monitor that raises SnapshotChanged
 * on a timer, the hourly log files LogBrowser writes, lists, reads and deletes, and the separate
 * SysMon agent that logs where its settings file points. Each test that writes logs uses a fresh
 * folder from NewFolder. The agent test writes SysMon.xml beside the test assembly, starts the
 * agent, polls until a log holds two snapshots, and then kills the agent and deletes the settings.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Jalrerel.Monitor;
using Jalrerel.Monitor.Model;
using Xunit;

namespace Jalrerel.Tests
{
    public class MonitorTests
    {
        private static string NewFolder()
        {
            // The folder is only named here, not created, so GetLogs must cope with a folder that
            // does not exist yet.
            return Path.Combine(Path.GetTempPath(), "JalrerelTests", Guid.NewGuid().ToString("N"));
        }

        [Fact]
        public void SnapshotHoldsThisMachinesProcessesAndTotals()
        {
            var monitor = new Monitor.Monitor();
            // A first snapshot and 300 ms of work come before the one that is checked, so this
            // process has used CPU time that the second snapshot can show as more than zero.
            monitor.TakeSnapshot();
            DateTime until = DateTime.Now.AddMilliseconds(300);
            // The loop spins rather than sleeping so that the process really uses CPU.
            while (DateTime.Now < until) { }
            Snapshot snapshot = monitor.TakeSnapshot();

            // Machine totals must fall between 0.001 and 100, and this process's RAM share may not
            // exceed the machine's.
            double ram = (double)snapshot.Get(EntityType.Global, 0, "RAM");
            Assert.InRange(ram, 0.001, 100);
            Assert.InRange((double)snapshot.Get(EntityType.Global, 0, "CPU"), 0.001, 100);
            // Single throws if this process appears zero times or more than once, so process IDs
            // must be unique within a snapshot.
            Observation self = snapshot.Observations.Single(o => o.Type == EntityType.Process && o.ID == Process.GetCurrentProcess().Id.ToString());
            Assert.True((double)self.Properties["CPU"] > 0);
            Assert.InRange((double)self.Properties["RAM"], 0.001, ram);
            Assert.Equal(Process.GetCurrentProcess().StartTime, self.Properties["StartDate"]);
            // The view's empty snapshot (a log or hour selected) saves 0% totals.
            Assert.Equal(0.0, new Snapshot().Get(EntityType.Global, 0, "CPU"));
        }

        [Fact]
        public void StartedMonitorRaisesSnapshotsUntilStopped()
        {
            // A short Interval lets two SnapshotChanged events arrive well within the 20-second
            // wait.
            var monitor = new Monitor.Monitor { Interval = 100 };
            int changes = 0;
            var two = new ManualResetEvent(false);
            // The handler can run on another thread, so the count uses Interlocked, and the second
            // event releases the wait.
            monitor.SnapshotChanged += (s, e) => { if (Interlocked.Increment(ref changes) == 2) two.Set(); };
            monitor.Start();
            Assert.True(two.WaitOne(20000));
            monitor.Stop();
            // The first pause lets a tick already under way finish; after it, the count must not
            // grow for another half second.
            Thread.Sleep(500);
            int stopped = changes;
            Thread.Sleep(500);
            Assert.Equal(stopped, changes);
            Assert.NotEmpty(monitor.CurrentSnapshot.Observations);
        }

        [Fact]
        public void LoggedSnapshotsAreReadBackAndDeleted()
        {
            string logs = NewFolder();
            // A folder that does not exist lists no logs.
            Assert.Empty(LogBrowser.GetLogs(logs));
            DateTime hour = new DateTime(2026, 12, 14, 9, 0, 5);
            var first = new Snapshot { TimeStamp = hour.AddSeconds(10) };
            var machine = new Observation { Type = EntityType.Global, ID = "0", Name = "PC" };
            machine.Properties["CPU"] = 12.5;
            machine.Properties["RAM"] = 1.0 / 3;
            var process = new Observation { Type = EntityType.Process, ID = "42", Name = "My Program" };
            process.Properties["CPU"] = 2.25;
            process.Properties["RAM"] = 0.5;
            process.Properties["StartDate"] = new DateTime(2026, 12, 14, 8, 59, 59, 123);
            first.Observations.Add(machine);
            first.Observations.Add(process);
            LogBrowser.WriteSnapshot(logs, hour, first);
            // A second snapshot in the same hour goes into that hour's log, while one an hour
            // later starts a log of its own.
            LogBrowser.WriteSnapshot(logs, hour, new Snapshot { TimeStamp = hour.AddSeconds(20), Observations = { machine } });
            LogBrowser.WriteSnapshot(logs, hour.AddHours(1), new Snapshot { TimeStamp = hour.AddHours(1), Observations = { machine } });
            // A file that isn't a log must be skipped by GetLogs and left in place by DeleteLogs.
            File.WriteAllText(Path.Combine(logs, "notes.txt"), "kept");

            // GetLogs gives back each log's hour exactly as it was passed to WriteSnapshot,
            // seconds included.
            Assert.Equal(new[] { hour, hour.AddHours(1) }, LogBrowser.GetLogs(logs).Select(l => l.TimeStamp).OrderBy(t => t));
            Log log = LogBrowser.LoadSnapshots(logs, hour);
            Assert.Equal(2, log.Snapshots.Count);
            // SnapshotTag pairs a snapshot with its log, and LoadSnapshot rereads it from the
            // folder; 1/3 and the start time with milliseconds must come back exactly.
            Snapshot back = new LogBrowser.SnapshotTag(first, log).LoadSnapshot(logs);
            Assert.Equal(1.0 / 3, back.Get(EntityType.Global, 0, "RAM"));
            Observation p = back.Observations[1];
            Assert.Equal(new object[] { EntityType.Process, "42", "My Program", 2.25, 0.5, process.Properties["StartDate"] },
                new object[] { p.Type, p.ID, p.Name, p.Properties["CPU"], p.Properties["RAM"], p.Properties["StartDate"] });

            LogBrowser.DeleteLogs(logs);
            Assert.Empty(LogBrowser.GetLogs(logs));
            // DeleteLogs removes only the logs; the other file stays.
            Assert.True(File.Exists(Path.Combine(logs, "notes.txt")));
        }

        [Fact]
        public void AgentLogsWhereTheSettingsSay()
        {
            // SysMon.exe is run from beside the test assembly, and its settings file is written
            // there for it to find.
            string folder = System.AppDomain.CurrentDomain.BaseDirectory;
            string settings = Path.Combine(folder, "SysMon.xml");
            string logs = NewFolder();
            // The settings send the agent's logs to the fresh folder, with a LogInterval of 1.
            File.WriteAllText(settings, "<SysMonSettings><LogPath>" + logs + "</LogPath><LogInterval>1</LogInterval></SysMonSettings>");
            // Under Mono the agent is started through the mono command, with its path quoted as
            // the argument.
            bool mono = Type.GetType("Mono.Runtime") != null;
            string agent = Path.Combine(folder, "SysMon.exe");
            // A new log starts each minute: the first log that holds two snapshots.
            Func<Log> logged = () => LogBrowser.GetLogs(logs).Select(l => LogBrowser.LoadSnapshots(logs, l.TimeStamp)).FirstOrDefault(l => l.Snapshots.Count >= 2);
            Process process = Process.Start(new ProcessStartInfo(mono ? "mono" : agent, mono ? "\"" + agent + "\"" : "") { UseShellExecute = false });
            try
            {
                // The log is polled up to 100 times, 200 ms apart (about 20 seconds), until one
                // holds two snapshots.
                for (int i = 0; i < 100 && logged() == null; i++)
                    Thread.Sleep(200);
            }
            finally
            {
                // The agent is killed even if polling throws, and the settings file is removed so
                // that a later run does not pick it up.
                process.Kill();
                process.WaitForExit();
                File.Delete(settings);
            }

            Log log = logged();
            Assert.NotNull(log);
            // The agent's second snapshot must include a CPU figure for a process.
            Assert.NotNull(log.Snapshots[1].Get(EntityType.Process, 0, "CPU"));
        }
    }
}
