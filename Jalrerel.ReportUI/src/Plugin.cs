/*
 * This plug-in adds report, graph, result load/save/publish and quick-report view commands to the
 * host's menus and toolbar, and it places a QuickReport control in the main window. The host calls
 * Load first. Load stores the application interface in a static field that other classes read
 * through Plugin.Application, creates the shared data object, and then wires up the UI in HookUI;
 * every command handler depends on that order. Key presses from the window are routed to the same
 * handlers as the commands. Batch calls from the host save baselines and generate reports without
 * the UI, and Unload saves the current baseline.
 */
using System;
using Jalrerel.PluginSDK;
using Batch = Jalrerel.PluginSDK.Batch;

namespace Jalrerel.ReportUI
{
    /// <summary>
    /// The plugin class instantiated and used by the host benchmark application.
    /// </summary>
    public class Plugin : IJalrerelPlugin
    {
        // Static access to the benchmark application interface and services.
        private static IJalrerelApplication app;

        /// <summary>
        /// This is the quick report shown in the client area. It stays null until HookUI runs, and
        /// the tab, HTML and CSV handlers all call into it.
        /// </summary>
        private QuickReport report;
        /// <summary>
        /// Holds the exception caught by the last report generation. cmdReport_Execute clears it
        /// before each run and reads it afterwards to decide between reporting the error and
        /// opening the output folder.
        /// </summary>
        private Exception error = null;

        /// <summary>
        /// Initialize a new application instance.
        /// </summary>
        public Plugin()
        {
        }

        /// <summary>
        /// Returns the JalrerelApplication instance.
        /// </summary>
        public static IJalrerelApplication Application
        {
            get
            {
                // This is null until Load assigns it, and it is shared by every Plugin instance
                // because the field is static.
                return app;
            }
        }

