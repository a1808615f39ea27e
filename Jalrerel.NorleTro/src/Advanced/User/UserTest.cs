using System;
using System.Collections.Generic;
using Jalrerel.PluginSDK;
using Jalrerel.PluginSDK.Testing;
using NETXPF.Library;

namespace Jalrerel.NorleTro.Advanced.User
{
    /// <summary>
    /// A window that measures the user and reports the time in milliseconds through Test.Counter.
    /// </summary>
    public interface IUserTestWindow
    {
        UserTest Test { get; set; }

        /// <summary>Shows the window until the user is done.</summary>
        void ShowWindow();
    }

    /// <summary>
    /// A test of the user: each pass opens its TestWindowType window (Reaction Time unless set)
    /// and takes the time in milliseconds that the window reports.
    /// </summary>
    public class UserTest : ITest
    {
        public UserTest()
        {
            Errors = new ObservableCollection<string>();
            TestWindowType = typeof(ReactionTime);
        }

        public Type TestWindowType { get; set; }

        public double Interval { get; set; }
        public double Counter { get; set; }
        public double Result { get { return Counter; } }
        public double Weight { get; set; }
        public string Header { get; set; }
        public string Unit { get; set; }
        public bool IsMultiThreaded { get { return false; } }
        public ObservableCollection<string> Errors { get; set; }
        public IJalrerelApplication Application { get; set; }
        public List<TestSetting> Settings { get; set; }

        public void Initialize()
        {
            Errors.Clear();
        }

        public void Reset()
        {
            Counter = 0;
        }

        public void Run(IProgressOperation op)
        {
            // The dispatcher's short first run asks nothing of the user.
            if (Interval < 200) return;

            Application.Invoke(() =>
            {
                IUserTestWindow window = (IUserTestWindow)Activator.CreateInstance(TestWindowType);
                window.Test = this;
                window.ShowWindow();
            });
        }
    }
}
