using System;
using System.Collections.Generic;

namespace Jalrerel.PluginSDK.Testing
{
    /// <summary>
    /// A benchmark: the tests it runs, whose weighted results make its root result, and how it is
    /// shown.
    /// </summary>
    public class TestGroup
    {
        private IJalrerelApplication application;

        public TestGroup()
        {
            Group = new List<ITest>();
        }

        public int ID { get; set; }
        public String Header { get; set; }
        public String FullHeader { get; set; }
        public String AccelHeader { get; set; }
        public String Description { get; set; }
        public String Unit { get; set; }
        public String UnitDescription { get; set; }
        public String SeriesTitle { get; set; }
        public String FactorUnit { get; set; }
        public bool HasFactors { get; set; }
        public bool Logarithmic { get; set; }
        public int Duration { get; set; }
        public String[] InfoTips { get; set; }
        public List<ITest> Group { get; set; }

        /// <summary>
        /// The host; setting it hands it on to every test of the group.
        /// </summary>
        public IJalrerelApplication Application
        {
            get { return application; }
            set
            {
                application = value;
                foreach (ITest test in Group)
                    test.Application = value;
            }
        }
    }
}
