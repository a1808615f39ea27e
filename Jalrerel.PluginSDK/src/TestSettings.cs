using System;
using Jalrerel.PluginSDK.Testing;

namespace Jalrerel.PluginSDK
{
    /// <summary>
    /// The user's test settings, kept in the application's per-user state. Each property is named
    /// after a TestSetting with '.' written as '_', which is how TestSetting.FromAppSettings finds it.
    /// </summary>
    public class TestSettings
    {
        private IJalrerelApplication app;

        public TestSettings(IJalrerelApplication app)
        {
            this.app = app;
        }

        public int Global_TestDuration
        {
            get { return Get(TestSetting.TestDuration); }
            set { app.SetState(TestSetting.TestDuration.Name, value); }
        }

        public int Global_NumberOfPasses
        {
            get { return Get(TestSetting.NumberOfPasses); }
            set { app.SetState(TestSetting.NumberOfPasses.Name, value); }
        }

        /// <summary>
        /// The drive letter less 'c', so 0 is C:.
        /// </summary>
        public int HDD_HardDrive
        {
            get { return Convert.ToInt32(app.GetState("HDD.HardDrive", 0)); }
            set { app.SetState("HDD.HardDrive", value); }
        }

        private int Get(TestSetting setting)
        {
            return Convert.ToInt32(app.GetState(setting.Name, int.Parse(setting.Value)));
        }
    }
}
