/*
 * Indexes test groups by a string key and then an integer key, exposes all test settings, and
 * receives the host through SetApplication.
 */
using System;
using System.Collections.Generic;
using NETXPF.Library;
using Jalrerel.PluginSDK.DataModel;

namespace Jalrerel.PluginSDK.Testing
{
    public interface ITestGroups
    {
        Dictionary<String, Dictionary<int, TestGroup>> AllTests { get; }
        IJalrerelApplication App { get; }
        ICollection<TestSetting> AllSettings { get; }

        void SetApplication(IJalrerelApplication app);
        void InitBaselineDefaults(Baseline b);
    }
}
