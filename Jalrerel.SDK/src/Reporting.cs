using System.IO;
using Jalrerel.ReportDomain;
using Jalrerel.PluginSDK.DataModel;

namespace Jalrerel.SDK
{
    public class Reporting
    {
        #region Static Methods

        /// <summary>
        /// Loads the report from the given stream.
        /// </summary>
        public static Report LoadReport(Stream input)
        {
            License.Validate();

            return ReportBuilder.LoadReport(input);
        }

        /// <summary>
        /// Writes the benchmark report to the given stream.
        /// </summary>
        public static void SaveReport(Stream output, Report r)
        {
            License.Validate();
            ReportBuilder.SaveReport(output, r);

        }

        /// <summary>
        /// Loads a baseline object from the given stream.
        /// </summary>
        public static Baseline LoadBaseline(Stream input)
        {
            License.Validate();

            return BaselineLoader.LoadBaseline(input);
        }

        /// <summary>
        /// Saves the given baseline to the given stream in baseline file format
        /// </summary>
        public static void SaveBaseline(Stream output, Baseline baseline)
        {
            License.Validate();
            BaselineLoader.SaveBaseline(output, baseline);
        }

        #endregion
    }
}
