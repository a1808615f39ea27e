using System.Collections.Generic;

namespace Jalrerel.SDK
{
    /// <summary>
    /// This class provides our basic benchy driver interface -- all of the calls
    /// that we need to run benchy functionality.
    /// It allows us to easily abstract the frontend out.
    /// </summary>
    public class Benchmark
    {
        #region static helper methods

        static Jalrerel.PluginSDK.Testing.ITestGroups tests;
        static Benchmark()
        {
            tests = new Jalrerel.Libraries.Testing.TestGroups();
        }

        /// <summary>
        /// Gets an IProgressOperation that can be used to start and control running stress tests.
        /// </summary>
        public static Jalrerel.PluginSDK.IProgressOperation GetDispatcher(Jalrerel.PluginSDK.DataModel.Baseline
            results, ICollection<Jalrerel.PluginSDK.Testing.TestGroup> testsToRun,
            ICollection<Jalrerel.PluginSDK.Testing.TestSetting> settings)
        {
            License.Validate();
            Jalrerel.Libraries.Testing.TestDispatcher disp = 
                new Jalrerel.Libraries.Testing.TestDispatcher(null, testsToRun);
            tests.InitBaselineDefaults(results);
            disp.Settings = settings;
            disp.CurrentBaseline = results;

            return disp;
        }

        public static Jalrerel.PluginSDK.Testing.ITestGroups Tests
        {
            get
            {
                return tests;
            }
        }

        #endregion
    }
}
