using System;

namespace Jalrerel.PluginSDK.DataModel
{
    /// <summary>
    /// A system kept in the library of compared systems, and whether reports show it.
    /// </summary>
    [Serializable]
    public class BaselineLibraryItem
    {
        public BaselineLibraryItem()
        {
            ShowInReport = true;
        }

        public Baseline System { get; set; }

        public bool ShowInReport { get; set; }
    }
}
