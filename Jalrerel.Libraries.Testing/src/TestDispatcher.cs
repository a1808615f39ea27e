using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Diagnostics;
using Jalrerel.PluginSDK.Testing;
using Jalrerel.PluginSDK;
using Jalrerel.PluginSDK.DataModel;

namespace Jalrerel.Libraries.Testing {
	/// <summary>
	/// TestDispatcher is the main driver for the application. It controls the
	/// order of the tests and the progress of the application.
	/// </summary>
	public class TestDispatcher : IProgressOperation {
		// currentTestGroup is the current test group being run
		private TestGroup currentTestGroup;
		// currentTest is the current test being run
		private ITest currentTest;
		// idleTime is the amount of time to idle between tests
		private int idleTime = 200;
		// initial is a starting value for Progress value.
		private int initial = 0;
		// current is the current number of seconds of testing at any point
		private int current = 0;
		// isCancellationPending is used to signal thread to end
		private bool isCancellationPending = false;

		/// <summary>
		/// The total number of passes to run
		/// </summary>
		public int NumberOfPasses {
			// Read from Settings on every access. The pass loop re-evaluates it each iteration, so
			// changing Settings during a run changes the number of passes.
			get { return (int)TestSetting.FindNumericSetting(Settings, TestSetting.NumberOfPasses.Name, TestSetting.NumberOfPasses.Value); }
			set { SetSetting(TestSetting.NumberOfPasses.Name, value); }
		}

		/// <summary>
		/// The length of each test in seconds
		/// </summary>
		public int TestDuration {
			get { return (int)TestSetting.FindNumericSetting(Settings, TestSetting.TestDuration.Name, TestSetting.TestDuration.Value); }
			set { SetSetting(TestSetting.TestDuration.Name, value); }
		}

		/// <summary>
		/// The drive the hard drive tests use, as its letter less 'c' (0 is C:)
		/// </summary>
		public int HardDiskDrive {
			get { return (int)TestSetting.FindNumericSetting(Settings, "HDD.HardDrive", "0"); }
			set { SetSetting("HDD.HardDrive", value); }
		}

		private void SetSetting(string name, int value) {
			TestSetting setting = TestSetting.FindSetting(Settings, name);
			if (setting == null)
				Settings.Add(setting = new TestSetting { Name = name });
			setting.Value = value.ToString();
		}

		/// <summary>
		/// The Test groups available to run
		/// </summary>
		public ICollection<TestGroup> Groups {
			get { return testgroups; }
		}

		private ICollection<TestGroup> testgroups;
		private IJalrerelApplication app = null;

		// isCompleted indicates that the entire thread has completed
		private bool isCompleted = false;

		/// <summary>
		/// Runs the tests when used as a background worker
		/// </summary>
		private void worker_DoWork(object sender, DoWorkEventArgs e) {
			Run();
		}

		/// <summary>
		/// Signals completion when used as a background worker
		/// </summary>
		private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
			OnComplete(EventArgs.Empty);
			this.isCompleted = true;
		}

		/// <summary>
		/// Raise the ProgressChanged event when ProgressChanged has occurred
		/// Asynchronously
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnProgressChanged(EventArgs e) {
			if ((ProgressChanged != null)) {
				// Notification is fire-and-forget. Any exception while dispatching is dropped, so
				// progress reporting never stops a test.
				try {
					// dispatch notification without waiting for the handlers
					// BeginInvoke takes a single target, so each handler is dispatched on its own.
					foreach (EventHandler handler in ProgressChanged.GetInvocationList())
						handler.BeginInvoke(this, e, new AsyncCallback(this.ProgressChangeComplete), this);
				} catch (System.Exception) {
				}
			}
		}

		private void ProgressChangeComplete(System.IAsyncResult r) {
		}

		/// <summary>
		/// Raise the Complete event when Complete has occurred
		/// Synchronously
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnComplete(EventArgs e) {
			if ((Complete != null)) {
				try {
					// An exception from a handler is logged and swallowed. Handlers later in the
					// invocation list are not called.
					Complete(this, e);
				} catch (System.Exception exc) {
					if (this.app != null)
						app.WriteLog(exc.ToString());
				}
			}
			if (this.app != null) this.app.WriteLog("OnComplete was raised - TestDispatcher");
		}


		/// <summary>
		/// We do not reload the CurrentBaseline from the application
		/// because we don't trust that the application still has a reference
		/// to the Baseline we are working with.
		/// </summary>
		private Jalrerel.PluginSDK.DataModel.Baseline currentBaseline;
		/// <summary>
		/// With an application present, ReplaceResult overwrites this value from the application's
		/// data before storing. Without one, it must be set before Start or storing results throws.
		/// </summary>
		public Jalrerel.PluginSDK.DataModel.Baseline CurrentBaseline {
			get { return currentBaseline; }
			set { currentBaseline = value; }
		}

