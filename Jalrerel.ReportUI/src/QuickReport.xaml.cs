using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Jalrerel.PluginSDK.DataModel;
using Jalrerel.ReportDomain;
using Jalrerel.ReportUI.Charts;
using Jalrerel.ReportUI.XAML;

namespace Jalrerel.ReportUI
{
    /// <summary>
    /// The results view in the main window's client area: the Overview, System Information, System
    /// Grade and Audit tabs, kept in step with the current report and the selected system.
    /// </summary>
    public partial class QuickReport : UserControl
    {
        // The HTML and CSV sheets that show each tab's content, in tab order.
        private static readonly string[] HtmlSheets = { "HTML/Overview.xslt", "HTML/SystemInfo.xslt", "HTML/SystemPerf.xslt", "HTML/Audit.xslt" };
        private static readonly string[] CsvSheets = { "CSV/Overview.xslt", "CSV/Overview.xslt", "CSV/SystemGrade.xslt", "CSV/Audit.xslt" };

        private BaselineLibraryItem selected;

        public QuickReport()
        {
            InitializeComponent();

            Overview overview = new Overview();
            overview.QuickReport = this;
            AddTab("Overview", overview);
            AddTab("System Information", new XAML.SysInfo());
            AddTab("System Grade", new SysGrade());
            try
            {
                AddTab("Audit", new Audit());
            }
            catch (Exception ex)
            {
                // The Audit tab runs the SDK's audit tests, which refuse to run without the SDK's
                // licence: the tab then says so.
                Plugin.Application.WriteLog(ex.ToString());
                cTabs.Items.Add(new TabItem { Header = "Audit", Content = new TextBlock { Text = ex.Message, Margin = new Thickness(8), TextWrapping = TextWrapping.Wrap } });
            }

            Plugin.Application.Data.CurrentReportChanged += new EventHandler(Data_CurrentReportChanged);
            RefreshViewers();
            SelectSystem(Plugin.Application.Data.CurrentBaseline.GUID);
            cTabs.SelectedIndex = 0;
        }

        private void AddTab(string header, IReportViewer viewer)
        {
            cTabs.Items.Add(new TabItem { Header = header, Content = viewer.Control, Tag = viewer });
        }

        private IEnumerable<IReportViewer> Viewers()
        {
            foreach (TabItem tab in cTabs.Items)
                if (tab.Tag is IReportViewer)
                    yield return (IReportViewer)tab.Tag;
        }

        // The report may be rebuilt on a worker thread (a benchmark run), so the tabs are
        // refreshed on the window's thread.
        private void Data_CurrentReportChanged(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(RefreshViewers));
        }

        private void RefreshViewers()
        {
            // A system deleted from the library gives way to the current system, as in the Overview.
            if (selected != null && !Plugin.Application.Data.BaselineLibrary.ContainsKey(selected.System.GUID))
                SelectSystem(Plugin.Application.Data.CurrentBaseline.GUID);
            foreach (IReportViewer viewer in Viewers())
                viewer.Refresh(Plugin.Application.Data.CurrentReport);
        }

        private void cTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.Source != cTabs)
                return;
            TabItem current = cTabs.SelectedItem as TabItem;
            foreach (IReportViewer viewer in Viewers())
            {
                viewer.IsTabSelected = current != null && current.Tag == viewer;
                if (viewer.IsTabSelected)
                    viewer.Select(selected);
            }
        }

        /// <summary>Shows the tab: 0 Overview, 1 System Information, 2 System Grade, 3 Audit.</summary>
        public void SelectTab(int index)
        {
            cTabs.SelectedIndex = index;
        }

        /// <summary>Selects the system of the library with that GUID in every tab.</summary>
        public void SelectSystem(string guid)
        {
            Plugin.Application.Data.BaselineLibrary.TryGetValue(guid, out selected);
            foreach (IReportViewer viewer in Viewers())
                viewer.Select(selected);
        }

        /// <summary>
        /// Saves the bar charts of the benchmark results (Result{ID}.png) and of the system grades
        /// (Grade{n}.png) into the folder, for the overview report.
        /// </summary>
        public void BuildGraphs(string folder)
        {
            Report report = Plugin.Application.Data.CurrentReport;
            foreach (CompositeResult result in Plugin.Application.Data.CurrentBaseline.Results)
                if (result.ID < 10)
                    SaveChart(Factory.ResultChart(result.ID, report), Path.Combine(folder, "Result" + result.ID + ".png"));
            int n = 0;
            foreach (SystemGrade grade in Plugin.Application.Data.SystemGrades)
                SaveChart(Factory.SystemGradeChart(grade, report), Path.Combine(folder, "Grade" + (++n) + ".png"));
        }

        private static void SaveChart(BarChart chart, string fileName)
        {
            const int width = 600, height = 300;
            chart.Measure(new Size(width, height));
            chart.Arrange(new Rect(0, 0, width, height));
            chart.UpdateLayout();
            RenderTargetBitmap bmp = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bmp.Render(chart);
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bmp));
            using (Stream stream = File.Create(fileName))
                encoder.Save(stream);
        }

        /// <summary>Opens the current tab as an HTML page.</summary>
        public void ViewHTML()
        {
            View(HtmlSheets, ".html");
        }

        /// <summary>Opens the current tab as a CSV spreadsheet.</summary>
        public void ViewCSV()
        {
            View(CsvSheets, ".csv");
        }

        // The Overview shows the whole report; the other tabs the selected system with its grades.
        private void View(string[] sheets, string extension)
        {
            int tab = Math.Max(cTabs.SelectedIndex, 0);
            Report report = Plugin.Application.Data.CurrentReport;
            if (tab > 0)
            {
                Baseline system = selected != null ? selected.System : Plugin.Application.Data.CurrentBaseline;
                report = new Report { CurrentVersion = report.CurrentVersion };
                report.Baselines.Add(system);
                foreach (SystemGradeCalculation sg in Plugin.Application.Data.CurrentReport.SystemGrades)
                    if (sg.BaselineGUID.Equals(system.GUID))
                        report.SystemGrades.Add(sg);
            }
            try
            {
                string file = Plugin.Application.LocalPath + "\\Temp\\" + ((TabItem)cTabs.Items[tab]).Header + extension;
                if (tab == 0 && extension == ".html")
                    BuildGraphs(Path.GetDirectoryName(file));
                ReportBuilder.BuildReport(Plugin.Application, report, sheets[tab], file);
                using (System.Diagnostics.Process p = NETXPF.Library.ProcessLaunch.Start(file)) { }
            }
            catch (Exception ex)
            {
                Plugin.Application.WriteLog(ex.ToString());
                Plugin.Application.Notify(ex.Message);
            }
        }
    }
}
