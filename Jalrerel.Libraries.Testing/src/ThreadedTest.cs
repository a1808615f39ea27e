using System;
using System.Collections.Generic;
using System.Threading;

using NETXPF.Library;
using Jalrerel.PluginSDK;
using Jalrerel.PluginSDK.Testing;

namespace Jalrerel.Libraries.Testing
{
    /// <summary>
    /// Base for tests that run SingleRun on NumThreads threads at once and score Counter per second
    /// between StartTime and EndTime. Reset must come before Run, because Run starts the Thread
    /// objects that Reset creates.
    /// </summary>
    public abstract class ThreadedTest : ITest
    {
        #region variables
        #region private variables
        IProgressOperation op;
        protected Thread[] threads;
        int NumThreadsF;
        #endregion

        /// <summary>
        /// list of test settings for this test
        /// </summary>
        List<TestSetting> SettingsF;

        /// <summary>
        /// the base JalrerelApplication instance
        /// </summary>
        IJalrerelApplication ApplicationF;

        /// <summary>
        /// Name of this test
        /// </summary>
        string HeaderF;
        /// <summary>
        /// Name of the unit that this test's results are recorded in
        /// </summary>
        string UnitF;

        /// <summary>
        /// Weighting of this test's results.
        /// </summary>
        double WeightF;

        /// <summary>
        /// Test interval in milliseconds
        /// </summary>
        double IntervalF;

        /// <summary>
        /// Errors logged by this test.
        /// </summary>
        ObservableCollection<string> ErrorsF;

        #region protected variables
        /// <summary>
        /// Counter that the user increments inside the test
        /// </summary>
        double CounterF;

        /// <summary>
        /// Start time of this test
        /// </summary>
        DateTime StartTimeF;
        /// <summary>
        /// End time of this test
        /// </summary>
        DateTime EndTimeF;
        #endregion
        #region private variables
        /// <summary>
        /// Last timestamp that the operation status has been updated
        /// </summary>
        DateTime LastStatusUpdate;
        #endregion

        #endregion
        #region properties
        #region public properties
        #region singlethreaded
        public double Result
        {
            get
            {
                // Counter per second over the run. For example, a Counter of 7000 over 3500 ms
                // gives 2000. After Reset both times are MinValue, so the span is zero and 0 is
                // returned instead of dividing by zero.
                double Interval = (double)(EndTime - StartTime).TotalMilliseconds;
                if (Interval <= 0) return 0;
                return Counter / (Interval / 1000);
            }
        }
        #region public properties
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
        public DateTime StartTime
        {
            get
            {
                return StartTimeF;
            }
            set
            {
                StartTimeF = value;
            }
        }
        public DateTime EndTime
        {
            get
            {
                return EndTimeF;
            }
            set
            {
                EndTimeF = value;
            }
        }
        #endregion
        #endregion
        #region multithreaded
        public int NumThreads
        {
            get
            {
                return NumThreadsF;
            }
            set
            {
                NumThreadsF = value;
            }
        }
        #endregion
        public List<TestSetting> Settings
        {
            get
            {
                return SettingsF;
            }
            set
            {
                SettingsF = value;
            }
        }
        #endregion public properties
        public virtual bool IsMultiThreaded
        {
            get
            {
                return NumThreads > 1;
            }
        }
        #region protected properties
        /// <summary>
        /// Check if this test operation has been canceled.
        /// </summary>
        /// <returns>true if so, false otherwise.</returns>
        public bool IsCanceled
        {
            get
            {
                if (op != null)
                    if (op.Cancel)
                    {
                        // Counter is zeroed on cancel so a cancelled run scores 0 rather than a
                        // partial value.
                        Counter = 0;
                        return true;
                    }
                return false;
            }
        }
        /// <summary>
        /// Check if the test should continue.
        /// If not, the counter is reset to 0.
        /// </summary>
        public bool ContinueProgress
        {
            get
            {
                //check whether we can update the status...
                lock (this)
                {
                    // Progress is pushed at most every 500 ms, and the lock keeps worker threads
                    // from updating LastStatusUpdate at the same time. op.Current is the elapsed
                    // milliseconds since StartTime.
                    if (op != null)
                        if ((DateTime.Now - LastStatusUpdate).TotalMilliseconds > 500)
                        {
                            LastStatusUpdate = DateTime.Now;
                            op.Current = (int)((DateTime.Now - StartTime).TotalMilliseconds);
                        }
                }

                if (op != null)
                    if (op.Cancel)
                    {
                        // Same reset as IsCanceled: a cancelled run scores 0, and callers stop
                        // their loop on false.
                        Counter = 0;
                        return false;
                    }
                return true;
            }
        }
        #endregion
        #region public properties
        public IJalrerelApplication Application
        {
            get { return ApplicationF; }
            set { ApplicationF = value; }
        }
        public string Header
        {
            get { return HeaderF; }
            set { HeaderF = value; }
        }
        public string Unit
        {
            get { return UnitF; }
            set { UnitF = value; }
        }
        public double Weight
        {
            get { return WeightF; }
            set { WeightF = value; }
        }
        public double Interval
        {
            get { return IntervalF; }
            set { IntervalF = value; }
        }
        public ObservableCollection<string> Errors
        {
            get { return ErrorsF; }
            set { ErrorsF = value; }
        }
        #endregion
        #endregion

