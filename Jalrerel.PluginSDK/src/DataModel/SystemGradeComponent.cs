using System;
using System.Linq;

namespace Jalrerel.PluginSDK.DataModel
{
    /// <summary>
    /// Represents a component of the total grade. Holds weight and normalization factor...
    /// </summary>
    [Serializable]
    public class SystemGradeComponent
    {
        /// <summary>
        /// Result ID from baseline to evaluate.
        /// </summary>
        public int ResultID { get; set; }

        /// <summary>
        /// Weight for this component when computing total grade.
        /// </summary>
        public double Weight { get; set; }

        /// <summary>
        /// Normalization factor which is divided into result of test to generate normal value.
        /// </summary>
        public double Normal { get; set; }
    }
}