        /// <summary>
        /// Adds UI elements specific to this Plug-In.
        /// </summary>
        private void HookUI()
        {
            #region Plug-In Hook-In

            // The plug-in adds a "generate reports" menu item along with an entry
            // in the tool bar for this.
            IJalrerelCommand cmdReport = new JalrerelCommand()
            {
                ID = "toolsReport",
                Title = "Generate _Reports",
                Shortcut = "Ctrl+R",
                ImageSource = new Uri("pack://application:,,,/Resources;component/Images/Application/Report.png", UriKind.Absolute),
                Description = "Generate a complete set of HTML/CSV/XML reports."
            };
            cmdReport.Execute += new EventHandler(cmdReport_Execute);

            #region View Graphs

            IJalrerelCommand cmdGraph = new JalrerelCommand()
            {
                ID = "viewGraphs",
                Title = "_Graphs",
                Shortcut = "Ctrl+G",
                ImageSource = new Uri("pack://application:,,,/Resources;component/Images/Application/Chart.png", UriKind.Absolute),
                Description = "Browse graphs of benchmark test and system grade scores."
            };
            cmdGraph.Execute += new EventHandler(cmdGraph_Execute);

            #endregion
            #region View Quick Report

            IJalrerelCommand cmdViewQuickReport = new JalrerelCommand()
            {
                ID = "viewQuickReport",
                Title = "_Report"
            };
            // These sub-commands and the separator make up the Report submenu. Their handlers are
            // attached further down by looking each one up by ID, so the IDs here must match those
            // lookups.
            cmdViewQuickReport.Commands.Add(
                new JalrerelCommand()
                {
                    ID = "viewQuickReportOverview",
                    Title = "_Overview",
                    Description = "Show the Overview tab."
                }
            );
            cmdViewQuickReport.Commands.Add(
                new JalrerelCommand()
                {
                    ID = "viewQuickReportSysInfo",
                    Title = "System _Information",
                    Description = "Show the System Information tab."
                }
            );
            cmdViewQuickReport.Commands.Add(
                new JalrerelCommand()
                {
                    ID = "viewQuickReportSysGrade",
                    Title = "System _Grade",
                    Description = "Show the System Grade tab."
                }
            );
            cmdViewQuickReport.Commands.Add(
                new JalrerelCommand()
                {
                    ID = "viewQuickReportAudit",
                    Title = "_Audit",
                    Description = "Show the Audit tab."
                }
            );

            cmdViewQuickReport.Commands.Add(JalrerelCommand.Separator);

            cmdViewQuickReport.Commands.Add(
                new JalrerelCommand()
                {
                    ID = "viewHTML",
                    Title = "View in _Browser",
                    Shortcut = "F5",
                    Description = "View the current tab as an HTML page."
                }
            );
            cmdViewQuickReport.Commands.Add(
                new JalrerelCommand()
                {
                    ID = "viewCSV",
                    Title = "View _Spreadsheet",
                    Shortcut = "Ctrl+F5",
                    Description = "View the current tab as a CSV spreadsheet."
                }
            );

            #endregion

            IJalrerelCommand fileMenu = JalrerelCommand.Find(app.Window.MenuCommands, "fileMenu");
            IJalrerelCommand toolsMenu = JalrerelCommand.Find(app.Window.MenuCommands, "toolsMenu");
            IJalrerelCommand viewMenu = JalrerelCommand.Find(app.Window.MenuCommands, "viewMenu");

            // Both inserts go to index 0, so the second lands ahead of the first: the Tools menu
            // now starts with Generate Reports followed by a separator.
            toolsMenu.Commands.Insert(0, JalrerelCommand.Separator);
            toolsMenu.Commands.Insert(0, cmdReport);
            viewMenu.Commands.Add(JalrerelCommand.Separator);
            viewMenu.Commands.Add(cmdViewQuickReport);
            viewMenu.Commands.Add(JalrerelCommand.Separator);
            viewMenu.Commands.Add(cmdGraph);
            // Each offset grows by one to allow for the item just added, so all three inserts land
            // at the same index, just before the last toolbar item, and each lands ahead of the
            // previous one. For example, with N items to start, every insert goes to N-1, giving
            // ..., Generate Reports, Graphs, separator, last item. The file-result inserts below
            // continue the same pattern.
            app.Window.ToolbarCommands.Insert(app.Window.ToolbarCommands.Count - 1, JalrerelCommand.Separator);
            app.Window.ToolbarCommands.Insert(app.Window.ToolbarCommands.Count - 2, cmdGraph);
            app.Window.ToolbarCommands.Insert(app.Window.ToolbarCommands.Count - 3, cmdReport);

            #region File Results

            // Each entry goes in just before the File menu's last item, so ahead of that item they
            // appear in this order: Compare, Save, Publish, separator.
            fileMenu.Commands.Insert(fileMenu.Commands.Count - 1,
                new JalrerelCommand()
                {
                    ID = "fileLoadResults",
                    Title = "_Compare Results...",
                    Shortcut = "Ctrl+O",
                    ImageSource = new Uri("pack://application:,,,/Resources;component/Images/Application/Results.png", UriKind.Absolute),
                    Description = "Load existing test results for comparison, publish results to the web, and more."
                });
            fileMenu.Commands.Insert(fileMenu.Commands.Count - 1,
                new JalrerelCommand()
                {
                    ID = "fileSaveResults",
                    Title = "_Save Results...",
                    Shortcut = "Ctrl+S",
                    ImageSource = new Uri("pack://application:,,,/Resources;component/Images/Application/Save.png", UriKind.Absolute),
                    Description = "Save current test results and system information into a single file."
                });
            fileMenu.Commands.Insert(fileMenu.Commands.Count - 1,
                new JalrerelCommand()
                {
                    ID = "filePublishResults",
                    Title = "_Publish Results...",
                    ImageSource = new Uri("pack://application:,,,/Resources;component/Images/Application/Update.png", UriKind.Absolute),
                    Description = "Publish existing results online."
                });
            fileMenu.Commands.Insert(fileMenu.Commands.Count - 1, JalrerelCommand.Separator);
            // The offsets continue from the three earlier toolbar inserts and again land at the
            // same index, so the toolbar ends ..., Save, Compare, separator, Generate Reports,
            // Graphs, separator, last item. The lookups by ID work only because the File menu
            // entries were inserted just above.
            app.Window.ToolbarCommands.Insert(app.Window.ToolbarCommands.Count - 4, JalrerelCommand.Separator);
            app.Window.ToolbarCommands.Insert(app.Window.ToolbarCommands.Count - 5, fileMenu.Find("fileLoadResults"));
            app.Window.ToolbarCommands.Insert(app.Window.ToolbarCommands.Count - 6, fileMenu.Find("fileSaveResults"));
            #endregion

            // The QuickReport created here becomes the window's client area and fills the report
            // field used by the tab, HTML and CSV handlers.
            report = new QuickReport();
            app.Window.ClientAreaControl = report;

            // Bind plug-in handlers.

            cmdViewQuickReport.Find("viewQuickReportOverview").Execute += new EventHandler(viewQuickReportOverview_Execute);
            cmdViewQuickReport.Find("viewQuickReportSysInfo").Execute += new EventHandler(viewQuickReportSysInfo_Execute);
            cmdViewQuickReport.Find("viewQuickReportSysGrade").Execute += new EventHandler(viewQuickReportSysGrade_Execute);
            cmdViewQuickReport.Find("viewQuickReportAudit").Execute += new EventHandler(viewQuickReportAudit_Execute);

            fileMenu.Find("fileSaveResults").Execute += new EventHandler(fileSaveResults_Execute);
            fileMenu.Find("fileLoadResults").Execute += new EventHandler(fileLoadResults_Execute);
            fileMenu.Find("filePublishResults").Execute += new EventHandler(filePublishResults_Execute);

            viewMenu.Find("viewHTML").Execute += new EventHandler(viewHTML_Execute);
            viewMenu.Find("viewCSV").Execute += new EventHandler(viewCSV_Execute);
            #endregion

            // Key presses also reach Window_KeyDown, which maps them to the same handlers as the
            // shortcuts declared on the commands.
            app.Window.WindowKeyDown += new KeyEventHandler(Window_KeyDown);
        }

