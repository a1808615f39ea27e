using System;
using System.IO;
using System.Threading;
using Jalrerel.PluginSDK.DataModel;
using Jalrerel.PluginSDK.Batch;

namespace Jalrerel.PluginSDK
{
    /// <summary>
    /// Signature of the handlers for IJalrerelWindow.WindowKeyDown.
    /// </summary>
    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    /// <summary>
    /// Host services handed to a plugin through IJalrerelPlugin.Load. Use Invoke for UI work from a
    /// worker thread. LocalPath has no trailing backslash, so build paths with
    /// Path.Combine(LocalPath, "x.dat") rather than by concatenation.
    /// </summary>
    public interface IJalrerelApplication
    {
        // current application version
        Version CurrentVersion { get; }

        // final version activation
        bool IsActivated { get; }

        // is this a beta build
        bool Beta { get; }

        // might've expired?
        bool TrialExpired { get; }

        // Main window
        IJalrerelWindow Window { get; }

        // Main data store
        IPublicData Data { get; set; }

        // logging stream
        StreamWriter Log { get; }

        // local data path without trailing \
        String LocalPath { get; }

        // thread safe UI invoker
        void Invoke(ThreadStart d);

        // invoke a batch mode client method
        void InvokeBatchCall(Call call);

        // send a thread safe notification      
        void Notify(String message);

        // ask user a question
        bool NotifyAsk(String message);

        void Unload();

        // persistent state (when this instance of app closes)
        object GetState(String key, Object defaultValue);

        // persists a persistent state
        void SetState(String key, Object value);

        // when the app needs default baseline results
        void RequestDefaultResults(Baseline b);

        // see above
        event EventHandler DefaultResultsRequested;

        // see above
        event Action<Call> BatchCall;

        // write a message to the log
        void WriteLog(String p);

        // release any machine activation
        void Deactivate();

        // check if the trial ran out and stuff 
        void CheckActivation();

        // activate this version
        String Activate(String key);

        // check if trial is done
        bool TrialLock();

    }
}