        #region functions
        public ThreadedTest()
        {
            // Two threads per logical processor by default; for example, 8 processors give 16
            // threads. Subclass constructors may set a different count.
            NumThreads = Environment.ProcessorCount * 2;
            Errors = new ObservableCollection<string>();
        }

        public abstract void SingleRun();

        /// <summary>
        /// Initialize once per instance
        /// </summary>
        public virtual void Initialize()
        {
            Errors.Clear();
        }
        /// <summary>
        /// Get the operation being run right now
        /// </summary>
        public IProgressOperation Operation
        {
            get
            {
                return op;
            }
        }
        /// <summary>
        /// Wrapper for SingleRun to catch exceptions.
        /// </summary>
        void SingleRunWrapper()
        {
            try
            {
                SingleRun();
            }
            catch (Exception ex)
            {
                // A worker's exception is logged to Errors rather than ending the process, and the
                // other threads keep running. Workers that fail together add one at a time.
                lock (Errors)
                    Errors.Add(ex.ToString());
            }
        }
        /// <summary>
        /// Reset the test for a re-run.
        /// </summary>
        public virtual void Reset()
        {
            op = null;
            Counter = 0;

            // New Thread objects are needed on every Reset because a Thread can only be started
            // once.
            threads = new Thread[NumThreads];
            for (int i = 0; i < threads.Length; i++)
            {
                threads[i] = new Thread(SingleRunWrapper);
                // Workers use the caller's culture so any text they format matches the calling
                // thread.
                threads[i].CurrentCulture = Thread.CurrentThread.CurrentCulture;
                threads[i].CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
            }

            StartTime = DateTime.MinValue;
            EndTime = DateTime.MinValue;
            LastStatusUpdate = DateTime.MinValue;
        }
        public virtual void Run(IProgressOperation op)
        {
            // op is stored before StartTime and before the threads start, so ContinueProgress in
            // the workers already sees it.
            this.op = op;
            StartTime = DateTime.Now;

            for (int i = 0; i < threads.Length; i++)
            {
                //optimizations...
                threads[i].Priority = ThreadPriority.Highest;

                //start the thread
                threads[i].Start();
            }

            // EndTime is taken only after every thread has joined, so the measured span covers the
            // slowest thread.
            for (int i = 0; i < threads.Length; i++)
            {
                threads[i].Join();
            }

            EndTime = DateTime.Now;

            // The collection runs after EndTime, so its cost falls outside the measured span.
            GC.Collect();
        }
        #endregion
    }
}
