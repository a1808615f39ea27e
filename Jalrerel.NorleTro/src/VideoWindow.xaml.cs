/*
 * Hosts a WPF rendering test and counts frames. On load it sets up the scene and calls
 * UpdateScene, which draws one step, resets Content and subscribes to ContentRendered. That
 * handler unsubscribes itself and calls timer_Tick, which calls UpdateScene again until StopWatch
 * passes Interval milliseconds or the test is cancelled. The static CompositionTarget.Rendering
 * event adds one to the frame count for each WPF frame. Implementation, StopWatch, Interval and
 * Test must be set before the window loads.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Jalrerel.Libraries.Testing;

namespace Jalrerel.NorleTro
{
    /// <summary>
    /// Interaction logic for VideoWindow.xaml
    /// </summary>
    public partial class VideoWindow : Window
    {
        DispatcherTimer updateTimer = null;
        private double frameCounter = 0;
        private double frameIncrement = 0;

        /// <summary>
        /// The drawing scene for this test
        /// </summary>
        public IWPFTest Implementation { get; set; }

        public double FrameCount
        {
            get { return frameCounter; }
        }

        /// <summary>
        /// The StopWatch that drives the test window
        /// </summary>
        public Stopwatch StopWatch { get; set; }

        /// <summary>
        /// The time in milliseconds for the test to run.
        /// </summary>
        public int Interval { get; set; }

        /// <summary>
        /// The parent worker test that created this window
        /// </summary>
        public ThreadedTest Test { get; set; }

        public VideoWindow()
        {
            InitializeComponent();

            Loaded += new RoutedEventHandler(TestWindow_Loaded);
            // The static event is removed in OnClosing so a closed window stops counting frames.
            CompositionTarget.Rendering += new EventHandler(CompositionTarget_Rendering);
        }

        void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            frameIncrement = 0;
            frameCounter++;
        }

        void TestWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Run the implementation-specific init routine for the scene
            Implementation.InitScene(this);

            updateTimer = new DispatcherTimer(DispatcherPriority.Render);
            updateTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            updateTimer.Tick += new EventHandler(updateTimer_Tick);
            updateTimer.IsEnabled = true;

            // The first UpdateScene call starts the render chain.
            UpdateScene(sender, e);
        }

        void updateTimer_Tick(object sender, EventArgs e)
        {
            if (Test.ContinueProgress)
            {
            }
        }

        void timer_Tick(object sender, EventArgs e)
        {
            // Passing Interval or a cancel ends the chain because UpdateScene is not called again;
            // a cancel also sets FrameCount to 0.
            if (StopWatch.ElapsedMilliseconds > Interval || Test.IsCanceled)
            {
                if (Test.IsCanceled)
                    frameCounter = 0;
            }
            else
                UpdateScene(this, e);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Handlers are removed before closing; removal with a new delegate works because
            // delegates match by target and method.
            ContentRendered -= new EventHandler(VideoWindow_ContentRendered);
            CompositionTarget.Rendering -= new EventHandler(CompositionTarget_Rendering);
            updateTimer.IsEnabled = false;

            base.OnClosing(e);
        }

        private void UpdateScene(object sender, EventArgs e)
        {
            // Frames per second; for example, 300 frames in 2.5 s gives 120. The labels stay
            // unchanged while the rate is 0.
            long frameRate = (long)(frameCounter / StopWatch.Elapsed.TotalSeconds);

            if (frameRate > 0)
            {
                myStopwatchLabel.Content = StopWatch.Elapsed.ToString();
                myFrameCounterLabel.Content = frameCounter.ToString();
                myFrameRateLabel.Content = frameRate.ToString();
            }


            OnRenderScene();

            // Clearing Content and setting it back makes WPF render the content again and raise
            // ContentRendered.
            Content = null;
            Content = rootCanvas;

            // Each call subscribes once and the handler removes itself, so at most one
            // subscription is active.
            ContentRendered += new EventHandler(VideoWindow_ContentRendered);
        }

        void VideoWindow_ContentRendered(object sender, EventArgs e)
        {
            frameCounter += frameIncrement;
            frameIncrement = 0;
            
            ContentRendered -= new EventHandler(VideoWindow_ContentRendered);

            timer_Tick(this, e);
        }

        /// <summary>
        /// Virtual, so a subclass can replace the drawing step.
        /// </summary>
        protected virtual void OnRenderScene()
        {
            Implementation.RenderScene(this);
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape sets the frame count to 0 before closing, so FrameCount reads 0.
                frameCounter = 0;
                Close();
            }
        }
    }
}
