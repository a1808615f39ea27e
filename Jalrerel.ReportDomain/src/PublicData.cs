/*
 * Holds the application's shared data: the local machine's baseline, a library of baselines keyed
 * by GUID, the system grade definitions read from a text file, and the report built from them. The
 * constructor first restores the baseline and the library from application state, then loads the
 * grades and asks the application for default results. It then saves both the baseline and the
 * library back. SaveLibrary and SaveCurrentBaseline each rebuild currentReport and raise
 * CurrentReportChanged. Building the report reads both baselineLibrary and SystemGrades, so
 * LoadSystemGrades and LoadLibrary have to run before the first save.
 */
using Jalrerel.PluginSDK;
using Jalrerel.PluginSDK.DataModel;
using NETXPF.Library;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Jalrerel.ReportDomain
{
    public class PublicData : IPublicData
    {
        IJalrerelApplication app;

        TestSettings settings;
        bool extendedSysInfoReady = false;

        Report currentReport;
        Dictionary<string, BaselineLibraryItem> baselineLibrary;        // This is the library mapping GUIDs to Machines

        ObservableCollection<SystemGrade> systemGrades;

        Baseline currentBaseline;

        // Events
        public event EventHandler ExtendedSysInfoRequested;
        public event EventHandler SysInfoRefreshed;
        public event EventHandler CurrentReportChanged;

        public PublicData(IJalrerelApplication app)
        {
            this.app = app;

            settings = new TestSettings(app);
            systemGrades = new ObservableCollection<SystemGrade>();

            // The library stays null until LoadLibrary runs, and any report build before then
            // would throw a NullReferenceException on baselineLibrary.Values.
            baselineLibrary = null;

            // Produce this machine's baseline information
            currentBaseline = new Baseline();

            currentBaseline.CurrentVersion = this.app.CurrentVersion.ToString();

            currentBaseline.Name = "Current";
            currentBaseline.Description = "The current (local) machine";

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            // Try loading current machine...
            Baseline saved = (Baseline)this.app.GetState("CurrentBaseline", null);
            // A restored baseline replaces the new one outright, so the version, name and
            // description set above are kept only when no saved state exists.
            if (saved != null)
                currentBaseline = saved;
            // The T7 to T12 log lines record the milliseconds elapsed since the stopwatch started,
            // which times each startup step in turn.
            this.app.WriteLog("T7 " + stopwatch.ElapsedMilliseconds);
            LoadSystemGrades();
            this.app.WriteLog("T8 " + stopwatch.ElapsedMilliseconds);
            LoadLibrary();
            this.app.WriteLog("T9 " + stopwatch.ElapsedMilliseconds);
            // This runs after the restore, so the application receives the restored baseline
            // object whenever one was saved.
            this.app.RequestDefaultResults(currentBaseline);
            this.app.WriteLog("T10 " + stopwatch.ElapsedMilliseconds);
            // Each of these two saves calls InternalGenerateReport, so the report is built twice
            // during construction.
            SaveCurrentBaseline();
            this.app.WriteLog("T11 " + stopwatch.ElapsedMilliseconds);
            SaveLibrary();
            this.app.WriteLog("T12 " + stopwatch.ElapsedMilliseconds);

            stopwatch.Stop();
        }

        public void SaveLibrary()
        {
            this.app.SetState("Library", baselineLibrary);
            InternalGenerateReport();
        }

        void LoadLibrary()
        {
            // Load library
            baselineLibrary = (Dictionary<string, BaselineLibraryItem>)this.app.GetState("Library", null);
            if (baselineLibrary == null)
            {
                // Add this machine to the library
                baselineLibrary = new Dictionary<string, BaselineLibraryItem>();
                // A fresh library starts with a single entry, the current machine under its own
                // GUID.
                baselineLibrary.Add(currentBaseline.GUID, new BaselineLibraryItem { System = currentBaseline });
            }
        }

        void LoadSystemGrades()
        {
            // The relative name is resolved against the process's current directory. Each line
            // reads Name|Description|id=weight=normal,..., so "Office|Desk use|3=0.5=100,7=0.5=40"
            // gives grade Office with two components, the first being result 3 with weight 0.5 and
            // normal 100. Blank lines, or lines with fewer than three fields, throw
            // IndexOutOfRangeException.
            string[] lines = File.ReadAllLines("SystemGrade.txt");
            // The existing collection is emptied rather than replaced, so the instance already
            // returned by SystemGrades stays current.
            systemGrades.Clear();

            foreach (string line in lines)
            {
                string[] rootSplit = line.Split('|');

                SystemGrade nextGrade = new SystemGrade() { Name = rootSplit[0], Description = rootSplit[1] };
                string[] subSplit = rootSplit[2].Split(',');
                
                foreach (string comp in subSplit)
                {
                    string[] vals = comp.Split('=');
                    int resultID = int.Parse(vals[0]);
                    // Weight and normal are parsed with the invariant culture, so they use '.' as
                    // the decimal point whatever the user's locale.
                    double weight = double.Parse(vals[1], System.Globalization.CultureInfo.InvariantCulture);
                    double normal = double.Parse(vals[2], System.Globalization.CultureInfo.InvariantCulture);
                    SystemGradeComponent newComponent = new SystemGradeComponent() { ResultID = resultID, Weight = weight, Normal = normal };
                    nextGrade.Components.Add(newComponent);
                }

                systemGrades.Add(nextGrade);
            }
        }

        /// <summary>
        /// Builds the report from scratch. Each library item with ShowInReport set adds its
        /// baseline and then one calculation per grade, so 2 visible machines and 3 grades give 2
        /// baselines and 6 calculations.
        /// </summary>
        void InternalGenerateReport()
        {
            // Create the current report
            currentReport = new Report();
            currentReport.CurrentVersion = this.app.CurrentVersion.ToString();
            foreach (BaselineLibraryItem item in baselineLibrary.Values)
            {
                // Skip the machine if it is undesired
                if (!item.ShowInReport)
                    continue;

                // Add machine to the report list
                currentReport.Baselines.Add(item.System);

                // Add system grade calculations
                foreach (SystemGrade sg in SystemGrades)
                {
                    SystemGradeCalculation sgc = new SystemGradeCalculation();
                    sgc.BaselineGUID = item.System.GUID;
                    sgc.BaselineName = item.System.Name;
                    sgc.GradeName = sg.Name;
                    sgc.GradeDescription = sg.Description;
                    sgc.SystemGrade = sg.ComputeGrade(item.System);
                    double grade;
                    // The same call returns both the weakest component and, through the out
                    // parameter, that component's grade.
                    sgc.ComponentWithLowestGrade = sg.ComponentWithLowestGrade(item.System, out grade);
                    sgc.LowestComponentGrade = grade;
                    currentReport.SystemGrades.Add(sgc);
                }
            }

            // Notify everyone that the report has been regenerated
            if (CurrentReportChanged != null)
                CurrentReportChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// BaselineLoader.SaveCurrentBaseline calls this before writing a file, giving subscribers
        /// the chance to add extended information first.
        /// </summary>
        public void RequestExtendedSysInfo()
        {
            if (ExtendedSysInfoRequested != null)
                ExtendedSysInfoRequested(this, EventArgs.Empty);
        }

        public void RefreshSysInfo()
        {
            if (SysInfoRefreshed != null)
                SysInfoRefreshed(this, EventArgs.Empty);
        }

        public TestSettings Settings { get { return settings; } }

        /// <summary>
        /// Nothing in this class sets the flag, so it changes only when outside code sets it.
        /// </summary>
        public bool IsExtendedSysInfoReady { get { return extendedSysInfoReady; } set { extendedSysInfoReady = value; } }

        public Baseline CurrentBaseline { get { return currentBaseline; } }
        
        public void SaveCurrentBaseline()
        {
            // The stamp uses local time and is refreshed on every save.
            currentBaseline.DateStamp = DateTime.Now;
            this.app.SetState("CurrentBaseline", currentBaseline);

            // FileMode.Create overwrites any earlier copy. The Temp folder under LocalPath has to
            // exist already, or a DirectoryNotFoundException is thrown.
            using (FileStream stream = new FileStream(app.LocalPath + "\\Temp\\CurrentBaseline.xml", FileMode.Create))
                BaselineLoader.SaveBaseline(stream, currentBaseline);

            InternalGenerateReport();
        }

        public Report CurrentReport { get { return currentReport; } }

        public Dictionary<string, BaselineLibraryItem> BaselineLibrary { get { return baselineLibrary; } }

        /// <summary>
        /// Replacing the collection takes effect at the next report build.
        /// </summary>
        public ObservableCollection<SystemGrade> SystemGrades { get { return systemGrades; } set { systemGrades = value; } }
    }
}