		/// <summary>
		///  Replace the result in the CurrentBaseline with the new group result 
		/// </summary>
		/// <param name="testgroup">The Test Group that contains the test definitions and categories</param>
		/// <param name="results">the aggregated test results</param>
		/// <param name="rootResult">The numeric aggregate of the aggregated test results</param>
		private void ReplaceResult(TestGroup testgroup, NETXPF.Library.ObservableCollection<double> results, double rootResult) {
			// for command line
			if (this.app == null && this.CurrentBaseline == null)
				throw new ArgumentException("CurrentBaseline property must be set to a Baseline object. Results are stored there.");
			// for standard application
			if (this.app != null)
				this.CurrentBaseline = this.app.Data.CurrentBaseline;
			// Find or Create a new result
			CompositeResult cr = CurrentBaseline.FindResult(testgroup.ID);
			
			// A group with no stored result gets a new entry keyed by its ID. Otherwise the
			// existing entry is reused and its sub-results are replaced.
			if (cr == null) {
				cr = new CompositeResult();
				cr.ID = testgroup.ID;
				cr.Header = testgroup.Header;
				// add it to the list
				CurrentBaseline.Results.Add(cr);
			}
			// remove previous sub-results
			cr.Results.Clear();
			// Add Root item for test group title
			cr.Results.Add(new Result() {
				IsRoot = true, Header = testgroup.Header, 
				Unit = testgroup.Unit, Value = rootResult, 
				Description = testgroup.UnitDescription
			});
			// add the new sub-results
			for (int i = 0; i < testgroup.Group.Count; i++) {
				Result r = new Result();
				r.IsRoot = false;
				r.Header = testgroup.Group[i].Header;
				r.Unit = testgroup.Group[i].Unit;
				// results must have at least Group.Count entries. RunTests always adds exactly one
				// per test.
				r.Value = results[i];
				cr.Results.Add(r);
			}
			// save results
            if(app != null)
			    this.app.Data.SaveCurrentBaseline();
		}

		/// <summary>
		/// Step through the test groups chosen by the user and run tests and
		/// determine stability.
		/// </summary>
		protected virtual void Run() {
			int currentTestCount = 0;
			// run all test groups
			foreach (TestGroup tg in testgroups) {
				// currentTestCount is the number of tests in all earlier groups and is used only
				// for the progress offset.
				NETXPF.Library.ObservableCollection<double> results = RunTests(tg, currentTestCount);
				if (this.app != null)
					this.app.WriteLog("Finished RunTests");
				// sum all results
				double rootResult = 0;
				for (int i = 0; i < results.Count; i++) {
					// Weighted sum of the group. Example: results 10 and 20 with weights 0.5 and
					// 0.5 give 15. A sum within 0.0001 of zero is treated as no result and is not
					// stored.
					rootResult += results[i] * tg.Group[i].Weight;
				}
                // If the test was cancelled - avoid updating with incomplete data
				if (Math.Abs(rootResult) > 0.0001 && !Cancel)
					// replace old root value with new one for latest test
					ReplaceResult(tg, results, rootResult);
				// End if the User has cancelled any further tests
				if (Cancel)
					break;
				// Not advanced for a cancelled group, since the loop has already ended.
				currentTestCount += tg.Group.Count;
			}
			if (this.app != null) this.app.WriteLog("About to call OnComplete - Test Dispatcher");
			// Handlers run on the test thread before isCompleted is set, so inside a Complete
			// handler Completed still reads false.
			OnComplete(EventArgs.Empty);
			this.isCompleted = true;
		}

		/// <summary>
		/// Count all of the tests in all of the groups
		/// </summary>
		/// <returns></returns>
		private int CountAllTests() {
			int count = 0;
			foreach (TestGroup tg in testgroups)
				count += tg.Group.Count;
			return count;
		}

		/// <summary>
		/// Execute a single test with the given interval.
		/// This function is needed since a test may be called several times with different interval
		/// values, in which case a test has to Initialize before each run.
		/// </summary>
		/// <param name="test">The test to run</param>
		/// <param name="interval">The interval to use in seconds</param>
		/// <param name="op">An IProgressOperation object</param>
		private void RunSingleTest(ITest test, double interval, IProgressOperation op) {
			test.Interval = interval;
			test.Reset();
			test.Run(op);
		}

