using System;
using NETXPF.Library;

namespace Jalrerel.PluginSDK.Batch
{
    /// <summary>
    /// One command of a batch script. Calls run in order of Index; XML-serialisable.
    /// </summary>
    [Serializable]
    public class Call
    {
        public Call()
        {
            Parameters = new ObservableCollection<Parameter>();
        }

        public String Command { get; set; }

        public int Index { get; set; }

        public ObservableCollection<Parameter> Parameters { get; set; }

        /// <summary>
        /// The value of the first parameter of that name, or null when there is none.
        /// </summary>
        public String Param(String name)
        {
            if (Parameters != null)
                foreach (Parameter p in Parameters)
                    if (p.Name == name)
                        return p.Value;
            return null;
        }
    }
}
