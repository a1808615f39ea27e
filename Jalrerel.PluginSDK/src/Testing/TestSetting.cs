/*
 * Named string settings passed to tests. The class offers two preset defaults, a way to overwrite
 * values by reading an application settings object through reflection, and lookups by name,
 * including a numeric lookup that falls back to a default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalrerel.PluginSDK.DataModel;

namespace Jalrerel.PluginSDK.Testing
{
    /// <summary>
    /// Test settings are user defined values that will be fed to the tests when executing then.
    /// </summary>
    public class TestSetting
    {
        public static TestSetting TestDuration
        {
            get
            {
                // Builds a new instance on each access, so a caller can change Value without
                // affecting other callers.
                return new TestSetting { Name = "Global.TestDuration", Value = "5000" };
            }
        }

        public static TestSetting NumberOfPasses
        {
            get
            {
                return new TestSetting { Name = "Global.NumberOfPasses", Value = "2" };
            }
        }

        public String Name { get; set; }

        public String Value { get; set; }

        // create a setting from existing app settings...
        public static void FromAppSettings(ICollection<TestSetting> settings, IPublicData data)
        {
            // Each setting name maps to a property name by turning dots into underscores, so
            // Global.TestDuration reads the property Global_TestDuration.
            foreach (TestSetting t in settings)
                t.FromAppSetting(data, t.Name.Replace('.', '_'));
        }

        /// <summary>
        /// If no such property exists, or its value is null, this throws.
        /// </summary>
        private void FromAppSetting(IPublicData data, String propertyName)
        {
            // retrieve property value from the static global settings...
            Value = data.Settings.GetType().GetProperty(propertyName).GetValue(data.Settings, null).ToString();
        }

        public static TestSetting FindSetting(ICollection<TestSetting> settings, String name)
        {
            // Returns the first exact, case-sensitive name match, or null.
            return new List<TestSetting>(settings).Find(delegate(TestSetting candidate) { return candidate.Name.Equals(name); });
        }

        public static double FindNumericSetting(ICollection<TestSetting> settings, String name, String defaultValue)
        {
            TestSetting found = FindSetting(settings, name);
            // defaultValue must parse as a number because it is parsed before the lookup; a stored
            // "abc" with default "5000" gives 5000.
            double retval = Double.Parse(defaultValue);
            if (found != null && found.Value != null && found.Value.Length > 0)
            {
                if (!Double.TryParse(found.Value, out retval))
                {
                    retval = Double.Parse(defaultValue);
                }
            }

            return retval;
        }
    }
}