        private void Window_KeyDown(object sender, KeyEventArgs ev)
        {
            // The wrapped arguments are cast to the WPF type, so a wrapped object of any other
            // type throws InvalidCastException.
            System.Windows.Input.KeyEventArgs a = (System.Windows.Input.KeyEventArgs)ev.WrappedEventArgs;
            // The modifier tests mask only the Control bit, so Ctrl+Shift+O still counts. At most
            // one branch runs, since each one compares against the single Key value.
            if ((a.Key == System.Windows.Input.Key.O) &&
                ((a.KeyboardDevice.Modifiers & System.Windows.Input.ModifierKeys.Control) ==
                     System.Windows.Input.ModifierKeys.Control))
            {
                this.fileLoadResults_Execute(sender, a);
            }
            if ((a.Key == System.Windows.Input.Key.S) &&
                    ((a.KeyboardDevice.Modifiers & System.Windows.Input.ModifierKeys.Control) ==
                      System.Windows.Input.ModifierKeys.Control))
            {
                this.fileSaveResults_Execute(sender, a);
            }
            if ((a.Key == System.Windows.Input.Key.G) &&
                    ((a.KeyboardDevice.Modifiers & System.Windows.Input.ModifierKeys.Control) ==
                      System.Windows.Input.ModifierKeys.Control))
            {
                this.cmdGraph_Execute(sender, a);
            }
            if ((a.Key == System.Windows.Input.Key.R) &&
                    ((a.KeyboardDevice.Modifiers & System.Windows.Input.ModifierKeys.Control) ==
                      System.Windows.Input.ModifierKeys.Control))
            {
                this.cmdReport_Execute(sender, a);
            }
            // F5 is tested with Control first; plain F5, or F5 with other modifiers but no
            // Control, falls through to the HTML view.
            if ((a.Key == System.Windows.Input.Key.F5) &&
                    ((a.KeyboardDevice.Modifiers & System.Windows.Input.ModifierKeys.Control) ==
                      System.Windows.Input.ModifierKeys.Control))
            {
                this.viewCSV_Execute(sender, a);
            }
            else if (a.Key == System.Windows.Input.Key.F5)
            {
                this.viewHTML_Execute(sender, a);
            }
        }

        void toolsOnline_Execute(object sender, EventArgs e)
        {
            NETXPF.Library.ProcessLaunch.Web(@"http://www.results.example/benchmarks/resultbrowser.aspx");
        }

        /// <summary>
        /// Publishing only opens the results publishing page in the default browser; no data is
        /// sent from here.
        /// </summary>
        void filePublishResults_Execute(object sender, EventArgs e)
        {
            NETXPF.Library.ProcessLaunch.Web(@"http://www.results.example/benchmarks/publish_results.aspx");
        }

