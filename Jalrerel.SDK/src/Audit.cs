using System;
using System.Collections.Generic;
using Jalrerel.PluginSDK.Diagnostics;
using Jalrerel.Libraries.Security;

namespace Jalrerel.SDK
{
    public enum AuditTestType
    {
        Security,
        Audio
    }

    /// <summary>
    /// Class containing methods for obtaining audit tests / components.
    /// </summary>
    public class Audit
    {
        /// <summary>
        /// Returns an AuditTest of the specified type.
        /// </summary>
        public static AuditTest GetAuditTest(AuditTestType type)
        {
            License.Validate();
            
            if (type == AuditTestType.Security)
                return new SecurityAudit();
            else if (type == AuditTestType.Audio)
                return new Jalrerel.Libraries.Sound.Audit();

            return null;
        }

        /// <summary>
        /// Returns a list of all audit tests that are available.
        /// </summary>
        public static List<AuditTest> GetAllAuditTests()
        {
            License.Validate();
            List<AuditTest> tests = new List<AuditTest>();
            foreach (AuditTestType type in Enum.GetValues(typeof(AuditTestType)))
            {
                AuditTest test = GetAuditTest(type);
                tests.Add(test);
            }

            return tests;
        }
    }
}
