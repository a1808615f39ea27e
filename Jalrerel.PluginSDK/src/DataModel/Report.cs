using System;
using NETXPF.Library;

namespace Jalrerel.PluginSDK.DataModel
{
    /// <summary>
    /// The systems shown in a report, with the grade calculations for each of them.
    /// </summary>
    [Serializable]
    public class Report
    {
        public Report()
        {
            Baselines = new ObservableCollection<Baseline>();
            SystemGrades = new ObservableCollection<SystemGradeCalculation>();
        }

        public String CurrentVersion { get; set; }

        public ObservableCollection<Baseline> Baselines { get; set; }

        public ObservableCollection<SystemGradeCalculation> SystemGrades { get; set; }
    }
}
