using System;
using NETXPF.Library;

namespace Jalrerel.PluginSDK.DataModel
{
    /// <summary>
    /// The results of one test group: a root result for the group, then one per test.
    /// </summary>
    [Serializable]
    public class CompositeResult
    {
        public CompositeResult()
        {
            Results = new ObservableCollection<Result>();
        }

        public int ID { get; set; }

        public String Header { get; set; }

        public ObservableCollection<Result> Results { get; set; }

        /// <summary>
        /// The first result marked as root, or null when there is none.
        /// </summary>
        public Result Root
        {
            get
            {
                foreach (Result r in Results)
                    if (r.IsRoot)
                        return r;
                return null;
            }
        }
    }
}
