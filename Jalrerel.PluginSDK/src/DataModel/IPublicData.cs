/*
 * Exposes the host's shared data to plugins: test settings, a string-keyed baseline library,
 * system grades, the current baseline and report, with save methods and events for system-info
 * requests, refreshes and report changes.
 */
using System;
using System.Collections.Generic;
using NETXPF.Library;

namespace Jalrerel.PluginSDK.DataModel
{
    public interface IPublicData
    {
        TestSettings Settings { get; }
        Dictionary<String, BaselineLibraryItem> BaselineLibrary { get; }
        ObservableCollection<SystemGrade> SystemGrades { get; set; }
        Baseline CurrentBaseline { get; }
        void SaveCurrentBaseline();
        void SaveLibrary();
        Report CurrentReport { get; }
        Boolean IsExtendedSysInfoReady { get; set; }
        void RequestExtendedSysInfo();
        void RefreshSysInfo();

        event EventHandler ExtendedSysInfoRequested;
        event EventHandler SysInfoRefreshed;
        event EventHandler CurrentReportChanged;
    }
}
