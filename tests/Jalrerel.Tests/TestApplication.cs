/*
 * Stands in for the host application in tests. Plug-ins get an IJalrerelApplication whose state
 * lives in a dictionary, whose messages are collected in Notifications, and whose files go under a
 * fresh folder in the system temp directory. Calls that would reach a window, a licence or the log
 * get fixed values or do nothing. Batch calls and default-result requests are passed straight to
 * the events that tests subscribe to.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Jalrerel.PluginSDK;
using Jalrerel.PluginSDK.Batch;
using Jalrerel.PluginSDK.DataModel;

namespace Jalrerel.Tests
{
    /// <summary>
    /// The host as the plug-ins see it, without a window: state in memory, files under a new
    /// folder of its own (with the Temp folder the host makes).
    /// </summary>
    public class TestApplication : IJalrerelApplication
    {
        private readonly Dictionary<string, object> state = new Dictionary<string, object>();
        public readonly List<string> Notifications = new List<string>();

        public TestApplication()
        {
            // A new GUID for each instance keeps each test's files apart, so tests running side by
            // side do not share a folder.
            LocalPath = Path.Combine(Path.GetTempPath(), "JalrerelTests", Guid.NewGuid().ToString("N"));
            // Creating Temp also creates LocalPath itself, because Directory.CreateDirectory makes
            // every missing parent folder.
            Directory.CreateDirectory(Path.Combine(LocalPath, "Temp"));
        }

        public Version CurrentVersion { get { return new Version(8, 1); } }
        public bool IsActivated { get { return false; } }
        public bool Beta { get { return false; } }
        public bool TrialExpired { get { return false; } }
        public IJalrerelWindow Window { get { return null; } }
        public IPublicData Data { get; set; }
        public StreamWriter Log { get { return StreamWriter.Null; } }
        public string LocalPath { get; private set; }
        /// <summary>
        /// Runs the delegate at once on the caller's thread, so work the plug-in hands to the host
        /// finishes before Invoke returns.
        /// </summary>
        public void Invoke(ThreadStart d) { d(); }
        public void InvokeBatchCall(Call call) { if (BatchCall != null) BatchCall(call); }
        public void Notify(string message) { Notifications.Add(message); }
        /// <summary>
        /// Records the question the same way as Notify and always answers no.
        /// </summary>
        public bool NotifyAsk(string message) { Notifications.Add(message); return false; }
        public void Unload() { }
        /// <summary>
        /// Returns the default for unknown keys without storing it, so later reads still see the
        /// default until SetState is called.
        /// </summary>
        public object GetState(string key, object defaultValue) { object v; return state.TryGetValue(key, out v) ? v : defaultValue; }
        public void SetState(string key, object value) { state[key] = value; }
        public void RequestDefaultResults(Baseline b) { if (DefaultResultsRequested != null) DefaultResultsRequested(b, EventArgs.Empty); }
        public event EventHandler DefaultResultsRequested;
        public event Action<Call> BatchCall;
        public void WriteLog(string p) { }
        public void Deactivate() { }
        public void CheckActivation() { }
        public string Activate(string key) { return "Invalid License Code. Please enter your license code."; }
        public bool TrialLock() { return false; }
    }
}
