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
            List<AuditTest> at = new List<AuditTest>();
            foreach (AuditTestType atp in Enum.GetValues(typeof(AuditTestType)))
            {
                AuditTest t = GetAuditTest(atp);
                at.Add(t);
            }

            return at;
        }
    }
}