        /// <summary>
        /// Generates the full report set. If needed, it first collects extended system information
        /// for the baseline named Current. It then builds graph images into Reports\Overview under
        /// the application path, runs the report builder, and finally either opens the Reports
        /// folder or reports the error.
        /// </summary>
        void cmdReport_Execute(object sender, EventArgs e)
        {
            // When TrialLock returns true, the command stops before anything changes.
            if (Application.TrialLock())
            {
                return;
            }

            this.error = null;
            // The old cursor is saved so it can be restored after generation, whether generation
            // succeeded or threw inside the try.
            System.Windows.Input.Cursor oldCursor = ((System.Windows.Window)(app.Window)).Cursor;
            ((System.Windows.Window)(app.Window)).Cursor = System.Windows.Input.Cursors.AppStarting;
            // Locking the baselines collection keeps it from changing during enumeration. The
            // extended information request runs inside this lock, so the lock is held until that
            // call returns.
            lock (Application.Data.CurrentReport.Baselines)
            {
                foreach (Jalrerel.PluginSDK.DataModel.Baseline b in Application.Data.CurrentReport.Baselines)
                {
                    // Only the first baseline named exactly Current (an ordinal, case-sensitive
                    // match) can trigger the request. The break stops the loop after that baseline
                    // whether or not a request was needed.
                    if (b.Name.Equals("Current"))
                    {
                        if (!Application.Data.IsExtendedSysInfoReady)
                        {
                            // The progress window is shown around a blocking request and closed as
                            // soon as the request returns.
                            ProgressWindow pw = new ProgressWindow();
                            pw.Show();
                            Application.Data.RequestExtendedSysInfo();
                            pw.Close();
                        }
                        break;
                    }
                }
            }
            try
            {
                // Ensure that we can build the "Reports\Overview" folder.
                if (!System.IO.Directory.Exists(app.LocalPath + @"\Reports\Overview"))
                {
                    System.IO.Directory.CreateDirectory(app.LocalPath + @"\Reports\Overview");
                }
                // The folder is ensured first because BuildGraphs writes into it, and the graphs
                // are built before GenerateEntireReport runs.
                report.BuildGraphs(app.LocalPath + @"\Reports\Overview");
                // Build the report from there.
                Jalrerel.ReportDomain.ReportBuilder.GenerateEntireReport(app);
            }
            catch (System.Exception ex)
            {
                // Any failure in folder creation, graph building or report generation is kept
                // rather than rethrown, so the cursor is still restored below.
                this.error = ex;
            }
            ((System.Windows.Window)(app.Window)).Cursor = oldCursor;
            if (this.error != null)
            {
                // The full exception text, including the stack trace, goes to the log; the user
                // sees only the message.
                app.WriteLog(error.ToString());
                app.Notify(error.Message);
            }
            else
            {
                // On success the Reports folder is opened. Close frees the process handle without
                // ending the launched process, and a null result means there is nothing to close.
                System.Diagnostics.Process p = NETXPF.Library.ProcessLaunch.Start(Application.LocalPath + @"\Reports");
                if (p != null)
                    p.Close();
            }
        }

        private void viewCSV_Execute(object sender, EventArgs e)
        {
            report.ViewCSV();
        }

        private void viewHTML_Execute(object sender, EventArgs e)
        {
            report.ViewHTML();
        }

        #region Graphs
        private void cmdGraph_Execute(object sender, EventArgs e)
        {
            ChartViewer cv = new ChartViewer();
            cv.ShowDialog();
        }
        #endregion
        #region Results Menu

        void fileLoadResults_Execute(object sender, EventArgs e)
        {
            BaselineManager bm = new BaselineManager();
            bm.ShowDialog();
        }

