using System.Reflection;
using Jalrerel.PluginSDK.Diagnostics;

namespace Jalrerel.SDK
{
    public enum StressTestType
    {
        /// <summary>
        /// Prime95 Stress Test
        /// </summary>
        Prime95
    }

    public class Diagnostic
    {
        /// <summary>
        /// Returns an IStressTest instance of the specified type.
        /// </summary>
        public static IStressTest GetStressTest(StressTestType testType)
        {
            License.Validate();
            if (testType == StressTestType.Prime95)
            {
                Assembly assembly = Assembly.LoadFrom("PrimeStressLib.dll");
                return (IStressTest)assembly.CreateInstance(
                    "Jalrerel.Libraries.PrimeStress.StressTestImpl");
            }

            return null;
        }
    }
}
