/*
 * Builds a Security audit from four checks, each a sub-test worth 10 points. Three of them read
 * integer settings under HKEY_LOCAL_MACHINE, and the antivirus check counts WMI products. Check
 * turns a boolean probe into an AuditTest whose Execute writes the score and text. RegistryValue
 * throws when a setting is absent rather than treating it as off. Only the firewall sub-test is
 * marked Required.
 */
using System;
using System.Management;
using Microsoft.Win32;
using Jalrerel.PluginSDK.Diagnostics;

namespace Jalrerel.Libraries.Security
{
    /// <summary>
    /// Audits this machine's security settings: firewall, user account control, automatic updates
    /// and antivirus. A check that cannot be made fails with its error.
    /// </summary>
    internal class SecurityAudit : AuditTest
    {
        public SecurityAudit()
        {
            UniqueKey = "Security";
            Title = "Security";
            Explanation = "The sum of the security settings that protect this computer.";

            SubTests.Add(Check("Security.Firewall", "Firewall", true,
                "The firewall blocks unwanted connections to this computer.",
                () => RegistryValue(@"SYSTEM\CurrentControlSet\Services\SharedAccess\Parameters\FirewallPolicy\StandardProfile", "EnableFirewall") == 1,
                "The firewall is on.", "The firewall is off."));
            SubTests.Add(Check("Security.UAC", "User Account Control", false,
                "User account control asks before programs change the system.",
                () => RegistryValue(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System", "EnableLUA") == 1,
                "User account control is on.", "User account control is off."));
            SubTests.Add(Check("Security.Updates", "Automatic Updates", false,
                "Automatic updates install security fixes.",
                () => RegistryValue(@"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update", "AUOptions") == 4,
                "Updates are installed automatically.", "Automatic updates are off."));
            // If the root\SecurityCenter2 namespace is absent, this WMI query throws instead of
            // returning false.
            SubTests.Add(Check("Security.Antivirus", "Antivirus", false,
                "An antivirus program guards against malicious software.",
                () => new ManagementObjectSearcher(@"root\SecurityCenter2", "SELECT displayName FROM AntiVirusProduct").Get().Count > 0,
                "An antivirus program is installed.", "No antivirus program is installed."));

            // Called only after all four sub-tests are in SubTests.
            ComputeMaxScoreFromSubTests();
            Execute = ExecuteSubTests;
        }

        private static int RegistryValue(string key, string name)
        {
            // OpenSubKey returns null for a missing key, and a using statement accepts null, so
            // the null key is handled on the next line.
            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(key))
            {
                object value = k == null ? null : k.GetValue(name);
                if (value == null)
                    throw new InvalidOperationException(@"The setting HKLM\" + key + @"\" + name + " could not be read.");
                // A value that Convert.ToInt32 cannot parse, such as a non-numeric string, throws
                // FormatException here.
                return Convert.ToInt32(value);
            }
        }

        /// <summary>A sub-test scoring 10 when the check holds and 0 when it does not.</summary>
        internal static AuditTest Check(string key, string title, bool required, string explanation, Func<bool> check, string passed, string failed)
        {
            AuditTest test = new AuditTest { Title = title, Required = required, Explanation = explanation, MaxScore = 10 };
            test.UniqueKey = key;
            // If check throws, the lambda stops before Score, ResultDetails or Succeeded are set,
            // and the exception leaves Execute. Otherwise Succeeded is true whether the check
            // passed or not: false gives Score 0 and the failed text, while true gives Score 10,
            // taken from MaxScore.
            test.Execute = t =>
            {
                bool ok = check();
                t.ExecuteResult.Score = ok ? t.MaxScore : 0;
                t.ExecuteResult.ResultDetails = ok ? passed : failed;
                t.ExecuteResult.Succeeded = true;
            };
            return test;
        }
    }
}
