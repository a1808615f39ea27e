/*
 * Measures how fast the user clicks once the screen changes: a one-shot timer with a random delay
 * turns the grid white and records the tick count, and the next mouse click reports the gap in
 * milliseconds, stores it in Test.Counter and closes the window. Test must be set before a click
 * that produces a result.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Jalrerel.PluginSDK.Testing;

namespace Jalrerel.NorleTro.Advanced.User
{
    /// <summary>
    /// Interaction logic for ReactionTime.xaml
    /// </summary>
    public partial class ReactionTime : Window, IUserTestWindow
    {
        DispatcherTimer TimerClock = null;

        public UserTest Test { get; set; }

        int tickStart = 0;

        public ReactionTime()
        {
            InitializeComponent();

            TimerClock = new DispatcherTimer();
            // The delay is 1000 ms plus Random.Next(2000), so it falls between 1000 and 2999 ms;
            // for example, a draw of 750 gives 1750 ms.
            TimerClock.Interval = new TimeSpan(0, 0, 0, 0, 1000 + new Random().Next(2000));
            TimerClock.Tick += new EventHandler(TimerClock_Tick);
            
            TimerClock.Start();
        }

        void TimerClock_Tick(object sender, EventArgs e)
        {
            myGrid.Background = Brushes.White;
            // Stopping inside the handler makes the timer fire only once.
            TimerClock.Stop();
            // tickStart stays 0 until this point, which is how the click handler tells an early
            // click from a real one.
            tickStart = Environment.TickCount;
        }

        private void Grid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A click before the screen turns white leaves tickStart at 0, so the window closes
            // without recording a result.
            if (tickStart != 0)
            {
                // Subtracts 20 from the raw gap; for example, a tick at 50000 and a click at 50300
                // give 50300 - 50000 - 20 = 280 ms.
                int ms = Environment.TickCount - tickStart - 20;

                MessageBox.Show("Your reaction time is " + ms + " ms. The average score is 230 ms.", "Cylerio Benchmarks",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);

                Test.Counter = ms;
            }
            Close();
        }

        public void ShowWindow()
        {
            ShowDialog();
        }
    }
}
