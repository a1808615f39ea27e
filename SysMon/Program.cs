using System;
using System.Threading;
using Jalrerel.Monitor;

namespace Jalrerel.SysMon
{
    /// <summary>
    /// The SysMon agent: logs snapshots of this machine where the settings say, a new log each
    /// minute, until it is ended (the system monitor ends it by its process name).
    /// </summary>
    static class Program
    {
        static void Main()
        {
            SysMonSettings settings = Jalrerel.Monitor.Monitor.LoadSysMonSettings();
            DateTime log = DateTime.Now;
            Jalrerel.Monitor.Monitor monitor = new Jalrerel.Monitor.Monitor { Interval = settings.LogInterval * 1000 };
            monitor.SnapshotChanged += (s, e) =>
            {
                DateTime now = monitor.CurrentSnapshot.TimeStamp;
                if (now.Date != log.Date || now.Hour != log.Hour || now.Minute != log.Minute)
                    log = now;
                LogBrowser.WriteSnapshot(settings.LogPath, log, monitor.CurrentSnapshot);
            };
            monitor.Start();
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
