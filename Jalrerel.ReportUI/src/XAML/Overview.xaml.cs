/*
 * Shows a report's baselines as rows of a sortable list, with one column per leading composite
 * result, and fills a side grid with the selected system's summary details. Refresh is the entry
 * point: it drops any current sort, stores the report, and has BuildData turn each baseline into a
 * SystemItem with formatted values and bar widths scaled to the column maximum. It then rebuilds
 * the columns and rebinds the list. Column headers carry PropertyComparer instances in their Tag;
 * clicking one swaps the arrow adorner and the view's custom sort, and Overview_Loaded clicks the
 * first header twice so a fresh list starts out sorted. Selection changes notify the QuickReport
 * and rebuild the info grid, and the current selection also feeds the copy command and the text
 * summary export.
 */
namespace Jalrerel.ReportUI.XAML {
    using System;
    using System.Collections.Generic;

    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Documents;
    using System.Windows.Input;

    using static NETXPF.Library.SortUtils;

    using Jalrerel.PluginSDK.DataModel;
    /// <summary>
    /// Interaction logic for Overview.xaml
    /// </summary>
    public partial class Overview : UserControl, IReportViewer {
        #region Command Binding/Handling

        /// <summary>
        /// Puts the selected row on the clipboard as its name followed by every result text, each
        /// with a trailing space. Null cells, such as the unfilled tail of a Results array sized
        /// for all composite results, appear as "-". With no selection nothing is copied.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void CopyCommand_Executed(object sender, ExecutedRoutedEventArgs e) {
            if (this.listSystems.SelectedItem != null) {
                System.Text.StringBuilder line = new System.Text.StringBuilder();
                SystemItem systemItem = (SystemItem)this.listSystems.SelectedItem;
                line.Append(systemItem.SystemName + " ");
                foreach (ResultItem resultItem in systemItem.Results) {
                    if (resultItem != null) {
                        line.Append(resultItem.ResultText + " ");
                    }
                    else {
                        line.Append("- ");
                    }
                }
                Clipboard.SetText(line.ToString());
            

            }
        }





