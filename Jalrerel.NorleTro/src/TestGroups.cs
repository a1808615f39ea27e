/*
 * Static front over a single SealedTests instance, created when the class is first used. It
 * exposes the standard groups, the other categories, the host and the settings. Plugin.Load passes
 * the host in through SetApplication at startup.
 */
using System.Collections.Generic;
using Jalrerel.PluginSDK;
using Jalrerel.PluginSDK.Testing;

namespace Jalrerel.NorleTro
{
    public sealed class TestGroups
    {
        static SealedTests tests = new SealedTests();

        /// <summary>
        /// Built-in standard test groups
        /// </summary>
        public static Dictionary<int, TestGroup> Groups
        {
            // Returns the shared dictionary itself, so any change to it changes the catalogue that
            // every caller sees.
            get { return tests.AllTests["Standard"]; }
        }

        /// <summary>
        /// Additional built-in test groups (e.g. User Test, Diagnostic)
        /// </summary>
        public static Dictionary<string, Dictionary<int, TestGroup>> AdvancedTests
        {
            get 
            {
                // Each get builds a new outer dictionary, but the inner dictionaries are the
                // shared catalogue entries.
                Dictionary<string, Dictionary<int, TestGroup>> advancedTests = new Dictionary<string, Dictionary<int, TestGroup>>();

                foreach (string key in tests.AllTests.Keys)
                    if (key != "Standard")
                        advancedTests.Add(key, tests.AllTests[key]);

                return advancedTests;
            }
        }

        public static IJalrerelApplication App
        {
            get { return tests.App; }
        }

        /// <summary>
        /// List of all currently available user settings
        /// </summary>
        public static ICollection<TestSetting> TestSettings
        {
            get { return tests.AllSettings; }
        }

        public static void SetApplication(IJalrerelApplication app)
        {
            tests.SetApplication(app);
        }
    }
}
