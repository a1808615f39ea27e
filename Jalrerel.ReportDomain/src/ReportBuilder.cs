/*
 * Turns a Report into output files by serializing it to XML and running an XSLT stylesheet over
 * that XML. GenerateEntireReport starts one thread for the overview pages and one thread per
 * baseline in the current report. It waits for all of them and then rethrows any error a thread
 * recorded. The threads share the builder's app and error fields. Per-machine pages go to
 * Reports\<folder>\<machine name><extension>, and those folders are cleared and recreated before
 * the machine threads start.
 */
using Jalrerel.PluginSDK;
using Jalrerel.PluginSDK.DataModel;
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Xml.Serialization;
using System.Xml.Xsl;

namespace Jalrerel.ReportDomain
{
    public class ReportBuilder
    {
        /// <summary>
        /// Worker threads store their exception here instead of throwing it. If more than one
        /// thread fails, the one stored last is rethrown.
        /// </summary>
        Exception error; // Used when one of the threads encounters an error
        IJalrerelApplication app;

        /// <summary>
        /// Checks that the destination can be written, serializes the report to a temporary XML
        /// file, transforms that file into the destination, copies a logo for HTML output and then
        /// deletes the temporary file. If the destination stays locked, all three attempts are
        /// logged, about two seconds pass in waits, and the third failure throws
        /// ApplicationException.
        /// </summary>
        public static void BuildReport(IJalrerelApplication app, Report r, string transform, string destination)
        {
            app.WriteLog("Building report - " + transform + " --> " + destination);
            // Ensure destination file is available
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    // Writing one space tests write access. The transform later overwrites this
                    // content.
                    File.WriteAllText(destination, " ");
                    break;
                }
                catch (IOException e)
                {
                    app.WriteLog(e.ToString());
                    if (i == 2)
                        throw new ApplicationException("Could not write report file: '" + destination + "'. Make sure the file is not in use.");
                    else
                        // Wait a second and try again..
                        Thread.Sleep(1000);
                }
            }
            
            // The temporary name comes from the destination's hash code, which may be negative as
            // in "-123.xml". This gives threads that write different destinations separate
            // intermediate files.
            using (FileStream intermediate = File.Create(app.LocalPath + "\\Temp\\" + destination.GetHashCode().ToString() + ".xml"))
                SaveReport(intermediate, r);

            XslCompiledTransform transformer = new XslCompiledTransform();
            // The stylesheet path is relative to the current directory, for example
            // XSLT/HTML/Overview.xslt.
            transformer.Load("XSLT/" + transform);
            transformer.Transform(app.LocalPath + "\\Temp\\" + destination.GetHashCode().ToString() + ".xml", destination);
            
            // ToLower makes the extension check case-insensitive. Only ".html" matches, not
            // ".htm".
            if (destination.ToLower().EndsWith(".html"))
            {
                // Ensure img resources are available
                string logoFile = Path.GetDirectoryName(destination) + "\\Logo.png";
                if (!File.Exists(logoFile))
                {
                    try
                    {
                        File.Copy(Environment.CurrentDirectory + "\\XSLT\\HTML\\Logo.png", logoFile, true);
                    }
                    catch (IOException) { } // may fail if multiple threads at once
                }
            }