        /// <summary>
        /// Always enabled; the executed handler itself does nothing when no row is selected.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void CopyCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
        }
        #endregion


        /// <summary>
        /// Optional companion view that is told about each newly selected system; when it is null,
        /// a selection only updates this control.
        /// </summary>
        private QuickReport _QuickReport = null;
        [Obfuscation(Exclude = true)]
        public QuickReport QuickReport {
            get { return this._QuickReport; }
            set { this._QuickReport = value; }
        }

        /*Create a completely customized sort for this class*/
        [Obfuscation(Exclude = true)]
        private GridViewColumnHeader curSortCol = null;
        /// <summary>
        /// The sorted header and the arrow drawn on it are both null while no sort is active, and
        /// oHdr_Click_Auto reads the adorner's Direction to decide the next direction.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private Overview.SortAdorner curAdorner = null;

        /// <summary>
        /// The items collection must exist before any Refresh or Select call, since both use it.
        /// </summary>
        public Overview() {
            this.QuickReport = null;
            this.InitializeComponent();
            this.items = new System.Collections.ObjectModel.ObservableCollection<Overview.SystemItem>();

            this.listSystems.SelectionChanged += new SelectionChangedEventHandler(this.listSystems_SelectionChanged);
            this.Loaded += new RoutedEventHandler(this.Overview_Loaded);
        }

        /// <summary>
        /// Runs on Loaded and again at the end of each Refresh. It acts only while no column is
        /// sorted and the first header already has an adorner layer, which it lacks before it is in
        /// the visual tree. The first simulated click sorts ascending with Reversed set; the second
        /// hits the same header while its arrow shows ascending, so it flips to descending with
        /// Reversed cleared, and that is the state the list starts in.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void Overview_Loaded(object sender, RoutedEventArgs e) {
            // Ugly hack to get the oHdr_Click handler executed twice at startup, 
            // to force UI to get sorted in the right direction
            if (AdornerLayer.GetAdornerLayer((GridViewColumnHeader)((GridView)this.listSystems.View).Columns[0].Header) != null && this.curSortCol == null) {
                this.oHdr_Click_Auto(((GridView)this.listSystems.View).Columns[0].Header, new RoutedEventArgs());
                this.oHdr_Click_Auto(((GridView)this.listSystems.View).Columns[0].Header, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// Expects the sender to be a header whose Tag holds a PropertyComparer&lt;SystemItem&gt;,
        /// as Refresh sets up, and expects the list to be bound so that its default view is a
        /// ListCollectionView.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void oHdr_Click_Auto(object sender, RoutedEventArgs routedEventArgs) {
            GridViewColumnHeader hdr = sender as GridViewColumnHeader;
            ListCollectionView lstView = (CollectionViewSource.GetDefaultView(this.listSystems.ItemsSource) as ListCollectionView);

            // Cast the comparer up to a sorter
            PropertyComparer<Overview.SystemItem> sorter = (PropertyComparer<Overview.SystemItem>)hdr.Tag;

            // Remove the previous adorner (the up/down arrow)
            if (this.curSortCol != null)
                AdornerLayer.GetAdornerLayer(this.curSortCol).Remove(this.curAdorner);

            // Determine new sort direction
            ListSortDirection dir = ListSortDirection.Ascending;
            // These are the defaults for a newly clicked column or for a column that currently
            // shows descending: an ascending arrow with the comparer reversed.
            sorter.Reversed = true;
            // Only a repeat click on the same header while it shows ascending flips both the arrow
            // and the comparer; a third click finds Descending and falls back to the defaults
            // above.
            if (this.curSortCol == hdr && this.curAdorner.Direction == ListSortDirection.Ascending) {

                dir = ListSortDirection.Descending;
                sorter.Reversed = false;// control which way the list sorted
            }

            // Set our temporary variables
            this.curSortCol = hdr;
            // A new adorner is made on each click because its direction is fixed at construction;
            // the previous one was removed above, so at most one arrow shows.
            this.curAdorner = new Overview.SortAdorner(this.curSortCol, dir);
            AdornerLayer.GetAdornerLayer(this.curSortCol).Add(this.curAdorner);

            // Sort using our comparer
            lstView.CustomSort = sorter;
            // Items.Refresh re-sorts the view using the comparer with its current Reversed
            // setting.
            this.listSystems.Items.Refresh();
        }

        /// <summary>
        /// Reports the selected baseline's GUID to the QuickReport, then rebuilds the info grid
        /// from scratch. A SelectedIndex of -1, as Refresh sets it, leaves the grid showing the
        /// previous system.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void listSystems_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (this.QuickReport != null && this.listSystems.SelectedIndex >= 0)
                this.QuickReport.SelectSystem((((SystemItem)this.listSystems.SelectedItem).Baseline.GUID));

            if (this.listSystems.SelectedIndex >= 0) {
                // Rows and children are both cleared because every cell is created in code; stale
                // row definitions would otherwise keep the old layout.
                this.sysInfoGrid.RowDefinitions.Clear();
                this.sysInfoGrid.Children.Clear();

                SystemItem curSystem = (SystemItem)this.listSystems.SelectedItem;

                // Row 0 holds the Date Modified pair in columns 0 and 1, and the loop below can
                // fill columns 2 and 3 of that same row.
                this.sysInfoGrid.RowDefinitions.Add(new RowDefinition());
                this.sysInfoHeading.Content = "System Information: " + curSystem.SystemName;

                //Date modified
                TextBlock dateModifiedHeader = new TextBlock();
                dateModifiedHeader.Text = "Date Modified";
                dateModifiedHeader.Margin = new Thickness(2);
                dateModifiedHeader.SetValue(Grid.RowProperty, 0);
                dateModifiedHeader.SetValue(Grid.ColumnProperty, 0);

                
                TextBlock dateModified = new TextBlock();
                dateModified.Text = curSystem.Baseline.DateStamp.ToLongDateString();
                dateModified.TextWrapping = TextWrapping.WrapWithOverflow;
                dateModified.Margin = new Thickness(2);
                dateModified.SetValue(Grid.RowProperty, 0);
                dateModified.SetValue(Grid.ColumnProperty, 1);
                this.sysInfoGrid.Children.Add(dateModifiedHeader);
                this.sysInfoGrid.Children.Add(dateModified);

                // Sorting by Header places the summary entries in header order rather than in the
                // baseline's stored order.
                SystemInfoItem[] sortedSysInfo = SortedArray<SystemInfoItem>(curSystem.Baseline.SystemInfo,
             new PropertyComparer<SystemInfoItem>("Header"));

                //count the system information items.
                foreach (SystemInfoItem sysInfo in sortedSysInfo) {
                    // One row per item plus row 0 is always enough, since only System Summary
                    // items are placed and they go two to a row.
                    this.sysInfoGrid.RowDefinitions.Add(new RowDefinition());
                }

                // Placement starts at column 2 of row 0, beside the date. After each placed item,
                // column 0 moves to 2 on the same row, and column 2 wraps to column 0 of the next
                // row. For items A, B and C this puts A at row 0 column 2, B at row 1 column 0 and
                // C at row 1 column 2.
                int rowIndex = 0;
                int colIndex = 2;
                //calculate system information.
                foreach (SystemInfoItem sysInfo in sortedSysInfo) {
                    // Items in other categories are skipped without taking a grid slot.
                    if (sysInfo.Category.Equals("System Summary")) {

                        TextBlock sysInfoHeader = new TextBlock();
                        sysInfoHeader.Text = sysInfo.Header;
                        sysInfoHeader.Margin = new Thickness(2);
                        sysInfoHeader.SetValue(Grid.RowProperty, rowIndex);
                        sysInfoHeader.SetValue(Grid.ColumnProperty, colIndex);

                        TextBlock sysInfoValue = new TextBlock();
                        sysInfoValue.Text = sysInfo.Value;
                        sysInfoValue.TextWrapping = TextWrapping.WrapWithOverflow;
                        sysInfoValue.Margin = new Thickness(2);
                        sysInfoValue.SetValue(Grid.RowProperty, rowIndex);
                        sysInfoValue.SetValue(Grid.ColumnProperty, colIndex + 1);

                        this.sysInfoGrid.Children.Add(sysInfoHeader);
                        this.sysInfoGrid.Children.Add(sysInfoValue);
                        // preliminary items across a page.
                        if (colIndex == 0) {
                            colIndex = colIndex + 2;
                        }
                        else {
                            colIndex = 0;
                            rowIndex++;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Rebuilds the list view of results
        /// </summary>
        /// <param name="report">Selected report to show</param>
        #region IReportViewer Members

        public void Refresh(Report report) {
            // Clearing the sort state here and nulling curSortCol below lets Overview_Loaded,
            // which is called at the end, apply the initial two-click sort again.
            if (this.curSortCol != null) {
                // Remove the previous adorner (the up/down arrow)
                AdornerLayer.GetAdornerLayer(this.curSortCol).Remove(this.curAdorner);

                // Reset the sort to a custom (load baseline order) sort
                ListCollectionView lstView = (CollectionViewSource.GetDefaultView(this.listSystems.ItemsSource) as ListCollectionView);
                lstView.CustomSort = null;
            }

            this.curSortCol = null;
            this.curAdorner = null;
            // The list is unbound while the items and columns are rebuilt, and it is bound again
            // afterwards.
            this.listSystems.ItemsSource = null;

            lock (this.items) {
                // The report is stored before BuildData runs because BuildData reads this.report
                // rather than the parameter.
                this.report = report;
                this.BuildData();

                int curNumResults = 0;
                GridView gView = (GridView)this.listSystems.View;
                // All columns are recreated, so the first column is always System Name and the
                // result columns follow from index 1 upward.
                gView.Columns.Clear();

                // Initialize the SystemName column
                // adding sort code from here http://www.codeproject.com/KB/WPF/ObservableSort.aspx
                GridViewColumnHeader systemNameHeader = new GridViewColumnHeader();
                systemNameHeader.Content = "System Name";
                // Each header's Tag carries its comparer, which oHdr_Click_Auto casts back when
                // the header is clicked.
                systemNameHeader.Tag = new PropertyComparer<SystemItem>("SystemName");
                systemNameHeader.Click += new RoutedEventHandler(this.oHdr_Click);
                systemNameHeader.Padding = new Thickness(6, 4, 8, 4);
                systemNameHeader.ToolTip = new ToolTip { Content = new TextBlock { Text = "Select a system to display system information." } };

                GridViewColumn systemNameColumn = new GridViewColumn {
                    Width = 140,
                    Header = systemNameHeader,
                    CellTemplate = (DataTemplate)this.mainPanel.Resources["tSystemName"]
                };
                gView.Columns.Add(systemNameColumn);

                // Result columns come from the first baseline only; when there are no baselines,
                // only the name column remains.
                if (report.Baselines.Count > 0) {
                    // Add a column for each result (skipping tests)
                    curNumResults = 0;
                    foreach (CompositeResult cResult in ((Report)report).Baselines[0].Results) {
                        // Only composite results with an ID below 10 get a column. They are
                        // counted in order so that column n uses index n here, the template
                        // tResult n, and slot n of each SystemItem's Results as filled by
                        // BuildData. These line up only while every baseline lists those results
                        // in the same order.
                        if (cResult.ID < 10) {
                            Result result = cResult.Root;
                            GridViewColumnHeader resultHeader = new GridViewColumnHeader();
                            resultHeader.Content = result.Header + " (" + result.Unit + ")";
                            // The comparer reads SystemItem's indexer, exposed as the property
                            // Item, at this column's index and orders rows by the ResultItem found
                            // there.
                            resultHeader.Tag = new PropertyComparer<SystemItem>() { PropertyName = "Item", PropertyIndexers = new object[] { curNumResults } };
                            resultHeader.Click += new RoutedEventHandler(this.oHdr_Click);
                            resultHeader.Padding = new Thickness(6, 4, 8, 4);
                            resultHeader.ToolTip = new ToolTip { Content = new TextBlock { Text = result.Description } };

                            GridViewColumn resultColumn = new GridViewColumn {
                                Width = 120,
                                Header = resultHeader,
                                CellTemplate = (DataTemplate)this.mainPanel.Resources["tResult" + curNumResults]

                            };
                            gView.Columns.Add(resultColumn);
                            curNumResults++;
                        }
                    }
                }
            }

            this.listSystems.ItemsSource = this.items;
            // Selection is cleared after rebinding; when the tab is showing, the row named Current
            // is then selected, which fires SelectionChanged and fills the info grid.
            this.listSystems.SelectedIndex = -1;

            if (this.IsTabSelected) {
                foreach (SystemItem system in this.listSystems.ItemsSource) {
                    if (system.SystemName.Equals("Current")) {
                        this.listSystems.SelectedItem = system;
                        break;
                    }
                }
            }

            // Re-runs the startup sort; because curSortCol was reset above, it applies whenever
            // the first header is already in an adorner layer.
            this.Overview_Loaded(this, new RoutedEventArgs());

        }

        /// <summary>
        /// Go ahead and sort our list
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void oHdr_Click(object sender, RoutedEventArgs e) {
            // User clicks are logged before sorting, while the startup sort calls oHdr_Click_Auto
            // directly and writes no log entry.
            Plugin.Application.WriteLog("Overview - Listview header clicked");
            this.oHdr_Click_Auto(sender, e);
        }
        #endregion

        /*Display Control*/
        #region Display Control



        /// <summary>
        /// Gets the control to be injected into the window
        /// </summary>
        public UIElement Control { get { return this; } }
        private bool _IsTabSelected = false;
        /// <summary>
        /// Read only by Refresh, which auto-selects the Current row while this flag is true.
        /// </summary>
        public bool IsTabSelected { get { return this._IsTabSelected; } set { this._IsTabSelected = value; } }

        #endregion

        #region Data Building

        /// <summary>
        /// Takes report data and inserts it into the appropriate ListViewItems for output
        /// </summary>
        private void BuildData() {
            // Always empties items first, so a report with no baselines leaves an empty list.
            this.items.Clear();
            if (this.report.Baselines.Count <= 0)
                return;

            // First, determine max value for each item
            double[] maxResults = new double[report.Baselines[0].Results.Count];

            // Init to zero
            for (int i = 0; i < maxResults.Length; i++)
                maxResults[i] = 0;

            foreach (Baseline baseline in report.Baselines) {
                int curResultNum = 0;
                foreach (CompositeResult cResult in baseline.Results) {
                    if (cResult.ID < 10) {
                        Result result = cResult.Root;
                        if (result.Value > maxResults[curResultNum])
                            maxResults[curResultNum] = result.Value;
                        curResultNum++;
                    }
                }
            }

            // Each baseline's Results array has room for all of its composite results, but only
            // the leading slots with an ID below 10 are filled; the rest stay null and show as "-"
            // when copied.
            int curBaselineNum = 0;
            foreach (Baseline baseline in this.report.Baselines) {
                this.items.Add(new Overview.SystemItem { SystemName = baseline.Name });
                this.items[curBaselineNum].Results = new ResultItem[baseline.Results.Count];
                this.items[curBaselineNum].Baseline = baseline;

                // Add the results.  Do this manually to avoid having to search for a 
                // result again later if it is out of place in the collection
                int curResultNum = 0;
                foreach (CompositeResult cResult in baseline.Results) {
                    if (cResult.ID < 10) {
                        Result result = cResult.Root;

                        this.items[curBaselineNum].Results[curResultNum] = new ResultItem();
                        // The text uses the sig3 format of FormattingConverter in the current
                        // culture, and a value of exactly 0 is blanked below after formatting.
                        this.items[curBaselineNum].Results[curResultNum].ResultText = (string)new FormattingConverter().Convert(result.Value, typeof(string), "sig3", CultureInfo.CurrentCulture);
                        // GraphWidth is the value as a whole percentage of the slot maximum,
                        // truncated: with a maximum of 250, a value of 200 gives 80 and a value of
                        // 199.9 gives 79. A zero maximum yields "0" instead of dividing by zero.
                        if (maxResults[curResultNum].Equals(0))
                            this.items[curBaselineNum].Results[curResultNum].GraphWidth = "0";
                        else
                            this.items[curBaselineNum].Results[curResultNum].GraphWidth = ((Int32)(100.0f * (result.Value / maxResults[curResultNum]))).ToString();

                        if (result.Value.Equals(0))
                            this.items[curBaselineNum].Results[curResultNum].ResultText = "";
                        curResultNum++;
                    }
                }
                curBaselineNum++;
            }
        }

        #endregion

        #region Content Loading

        /// <summary>
        /// Select the matching System item in the WPF list view
        /// </summary>
        /// <param name="bli">Baseline item from library that we are wanting to select</param>
        public void Select(BaselineLibraryItem bli) {
            // Selects the first row whose baseline GUID equals the library item's system GUID,
            // which fires SelectionChanged. A null item or a failed match leaves the selection as
            // it was.
            if (bli != null) {
                foreach (SystemItem sys in this.items) {
                    if (sys.Baseline.GUID.Equals(bli.System.GUID)) {
                        this.listSystems.SelectedItem = sys;
                        break;
                    }
                }
            }
        }

        #region Obfuscated Public Members/Events
        /// <summary>
        /// These are the rows bound to the list: created in the constructor, refilled by BuildData
        /// and bound by Refresh.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private System.Collections.ObjectModel.ObservableCollection<Overview.SystemItem> items;
        [Obfuscation(Exclude = true)]
        private Report report;
        #endregion

        #endregion


        #region UI events

        [Obfuscation(Exclude = true)]
        private void TextBlock_ToolTipOpening(object sender, ToolTipEventArgs e) {
        }

        /// <summary>
        /// Writes a plain-text summary of the selected row's baseline to Summary.txt in the Temp
        /// folder under the application's local path, replacing any earlier file, then opens it
        /// through ProcessLaunch. Blank lines separate the sections: summary entries in stored
        /// order, leading composite results, passed root audit tests, and finally the grades for
        /// this baseline.
        /// </summary>
        private void cmTextDump_Click(object sender, RoutedEventArgs e) {
            SystemItem sysItem = (SystemItem)this.listSystems.SelectedItem;
            if (sysItem == null)
                return;

            String filePath = Plugin.Application.LocalPath + "\\Temp\\Summary.txt";

            using (StreamWriter sw = new StreamWriter(filePath)) {
                sw.WriteLine("CYLERIO BENCHMARKS SYSTEM SUMMARY");
                sw.WriteLine("================================");
                sw.WriteLine("System: {0}", sysItem.SystemName);
                sw.WriteLine("");

                foreach (SystemInfoItem sysInfo in sysItem.Baseline.SystemInfo) {
                    //add system summaries.
                    if (sysInfo.Category.Equals("System Summary")) {
                        sw.WriteLine(sysInfo.Header + ": " + sysInfo.Value);
                    }
                }

                sw.WriteLine("");
                foreach (CompositeResult cResult in sysItem.Baseline.Results) {
                    if (cResult.ID < 10) {
                        // Each result is written to four significant digits with its unit, using
                        // the same ID-below-10 filter as the list columns.
                        sw.WriteLine(cResult.Header + ": " + NETXPF.Library.Format.FormatSigDigits(cResult.Root.Value, 4) + " " + cResult.Root.Unit);
                    }
                }
                sw.WriteLine("");

                //dump baseline test
                foreach (AuditTestResult baseTest in sysItem.Baseline.AuditResults) {
                    // Only root tests that succeeded are listed, each as score / max score
                    // followed by its details.
                    if (baseTest.IsRoot && baseTest.Succeeded) {
                        sw.WriteLine(baseTest.Title + ": " + NETXPF.Library.Format.FormatSigDigits(baseTest.Score, 4) + " / " + NETXPF.Library.Format.FormatSigDigits(baseTest.MaxScore, 4) + " => " + baseTest.ResultDetails);
                    }
                }
                sw.WriteLine("");

                //dump system grade
                foreach (SystemGradeCalculation sGrade in Plugin.Application.Data.CurrentReport.SystemGrades) {
                    if (sGrade.BaselineGUID.Equals(sysItem.Baseline.GUID)) {
                        double grade = sGrade.SystemGrade;
                        double lowestGrade = sGrade.LowestComponentGrade;
                        int lowestGradeIndex = sGrade.ComponentWithLowestGrade;

                        // A grade that is not above Double.Epsilon, such as 0, produces no line at
                        // all.
                        if (grade > Double.Epsilon) {
                            string weakestComponentName = "Unknown";
                            // The weakest component is named only when its grade is below 8.0.
                            // RAM, V2D, V3D and RAMSize override the result header with fixed names.
                            if (lowestGradeIndex >= 0 && lowestGrade < 8.0) {
                                if (sysItem.Baseline.FindResult(lowestGradeIndex) != null)
                                    weakestComponentName = sysItem.Baseline.FindResult(lowestGradeIndex).Header;
                                if (lowestGradeIndex == (int)CompositeResultID.V2D || lowestGradeIndex == (int)CompositeResultID.V3D)
                                    weakestComponentName = "Video Card";
                                if (lowestGradeIndex == (int)CompositeResultID.RAM)
                                    weakestComponentName = "Memory Speed";
                                if (lowestGradeIndex == (int)CompositeResultID.RAMSize)
                                    weakestComponentName = "Amount of RAM";
                            }

                            // The weakest-component line is added only when a name was found. For
                            // example, a grade of 7.5 with a lowest grade of 6.2 at the RAM index
                            // writes the grade line followed by a tabbed "Weakest Component:
                            // Memory Speed (6.20)".
                            string weakestComponent = "";
                            if (!weakestComponentName.Equals("Unknown")) {
                                weakestComponent = Environment.NewLine + "\tWeakest Component: " + weakestComponentName + " (" + lowestGrade.ToString("N2") + ")";
                            }
                            sw.WriteLine(sGrade.GradeName + " Grade: " + grade.ToString("N2") + weakestComponent);
                        }
                    }
                }
            }

            using (System.Diagnostics.Process summaryProcess = NETXPF.Library.ProcessLaunch.Start(filePath)) {
                // A zero timeout makes WaitForInputIdle return at once, and the using block
                // releases only the Process object, not the launched program.
                summaryProcess.WaitForInputIdle(0);
            }
        }

        #endregion
    }
}
