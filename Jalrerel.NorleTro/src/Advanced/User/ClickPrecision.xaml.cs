using System;
using System.Windows;
using System.Windows.Controls;

namespace Jalrerel.NorleTro.Advanced.User
{
    /// <summary>
    /// Measures how fast the user clicks inside a small red area placed at random: the time runs
    /// from the window's first showing to the click.
    /// </summary>
    public partial class ClickPrecision : Window, IUserTestWindow
    {
        int tickStart = 0;

        public UserTest Test { get; set; }

        public ClickPrecision()
        {
            InitializeComponent();

            Random random = new Random();
            Canvas.SetLeft(myTarget, 50 + random.Next(500));
            Canvas.SetTop(myTarget, 50 + random.Next(300));
            ContentRendered += (s, e) => { if (tickStart == 0) tickStart = Environment.TickCount; };
        }

        private void Target_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            int ms = Environment.TickCount - tickStart;

            MessageBox.Show("Your click time is " + ms + " ms.", "Cylerio Benchmarks",
                MessageBoxButton.OK, MessageBoxImage.Asterisk);

            Test.Counter = ms;
            Close();
        }

        public void ShowWindow()
        {
            ShowDialog();
        }
    }
}
