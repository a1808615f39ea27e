/*
 * Serializable record of one audit test's outcome, holding the score against its maximum, the
 * success flag, error text and details, and the title and explanation shown to the user.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;

namespace Jalrerel.PluginSDK.DataModel
{
    [Serializable]
    public class AuditTestResult
    {
        public String AuditTestKey { get; set; }

        public double Score { get; set; }

        public bool Succeeded { get; set; }

        public String ErrorMessage { get; set; }

        public String ResultDetails { get; set; }

        public String Title { get; set; }

        public double MaxScore { get; set; }

        public String Explanation { get; set; }

        /// <summary>
        /// AuditTest sets this to true for any test that has subtests, not only for the top-level
        /// test.
        /// </summary>
        public bool IsRoot { get; set; }
            
        /// <summary>
        /// AuditTestKey of the parent test, so a flat list of results can rebuild the test tree.
        /// </summary>
        public string ParentKey {get; set;}
    }
}
