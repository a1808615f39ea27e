/*
 * Checks that the SDK refuses audit calls until a licence or trial key is activated. Static state
 * belongs to an application domain, so the calls run in a new domain through FreshDomain, a
 * MarshalByRefObject whose Run executes there and returns the messages as strings.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace Jalrerel.Tests
{
    public class SdkTests
    {
        /// <summary>Runs in an application domain of its own, where the SDK's licence flag starts unset.</summary>
        public class FreshDomain : MarshalByRefObject
        {
            public string[] Run()
            {
                var said = new List<string>();
                // Every exception message is kept in call order, and the last call adds the number
                // of audit tests once the SDK is activated.
                var calls = new Action[]
                {
                    () => SDK.Audit.GetAllAuditTests(),
                    () => SDK.License.Activate(""),
                    () => SDK.License.Activate(Convert.ToBase64String(new byte[32])),
                    () => SDK.License.Activate("not a key"),
                    () => SDK.License.Activate("TRIAL"),
                    () => said.Add(SDK.Audit.GetAllAuditTests().Count + " audit tests")
                };
                foreach (Action call in calls)
                {
                    try { call(); }
                    catch (Exception e) { said.Add(e.Message); }
                }
                return said.ToArray();
            }
        }

        [Fact]
        public void SdkRefusesCallsUntilActivatedWithALicenceOrItsTrial()
        {
            // The new domain reuses this domain's setup so that it can load the test assembly.
            System.AppDomain domain = System.AppDomain.CreateDomain("sdk", null, System.AppDomain.CurrentDomain.SetupInformation);
            try
            {
                var fresh = (FreshDomain)domain.CreateInstanceAndUnwrap(typeof(FreshDomain).Assembly.FullName, typeof(FreshDomain).FullName);
                string[] said = fresh.Run();
                Assert.StartsWith("You are not licensed to use the Cylerio Benchmarks SDK.", said[0]);
                Assert.Equal(new[] { "Please provide a key.", "Incorrect key.", "Incorrect key.", "2 audit tests" }, new[] { said[1], said[2], said[3], said[4] });
            }
            finally
            {
                // The domain is unloaded in finally, so it is freed even if Run or an assert
                // fails.
                System.AppDomain.Unload(domain);
            }
        }
    }
}