            File.Delete(app.LocalPath + "\\Temp\\" + destination.GetHashCode().ToString() + ".xml");
        }

        public static Report LoadReport(Stream input)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(Report));
            return (Report)serializer.Deserialize(input);
        }

        /// <summary>
        /// The lock makes serializations of the same Report run one at a time, but it excludes only
        /// other code that also locks that same object.
        /// </summary>
        public static void SaveReport(Stream output, Report r)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(Report));
            lock (r)
            {
                serializer.Serialize(output, r);
            }
        }

        /// <summary>
        /// Writes the overview HTML and CSV and the full Report.xml. Exceptions are stored rather
        /// than thrown, because an unhandled exception on a worker thread would end the process.
        /// </summary>
        private void thread_Overview()
        {
            try
            {
                // Reports\Overview is not among the folders that GenerateEntireReport creates, so
                // it has to exist beforehand.
                BuildReport(app, app.Data.CurrentReport, "HTML/Overview.xslt", app.LocalPath + "\\Reports\\Overview\\Report.html");
                BuildReport(app, app.Data.CurrentReport, "CSV/Overview.xslt", app.LocalPath + "\\Reports\\Overview\\Report.csv");

                using (FileStream file = File.Create(app.LocalPath + "\\Reports\\Report.xml"))
                    SaveReport(file, app.Data.CurrentReport);
            }
            catch (Exception e)
            {
                error = e;
            }
        }
        private void thread_Report(object param)
        {
            // (A baseline is a machine, the baselines in this report are those machines which require displaying on a specific page)
            Baseline targetBaseline = (Baseline)param;
            try
            {
                // Build a report for just this one machine
                Report machineReport = new Report();
                // The System Information page is built at this point, while the report holds the
                // baseline but no grade calculations yet.
                machineReport.Baselines.Add(targetBaseline);

                // Generate report pages that are specific to individual machines (detailed pages)
                BuildReport(app, machineReport, "HTML/SystemInfo.xslt",     MachineReportPath("System Information", targetBaseline, ".html"));

                // Choose the type of system grade calculations to show on the report for this system
                foreach (SystemGradeCalculation sg in app.Data.CurrentReport.SystemGrades)
                    if (sg.BaselineGUID.Equals(targetBaseline.GUID))
                        machineReport.SystemGrades.Add(sg);

                // Build performance/security report pages
                BuildReport(app, machineReport, "HTML/SystemPerf.xslt",     MachineReportPath("System Performance", targetBaseline, ".html"));
                // System grades were copied into machineReport before this point, so the performance,
                // audit and grade pages see only this machine's calculations.
                BuildReport(app, machineReport, "HTML/Audit.xslt",          MachineReportPath("Audit", targetBaseline, ".html"));
                // The grade CSV shares the System Performance folder and base name with the
                // performance HTML, differing only in extension.
                BuildReport(app, machineReport, "CSV/SystemGrade.xslt",     MachineReportPath("System Performance", targetBaseline, ".csv"));
                BuildReport(app, machineReport, "CSV/Audit.xslt",           MachineReportPath("Audit", targetBaseline, ".csv"));
            }
            catch (Exception e)
            {
                error = e;
            }
        }

        /// <summary>
        /// Resolves the full path and rejects any machine name that would leave the folder. For
        /// example, "PC1" gives ...\Reports\Audit\PC1.html, while "..\x" resolves to
        /// ...\Reports\x.html, fails the case-insensitive prefix check and throws.
        /// </summary>
        private string MachineReportPath(string folder, Baseline b, string extension)
        {
            string baseDir = Path.GetFullPath(app.LocalPath + "\\Reports\\" + folder + "\\");
            string fullPath = Path.GetFullPath(baseDir + b.Name + extension);
            if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                throw new ApplicationException("Invalid machine name for report file: '" + b.Name + "'.");
            return fullPath;
        }

        /// <summary>
        /// An existing folder is deleted recursively and recreated, so pages from earlier runs are
        /// removed. The deletion throws if a file in the folder is in use.
        /// </summary>
        private static void EnsureDirectory(IJalrerelApplication app, string dir)
        {
            if (!Directory.Exists(app.LocalPath + "\\Reports\\" + dir))
                Directory.CreateDirectory(app.LocalPath + "\\Reports\\" + dir);
            else
            {
                Directory.Delete(app.LocalPath + "\\Reports\\" + dir, true);
                Directory.CreateDirectory(app.LocalPath + "\\Reports\\" + dir);
            }
        }
        /// <summary>
        /// The overview thread starts before the folders are cleared because it writes only to
        /// Reports\Overview and Reports\Report.xml. Each thread is given the caller's culture so
        /// that culture-dependent formatting matches the calling thread.
        /// </summary>
        public static void GenerateEntireReport(IJalrerelApplication app)
        {
            ReportBuilder builder = new ReportBuilder();
            builder.app = app;
            builder.error = null;

            Thread overviewThread = new Thread(new ThreadStart(builder.thread_Overview));
            overviewThread.CurrentCulture = Thread.CurrentThread.CurrentCulture;
            overviewThread.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
            overviewThread.Start();

            EnsureDirectory(app, "System Information");
            EnsureDirectory(app, "System Performance");
            EnsureDirectory(app, "Audit");

            // Generate all reports in thread
            List<Thread> threads = new List<Thread>();
            foreach (Baseline b in app.Data.CurrentReport.Baselines)
            { 
                Thread t = new Thread(new ParameterizedThreadStart(builder.thread_Report));
                t.CurrentCulture = Thread.CurrentThread.CurrentCulture;
                t.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
                t.Start(b);
                threads.Add(t);
            }
            // Every thread is joined before the error check, so no exception surfaces until all
            // output has been attempted.
            foreach (Thread t in threads)
                t.Join();
            overviewThread.Join();
            if (builder.error != null)
                throw builder.error;
        }
    }
}
