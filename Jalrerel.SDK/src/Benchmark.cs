using System.Collections.Generic;
using Jalrerel.PluginSDK;
using Jalrerel.PluginSDK.DataModel;
using Jalrerel.PluginSDK.Testing;
using Jalrerel.Libraries.Testing;

namespace Jalrerel.SDK
{
    /// <summary>
    /// This class provides our basic benchmark driver interface -- all of the calls
    /// that we need to run benchmark functionality.
    /// It allows us to easily abstract the frontend out.
    /// </summary>
    public class Benchmark
    {
        #region static helper methods

        static ITestGroups tests;
        static Benchmark()
        {
            tests = new TestGroups();
        }

        /// <summary>
        /// Gets an IProgressOperation that can be used to start and control running stress tests.
        /// </summary>
        public static IProgressOperation GetDispatcher(Baseline results,
            ICollection<TestGroup> testsToRun, ICollection<TestSetting> settings)
        {
            License.Validate();
            TestDispatcher disp = new TestDispatcher(null, testsToRun);
            tests.InitBaselineDefaults(results);
            disp.Settings = settings;
            disp.CurrentBaseline = results;

            return disp;
        }

        public static ITestGroups Tests
        {
            get
            {
                return tests;
            }
        }

        #endregion
    }
}
