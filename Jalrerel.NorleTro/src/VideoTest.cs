/*
 * Runs one timed pass of a WPF rendering test. It opens a maximized, borderless VideoWindow
 * through Application.Invoke, hands it the scene, stopwatch and interval, waits, and closes the
 * window if it is still open. The waiting loop and window_Closed share the closed flag and the
 * window. window_Closed sets the score to frames drawn times the scene's pixel count, in millions.
 */
using System;
using System.Windows;

using Jalrerel.PluginSDK;
using Jalrerel.PluginSDK.Testing;
using Jalrerel.PluginSDK.DataModel;

namespace Jalrerel.NorleTro
{
    class VideoTest : Libraries.Testing.ThreadedTest
    {
        VideoWindow window;
        private bool closed = false;

		private IWPFTest _wpfImpl;

		public IWPFTest WPFImpl
		{
			get { return _wpfImpl; }
			set { _wpfImpl = value; }
		}

        public VideoTest()
            : base()
        {
            NumThreads = 1;  // This allows NumPasses X Running to determine the total threads.
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void Reset()
        {
            base.Reset();
        }

        public override void SingleRun()
        {
            // Intervals below 200 ms run nothing and leave Counter unchanged.
            if (Interval < 200) return;

            System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
			stopwatch.Start();

			// Give the animation an extra 1.6 seconds
			Interval += 1600;

            // window_Closed sets this, and the wait loop below watches it.
            closed = false;

			Application.Invoke(() =>
			{
				window = new VideoWindow();
				window.Implementation = WPFImpl;

				// The window shares the stopwatch started above, so its elapsed time includes the
				// window setup.
				window.StopWatch = stopwatch;
				window.Test = this;
				window.Interval = (int)Interval;

				window.Closed += new EventHandler(window_Closed);

				window.ShowInTaskbar = false;
				window.WindowStyle = WindowStyle.None;
				window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
				window.WindowState = WindowState.Maximized;

				window.Show();
			});
			
			// Polls every 500 ms until the window has closed, Interval (including the extra 1.6 s)
			// has passed since StartTime, or the test is cancelled.
			while (!closed && (DateTime.Now - StartTime).TotalMilliseconds < Interval && !IsCanceled)
			{
				System.Threading.Thread.Sleep(500);
			}
            if (!closed)
            {
                // Closing here raises window_Closed, which works out the Counter.
                Application.Invoke(() => { window.Close(); });
            }
        }

        void window_Closed(object sender, EventArgs e)
        {
            // Scores only a run that lasted the full Interval with at least four frames; for
            // example, 600 frames of a 640 x 480 scene give 600 * 307,200 / 1,000,000 = 184.32. A
            // shorter run leaves Counter as it was.
            if (window.StopWatch.ElapsedMilliseconds >= Interval && window.FrameCount >= 4)
            {
                Counter = (window.FrameCount * WPFImpl.GetSceneCount()) / 1000000;
            }

            closed = true;
        }
    }
}