        void fileSaveResults_Execute(object sender, EventArgs e)
        {
            System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog();
            // AutoUpgradeEnabled is set by reflection so the code still runs when the dialog type
            // lacks that property; when the property exists, it is turned on.
            if (dialog.GetType().GetProperty("AutoUpgradeEnabled") != null)
            {
                dialog.GetType().GetProperty("AutoUpgradeEnabled").SetValue(dialog, true, null);
            }

            dialog.DefaultExt = "xml";
            dialog.Filter = "XML Results (*.xml)|*.xml|All Files (*.*)|*.*";
            dialog.AddExtension = true;
            dialog.RestoreDirectory = true;
            dialog.Title = "Where do you wish to save the results?";
            // The dialog starts in the user's Documents folder. RestoreDirectory makes the dialog
            // put the process's current directory back after it closes.
            dialog.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                ProgressWindow pw = new ProgressWindow();
                pw.Show();
                // Any failure, such as a folder without write permission, closes the progress
                // window and is shown.
                try
                {
                    // The progress window is closed on both the success and the failure path
                    // before the notification, so it never stays open after the save attempt.
                    Jalrerel.ReportDomain.BaselineLoader.SaveCurrentBaseline(app, dialog.FileName);
                    pw.Close();
                    app.Notify("The results were successfully saved to '" + System.IO.Path.GetFileName(dialog.FileName) + "'.");
                }
                catch (Exception ex)
                {
                    pw.Close();
                    app.Notify("Sorry, the results could not be saved: " + ex.Message);
                }
            }
            // The dialog is disposed whether the user saved or cancelled.
            dialog.Dispose();
        }
        #endregion

        private void viewQuickReportOverview_Execute(object sender, EventArgs e)
        {
            // The indices 0 to 3 follow the order of the Overview, System Information, System
            // Grade and Audit sub-commands.
            report.SelectTab(0);
        }

        private void viewQuickReportSysInfo_Execute(object sender, EventArgs e)
        {
            report.SelectTab(1);
        }

        private void viewQuickReportSysGrade_Execute(object sender, EventArgs e)
        {
            report.SelectTab(2);
        }

        private void viewQuickReportAudit_Execute(object sender, EventArgs e)
        {
            report.SelectTab(3);
        }

        /// <summary>
        /// Allows the plugin to initialize itself.
        /// This interface method is called just after it is instantiated and subscribed
        /// by the host application.
        /// </summary>
        /// <param name="application">An interface to the host application to manipulate the user interface.</param>
        public void Load(IJalrerelApplication application)
        {
            // The application is stored first because HookUI reaches the host through this field,
            // and other classes read it through Application.
            app = application;

            // Elapsed milliseconds are logged once after the data object is created and again
            // after HookUI, so the second figure includes the first.
            System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
            stopwatch.Start();
            // Data is set before HookUI so that anything HookUI creates finds Application.Data in
            // place.
            app.Data = new Jalrerel.ReportDomain.PublicData(app);
            app.WriteLog("T3 " + stopwatch.ElapsedMilliseconds);
            this.HookUI();
            app.WriteLog("T4 " + stopwatch.ElapsedMilliseconds);
            stopwatch.Stop();

            // Batch calls are subscribed only after the data and the UI exist.
            app.BatchCall += new Action<Batch.Call>(app_BatchCall);
        }

        private void app_BatchCall(Batch.Call obj)
        {
            // Commands are matched case-sensitively, and an unknown command does nothing. Any
            // exception from saving or building propagates back to the host's caller.
            if (obj.Command.Equals("SaveBaseline"))
            {
                string savePath = obj.Param("Path");
                Jalrerel.ReportDomain.BaselineLoader.SaveCurrentBaseline(app, savePath);
            }
            else if (obj.Command.Equals("GenerateReport"))
            {
                string xsltpath = obj.Param("XSLTPath");
                string savePath = obj.Param("OutputPath");
                // Batch reports cover only the current baseline, not the baselines loaded into the
                // current report.
                Jalrerel.PluginSDK.DataModel.Report r = new Jalrerel.PluginSDK.DataModel.Report();
                r.Baselines.Add(app.Data.CurrentBaseline);
                Jalrerel.ReportDomain.ReportBuilder.BuildReport(app, r, xsltpath, savePath);
            }
            else if (obj.Command.Equals("GenerateXMLReport"))
            {
                string savePath = obj.Param("Path");
                Jalrerel.PluginSDK.DataModel.Report r = new Jalrerel.PluginSDK.DataModel.Report();
                r.Baselines.Add(app.Data.CurrentBaseline);
                // File.Create replaces any existing file at the path, and the using block closes
                // the stream whether SaveReport returns or throws.
                using (System.IO.FileStream fs = System.IO.File.Create(savePath))
                    Jalrerel.ReportDomain.ReportBuilder.SaveReport(fs, r);
            }

        }
        /// <summary>
        /// Allow the plug-in to remove itself.
        /// </summary>
        public void Unload()
        {
            // Saving the current baseline on unload relies on Load having already set app and its
            // Data.
            app.Data.SaveCurrentBaseline();
        }
    }
}
