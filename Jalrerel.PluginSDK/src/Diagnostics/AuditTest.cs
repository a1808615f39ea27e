using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Jalrerel.PluginSDK.DataModel;
using System.Threading.Tasks;

namespace Jalrerel.PluginSDK.Diagnostics
{
    /// <summary>
    /// AuditTest class used to define a base-level test to determine the score of a system. Base test may not contain subtests, only method and description.
    /// </summary>
    public class AuditTest : INotifyPropertyChanged
    {
        /// <summary>
        /// Private member to hold result of the test.
        /// </summary>
        private AuditTestResult executeResult;

        /// <summary>
        /// The key lives on ExecuteResult, so assigning a new ExecuteResult also replaces the key
        /// unless the caller copies it across.
        /// </summary>
        public string UniqueKey
        {
            get
            {
                return ExecuteResult.AuditTestKey;
            }
            set
            {
                ExecuteResult.AuditTestKey = value;
            }
        }

        /// <summary>
        /// Defines if test is required for the analysis of the system. If a required test fails, then the overall audit has failed.
        /// </summary>
        public bool Required { get; set; }

        /// <summary>
        /// Title of the AuditTest that is to be performed. Defines the score that the system will receive for this task.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Maximum score that this AuditTest can render.
        /// </summary>
        public double MaxScore { get; set; }

        /// <summary>
        /// Explanation of how this score is computed (for end-user)
        /// </summary>
        public string Explanation { get; set; }

        /// <summary>
        /// Result of the execution of this AuditTest. If SubTests are present, the score of this result is the sum of the SubTest results.
        /// </summary>
        public AuditTestResult ExecuteResult 
        {
            get
            {
                return executeResult;
            }
            set
            {
                executeResult = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("ExecuteResult"));
            }
        }

        /// <summary>
        /// Sub tests that are to be performed to get the AuditTest's result.
        /// </summary>
        public List<AuditTest> SubTests { get; set; }

        /// <summary>
        /// Delegate called to start the execution of this AuditTest.
        /// </summary>
        public Action<AuditTest> Execute { get; set; }

        /// <summary>
        /// Gets true if this test achieved the maximum possible score for the scan.
        /// </summary>
        public bool ScoreIsMax
        {
            get
            {
                // Exact double comparison, so a score that misses MaxScore by rounding is not
                // reported as max.
                return ExecuteResult.Succeeded && ExecuteResult.Score == MaxScore;
            }
        }

        /// <summary>
        /// True only for scores above half of MaxScore and below it. With MaxScore 10, 5 does not
        /// count but 5.1 does.
        /// </summary>
        public bool ScoreIsPassedButNotMax
        {
            get
            {
                return ExecuteResult.Succeeded && ExecuteResult.Score > (MaxScore / 2) &&
                       ExecuteResult.Score < MaxScore;
            }
        }

        /// <summary>
        /// Half of MaxScore or less counts as failed. A score above MaxScore matches none of the
        /// three score checks, and none hold when the test did not succeed.
        /// </summary>
        public bool ScoreIsFailed
        {
            get
            {
                return ExecuteResult.Succeeded && ExecuteResult.Score <= (MaxScore / 2);
            }
        }

        /// <summary>
        /// A test that failed with an error message still counts as having run. Only a result with
        /// neither success nor a message counts as not run.
        /// </summary>
        public bool DidRun
        {
            get
            {
                return (ExecuteResult.Succeeded || !String.IsNullOrEmpty(ExecuteResult.ErrorMessage));
            }
        }
        

        public bool DidNotSucceed
        {
            get
            {
                return (!ExecuteResult.Succeeded && !String.IsNullOrEmpty(ExecuteResult.ErrorMessage));
            }
        }

        public string ScoreDescriptor
        {
            get
            {
                if (ExecuteResult.Succeeded)
                {
                    // The percentage is Score / MaxScore * 100, so 7.5 of 10 gives 75. A MaxScore
                    // of 0 makes the division undefined before formatting.
                    return String.Format("{0} / {1} ({2} %)",
                                          NETXPF.Library.Format.FormatSigDigits(ExecuteResult.Score, 3),
                                          NETXPF.Library.Format.FormatSigDigits(MaxScore, 3),
                                          NETXPF.Library.Format.FormatSigDigits((ExecuteResult.Score /
                                                 MaxScore) * 100, 2));
                }
                else
                {
                    if (String.IsNullOrEmpty(ExecuteResult.ErrorMessage))
                        return "Did not run";
                    else
                        return "Error";
                }
            }
        }

