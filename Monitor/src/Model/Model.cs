using System;
using System.Collections.Generic;

namespace Jalrerel.Monitor.Model
{
    /// <summary>What an observation is of.</summary>
    public enum EntityType
    {
        /// <summary>The whole machine: CPU and RAM in percent.</summary>
        Global,
        /// <summary>One process: CPU and RAM in percent, and its StartDate.</summary>
        Process
    }

    /// <summary>The measurements of one entity at the time of a snapshot.</summary>
    public class Observation
    {
        public Observation()
        {
            Properties = new Dictionary<string, object>();
        }

        public EntityType Type { get; set; }

        /// <summary>The process ID, or "0" for the machine.</summary>
        public string ID { get; set; }

        public string Name { get; set; }

        public Dictionary<string, object> Properties { get; private set; }
    }

    /// <summary>The machine and its processes at one moment.</summary>
    public class Snapshot
    {
        public Snapshot()
        {
            Observations = new List<Observation>();
        }

        public DateTime TimeStamp { get; set; }

        public List<Observation> Observations { get; private set; }

        /// <summary>
        /// The property of the index-th observation of that type, or null when there is none. A
        /// snapshot with no machine entity reads 0 for the machine's totals, as the window shows it.
        /// </summary>
        public object Get(EntityType type, int index, string property)
        {
            foreach (Observation o in Observations)
                if (o.Type == type && index-- == 0)
                    return o.Properties.ContainsKey(property) ? o.Properties[property] : null;
            return type == EntityType.Global ? (object)0.0 : null;
        }
    }

    /// <summary>A log of the agent: the snapshots it took from its TimeStamp on.</summary>
    public class Log
    {
        public Log()
        {
            Snapshots = new List<Snapshot>();
        }

        public DateTime TimeStamp { get; set; }

        public List<Snapshot> Snapshots { get; private set; }
    }
}
