/*
 * A WPF window that shows machine and per-process CPU and RAM usage, either live or from logged
 * snapshots on disk. The constructor builds the monitor, the history tree and the list columns.
 * Selecting the first tree node starts live monitoring, and its SnapshotChanged events are
 * marshalled to the UI thread and written into Processes and the usage bars. Selecting a logged
 * node stops live monitoring and reloads that snapshot from disk. RefreshTreeView also groups logs
 * by hour and ranks snapshots with high CPU or RAM, keeping the top ones for the saved summary
 * file. A separate external "SysMon" process is started, stopped and polled through the button and
 * a two-second timer, independently of the in-window monitor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Jalrerel.Monitor;
using Jalrerel.Monitor.Model;
using NETXPF.Library;

namespace Jalrerel.SysMonitor
{
    public sealed partial class MonitorWindow : Window, INotifyPropertyChanged
    {
        public MonitorWindow()
        {
            m_Monitor = new Jalrerel.Monitor.Monitor();
            // The collections must exist before RefreshTreeView and RefreshListView run below,
            // because those methods fill them.
            Processes = new ObservableCollection<ProcessDataItem>();
            TreeItems = new ObservableCollection<TreeViewItem>();
            this.Icon = BitmapFrame.Create(new Uri("pack://application:,,,/Monitor;component/Images/datasync.ico"));
            // InitializeComponent creates treeView, processListView and the status controls, so it
            // has to run before any of the refresh calls that touch them.
            InitializeComponent();
            this.DataContext = this;
            // Builds the tree from the log folder and selects the first node when nothing is
            // selected.
            RefreshTreeView();
            RefreshListView();
            this.Loaded += MonitorWindow_Loaded;
            this.Closing += MonitorWindow_Closing;
            // Subscribes only after the first tree build, so live snapshots arrive once the
            // window's collections are populated.
            m_Monitor.SnapshotChanged += m_Monitor_SnapshotChanged;
            SetStartStopButtons();
            m_Timer = new System.Windows.Threading.DispatcherTimer();
            // Every two seconds the tick re-reads whether the external process exists, so the
            // button follows a process started or ended outside this window.
            m_Timer.Interval = new TimeSpan(0, 0, 2);
            m_Timer.IsEnabled = true;
            m_Timer.Tick += m_Timer_Tick;
        }

        /// <summary>
        /// Header that currently carries the sort arrow; it stays null until the first sort, which
        /// is how InitSorting knows to apply a default.
        /// </summary>
        private GridViewColumnHeader listViewSortCol = null;
        private SortAdorner listViewSortAdorner = null;

        private Jalrerel.Monitor.Monitor m_Monitor;
        /// <summary>
        /// Snapshot currently shown, live or loaded. The summary file reads it, and RefreshTreeView
        /// compares its timestamp to reselect the same node after a rebuild.
        /// </summary>
        private Snapshot m_Snapshot;
        /// <summary>
        /// Header text of the last selected tree node. Together with m_Snapshot's timestamp, it
        /// picks out which rebuilt node to reselect.
        /// </summary>
        private string m_TreeViewItemSelected;
        /// <summary>
        /// Process id chosen in the list, kept across list rebuilds so that the same process is
        /// reselected; it starts as 0.
        /// </summary>
        private int m_SelectedProcessID;
        /// <summary>
        /// Highest CPU and RAM entries found during the last tree rebuild that had logs; each stays
        /// null when no snapshot reached its threshold.
        /// </summary>
        private SnapshotKey highestCpu;
        private SnapshotKey highestRam;
        private System.Windows.Threading.DispatcherTimer m_Timer;

        #region UI Properties

        public ObservableCollection<TreeViewItem> TreeItems { get; set; }
        public ObservableCollection<ProcessDataItem> Processes { get; set; }

        /// <summary>
        /// The setter also raises change events for the Height and Text properties, because those
        /// are derived from this value and have no setters of their own.
        /// </summary>
        public int CPUUsage
        {
            get { return this.InternalCpuUsage; }
            set
            {
                this.InternalCpuUsage = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("CPUUsage"));
                    PropertyChanged(this, new PropertyChangedEventArgs("CPUUsageHeight"));
                    PropertyChanged(this, new PropertyChangedEventArgs("CPUUsageText"));
                }
            }
        }

        public int RAMUsage
        {
            get { return this.InternalRamUsage; }
            set
            {
                this.InternalRamUsage = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("RAMUsage"));
                    PropertyChanged(this, new PropertyChangedEventArgs("RAMUsageHeight"));
                    PropertyChanged(this, new PropertyChangedEventArgs("RAMUsageText"));
                }
            }
        }

        public String CPUUsageText { get { return CPUUsage + "%"; } }
        public String RAMUsageText { get { return RAMUsage + "%"; } }
        /// <summary>
        /// Bar height is 1.5 units per percent in integer arithmetic, for example 37% gives 37 * 3
        /// / 2 = 55 and 100% gives 150.
        /// </summary>
        public int CPUUsageHeight { get { return CPUUsage * 3 / 2; } }
        public int RAMUsageHeight { get { return RAMUsage * 3 / 2; } }
        
        private int InternalCpuUsage { get; set; }
        private int InternalRamUsage { get; set; }

        #endregion

        #region UI events

        private void MonitorWindow_Closing(object sender, CancelEventArgs e)
        {
            // Unsubscribing before Stop means a snapshot raised during shutdown no longer reaches
            // this window; the external process is left running.
            m_Monitor.SnapshotChanged -= m_Monitor_SnapshotChanged;
            m_Monitor.Stop();
            m_Timer.Stop();
        }

        private void MonitorWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Sorting waits for Loaded because the headers have an adorner layer only once they
            // are in the visual tree; InitSorting returns early without one.
            InitSorting();
        }

        private void m_Timer_Tick(object sender, EventArgs e)
        {
            SetStartStopButtons();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void lv_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection, such as when Processes is cleared, leaves the remembered id
            // untouched so the row can be reselected after the rebuild.
            if (processListView.SelectedItem != null)
            {
                var item = (ProcessDataItem)processListView.SelectedItem;
                this.m_SelectedProcessID = item.ProcessId;
            }
        }

        private void ButtonStart_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the external process: it starts one when none is found and otherwise kills
            // every process with that name.
            if (!IsMonitorRunning())
            {
                // Close releases only this window's handle to the started process; the process
                // itself keeps running.
                Process p = ProcessLaunch.Start("SysMon.exe");
                if (p != null)
                    p.Close();

                SetStartStopButtons();
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("OK"));
                }
            }
            else
            {
                Process[] processes = Process.GetProcessesByName("SysMon");
                foreach (var proc in processes)
                {
                    proc.Kill();
                    // Waiting for exit means SetStartStopButtons below no longer finds the killed
                    // process and shows the start state.
                    proc.WaitForExit();
                    proc.Close();
                }
                SetStartStopButtons();
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("OK"));
                }
            }
        }

        private void buttonRefresh_Click(object sender, RoutedEventArgs e)
        {
            RefreshTreeView();
        }

        /// <summary>
        /// Save Snapshot data to a log file and Open it in Notepad
        /// </summary>
        private void buttonSaveAndOpenSnapshot_Click(object sender, RoutedEventArgs e)
        {
            // The summary goes to a fixed folder under local application data, which is created on
            // first use.
            string tempFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Realtime_Monitoring\";
            if (!Directory.Exists(tempFolder))
                Directory.CreateDirectory(tempFolder);
            
            // The file name is fixed, so each save overwrites the previous summary.
            StreamWriter sw = new StreamWriter(tempFolder + "SysMon.txt");

            sw.WriteLine("SYSMON RESUME");
            sw.WriteLine("");
            sw.WriteLine("Highest usage recorded");
            sw.WriteLine("----------------------");
            sw.WriteLine("");

            // These highest values come from the last RefreshTreeView, so they reflect the logs on
            // disk at that time and not the live data.
            if (highestCpu != null)
            {
                sw.WriteLine("  * High CPU = " + highestCpu.CPU.ToString("0.00") + "% at " + highestCpu.TimeStamp.ToLongTimeString() + ", " + highestCpu.TimeStamp.ToLongDateString());
            }
            if (highestRam != null)
            {
                sw.WriteLine("  * High RAM = " + highestRam.RAM.ToString("0.00") + "% at " + highestRam.TimeStamp.ToLongTimeString() + ", " + highestRam.TimeStamp.ToLongDateString());
            }
            sw.WriteLine();

            if (m_Snapshot != null)
            {
                sw.WriteLine("======================");
                sw.WriteLine("SNAPSHOT " + Environment.NewLine + m_Snapshot.TimeStamp.ToShortDateString() + "   " + m_Snapshot.TimeStamp.ToLongTimeString());
                sw.WriteLine();
                // The Global entity with id 0 carries machine-wide totals; the direct cast
                // requires the stored value to be a double.
                sw.WriteLine("  * Total CPU usage: " + ((double)m_Snapshot.Get(EntityType.Global, 0, "CPU")).ToString("0.00") + "%");
                sw.WriteLine("  * Total RAM usage: " + ((double)m_Snapshot.Get(EntityType.Global, 0, "RAM")).ToString("0.00") + "%");
                sw.WriteLine();
                sw.WriteLine("Processes");
                sw.WriteLine("  {0}", "Name".PadRight(40, ' '));
                // SortedArray yields a name-ordered sequence for the file, while the bound
                // Processes collection keeps its order.
                foreach (var p in SortUtils.SortedArray(Processes, new SortUtils.PropertyComparer<ProcessDataItem>("ProcessName")))
                {
                    sw.WriteLine("    {0} {1} {2} {3} {4}", p.ProcessName.PadRight(40, ' '), p.ProcessId, p.CPU, p.RAM, p.StartDate.ToShortDateString() + "   " + p.StartDate.ToShortTimeString());
                }
            }

            sw.WriteLine(@"CLOSE THIS TO CONTINUE TO MONITOR");
            // The writer is closed before the viewer is launched, so the opened file contains
            // every line written above.
            sw.Close();
            
            {
                // Opens the text file with whatever program the system associates with it.
                Process p = ProcessLaunch.Start(tempFolder + "SysMon.txt");
                if (p != null)
                    p.Close();
            }
        }

        private void ButtonClearLogs_Click(object sender, RoutedEventArgs e)
        {
            // No is the default answer, so pressing Enter does not delete anything.
            if (MessageBox.Show(this, @"Are you sure you want to delete all logs?", @"Confirm deletion", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                var settings = Jalrerel.Monitor.Monitor.LoadSysMonSettings();
                try
                {
                    LogBrowser.DeleteLogs(settings.LogPath);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, @"Attempt to delete logs failed because of " + ex.Message, @"Cannot Delete Logs", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                // Rebuilds the tree so that deleted logs disappear from it, even when the deletion
                // failed partway.
                buttonRefresh_Click(sender, e);
            }
        }

        private void ButtonHelp_Click(object sender, RoutedEventArgs e)
        {
            ProcessLaunch.Web(@"http://www.code.msdn.microsoft.com/datasync"); // go to datasync
        }

        #endregion

        #region Private methods

        public bool IsMonitorRunning()
        {
            // Counts any process with this name, whoever started it.
            return Process.GetProcessesByName("SysMon").Length > 0;
        }

        void m_Monitor_SnapshotChanged(object sender, EventArgs e)
        {
            // The event can arrive off the UI thread. Invoke runs the refresh on the dispatcher
            // and blocks until it finishes. The empty string only fills the Action<string>
            // parameter.
            this.Dispatcher.Invoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                new Action<string>(
                    this.RefreshCurrentSnapshot),
                    string.Empty);
        }

        private void RefreshCurrentSnapshot(string unused)
        {
            // Live data is applied only while the live node (always TreeItems[0]) is selected, so
            // a logged snapshot being viewed is not overwritten.
            if (TreeItems[0] == treeView.SelectedItem)
            {
                m_TreeViewItemSelected = ((TreeViewItem)treeView.SelectedItem).Header.ToString();
                m_Monitor_SnapshotChanged(m_Monitor.CurrentSnapshot);
            }
        }

        private void m_Monitor_SnapshotChanged(Snapshot snapshot)
        {
            this.m_Snapshot = snapshot;

            // The list is rebuilt from scratch, and the bars are zeroed so a snapshot without a
            // Global entity shows 0%.
            Processes.Clear();
            CPUUsage = 0;
            RAMUsage = 0;
            foreach (var entity in snapshot.Observations)
            {
                if (entity.Type == EntityType.Global)
                {
                    // Values are parsed from their string form and truncated, for example 37.8
                    // becomes 37.
                    CPUUsage = (int)double.Parse(entity.Properties["CPU"].ToString());
                    RAMUsage = (int)double.Parse(entity.Properties["RAM"].ToString());
                }
                else if (entity.Type == EntityType.Process)
                {
                    // Process entities without a CPU measurement are left out of the list
                    // entirely.
                    if (!(entity.Properties.ContainsKey("CPU")))
                        continue;

                    var item = new ProcessDataItem()
                    {
                        ProcessId = int.Parse(entity.ID),
                        ProcessName = entity.Name,
                        StartDate = (DateTime)entity.Properties["StartDate"],
                        CPU = (int)double.Parse(entity.Properties["CPU"].ToString()),
                        RAM = (int)double.Parse(entity.Properties["RAM"].ToString()),
                    };
                    this.Processes.Add(item);
                    // Reselects the row whose id matches the one remembered by
                    // lv_SelectionChanged.
                    if (item.ProcessId == this.m_SelectedProcessID)
                    {
                        this.processListView.SelectedItem = item;
                    }
                }
            }
        }

        private void InitSorting()
        {
            // Without an adorner layer on the first header, no default sort is applied.
            if (AdornerLayer.GetAdornerLayer((GridViewColumnHeader)((GridView)processListView.View).Columns[0].Header) == null)
                return;
            if (listViewSortCol == null)
            {
                // Two clicks on the first header: the first sets an Ascending arrow with Reversed
                // true, and the second toggles it to a Descending arrow with Reversed false.
                oHdr_Click(((GridView)processListView.View).Columns[0].Header, new RoutedEventArgs());
                oHdr_Click(((GridView)processListView.View).Columns[0].Header, new RoutedEventArgs());
            }
        }

        private void RefreshTreeView()
        {
            // Every node is recreated, so the previous selection survives only through the restore
            // checks below.
            TreeItems.Clear();
			
			var sysMonSettings = Jalrerel.Monitor.Monitor.LoadSysMonSettings();
			var logs = Jalrerel.Monitor.LogBrowser.GetLogs(sysMonSettings.LogPath);
			

            // Realtime statistical data
            {
                // The live node is always added first; other code treats TreeItems[0] as meaning
                // live monitoring.
                TreeItems.Add(new TreeViewItem { Header = "Monitored Datasync Service" });
            }
			
            // With no logs, the tree holds only the live node, and highestCpu/highestRam are not
            // reset.
            if (logs!=null && logs.Count > 0)
            {
				TreeItems.Add(new TreeViewItem { Header = @"Logged Statistical Data" });
                
                {
				
					// Logs are ordered newest first before grouping.
					Log[] sortedlogs = SortUtils.SortedArray(logs, new SortUtils.PropertyComparer<Log>("TimeStamp"){ Reversed=true});
					
					Dictionary<long, List<Log>> hours = new Dictionary<long, List<Log>>();
					foreach(var log in sortedlogs)
					{
						
						// The key is the log's date plus its whole hour, dropping minutes and
						// seconds. For example, 14:37:20 and 14:05:00 on the same day share the
						// 14:00 group.
						long Key = log.TimeStamp.Date.AddHours(log.TimeStamp.Hour).Ticks;
						if (!hours.ContainsKey(Key))
						{
							hours.Add(Key, new List<Log>(new Log[]{log}));
						}
						else
						{
							hours[Key].Add(log);
						}
					}
					
					List<SnapshotKey> snapshotKeys = new List<SnapshotKey>();  
					List<SnapshotKey> snapshotKeysRam = new List<SnapshotKey>();
					foreach(var hourKey in hours.Keys)
					{
					
					
						var time = new TreeViewItem { Header = new DateTime(hourKey).ToShortTimeString() };
						// Hour nodes go under the last top-level node, which at this point is the
						// logged-data node.
						TreeItems[TreeItems.Count - 1].Items.Add(time);

						foreach (var log in hours[hourKey])
						{
							var day = new TreeViewItem { Header = log.TimeStamp.ToShortDateString() + "   " + log.TimeStamp.ToShortTimeString() };
							time.Items.Add(day);

							// Each log's snapshots are loaded from disk here, so the time a
							// rebuild takes grows with the number of logs.
							Jalrerel.Monitor.Model.Log subLogs = Jalrerel.Monitor.LogBrowser.LoadSnapshots(sysMonSettings.LogPath, log.TimeStamp);
							foreach (var snapshot in subLogs.Snapshots)
							{
								double cpu = double.Parse(snapshot.Get(EntityType.Global, 0, "CPU").ToString());
								double ram = double.Parse(snapshot.Get(EntityType.Global, 0, "RAM").ToString());
								
								// A snapshot is listed as high CPU at 10% or more and as high RAM
								// at 45% or more; one snapshot can appear in both lists.
								if (cpu >= 10)
								{
									snapshotKeys.Add(new SnapshotKey() { CPU = cpu, RAM = ram, TimeStamp = snapshot.TimeStamp, LogTimeStamp = subLogs.TimeStamp });
								}
								
								if (ram >= 45)
								{
									snapshotKeysRam.Add(new SnapshotKey() {CPU = cpu, RAM = ram, TimeStamp = snapshot.TimeStamp, LogTimeStamp = subLogs.TimeStamp});
								}
								
								// The header shows only the second, for example "7 s". The Tag
								// keeps the snapshot and its log so that selecting the node can
								// reload it.
								var SubTime = new TreeViewItem { Header = snapshot.TimeStamp.Second.ToString() + " s" ,Tag = new Jalrerel.Monitor.LogBrowser.SnapshotTag(snapshot, subLogs)};
								day.Items.Add(SubTime);

								// If the selected snapshow is still present, select it once again
								if (m_Snapshot != null && snapshot.TimeStamp.Equals(m_Snapshot.TimeStamp) && SubTime.Header.ToString().Equals(m_TreeViewItemSelected))
								{
									// All ancestors are expanded so the restored selection is
									// visible.
									SubTime.IsSelected = true;
									day.IsExpanded = true;
									time.IsExpanded = true;
									TreeItems[TreeItems.Count - 1].IsExpanded = true;
								}

							}
						}
					}
					
					// This node is added only when logs exist, and from here TreeItems.Count - 1
					// refers to it.
					TreeItems.Add(new TreeViewItem { Header = @"Snapshot with high level of measurements" });
					// The highest values are cleared so that values from an earlier rebuild do not
					// remain when no snapshot crosses a threshold.
					highestCpu = null;
					highestRam = null;
                    // The two vars used to create the heighest CPU and RAM item subtrees
					TreeViewItem highCpu;
                    TreeViewItem highRam;
					if(snapshotKeys.Count > 0 )
                    {
					
						highCpu = new TreeViewItem { Header = @"Snapshot with high CPU usage" };
						// The keys are sorted by CPU, highest first, so the list shows the worst
						// snapshots at the top.
						SnapshotKey[] sortedKeys = SortUtils.SortedArray(snapshotKeys, new SortUtils.PropertyComparer<SnapshotKey>("CPU"){Reversed=true});
						TreeItems[TreeItems.Count-1].Items.Add(highCpu);
						foreach(var snapshot in sortedKeys)
						{
							// This Tag holds only the two timestamps; the snapshot is found on
							// disk again when the node is selected.
							var SubTime = new TreeViewItem { Header = snapshot.CPU.ToString("0.00") + "% - " + snapshot.TimeStamp.ToShortDateString() + "   " + snapshot.TimeStamp.ToShortTimeString(),Tag = new Jalrerel.Monitor.LogBrowser.SnapshotTag(snapshot.TimeStamp, snapshot.LogTimeStamp)};
							highCpu.Items.Add(SubTime);
							
							if( (m_Snapshot != null) && snapshot.TimeStamp.Equals(m_Snapshot.TimeStamp) && SubTime.Header.ToString().Equals(m_TreeViewItemSelected))
							{
								SubTime.IsSelected = true;
								highCpu.IsExpanded = true;
								TreeItems[TreeItems.Count-1].IsExpanded=true;
							}
							
							// The check runs after adding, so the list stops at 21 children.
							if(highCpu.Items.Count>20)
							{
								break;
							}
							
						}
						// Index 0 is the highest CPU value because the sort is reversed; Count > 0
						// guarantees the element exists.
						highestCpu = sortedKeys[0];
					}
					
					if(snapshotKeysRam.Count > 0 )
                    {
						highRam = new TreeViewItem { Header = @"Snapshot with high RAM usage"};
						// Same ranking as the CPU list, ordered by RAM.
						SnapshotKey[] sortedKeysRam = SortUtils.SortedArray(snapshotKeysRam, new SortUtils.PropertyComparer<SnapshotKey>("RAM"){Reversed=true});
						TreeItems[TreeItems.Count-1].Items.Add(highRam);
						foreach(var snapshot in sortedKeysRam)
						{
							var SubTime = new TreeViewItem { Header = snapshot.RAM.ToString("0.00") + "% - " + snapshot.TimeStamp.ToShortDateString() + "   " + snapshot.TimeStamp.ToShortTimeString(), Tag = new Jalrerel.Monitor.LogBrowser.SnapshotTag(snapshot.TimeStamp, snapshot.LogTimeStamp)};
							highRam.Items.Add(SubTime);
							
							if( (m_Snapshot != null) && snapshot.TimeStamp.Equals(m_Snapshot.TimeStamp) && SubTime.Header.ToString().Equals(m_TreeViewItemSelected))
							{
								SubTime.IsSelected = true;
								highRam.IsExpanded = true;
								TreeItems[TreeItems.Count-1].IsExpanded=true;
							}
							
							// As with CPU, at most 21 children are kept.
							if(highRam.Items.Count>20)
							{
								break;
							}
						}
						// The first element is the highest RAM entry, which the summary file
						// reports.
						highestRam = sortedKeysRam[0];
					}
                }
            }
			
			// When no old selection was restored, the live node is selected, which switches the
			// view back to live monitoring.
			if(treeView.SelectedItem == null)
			{
            // select the first node by default
				TreeItems[0].IsSelected = true;
			}
			
        }

        private void AddColumnHeader(GridView gv, string displayName, string bindingName, double width)
        {
            // Each header's Tag holds its own comparer for the bound property; oHdr_Click reads it
            // back and changes its Reversed flag.
            var column = new GridViewColumn()
            {
                Width = width,
                Header = new GridViewColumnHeader
                {
                    Content = displayName,
                    Tag = new SortUtils.PropertyComparer<ProcessDataItem>(bindingName),
                    Padding = new Thickness(6, 4, 8, 4)
                }
            };
            ((GridViewColumnHeader)column.Header).Click += oHdr_Click;
            // The cell template is built in code as a TextBlock whose Text is bound to the named
            // property of ProcessDataItem.
            column.CellTemplate = new DataTemplate();
            column.CellTemplate.VisualTree = new FrameworkElementFactory(typeof(TextBlock));
            column.CellTemplate.VisualTree.SetBinding(TextBlock.TextProperty,
                    new Binding(bindingName));
            gv.Columns.Add(column);
        }

        private void RefreshListView()
        {
            var gv = (GridView)processListView.View;
            // Clearing first prevents duplicate columns if this method runs again.
            gv.Columns.Clear();

            AddColumnHeader(gv, "Process Name", "ProcessName", 140);
            AddColumnHeader(gv, "Process Id", "ProcessId", 90);
            AddColumnHeader(gv, "CPU", "CPU", 90);
            AddColumnHeader(gv, "RAM", "RAM", 90);
            AddColumnHeader(gv, "Start Date", "StartDate", 140);
        }

        /// <summary>
        /// When the user selects a snapshot from the list of treeview
        /// nodes, we should react and refresh the UI accordingly.
        /// </summary>
        private void TreeView1_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The live node is compared by reference with TreeItems[0]; any other node switches to
            // logged data.
            if (TreeItems.Count > 0)
            {
                if (treeView.SelectedItem == TreeItems[0])
                {
                    // The "Monitored Datasync" node is selected -> realtime monitoring started
                    m_Monitor.Start();
                }
                else
                {
                    // A history node is selected -> stop realtime monitoring
                    m_Monitor.Stop();

                    // Clear UI while loading
                    m_Monitor_SnapshotChanged(new Snapshot());

                    // Hour, day and category nodes have no Tag, so selecting one leaves the list
                    // empty and the bars at zero.
                    if (treeView.SelectedItem != null && ((TreeViewItem)treeView.SelectedItem).Tag != null)
                    {
                        var snapshotTag = (Jalrerel.Monitor.LogBrowser.SnapshotTag)((TreeViewItem)treeView.SelectedItem).Tag;

                        // Remember this selection, so we can restore it later
                        m_TreeViewItemSelected = ((TreeViewItem)treeView.SelectedItem).Header.ToString();

                        // Load the selected snapshot: the snapshot file has a unique (embedded) timestamp
                        m_Monitor_SnapshotChanged(snapshotTag.LoadSnapshot(Jalrerel.Monitor.Monitor.LoadSysMonSettings().LogPath));
                    }
                }
            }
        }

        /// <summary>
        /// Sort ListView according to header selection
        /// </summary>
        private void oHdr_Click(object sender, RoutedEventArgs e)
        {
            var column = sender as GridViewColumnHeader;
            // Sorting goes through the default ListCollectionView of the list's ItemsSource via
            // CustomSort; the `as` cast yields null for views of any other type.
            var itemsSourceView = CollectionViewSource.GetDefaultView(processListView.ItemsSource) as ListCollectionView;
            // The comparer belongs to the header, so its Reversed setting persists between clicks
            // on that column.
            var comparer = (SortUtils.PropertyComparer<ProcessDataItem>)column.Tag;

            // Remove arrow from previously sorted header
            if (listViewSortCol != null)
            {
                AdornerLayer.GetAdornerLayer(listViewSortCol).Remove(listViewSortAdorner);
            }

            ListSortDirection newDir = ListSortDirection.Ascending;
            comparer.Reversed = true;
            // Only a repeat click on the same column with an Ascending arrow flips to Descending.
            // A first click, or a click on another column, always gives Ascending with Reversed
            // true.
            if (listViewSortCol == column && listViewSortAdorner.Direction == newDir)
            {
                newDir = ListSortDirection.Descending;
                comparer.Reversed = false;
            }

            // The new arrow and sort are applied only when the clicked header has an adorner
            // layer.
            if (column != null && AdornerLayer.GetAdornerLayer(column) != null)
            {
                listViewSortCol = column;
                listViewSortAdorner = new SortAdorner(listViewSortCol, newDir);
                AdornerLayer.GetAdornerLayer(listViewSortCol).Add(listViewSortAdorner);

                itemsSourceView.CustomSort = comparer;
                // Refresh reapplies the CustomSort to rows that are already displayed.
                processListView.Items.Refresh();
            }

        }

        private void SetStartStopButtons()
        {
            // The image and label show the action the button will perform, not the current state.
            if (IsMonitorRunning())
            {
                statusImage.Source = (ImageSource)((new ImageSourceConverter())).ConvertFrom(@"pack://application:,,,/Monitor;component/Images/stop.bmp");
                statusLabel.Content = "Stop monitoring";
            }
            else
            {
                statusImage.Source = (ImageSource)((new ImageSourceConverter())).ConvertFrom(@"pack://application:,,,/Monitor;component/Images/run.bmp");
                statusLabel.Content = "Start monitoring";
            }
        }

        #region Adorner class

        /// <summary>
        /// One row of the process list, holding CPU and RAM as truncated whole percentages.
        /// </summary>
        public class ProcessDataItem
        {
            public string ProcessName { get; set; }
            public int ProcessId { get; set; }
            public int RAM { get; set; }
            public int CPU { get; set; }
            public DateTime StartDate { get; set; }
        }

        /// <summary>
        /// Identifies a logged snapshot by its own timestamp and its log's timestamp, with the CPU
        /// and RAM values used for ranking.
        /// </summary>
        public class SnapshotKey
        {
            public double CPU { get; set; }
            public double RAM { get; set; }
            public DateTime TimeStamp { get; set; }
            public DateTime LogTimeStamp { get; set; }
        }


        /// <summary>
        /// Draws a small sort-direction triangle inside a column header.
        /// </summary>
        public class SortAdorner : Adorner
        {
            public SortAdorner(UIElement element, ListSortDirection dir) : base(element)
            {
                Direction = dir;
            }

            public ListSortDirection Direction
            {
                get;
                private set;
            }


            /// <summary>
            /// In path markup these draw a triangle 7 units wide and 4 high, pointing up for
            /// ascending and down for descending.
            /// </summary>
            private static readonly Geometry ascGeometry = Geometry.Parse("M 0 4 L 3.5 0 L 7 4 Z");
            private static readonly Geometry descGeometry = Geometry.Parse("M 0 0 L 3.5 4 L 7 0 Z");

            protected override void OnRender(DrawingContext drawingContext)
            {
                base.OnRender(drawingContext);

                // No arrow is drawn on headers narrower than 20 units.
                if (AdornedElement.RenderSize.Width < 20)
                {
                    return;
                }

                // Moves the triangle 15 units in from the header's right edge and centres it
                // vertically.
                drawingContext.PushTransform(
                new TranslateTransform(AdornedElement.RenderSize.Width - 15, (AdornedElement.RenderSize.Height - 5) / 2));

                // Fills the triangle with black at alpha 127, about half transparent, with no
                // outline.
                drawingContext.DrawGeometry(new SolidColorBrush(Color.FromArgb(127, 0, 0, 0)), null,
                    Direction == ListSortDirection.Ascending ? ascGeometry : descGeometry);
                drawingContext.Pop();
            }
        }

        #endregion

        #endregion
    }
}
