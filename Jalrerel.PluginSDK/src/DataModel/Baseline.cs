using System;
using NETXPF.Library;

namespace Jalrerel.PluginSDK.DataModel
{
    /// <summary>
    /// Everything known about one system: its information, benchmark results and audit results.
    /// Saved as XML (baseline files) and in the per-user state.
    /// </summary>
    [Serializable]
    public class Baseline
    {
        public Baseline()
        {
            NewGuid();
            DateStamp = DateTime.Now;
            SystemInfo = new ObservableCollection<SystemInfoItem>();
            SystemInfoDictionary = new SystemInfoDictionary();
            Results = new ObservableCollection<CompositeResult>();
            AuditResults = new ObservableCollection<AuditTestResult>();
        }

        public String GUID { get; set; }

        public String Name { get; set; }

        public String Description { get; set; }

        public String CurrentVersion { get; set; }

        public DateTime DateStamp { get; set; }

        public long TotalPhysicalMemory { get; set; }

        public ObservableCollection<SystemInfoItem> SystemInfo { get; set; }

        public SystemInfoDictionary SystemInfoDictionary { get; set; }

        public ObservableCollection<CompositeResult> Results { get; set; }

        public ObservableCollection<AuditTestResult> AuditResults { get; set; }

        /// <summary>
        /// Gives the baseline a new identity.
        /// </summary>
        public void NewGuid()
        {
            GUID = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// The results of the group with that ID, or null.
        /// </summary>
        public CompositeResult FindResult(int id)
        {
            foreach (CompositeResult cr in Results)
                if (cr.ID == id)
                    return cr;
            return null;
        }

        /// <summary>
        /// The root result of the group with that ID, or null.
        /// </summary>
        public Result FindRootResult(int id)
        {
            CompositeResult cr = FindResult(id);
            return cr == null ? null : cr.Root;
        }

        /// <summary>
        /// The system information item at that place, or null.
        /// </summary>
        public SystemInfoItem FindSysInfo(String topic, String category, int instance, String header)
        {
            foreach (SystemInfoItem item in SystemInfo)
                if (item.Topic == topic && item.Category == category && item.Instance == instance && item.Header == header)
                    return item;
            return null;
        }
    }
}
