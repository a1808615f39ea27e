using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Reflection;
using System.IO;
using Cylerio.Support;
using Jalrerel.PluginSDK;
using Jalrerel.PluginSDK.DataModel;
using Jalrerel.PluginSDK.Batch;

namespace Jalrerel.AppDomain
{
    /// <summary>
    /// Core application object handed to add-ons. It sets trial and product details, then exposes
    /// the base application's services through the IJalrerelApplication interface.
    /// </summary>
    public class JalrerelApplication : CylerioApplication, IJalrerelApplication
    {
        private IJalrerelWindow window;

        private IPublicData m_data;

        public JalrerelApplication(IJalrerelWindow window)
        {
            Data = null;
            this.window = window;
            
            ViewState.UseCompression = false;

            // A trial allows 16 runs. TrialExpired turns true once TrialRunsRemaining drops to
            // zero or below.
            this.TrialTotalRuns = 16;

            this.IsTrial = true;
            Beta = false;

            // GetCallingAssembly reports the assembly that called this constructor, not this one,
            // so version and path follow whoever creates the application.
            CurrentVersion = Assembly.GetCallingAssembly().GetName().Version;
            AssemblyPath = Assembly.GetCallingAssembly().Location;
            // The window must derive from System.Windows.Window, or this cast throws.
            MainWindow = (System.Windows.Window)window;
            // The namespace also builds add-on type names in LoadPlugins, so changing it breaks
            // plugin lookup.
            Namespace = "Jalrerel";
            ProductNamespace = "jalrerel";
            Product = "Cylerio Benchmarks";
            IncludeVersionInAppPath = true;

            // Start runs last so that every setting above is in place before the base application
            // begins.
            Start();
        }

        public void LoadPlugins()
        {
            // The relative path resolves against the current working directory, and a missing file
            // throws.
            string[] plugins = File.ReadAllLines("Plugins.txt");
            foreach (string plugin in plugins)
            {
                if (plugin.Length > 0)
                    PluginSDK.JalrerelPlugins.Plugins.Add((IJalrerelPlugin)Assembly.LoadFrom(plugin).CreateInstance(Namespace + "." + Path.GetFileNameWithoutExtension(plugin) + ".Plugin"));
            }
        }

        /// <summary>
        /// The baseline travels as the event sender, so handlers must cast sender to Baseline to
        /// read it.
        /// </summary>
        public void RequestDefaultResults(Baseline b)
        {
            if (DefaultResultsRequested != null)
            {
                DefaultResultsRequested(b, EventArgs.Empty);
            }
        }
        
        public event EventHandler DefaultResultsRequested;

        public IJalrerelWindow Window
        {
            get { return this.window; }
        }

        public IPublicData Data
        {
            get { return m_data; }
            set { m_data = value; }
        }

        public bool TrialExpired
        {
            get
            {
                // The trial counts as expired only for a non-beta, unactivated trial with no runs
                // left. Beta or activation always lifts the lock.
                if (
                    (!this.Beta)
                    &&
                    (!this.IsActivated)
                    &&
                    this.IsTrial
                    &&
                    (this.TrialRunsRemaining <= 0)
                    )
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Returns true, after telling the user, when a feature must be blocked. Callers should
        /// stop when it returns true.
        /// </summary>
        public bool TrialLock()
        {
            if (this.TrialExpired)
            {
                base.Notify("Your trial version has expired. You cannot use this feature. Visit www.cylerio.example to order the full version.");
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Forwards a batch command to subscribers. With no subscribers the call is silently
        /// dropped.
        /// </summary>
        public void InvokeBatchCall(Call call)
        {
            if (BatchCall != null)
            {
                BatchCall(call);
            }
        }
        
        public event Action<Call> BatchCall;

        #region IJalrerelApplication Members            

        /// <summary>
        /// Invokes a method on the UI thread
        /// </summary>
        void IJalrerelApplication.Invoke(ThreadStart ts)
        {
            base.Invoke(ts);
        }

        /// <summary>
        /// Notifies the user with a message
        /// </summary>
        /// <param name="message">Message to show</param>
        void IJalrerelApplication.Notify(string message)
        {
            base.Notify(message);
        }

        /// <summary>
        /// Asks the user a question
        /// </summary>
        /// <param name="message">Message to show</param>
        /// <returns>The user's answer</returns>
        bool IJalrerelApplication.NotifyAsk(string message)
        {
            return base.NotifyAsk(message);
        }

        /// <summary>
        /// Unloads the application
        /// </summary>
        void IJalrerelApplication.Unload()
        {
            base.Unload();
        }

        /// <summary>
        /// Return a state variable
        /// </summary>
        /// <param name="name">State variable name to look for</param>
        /// <param name="defaultValue">Default value</param>
        /// <returns>State variable value</returns>
        object IJalrerelApplication.GetState(string name, object defaultValue)
        {
            return base.GetState(name, defaultValue);
        }

        /// <summary>
        /// Sets a state variable
        /// </summary>
        /// <param name="name">State variable name to look for</param>
        /// <param name="value">Value to set the state variable to</param>
        void IJalrerelApplication.SetState(string name, object value)
        {
            base.SetState(name, value);
        }

        /// <summary>
        /// Current version of the application
        /// </summary>
        Version IJalrerelApplication.CurrentVersion
        {
            get
            {
                return base.CurrentVersion;
            }
        }

        /// <summary>
        /// True if a license has been activated
        /// </summary>
        bool IJalrerelApplication.IsActivated
        {
            get
            {
                return base.IsActivated;
            }
        }

        /// <summary>
        /// True if it's a beta version
        /// </summary>
        bool IJalrerelApplication.Beta
        {
            get
            {
                return base.Beta;
            }
        }

        /// <summary>
        /// Log file
        /// </summary>
        StreamWriter IJalrerelApplication.Log
        {
            get
            {
                return base.Log;
            }
        }

        /// <summary>
        /// Directory where local application files are stored
        /// </summary>
        string IJalrerelApplication.LocalPath
        {
            get
            {
                return base.LocalPath;
            }
        }

        /// <summary>
        /// Writes a string entry to the log
        /// </summary>
        /// <param name="entry">Information to log</param>
        void IJalrerelApplication.WriteLog(string entry)
        {
            base.WriteLog(entry);
        }

        /// <summary>
        /// Deactivates the license
        /// </summary>
        void IJalrerelApplication.Deactivate()
        {
            base.Deactivate();
        }

        /// <summary>
        /// Checks the current license
        /// </summary>
        void IJalrerelApplication.CheckActivation()
        {
            base.CheckActivation();
        }

        /// <summary>
        /// Activates the license
        /// </summary>
        /// <param name="line">License string</param>
        /// <returns>The license</returns>
        string IJalrerelApplication.Activate(string line)
        {
            return base.Activate(line);
        }

        #endregion        
    }
}