        public string ResultVerdict
        {
            get
            {
                // A test that never ran has no error message, so it shows ResultDetails rather
                // than an error.
                if (ExecuteResult.Succeeded || String.IsNullOrEmpty(ExecuteResult.ErrorMessage))
                {
                    return ExecuteResult.ResultDetails;
                }
                else
                {
                    return ExecuteResult.ErrorMessage;
                }
            }
        }

        public override string ToString()
        {
            return Title;
        }

        public AuditTest()
        {
            // Assigned before anything else because UniqueKey and every status property read
            // through ExecuteResult.
            ExecuteResult = new AuditTestResult();
            SubTests = new List<AuditTest>();
            Execute = delegate(AuditTest test)
                          {
                              // empty so we don't need to check for null all the time.
                          };
            Required = true;
        }

        /// <summary>
        /// Will compute MaxScore from the SubTests of this Audit test. Expects the MaxScores of the
        /// individual subtests to be set correctly.
        /// </summary>
        protected void ComputeMaxScoreFromSubTests()
        {
            // Reset first so repeated calls do not add the subtest totals twice.
            MaxScore = 0;                
            foreach (AuditTest test in SubTests)
                MaxScore += test.MaxScore;
        }

        /// <summary>
        /// Executes an audit test's sub tests, expects the maxscore to be defined for each test before call is made.
        /// </summary>
        /// <param name="test"></param>
        protected static void ExecuteSubTests(AuditTest test)
        {
            double actualScoreSum = 0;
            double maxScoreSum = 0;
            test.ExecuteResult.Succeeded = true;

            // Subtests must have MaxScore set beforehand. Only the subtests that succeed add to
            // both sums.
            NETXPF.Library.Parallel.ForEach(test.SubTests, delegate(AuditTest t)
            {
                try
                {
                    // Exceptions from a subtest are caught so one faulty test does not stop the
                    // others. Its full exception text becomes its error message.
                    t.Execute(t);
                }
                catch (Exception ex)
                {
                    t.ExecuteResult.ErrorMessage = ex.ToString();
                    t.ExecuteResult.Succeeded = false;
                }

                if (t.ExecuteResult.Succeeded)
                {
                    // Both sums change under one lock on the parent, so callbacks running at the
                    // same time cannot lose an addition.
                    lock (test)
                    {
                        maxScoreSum += t.MaxScore;
                        actualScoreSum += t.ExecuteResult.Score;
                    }
                }

                if (!(t.ExecuteResult.Succeeded) && t.Required)
                {
                    test.ExecuteResult.Succeeded = false;
                    test.ExecuteResult.ErrorMessage = "At least one required test failed to run.";
                }
            });

            test.ExecuteResult.Score = actualScoreSum;
            // MaxScore covers only the subtests that succeeded. With subtests of max 10 and 20
            // where the 20 fails, MaxScore becomes 10, and failed subtests do not lower the
            // percentage.
            test.MaxScore = maxScoreSum;
        }

        public void CopyResults(Baseline b)
        {
            // unfortunately the baseline objects needs to create a copy, since changing its
            // contents in a collection will not fire an event, however added and removed will...
            List<AuditTestResult> results = new List<AuditTestResult>(b.AuditResults);
            ExecuteResult.MaxScore = MaxScore;
            ExecuteResult.Title = Title;
            // A test counts as a root when it has subtests.
            ExecuteResult.IsRoot = (SubTests.Count > 0);
            ExecuteResult.Explanation = Explanation;
            AddToResults(results, ExecuteResult);

            // add copy to baseline list...
            b.AuditResults.Clear();
            foreach (AuditTestResult t in results)
                b.AuditResults.Add(t);

            // go into subtests
            foreach (AuditTest subTest in SubTests)
            {
                // ParentKey is set before recursing, so each child is written after its parent
                // with the link already in place.
                subTest.ExecuteResult.ParentKey = UniqueKey;
                subTest.CopyResults(b);
            }

        }

        private void AddToResults(List<AuditTestResult> list, AuditTestResult newResult)
        {
            // Each entry already in the list needs a non-null AuditTestKey, or Equals throws. A
            // replaced entry moves to the end of the list.
            AuditTestResult old = list.Find(t => t.AuditTestKey.Equals(newResult.AuditTestKey));
            if (old != null)
            {
                list.Remove(old);
            }

            list.Add(newResult);
        }

    

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
