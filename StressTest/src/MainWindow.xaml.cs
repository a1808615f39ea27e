/*
 * A window that starts and stops a stress test and watches it. A timer polls every 500 ms to show
 * thread count, status, start time and duration. If fewer threads run than there are processors,
 * the run is stopped, and it is marked failed if it stopped within 72 hours. Test output is
 * appended both to a text box and to TextBuffer, and any other edit to the box is undone by
 * restoring it from the buffer. Start and Stop toggle Started and use background loops that wait
 * on ThreadsRunning before changing the buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Jalrerel.PluginSDK.Diagnostics;
using NETXPF.Library;
using Jalrerel.Libraries.PrimeStress;

namespace StressTest
{
    /// <summary>
    /// This test runs Prime95 in torture mode until you click stop.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set only once the worker threads are seen running, just before Started becomes true.
        /// </summary>
        DateTime StartTime;
        IStressTest Test;
        /// <summary>
        /// Once accepted, the warning dialog is not shown again for later starts.
        /// </summary>
        bool WarningAccepted = false;
        bool Started = false;
        /// <summary>
        /// Set by the timer when threads drop early, and cleared on each start.
        /// </summary>
        bool Error = false;
        /// <summary>
        /// Without a SynchronizingObject, Elapsed is raised on thread pool threads, hence the
        /// Dispatcher.Invoke in its handler.
        /// </summary>
        System.Timers.Timer ElapsedCounter = new System.Timers.Timer();
        /// <summary>
        /// The reference copy of the output log; the text box is reset from it whenever it changes
        /// by other means.
        /// </summary>
        StringBuilder TextBuffer;
        public MainWindow()
        {
            Icon = BitmapFrame.Create(new Uri("pack://application:,,,/Resources;component/Images/Diagnostics/BurnIn.png"));
            InitializeComponent();
            Test = new StressTestImpl();
            Test.Output += new StressTestOutput(Test_Output);
            ElapsedCounter.Interval = 500;
            ElapsedCounter.Elapsed += new System.Timers.ElapsedEventHandler(ElapsedCounter_Elapsed);
            // Started at construction, so the status shows IDLE from the first tick, before any
            // test runs.
            ElapsedCounter.Start();
            // Seeded with the box's initial text so that the first restore keeps it.
            TextBuffer = new StringBuilder(zOutput.Text);
        }
        void Test_Output(object source, string message)
        {
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<string>(delegate(string s)
            {
                string text = String.Format("{0}: {1}", source, message);
                TextBuffer.Append(text);
                // Detached so the append does not trigger the restore handler; the buffer was
                // appended first, so both stay equal.
                zOutput.TextChanged -= new TextChangedEventHandler(zOutput_TextChanged);
                zOutput.AppendText(text);
                zOutput.TextChanged += new TextChangedEventHandler(zOutput_TextChanged);
            }), "");
        }
        void ElapsedCounter_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<string>(delegate(string s)
            {
                if (Started)
                {
                    zThreads.Content = Test.ThreadsRunning;
                    // For example, with 8 processors, one worker exiting leaves 7 < 8, which stops
                    // the whole run.
                    if (Test.ThreadsRunning < Environment.ProcessorCount)
                    {
                        // A stop after 72 hours leaves Error false, so the next tick shows IDLE
                        // instead of FAILED.
                        if ((DateTime.Now - StartTime).TotalHours < 72)
                        {
                            Error = true;
                        }
                        // Stopping clears Started, so later ticks take the else branch and show
                        // the outcome.
                        zStop_Click(this, new RoutedEventArgs());
                    }
                    zStatus.Content = "RUNNING";
                    zStatus.Background = Brushes.DarkGreen;
                    zStartTime.Content = StartTime.ToShortDateString() + " " + StartTime.ToShortTimeString();
                    zDuration.Content = (DateTime.Now - StartTime).ToString();
                }
                else
                {
                    if (Error)
                    {
                        zStatus.Background = Brushes.Red;
                        zStatus.Content = "FAILED";
                    }
                    else
                    {
                        zStatus.Background = Brushes.Blue;
                        zStatus.Content = "IDLE";
                    }
                }
            }), "");
        }

        private void zStart_Click(object sender, RoutedEventArgs e)
        {
            if (!WarningAccepted)
            {
                if (MessageBox.Show("Welcome to the stress test. Run this test for at least 8 hours to ensure that your CPU is reliable. If the test stops before the 8 hours have passed, it means your CPU is unstable. When that happens, you will see a red background with the word \"FAILED\" indicating that there was a calculation error caused by CPU instability. Otherwise, the test will continue running as long as there are no calculation errors, until you click Stop.\n\nWARNING: This test can cause your CPU to overheat and your system could spontaneously reboot while running this test. Make sure you monitor your CPU temperature while running this test and save all your files.\n\nContinue with stress test?",
                    "Continue?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No) return;
            }
            WarningAccepted = true;
            Error = false;
            Test.StartTest();
            Parallel.Background(new Action<object>(delegate(object o)
            {
                // Waits up to 100 × 200 ms = 20 s for a thread to report; it goes on even if none
                // do, and then the first tick sees 0 threads and stops with a failure.
                int tries = 0;
                while (Test.ThreadsRunning <= 0 && tries < 100)
                {
                    System.Threading.Thread.Sleep(200);
                    tries++;
                }
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<string>(delegate(string s)
                {
                    zStart.IsEnabled = false;
                    zOutput.TextChanged -= new TextChangedEventHandler(zOutput_TextChanged);
                    // Buffer and box are cleared together with the handler detached, so Clear is
                    // not undone by a restore.
                    TextBuffer.Remove(0, TextBuffer.Length);
                    zOutput.Clear();
                    zOutput.TextChanged += new TextChangedEventHandler(zOutput_TextChanged);
                    zStop.IsEnabled = true;
                }), "");
                // Set after the buttons swap, so the timer only checks thread counts once startup
                // has been waited for.
                StartTime = DateTime.Now;
                Started = true;
            }));
        }

        private void zStop_Click(object sender, RoutedEventArgs e)
        {
            // Cleared before stopping so the timer stops checking thread counts while the workers
            // wind down.
            Started = false;
            Test.StopTest();
            Parallel.Background(new Action<object>(delegate(object o)
            {
                // Waits with no time limit until every thread has stopped, and only then
                // re-enables Start.
                while (Test.ThreadsRunning > 0)
                {
                    System.Threading.Thread.Sleep(200);
                }
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<string>(delegate(string s)
                {
                    zThreads.Content = "0";
                    zStart.IsEnabled = true;
                    zStop.IsEnabled = false;
                }), "");
            }));
        }

        private void zExit_Click(object sender, RoutedEventArgs e)
        {
            // A running test is stopped before the window closes.
            if (Started)
            {
                zStop_Click(this, e);
            }
            Close();
        }

        private void zAbout_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("CPU Stress Test\n" +
                "(C) Cylerio Software Inc.\n" +
                "Uses Prime95 torture test.\n" +
                "Prime95 is available at http://www.mersenne.org",
                "CPU Stress Test", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        private void zHelp_Click(object sender, RoutedEventArgs e)
        {
            ProcessLaunch.Web("http://www.cylerio.example/benchmarks/help_stress_test.aspx");
        }

        /// <summary>
        /// Any user edit fires this, and the box is rewritten from the buffer, so typed or deleted
        /// text is undone; TextBuffer is null until the constructor's last line, so earlier events
        /// are ignored.
        /// </summary>
        private void zOutput_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (TextBuffer != null)
            {
                zOutput.TextChanged -= new TextChangedEventHandler(zOutput_TextChanged);
                zOutput.Clear();
                zOutput.AppendText(TextBuffer.ToString());
                zOutput.TextChanged += new TextChangedEventHandler(zOutput_TextChanged);
            }
        }
    }
}