		private void NotifyErrors(ITest test, TestGroup tg) {
			foreach (string error in test.Errors) {
				string msg = "Error in " + tg.Header + " test: " + error;
				// With an application, errors go only to its output and the Error event is not
				// raised. Without an application and without subscribers, the errors are dropped.
				if (app != null)
						// send to output window
						app.Notify(msg);
					else if (Error != null) {
					// event to main application
					Error(this, new UnhandledExceptionEventArgs(new Exception(msg), false));
				}
			}
		}

		/// <summary>
		/// Runs an individual group of tests and returns a list of the results of each test in the
		/// same order in which they are in the group.
		/// </summary>
		/// <param name="testgroup">The group of tests to run</param>
		/// <param name="currentTestCount">The index of the first test being executed (used to calculate progress)</param>
		/// <returns>A list of test results for the tests that have been run</returns>
		private NETXPF.Library.ObservableCollection<double> RunTests(TestGroup testgroup, int currentTestCount) {
			NETXPF.Library.ObservableCollection<double> results = new NETXPF.Library.ObservableCollection<double>();
			// Keep the current test group handy for operations that need it
			currentTestGroup = testgroup;

			// Notify that the current test group has been initialized
			OnStatusChanged(EventArgs.Empty);
			int i = 0;
			// Run each tests in the test group
			foreach (ITest test in testgroup.Group) {
				double result = 0;
				// Run the test enough times to get a reasonable result
				for (int j = 0; j < NumberOfPasses; j++) {
					// Store current test, so that we know what the progress of this operation is
					this.currentTest = test;
					// Notify that the current test has been intialized
					OnStatusChanged(EventArgs.Empty);
                    // Start counting progress at an offset from the starting point
					initial = currentTestCount * NumberOfPasses * (TestDuration + idleTime) + (j + i * NumberOfPasses) * (idleTime + TestDuration);
					// Moves progress to the start of this pass and raises ProgressChanged, even
					// when the pass is then skipped because of cancellation.
					Current = 0;

					// if user hasn't cancelled...
					if (!Cancel) {
						if (this.app != null) {
							this.app.WriteLog("Starting test - " + test.Header + " - pass " + j);
						}
						// Run the actual test
						double duration = this.TestDuration;
						// Each pass gets its own list, so a test that adds or removes settings
						// does not change the dispatcher's collection. The list copies references
						// only, so the TestSetting objects are shared. Settings must be non-null
						// here.
						test.Settings = new List<TestSetting>(Settings); // copy test settings into test
						test.Initialize();
						// An Initialize error cancels the whole run. Every later pass and test
						// takes the cancelled branch and records 0.
						if (test.Errors.Count > 0) {
							CancelAsync();
							NotifyErrors(test, testgroup);
						} else {
							// Small test offsets device freq events to the past
							RunSingleTest(test, (double)50 , null);
							if (test.Errors.Count > 0) {
								CancelAsync();
								NotifyErrors(test, testgroup);
							} else {
								// get current priority
								ProcessPriorityClass priority = Process.GetCurrentProcess().PriorityClass;
								// for main test increase priority - less precise than kernel level
								Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.AboveNormal;

								// Short pause at raised priority before the timed run starts.
								Thread.Sleep(150);
								// Only this timed run passes the dispatcher as progress operation.
								// The short run before it passes null and reports no progress.
								RunSingleTest(test, duration, this);
								// restore priority
								Process.GetCurrentProcess().PriorityClass = priority;
								// sum the results
								if (test.Errors.Count > 0 || Cancel) {
									CancelAsync(); // cancel further tests when there are any errors by user choice or test framework choice
									NotifyErrors(test, testgroup);
								} else {
									result += test.Result;
									/// If a test is really trying to measure something, it can't be a relative 0
									/// or that would be really bad. So it probably failed.
									if (Math.Abs(test.Result) < 0.005) {
										// Any pass, not only the first, that returns a near-zero
										// value sets the whole test to 0 and skips its remaining
										// passes.
										if (this.app != null) this.app.WriteLog("Test - " + test.Header + " - failed");
										result = 0;
										// Abort if the first pass is zero
										break;
									}
								}
							}
						}
					}
					else {
						// Abort if cancelled
						if (this.app != null) this.app.WriteLog("Test - " + test.Header + " - was cancelled");
						result = 0;
						break;
					}
				}
				// Average multiple results
				if (NumberOfPasses > 0)
					result /= NumberOfPasses;
				else result = 0;
				// One entry per test in group order. Run and ReplaceResult index results by the
				// same position as testgroup.Group.
				results.Add(result);
				i++;
			}
			return results;
		}

