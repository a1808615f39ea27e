using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using Microsoft.VisualBasic.Devices;
using Jalrerel.Monitor.Model;

namespace Jalrerel.Monitor
{
    /// <summary>Where the SysMon agent keeps its logs, and how often it takes a snapshot.</summary>
    public class SysMonSettings
    {
        public SysMonSettings()
        {
            LogPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Jalrerel SysMon", "Logs");
            LogInterval = 60;
        }

        public string LogPath { get; set; }

        /// <summary>Seconds between the agent's snapshots.</summary>
        public int LogInterval { get; set; }
    }

    /// <summary>
    /// Takes snapshots of this machine's CPU, RAM and processes while started, and raises
    /// SnapshotChanged after each.
    /// </summary>
    public class Monitor
    {
        /// <summary>SysMon.xml beside the library, if there is one, changes the settings.</summary>
        public static SysMonSettings LoadSysMonSettings()
        {
            string file = Path.Combine(Path.GetDirectoryName(typeof(Monitor).Assembly.Location), "SysMon.xml");
            if (!File.Exists(file))
                return new SysMonSettings();
            using (Stream s = File.OpenRead(file))
                return (SysMonSettings)new XmlSerializer(typeof(SysMonSettings)).Deserialize(s);
        }

        private Timer timer;
        private readonly object busy = new object();
        private DateTime lastTime;
        private Dictionary<int, TimeSpan> lastCpuTimes = new Dictionary<int, TimeSpan>();

        public Monitor()
        {
            Interval = 2000;
        }

        /// <summary>Milliseconds between snapshots.</summary>
        public int Interval { get; set; }

        public Snapshot CurrentSnapshot { get; private set; }

        public event EventHandler SnapshotChanged;

        public void Start()
        {
            lock (this)
                if (timer == null)
                    timer = new Timer(Tick, null, 0, Interval);
        }

        public void Stop()
        {
            lock (this)
                if (timer != null)
                {
                    timer.Dispose();
                    timer = null;
                }
        }

        private void Tick(object state)
        {
            // A snapshot still being taken makes the next tick pass.
            if (!System.Threading.Monitor.TryEnter(busy))
                return;
            try
            {
                CurrentSnapshot = TakeSnapshot();
            }
            finally
            {
                System.Threading.Monitor.Exit(busy);
            }
            if (SnapshotChanged != null)
                SnapshotChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// A snapshot of the machine now. A process's CPU is its share of all cores since the
        /// previous snapshot (0 in the first); RAM is its working set's share of physical memory.
        /// </summary>
        public Snapshot TakeSnapshot()
        {
            ComputerInfo info = new ComputerInfo();
            double total = info.TotalPhysicalMemory;
            DateTime now = DateTime.Now;
            double elapsed = lastTime == DateTime.MinValue ? 0 : (now - lastTime).TotalMilliseconds * Environment.ProcessorCount;
            Snapshot snapshot = new Snapshot { TimeStamp = now };
            Observation machine = new Observation { Type = EntityType.Global, ID = "0", Name = Environment.MachineName };
            snapshot.Observations.Add(machine);

            Dictionary<int, TimeSpan> cpuTimes = new Dictionary<int, TimeSpan>();
            double cpuSum = 0;
            foreach (Process p in Process.GetProcesses())
            {
                try
                {
                    TimeSpan cpuTime = p.TotalProcessorTime;
                    TimeSpan before;
                    double cpu = elapsed > 0 && lastCpuTimes.TryGetValue(p.Id, out before) ? Math.Max(0, (cpuTime - before).TotalMilliseconds * 100 / elapsed) : 0;
                    Observation o = new Observation { Type = EntityType.Process, ID = p.Id.ToString(), Name = p.ProcessName };
                    o.Properties["CPU"] = cpu;
                    o.Properties["RAM"] = p.WorkingSet64 * 100 / total;
                    o.Properties["StartDate"] = p.StartTime;
                    snapshot.Observations.Add(o);
                    cpuTimes[p.Id] = cpuTime;
                    cpuSum += cpu;
                }
                catch (Exception)
                {
                    // A process that has ended, or that this user may not read, is left out.
                }
                finally
                {
                    p.Dispose();
                }
            }

            machine.Properties["CPU"] = Math.Min(100, cpuSum);
            machine.Properties["RAM"] = (total - info.AvailablePhysicalMemory) * 100 / total;
            lastCpuTimes = cpuTimes;
            lastTime = now;
            return snapshot;
        }
    }
}
