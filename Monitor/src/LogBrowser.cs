using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Jalrerel.Monitor.Model;

namespace Jalrerel.Monitor
{
    /// <summary>
    /// The agent's logs in a folder: one file a log, named after the log's time stamp, with one
    /// block of lines a snapshot ("S" time, "G" machine CPU RAM, "P" id start CPU RAM name).
    /// </summary>
    public static class LogBrowser
    {
        private const string FileFormat = "yyyyMMdd-HHmmss";
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        /// <summary>Points at one snapshot of one log, to load it again.</summary>
        public class SnapshotTag
        {
            public SnapshotTag(Snapshot snapshot, Log log) : this(snapshot.TimeStamp, log.TimeStamp) { }

            public SnapshotTag(DateTime snapshotTimeStamp, DateTime logTimeStamp)
            {
                SnapshotTimeStamp = snapshotTimeStamp;
                LogTimeStamp = logTimeStamp;
            }

            public DateTime SnapshotTimeStamp { get; private set; }
            public DateTime LogTimeStamp { get; private set; }

            /// <summary>The snapshot, or null when its log no longer holds it.</summary>
            public Snapshot LoadSnapshot(string logPath)
            {
                return LoadSnapshots(logPath, LogTimeStamp).Snapshots.Find(s => s.TimeStamp == SnapshotTimeStamp);
            }
        }

        private static string FileName(string logPath, DateTime logTimeStamp)
        {
            return Path.Combine(logPath, logTimeStamp.ToString(FileFormat, Invariant) + ".log");
        }

        /// <summary>The logs in the folder, without their snapshots; none when there is no folder.</summary>
        public static List<Log> GetLogs(string logPath)
        {
            List<Log> logs = new List<Log>();
            if (!Directory.Exists(logPath))
                return logs;
            foreach (string file in Directory.GetFiles(logPath, "*.log"))
            {
                DateTime stamp;
                if (DateTime.TryParseExact(Path.GetFileNameWithoutExtension(file), FileFormat, Invariant, DateTimeStyles.None, out stamp))
                    logs.Add(new Log { TimeStamp = stamp });
            }
            return logs;
        }

        /// <summary>The log of that time stamp with its snapshots.</summary>
        public static Log LoadSnapshots(string logPath, DateTime logTimeStamp)
        {
            Log log = new Log { TimeStamp = logTimeStamp };
            Snapshot snapshot = null;
            foreach (string line in File.ReadAllLines(FileName(logPath, logTimeStamp)))
            {
                // The name comes last and may hold spaces.
                string[] f = line.Split(new[] { ' ' }, line.StartsWith("G") ? 4 : 6);
                if (f[0] == "S")
                    log.Snapshots.Add(snapshot = new Snapshot { TimeStamp = new DateTime(long.Parse(f[1], Invariant)) });
                else if (f[0] == "G" || f[0] == "P")
                {
                    bool machine = f[0] == "G";
                    Observation o = new Observation
                    {
                        Type = machine ? EntityType.Global : EntityType.Process,
                        ID = machine ? "0" : f[1],
                        Name = machine ? f[3] : f[5]
                    };
                    int i = machine ? 1 : 3;
                    o.Properties["CPU"] = double.Parse(f[i], Invariant);
                    o.Properties["RAM"] = double.Parse(f[i + 1], Invariant);
                    if (!machine)
                        o.Properties["StartDate"] = new DateTime(long.Parse(f[2], Invariant));
                    snapshot.Observations.Add(o);
                }
            }
            return log;
        }

        /// <summary>Adds the snapshot to the log of that time stamp, making the folder and log as needed.</summary>
        public static void WriteSnapshot(string logPath, DateTime logTimeStamp, Snapshot snapshot)
        {
            Directory.CreateDirectory(logPath);
            using (StreamWriter w = File.AppendText(FileName(logPath, logTimeStamp)))
            {
                w.WriteLine("S " + snapshot.TimeStamp.Ticks.ToString(Invariant));
                foreach (Observation o in snapshot.Observations)
                {
                    string values = string.Format(Invariant, "{0:R} {1:R}", o.Properties["CPU"], o.Properties["RAM"]);
                    if (o.Type == EntityType.Global)
                        w.WriteLine("G " + values + " " + o.Name);
                    else
                        w.WriteLine("P " + o.ID + " " + ((DateTime)o.Properties["StartDate"]).Ticks.ToString(Invariant) + " " + values + " " + o.Name);
                }
            }
        }

        /// <summary>Deletes every log in the folder.</summary>
        public static void DeleteLogs(string logPath)
        {
            foreach (Log log in GetLogs(logPath))
                File.Delete(FileName(logPath, log.TimeStamp));
        }
    }
}
