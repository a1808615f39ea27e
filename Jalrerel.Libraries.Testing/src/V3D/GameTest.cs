/*
 * Runs an external game benchmark program and takes its score from the program's exit code.
 * Initialize checks that a framework assembly can be found, offers to run its installer if not,
 * and records a refusal in cancelTest. Run then either cancels the operation or starts FileName
 * with the interval in milliseconds as its argument. It polls the program every half second for
 * exit or cancellation and turns a positive exit code into Result. Nothing runs on worker threads
 * here, and Counter is only ever cleared.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;

using Jalrerel.PluginSDK;
using Jalrerel.PluginSDK.Testing;

//required namespaces:
using NETXPF.Library;
using System.Reflection;

namespace Jalrerel.Libraries.Testing.V3D
{
    public class GameTest : ITest
    {
        #region variables
        /// <summary>
        /// Name of the file to execute for this game benchmark
        /// </summary>
        string FileNameF;

        /// <summary>
        /// list of test settings for this test
        /// </summary>
        List<TestSetting> SettingsF;
        /// <summary>
        /// Exit code of the last finished run divided by 1000; it is 0 when the run was skipped or
        /// cancelled, or when the program returned 0 or less.
        /// </summary>
        double testResult = 0;
        /// <summary>
        /// Set by Initialize when the user declines the install; checked at the start of each Run.
        /// </summary>
        bool cancelTest = false;

        /// <summary>
        /// test interval
        /// </summary>
        double IntervalF;
        /// <summary>
        /// timer for each individual test in ms
        /// may contain environment-specific overhead time.
        /// </summary>
        Stopwatch TimerF;
        /// <summary>
        /// Counter that the user increments inside the test
        /// </summary>
        double CounterF;

        /// <summary>
        /// Test weighting (higher weight = more importance)
        /// </summary>
        double WeightF;

        /// <summary>
        /// Header of test result
        /// </summary>
        string HeaderF;
        /// <summary>
        /// Unit of test result
        /// </summary>
        string UnitF;

        /// <summary>
        /// Errors logged by this application.
        /// </summary>
        ObservableCollection<string> ErrorsF;

        /// <summary>
        /// Application logging interface
        /// </summary>
        IJalrerelApplication ApplicationF;
        #endregion

        #region properties
        public string FileName
        {
            get { return FileNameF; }
            set { FileNameF = value; }
        }
        public List<TestSetting> Settings
        {
            get { return SettingsF; }
            set { SettingsF = value; }
        }
        public double Interval
        {
            get
            {
                return IntervalF;
            }
            set
            {
                IntervalF = value;
            }
        }
        public Stopwatch Timer
        {
            get
            {
                return TimerF;
            }
            set
            {
                TimerF = value;
            }
        }
        public double Counter
        {
            get
            {
                return CounterF;
            }
            set
            {
                CounterF = value;
            }
        }
        public double Result
        {
            get
            {
                return this.testResult;
            }
        }
        public double Weight
        {
            get
            {
                return WeightF;
            }
            set
            {
                WeightF = value;
            }
        }
        public string Header
        {
            get
            {
                return HeaderF;
            }
            set
            {
                HeaderF = value;
            }
        }
        public string Unit
        {
            get
            {
                return UnitF;
            }
            set
            {
                UnitF = value;
            }
        }
        public bool IsMultiThreaded
        {
            get
            {
                // One external process is started per run.
                return false;
            }
        }
        public ObservableCollection<string> Errors
        {
            get { return ErrorsF; }
            set { ErrorsF = value; }
        }
        public IJalrerelApplication Application
        {
            get { return ApplicationF; }
            set { ApplicationF = value; }
        }
        #endregion

        #region functions
        public GameTest()
        {
            Errors = new ObservableCollection<string>();
        }

        public void Reset()
        {
            Counter = 0;
            this.testResult = 0;
        }
        public void Run(IProgressOperation op)
        {
            // Cleared first, so an early return leaves Result at 0.
            testResult = 0;
            Counter = 0;

            // Intervals under one second are skipped.
            if (Interval < 1000)
            {
                return;
            }

            if (cancelTest)
            {
                // Asks the progress operation to cancel, because the benchmark cannot run without
                // the framework.
                if (op != null)
                    op.CancelAsync();
                return;
            }

            Process P = System.Diagnostics.Process.GetCurrentProcess();
            P.PriorityClass = ProcessPriorityClass.Normal;

            // The interval in whole milliseconds is the only argument; an Interval of 60000.5 is
            // passed as "60000".
            Process p = ProcessLaunch.Start(FileName, ((int)Interval).ToString());

            while (!p.HasExited)
            {
                // Polls twice a second, so a cancel can take about half a second to take effect.
                System.Threading.Thread.Sleep(500);

                //check for interruption before the following code
                if (op != null)
                    if (op.Cancel)
                    {
                        Counter = 0;
                        this.testResult = 0;
                        // The process may have exited since the loop's check, so it is killed only
                        // if it is still running.
                        if (!p.HasExited)
                            p.Kill();
                        p.Close();
                        return;
                    }
            }

            //this one is safe from instant-close out-of-sync errors.
            int result = p.ExitCode;
            // ExitCode is read before Close, since after Close the process's exit information can
            // no longer be read.
            p.Close();

            // An exit code of 0 cancels the operation; a negative code leaves Result at 0 without
            // cancelling.
            if (result == 0)
                if (op != null)
                    op.CancelAsync();
            if (result > 0)
            {
                // The exit code is in thousandths: 45230 becomes a Result of 45.23.
                this.testResult = ((double)result) / 1000;
            }
        }

        public void Initialize()
        {
            // Cleared on each call, so a declined install can be retried by a later Initialize.
            cancelTest = false;

            //xna 3.1
            Assembly AS = null;
            // Without an Application there is no check and no prompt, and Run goes ahead.
            if (Application != null)
            {
                try
                {
                    // ReflectionOnlyLoad locates and reads the assembly without running its code;
                    // if it cannot be found, the exception leads to the install prompt.
                    AS = Assembly.ReflectionOnlyLoad("Microsoft.Xna.Framework, Version=3.1.0.0, Culture=neutral, PublicKeyToken=6d5c3888ef60e27d, processorArchitecture=x86");
                    Application.WriteLog("XNA found at: " + AS.Location);
                }
                catch (Exception)
                {
                    if (Application.NotifyAsk("XNA Framework 3.1 must be installed to run this test. Click OK to install it now, or click Cancel to stop the test."))
                    {
                        try
                        {
                            // The relative installer path is resolved against the current working
                            // directory.
                            Process p = ProcessLaunch.Start("Redist\\xnafx31_redist.msi");
                            if (p != null)
                            {
                                p.WaitForExit();
                                p.Close();
                            }
                        }
                        catch (Win32Exception ex)
                        {
                            Application.WriteLog(ex.ToString());
                            // Windows major version 6 or higher gets the administrator prompt
                            // message; older versions get the general failure text.
                            if (Environment.OSVersion.Version.Major >= 6)
                                Application.Notify("This operation requires administrator privileges. Please accept the UAC prompt to continue.");
                            else
                                Application.Notify("This operation could not be completed. Please contact Cylerio Software.");
                        }
                        // Checks again after the installer, whether or not it ran; each further
                        // failure asks the user again, so the prompt repeats until the assembly
                        // loads or the user clicks Cancel.
                        Initialize();
                    }
                    else
                    {
                        cancelTest = true;
                    }
                }
            }
        }
        #endregion
    }
}