		/// <summary>
		/// Signal that a status that someone who is observing this class should watch for
		/// has changed. The status information is stored in the background worker class which
		/// we grab when the event is raised.
		/// </summary>
		/// <param name="eventArgs">Information about the event</param>
		private void OnStatusChanged(EventArgs eventArgs) {
			if (StatusChanged != null) {
				// Raised synchronously on the test thread. Handlers that touch a UI must marshal
				// to it themselves, and a slow handler delays the tests.
				StatusChanged(this, eventArgs);
			}
		}

		#region public properties
		/// <summary>
		/// Determines if a cancellation request has been made
		/// </summary>
		public bool Cancel {
			get { return isCancellationPending; }
		}

		/// <summary>
		/// Get the total ammount of progress in a units of seconds
		/// </summary>
		public int Total {
			// Must stay consistent with the offset formula in RunTests so the last pass ends at
			// Total. Example: 3 passes, TestDuration 10 and 4 tests gives 210*3*4 = 2520.
			get { return (idleTime + TestDuration) * NumberOfPasses * CountAllTests(); }
		}

		/// <summary>
		/// Get the current status of tests (e.g. "CPU")
		/// </summary>
		public string Status {
			get {
				// Empty until the first group starts.
				if (currentTestGroup == null) return ""; else
					return currentTestGroup.Header;
			}
		}

		/// <summary>
		/// Get the current sub status of tests (e.g. "Multi-threaded")
		/// </summary>
		public string SubStatus {
			get { if (currentTest == null) return ""; else return currentTest.Header; }
		}

		/// <summary>
		/// Get the information to display in an InfoTip for the current test group
		/// </summary>
		public object InfoTip {
			get {
				if (GenerateInfoTip != null) {
					// With several subscribers only the last handler's return value is used.
					return GenerateInfoTip(this, currentTestGroup);
				}
				return null;
			}
		}

		/// <summary>
		/// Get or set the current progress status (0 to Total)
		/// </summary>
		public int Current {
			get { return current; }
			set {
				// The value a test reports is relative to its own pass, and the stored value is
				// absolute. Reading Current back therefore returns initial plus the last reported
				// value, not what was assigned.
				current = initial + value;
				OnProgressChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Determine if the tests are completed.
		/// </summary>
		public bool Completed {
			get { return isCompleted; }
		}
		#endregion
		#region public methods
		/// <summary>
		/// Start the thread doing the work
		/// </summary>
		public void Start() {
			this.isCompleted = false;
			// A cancellation of an earlier run does not carry over to this one.
			this.isCancellationPending = false;
			// start second thread
			Thread thread = new Thread(new ThreadStart(Run));
			// A new thread is foreground by default, so the process stays alive until Run
			// finishes.
			thread.Start();
		}

		/// <summary>
		/// Indicate that cancellation has been requested
		/// </summary>
		public void CancelAsync() {
			// The flag is only checked between passes and after the timed run. A test that is
			// already running is not interrupted by the dispatcher.
			this.isCancellationPending = true;
		}
		#endregion
		#region events
		/// <summary>
		/// Indicates a specific event occurred
		/// </summary>
		public event EventHandler ProgressChanged;

		/// <summary>
		/// Indicates a specific event occurred
		/// </summary>
		public event EventHandler StatusChanged;

		/// <summary>
		/// Indicates that the TestDispatcher has completed
		/// </summary>
		public event EventHandler Complete;

		/// <summary>
		/// A delegate that can be set to generate the information for an InfoTip
		/// </summary>
		public event GenerateInfoTipDelegate GenerateInfoTip;

		/// <summary>
		/// indicates an unexpected error occurred and will be thrown from a different thread
		/// </summary>
		public event EventHandler<UnhandledExceptionEventArgs> Error;
		#endregion

		#region constructors
		/// <summary>
		/// Create a test dispatcher
		/// </summary>
		/// <param name="app">If Jalrerel application is present then pass it. Otherwise pass null.</param>
		/// <param name="testgroups">a list of test groups to choose from.</param>
		public TestDispatcher(IJalrerelApplication app, ICollection<TestGroup> testgroups) {
			this.testgroups = testgroups;
			this.app = app;
			// With an application, the tests run with the user's options (Tools > Options).
			if (app != null) {
				settings = new List<TestSetting> { TestSetting.TestDuration, TestSetting.NumberOfPasses, new TestSetting { Name = "HDD.HardDrive" } };
				TestSetting.FromAppSettings(settings, app.Data);
			}
		}

		#endregion


        public ICollection<TestSetting> Settings
        {
            get { return settings; }
            set { settings = value; }
        }

        private ICollection<TestSetting> settings;
    }
}
