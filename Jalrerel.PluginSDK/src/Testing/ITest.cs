/*
 * Declares one test: Run executes it against an IProgressOperation, and the test exposes a Result
 * with Unit and Header, a Weight, settings, an error list and the host application.
 */
using System;
using System.Collections.Generic;
using Jalrerel.PluginSDK;
using NETXPF.Library;

namespace Jalrerel.PluginSDK.Testing
{
    public interface ITest
    {
        Double Interval { get; set; }
        Double Counter { get; set; }
        Double Result { get; }
        Double Weight { get; set; }
        String Header { get; set; }
        String Unit { get; set; }
        Boolean IsMultiThreaded { get; }
        ObservableCollection<String> Errors { get; set; }
        IJalrerelApplication Application { get; set; }

        void Reset();
        void Run(IProgressOperation op);
        void Initialize(); //called immediatelly on creation
        List<TestSetting> Settings { get; set; }
    }
}
