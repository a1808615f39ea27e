/*
 * Shows the advanced test groups in a tree, draws the current baseline's stored results for the
 * chosen group, and runs that group through a TestDispatcher. Picking a tree item goes through
 * SelectGroup, which clears the old graph, cancels any running test and then calls DisplayResults.
 * The op field holds the run state: null means idle. Current, Total and CurrentTest read from op
 * for the progress bindings, and the dispatcher's events refresh those bindings through
 * OnPropertyChanged. op is cleared only when Complete fires, which also restores the Start button
 * and redraws the results.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Media;

using System.Collections.Generic;

using Jalrerel.PluginSDK;
using Jalrerel.PluginSDK.Testing;
using Jalrerel.PluginSDK.DataModel;
using Jalrerel.Libraries.Testing;

using NETXPF.Library;

using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.DataSources;

namespace Jalrerel.NorleTro.Advanced
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Default run length handed to the dispatcher; a group with a positive Duration replaces
        /// it.
        /// </summary>
        private const int TestDuration = 5000;
        private const int NumPasses = 1;

        /// <summary>
        /// The running dispatcher, or null when no test runs; cStartTest_Click checks it to choose
        /// between starting and cancelling.
        /// </summary>
        private IProgressOperation op = null;

        private IJalrerelApplication app;

        private ObservableCollection<TreeViewItem> _treeItems;
        public ObservableCollection<TreeViewItem> TreeItems { get { return _treeItems; } set { _treeItems = value; } }

        /// <summary>
        /// Starts as an empty TestGroup, so it is not null before the tree selects a real group.
        /// </summary>
        private TestGroup selectedGroup = new TestGroup();
        public TestGroup SelectedGroup
        {
            get { return selectedGroup; }
            set
            {
                selectedGroup = value;

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("SelectedGroup"));
                }
            }
        }

        // Progress
        public int Current
        {
            get
            {
                // With no run, progress reads 0 out of the default Total of 100.
                if (op == null) return 0;
                return op.Current;
            }
        }
        public int Total
        {
            get
            {
                if (op == null) return 100;
                return op.Total;
            }
        }
        public string CurrentTest
        {
            get
            {
                if (op == null) return "Click Start Test to begin testing.";
                // While running, shows the dispatcher's Status and SubStatus joined by " - ".
                return op.Status + " - " + op.SubStatus;
            }
        }

        // Construct
        public MainWindow()
        {
            app = Plugin.Application;

            // Makes this window the binding source, so XAML bindings resolve against its own
            // properties such as Current, Total and CurrentTest.
            this.DataContext = this;

            // Created before InitializeComponent, so the collection already exists while the XAML
            // loads.
            TreeItems = new ObservableCollection<TreeViewItem>();
            this.Icon = BitmapFrame.Create(new Uri("pack://application:,,,/Resources;component/Images/Application/ApplicationMenu.png"));   

            InitializeComponent();
            
            this.Closing += new System.ComponentModel.CancelEventHandler(MainWindow_Closing);
            this.Loaded += new RoutedEventHandler(MainWindow_Loaded);
        }

        /// <summary>
        /// Event triggered when the main window is loaded
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The trial check runs after the tree is filled and the load is logged; when TrialLock
            // returns true the window closes at once.
            PopulateTreeView();
            app.WriteLog("Advanced Testing loaded");

            if (Plugin.Application.TrialLock())
            {
                this.Close();
            }
        }

        /// <summary>
        /// Event triggered when the main window is closing.
        /// </summary>
        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            app.WriteLog("Closing Advanced Testing");
        }

        /// <summary>
        /// This method populates the tree view in the Advanced Tests main window.
        /// </summary>
        private void PopulateTreeView()
        {
            TreeViewItem item;
            TreeViewItem testItem;
            // Builds one expanded header item per category key, with one child per TestGroup under
            // it. Only the children carry their group in Tag, and the selection handler uses this
            // to ignore category headers.
            foreach (string key in TestGroups.AdvancedTests.Keys)
            {
                item = new TreeViewItem
                {
                    Header = key,
                };
                TreeItems.Add(item);
                foreach (TestGroup testGroup in TestGroups.AdvancedTests[key].Values)
                {
                    testItem = new TreeViewItem
                    {
                        Header = testGroup.Header,
                        Tag = testGroup,
                    };
                    item.Items.Add(testItem);
                    
                    // Marks a child selected only while the tree reports no selected item; this
                    // raises SelectedItemChanged, which loads that group's results.
                    if (cTreeView.SelectedItem == null)
                    {
                        testItem.IsSelected = true;
                    }
                }
                item.IsExpanded = true;
            }
        }

        /// <summary>
        /// This method handles event triggered when the selected item of the tree view control is changed
        /// </summary>
        private void cTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (cTreeView.SelectedItem != null)
            {
                // Category headers have no Tag and are skipped, so clicking one leaves the
                // previous group's results showing.
                if (((TreeViewItem)cTreeView.SelectedItem).Tag != null)
                {
                    SelectGroup(((TreeViewItem)cTreeView.SelectedItem).Tag as TestGroup);
                }
            }
        }

        /// <summary>
        /// This method performs the relevant operations when a new test is selected.
        /// </summary>
        /// <param name="testGroup"></param>
        private void SelectGroup(TestGroup testGroup)
        {
            app.WriteLog("Advanced Testing - Selected test: " + testGroup.FullHeader);

            LineGraph lineGraph = null;

            // Hides the graph first; DisplayResults makes it visible again only for a group with
            // factors.
            cGraphPanel.Visibility = Visibility.Hidden;
            // Looks only for the line graph and leaves the plotter's other children in place; if
            // several line graphs exist, the last one found is removed.
            foreach (IPlotterElement element in plotter.Children)
            {
                if (element is LineGraph)
                {
                    lineGraph = (LineGraph)element;
                }
            }

            if (lineGraph != null)
            {
                plotter.Children.Remove(lineGraph);
            }

            // Cancel any test that is running.
            if (op != null) op.CancelAsync();

            // Pass the selected test on.
            SelectedGroup = testGroup;

            // Reads the stored results for the new selection; when reached from op_Complete, this
            // shows the results just produced.
            DisplayResults();
        }

        /// <summary>
        /// This method performs the relevant actions to display the results of a test once it has been selected.
        /// </summary>
        private void DisplayResults()
        {
            // If the group has no stored results, both panels end up hidden.
            cLabelPanel.Visibility = Visibility.Hidden;
            // A graph needs at least two results, the root plus one factor point; a factor group
            // with only its root falls through to the score label below.
            if (selectedGroup.HasFactors && app.Data.CurrentBaseline.FindResult(SelectedGroup.ID).Results.Count > 1)
            {
                int i = 0;
                // Sized for every result except the single root. For example, results root, "0.5",
                // "1" and "2" give factors {0.5, 1, 2} with their values, in result order.
                double[] factors = new double[app.Data.CurrentBaseline.FindResult(SelectedGroup.ID).Results.Count - 1];
                double[] values = new double[factors.Length];
                foreach (Result result in app.Data.CurrentBaseline.FindResult(SelectedGroup.ID).Results)
                {
                    if (!result.IsRoot)
                    {
                        // Each non-root Header holds its factor as a number with a period decimal
                        // separator, parsed the same way on any locale.
                        factors[i] = double.Parse(result.Header, System.Globalization.CultureInfo.InvariantCulture);
                        values[i] = result.Value;
                        i++;
                    }
                }

                cGraphPanel.Visibility = Visibility.Visible;

                EnumerableDataSource<double> xSource; // X Data Source
                EnumerableDataSource<double> ySource; // Y Data Source
                CompositeDataSource graphSource; // Combined X and Y Data Source

                // Pairs factors as X and values as Y into one point series for the plotter.
                xSource = factors.AsXDataSource();
                ySource = values.AsYDataSource();
                graphSource = xSource.Join(ySource);

                // Adds a crimson line of thickness 3 titled with the series name and unit; for
                // example, SeriesTitle "Speed" with Unit "MB/s" gives "Speed (MB/s)".
                plotter.AddLineGraph(graphSource, Colors.Crimson, 3, selectedGroup.SeriesTitle + " (" + selectedGroup.Unit + ")");
            }
            else if (app.Data.CurrentBaseline.FindResult(SelectedGroup.ID).Results.Count > 0)
            {
                cLabelPanel.Visibility = Visibility.Visible;
                cGraphPanel.Visibility = Visibility.Hidden;

                // A group without factors shows its root result as one score, rounded to 4
                // significant digits, the zero default of a group not yet run among them.
                cBigScoreLabel.Content = "Score: " + Format.FormatSigDigits(app.Data.CurrentBaseline.FindRootResult(SelectedGroup.ID).Value, 4) + " " + app.Data.CurrentBaseline.FindRootResult(SelectedGroup.ID).Unit;
            }
        }

        #region StartTest / Reporting

        // Notify
        public event PropertyChangedEventHandler PropertyChanged;

        // Start Test
        private void cStartTest_Click(object sender, RoutedEventArgs e)
        {
            // The same button starts a run when idle and, while one is active, asks it to cancel.
            if (op == null)
            {
                app.WriteLog("Starting new Advanced Test - " + selectedGroup.FullHeader);

                // The dispatcher runs just the selected group, NumPasses times.
                TestDispatcher dispatch = new TestDispatcher(app, new List<TestGroup>(new TestGroup[]{selectedGroup}));
                dispatch.NumberOfPasses = NumPasses;
                dispatch.TestDuration = TestDuration;
                // A group Duration of 10000, for example, replaces the 5000 default; zero or a
                // negative value keeps 5000.
                if (selectedGroup.Duration > 0) dispatch.TestDuration = selectedGroup.Duration;

                // Stored before the handlers are attached and Start is called, so the progress
                // properties read the new run from its first event.
                op = dispatch;
                
                op.ProgressChanged += new EventHandler(op_ProgressChanged);
                op.StatusChanged += new EventHandler(op_StatusChanged);
                op.Complete += new EventHandler(op_Complete);

                op.Start();
                // The button text and icon switch to Stop; op_Complete switches them back.
                cTxtTest.Content = "_Stop Test";
                ImageSourceConverter imageConvert = new ImageSourceConverter();
                cImgTest.Source = (ImageSource)imageConvert.ConvertFrom("pack://application:,,,/Resources;component/Images/Monitoring/StopLogging.png");
            }
            else
            {
                app.WriteLog("Cancel Advanced Test");
                // Cancelling only requests a stop; op stays set, and the button stays in Stop
                // mode, until Complete fires.
                op.CancelAsync();
            }
        }
        void op_StatusChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("CurrentTest");
        }
        void op_ProgressChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("Total");
            OnPropertyChanged("Current");
        }
        void op_Complete(object sender, EventArgs e)
        {
            app.WriteLog("Completed Advanced Test");

            // Cleared first, so the three refreshes below report the idle defaults and the next
            // click starts a new run.
            op = null;

            OnPropertyChanged("CurrentTest");
            OnPropertyChanged("Total");
            OnPropertyChanged("Current");

            // Moves the button reset and the redraw onto the window's dispatcher, so they run on
            // the UI thread no matter which thread raised Complete; the delegate ignores its
            // string argument.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<string>(delegate
            {
                cTxtTest.Content = "_Start Test";
                ImageSourceConverter imageConvert = new ImageSourceConverter();
                cImgTest.Source = (ImageSource)imageConvert.ConvertFrom("pack://application:,,,/Resources;component/Images/Monitoring/StartLogging.png");

                // Redraws the group's results; op is already null here, so SelectGroup has nothing
                // to cancel.
                SelectGroup(selectedGroup);
            }), "");
        }

        // On Notification
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
