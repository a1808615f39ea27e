/*
 * Shows a baseline's system information as a tree of topics, categories and optional per-instance
 * nodes beside a list of detail rows, and lets the user search and copy those rows. Select or
 * Refresh calls UpdateSelection, which rebuilds the tree from the baseline's SystemInfo items and
 * stores each category's item array in its node's Tag. Selecting a node raises routed Selected
 * events. clearList, sysinfo_Selected and summary_Selected handle them by narrowing the Tag data
 * and passing it to PopulateList. Search walks the tree in display order, selects the node holding
 * the next match, and keeps that match in findResult so PopulateList can highlight it once the
 * list is filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Jalrerel.PluginSDK.DataModel;
using NETXPF.Library;
using static NETXPF.Library.SortUtils;
using NETXPF.WPF;

namespace Jalrerel.ReportUI.XAML
{
    /// <summary>
    /// Interaction logic for SysInfo.xaml
    /// </summary>
    public partial class SysInfo : UserControl, IReportViewer
    {
        /// <summary>
        /// Set by the host through IsTabSelected; Select requests extended system information only
        /// while this is true.
        /// </summary>
        private bool isTabSelected;
       /// <summary>
       /// GUID of the baseline shown in the tree; null means nothing is shown. UpdateSelection
       /// compares against it to skip rebuilding the same baseline.
       /// </summary>
       private string selectedGUID = null;
        /// <summary>
        /// Search hit waiting to be highlighted. SelectResult sets it before changing the tree
        /// selection, and find_Selected clears it on the first non-null PopulateList.
        /// </summary>
        private SystemInfoItem findResult = null;
        /// <summary>
        /// Keeps SearchTextBox_Search from starting again while a search runs; each return after it
        /// is set resets it.
        /// </summary>
        private bool searchInProgress = false;
        /// <summary>
        /// Progress window for the extended system information request. It is non-null from
        /// creation until pw_Closed, which keeps Select from opening a second one.
        /// </summary>
        private ProgressWindow pw = null;

        public SysInfo()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Clears selectedGUID before passing the old value on, so UpdateSelection sees a change
        /// and rebuilds the same baseline instead of returning early.
        /// </summary>
        public void Refresh(Report report)
        {
            string oldguid = selectedGUID;
            selectedGUID = null;

            UpdateSelection(oldguid);
        }

        private void UpdateSelection(string guid)
        {
            // Returns when the GUID is unchanged. The null branch avoids calling Equals on null,
            // so a second null in a row does nothing.
            if (guid != null) { if(guid.Equals(selectedGUID)) return; }
            else { if(guid == selectedGUID) return; }
            selectedGUID = guid;

            // Tree and list are emptied first; with a null GUID they stay empty and the refresh
            // button keeps its previous visibility.
            cmTree.Items.Clear();
            PopulateList(null);

            if (selectedGUID != null)
            {
                // The refresh button is shown only while the selected baseline is the current one.
                if (guid.Equals(Plugin.Application.Data.CurrentBaseline.GUID))
                {btnRefresh.Visibility = System.Windows.Visibility.Visible;} 
                else
                {btnRefresh.Visibility = System.Windows.Visibility.Collapsed;}
                
                Baseline b = Plugin.Application.Data.BaselineLibrary[selectedGUID].System;
                // topics is keyed by topic name and categories by topic + "_" + category; both
                // only stop a topic or category from being built twice.
                Dictionary<string, TreeViewItem> topics = new Dictionary<string, TreeViewItem>();
                Dictionary<string, TreeViewItem> categories = new Dictionary<string, TreeViewItem>();

                TreeViewItem tiRoot, tiParent;
                string[] paths;
                object[] multiple;
                SystemInfoItem[] s;
                ObservableCollection<SystemInfoItem> all;

                //Fake the overview option
                tiRoot = new TreeViewItem() { Header = "Overview" };
                // A synthetic Overview topic with a System Summary child comes first. Its Tag
                // holds the whole SystemInfo collection, which summary_Selected narrows by
                // Category. Because "Overview" is registered in topics, data items whose Topic is
                // "Overview" are skipped by the loop below.
                tiParent = new TreeViewItem() { Header = "System Summary" };
                tiRoot.Items.Add(tiParent);

                topics.Add("Overview", tiRoot);
                tiRoot.Selected += new RoutedEventHandler(clearList);

                tiParent.Selected += new RoutedEventHandler(summary_Selected);
                tiParent.Tag = b.SystemInfo;
                categories.Add("Overview_System Summary", tiParent);

                cmTree.Items.Add(tiRoot);

                // Items are walked sorted by Topic, and a topic is built from its first item only;
                // later items of the same topic fail the ContainsKey check.
                foreach (SystemInfoItem item in SortUtils.SortedArray(b.SystemInfo, new PropertyComparer<SystemInfoItem>("Topic")))
                    {
                    if (!topics.ContainsKey(item.Topic))
                    {
                        tiParent = new TreeViewItem() { Header = item.Topic };
                        tiRoot = tiParent;
                        tiRoot.Selected += new RoutedEventHandler(clearList);

                        paths = new string[] { "Topic" };
                        multiple = new object[] {item.Topic};

                        // s holds this topic's items sorted by Category, and all is the same set,
                        // used as the source for the narrower lookups below.
                        s = SortUtils.SortedArray(b.SystemInfo, new NETXPF.Library.SortUtils.PropertyComparer<SystemInfoItem>("Category"), paths, multiple);
                        all = new ObservableCollection<SystemInfoItem>(new List<SystemInfoItem>(s));
                        foreach (SystemInfoItem sii in s)
                        {
                            if (!categories.ContainsKey(item.Topic + "_" + sii.Category))
                            {
                                TreeViewItem ti = new TreeViewItem() { Header = sii.Category };

                                // The labelled items name each instance: items with Header "Tag"
                                // first, then "Name", then "Caption". For example, a category with
                                // no Tag rows but two Name rows yields two labelled items.
                                paths = new string[] { "Topic", "Category", "Header" };
                                multiple = new object[] { item.Topic, sii.Category, "Tag" };
                                SystemInfoItem[] labelled = SortUtils.SortedArray(all, null, paths, multiple);
                                ObservableCollection<SystemInfoItem> sub = new ObservableCollection<SystemInfoItem>(new List<SystemInfoItem>(labelled));

                                if (sub.Count <= 0) {
                                    multiple[2] = "Name";
                                    labelled = SortUtils.SortedArray(all, null, paths, multiple);
                                    if (labelled.Length <= 0) {
                                        multiple[2] = "Caption";
                                        labelled = SortUtils.SortedArray(all, null, paths, multiple);
                                    }
                                    foreach (SystemInfoItem sii2 in labelled) { sub.Add(sii2); }
                                }

                                paths = new string[] { "Topic", "Category" };
                                multiple = new object[] { item.Topic, sii.Category };
                                // tag is every item of this topic and category. It becomes the
                                // category node's Tag, from which sysinfo_Selected and the search
                                // derive list contents.
                                SystemInfoItem[] tag = SortUtils.SortedArray(all, null, paths, multiple);

                                // Child instance nodes are made only when more than one labelled
                                // item exists. Each is titled with its Value and tagged with its
                                // Instance, and sysinfo_Selected narrows the parent's array by
                                // that Instance. With one labelled item the category stays a leaf.
                                if (sub.Count > 1)
                                {
                                    foreach (SystemInfoItem sii2 in SortUtils.SortedArray(sub, new NETXPF.Library.SortUtils.PropertyComparer<SystemInfoItem>("Value")))
                                    {
                                        TreeViewItem instanceNode = new TreeViewItem() { Header = sii2.Value };
                                        instanceNode.Tag = sii2.Instance;
                                        instanceNode.Selected += new RoutedEventHandler(sysinfo_Selected);

                                        ti.Items.Add(instanceNode);
                                    }
                                }

                                // A category with no Tag, Name or Caption item is left out of the
                                // tree but still recorded in categories. A category with children
                                // only clears the list when selected; a leaf shows its whole
                                // array.
                                if (sub.Count > 0) { 
                                    ti.Tag = tag;
                                    if (ti.Items.Count > 0) { ti.Selected += new RoutedEventHandler(clearList); }
                                    else { ti.Selected += new RoutedEventHandler(sysinfo_Selected); }
                                    tiParent.Items.Add(ti);
                                }
                                categories.Add(item.Topic + "_" + sii.Category, ti);
                            }
                        }
                        // The topic node is added after its categories, even when none of them
                        // qualified.
                        cmTree.Items.Add(tiParent);
                        topics.Add(item.Topic, tiParent);
                    }
                }
            }
        }

        /// <summary>
        /// Selected is a bubbling routed event, so this also runs on topic and category nodes when
        /// a descendant is selected. OriginalSource is the node actually selected. The list is
        /// cleared only if that node has no Tag or has children, so an instance node's bubbling
        /// event leaves alone the list its own handler filled.
        /// </summary>
        private void clearList(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource != null && e.OriginalSource is TreeViewItem)
            {
                TreeViewItem ti = e.OriginalSource as TreeViewItem;
                if (ti.Tag == null || ti.Items.Count > 0)
                {
                    PopulateList(null);
                }
            }
        }

        /// <summary>
        /// Runs on leaf categories and instance nodes. A leaf's Tag is the item array, which is
        /// shown whole. Otherwise the Tag is an Instance, and the parent category's array is
        /// narrowed to items with that Instance. Both results are sorted by Header, the same order
        /// the search walks.
        /// </summary>
        private void sysinfo_Selected(object sender, RoutedEventArgs e)
        {
            TreeViewItem ti = sender as TreeViewItem;
            PopulateList(null);
            if (ti != null)
            {
                SystemInfoItem[] s;
                ObservableCollection<SystemInfoItem> all;

                if (ti.Tag is SystemInfoItem[])
                {
                    s = (SystemInfoItem[])ti.Tag;
                    all = new ObservableCollection<SystemInfoItem>(new List<SystemInfoItem>(s));

                    s = SortUtils.SortedArray(all, new PropertyComparer<SystemInfoItem>("Header"));
                    PopulateList(s);
                }
                else
                {
                    TreeViewItem parent = (TreeViewItem)ti.Parent;
                    s = (SystemInfoItem[])parent.Tag;
                    all = new ObservableCollection<SystemInfoItem>(new List<SystemInfoItem>(s));

                    string[] paths = { "Instance" };
                    object[] multiple = { ti.Tag };

                    s = SortUtils.SortedArray(all, new PropertyComparer<SystemInfoItem>("Header"), paths, multiple);
                    PopulateList(s);
                }
            }
        }

        /// <summary>
        /// Binding null empties the list. For a real array, the list's first visual child is taken
        /// as a Decorator wrapping the ScrollViewer, which is scrolled to the top. Any pending
        /// search hit is then selected through find_Selected.
        /// </summary>
        private void PopulateList(SystemInfoItem[] array)
        {
            listDesc.ItemsSource = array;
            if (array != null)
            {
                DependencyObject d = VisualTreeHelper.GetChild(listDesc, 0);
                if (d != null)
                {
                    ScrollViewer sv = (((Decorator)d).Child) as ScrollViewer;
                    sv.ScrollToTop();
                }
                find_Selected(this, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// The Tag is the whole SystemInfo collection; only items whose Category is "System
        /// Summary" are shown, sorted by Header.
        /// </summary>
        private void summary_Selected(object sender, RoutedEventArgs e)
        {
            TreeViewItem ti = sender as TreeViewItem;
            if (ti != null)
            {
                ICollection<SystemInfoItem> items = (ICollection<SystemInfoItem>)ti.Tag;
                string[] paths = { "Category" };
                object[] multiple = { "System Summary" };

                PopulateList(SortUtils.SortedArray(items, new PropertyComparer<SystemInfoItem>("Header"), paths, multiple));
            }
        }

        #region properties
        /// <summary>
        /// The viewer hosts itself as its own UI element.
        /// </summary>
        public System.Windows.UIElement Control
        {
            get { return this; }
        }
        #endregion

        #region search stuff
        /// <summary>
        /// Finds the next match after the selected list row, continuing through later tree nodes
        /// and wrapping to the top once when nothing follows.
        /// </summary>
        private void SearchTextBox_Search(object sender, RoutedEventArgs e)
        {
            SearchTextBox stb = (SearchTextBox)sender;
            if (searchInProgress) return;
            searchInProgress = true;

            if (stb.Text == null || stb.Text.Length <= 0)
            {
                searchInProgress = false;
                return;
            }

            string search = stb.Text.ToLower();
            Plugin.Application.WriteLog("Search sysinfo for " + search);

            int index = -1;
            if (listDesc.SelectedItem != null)
            {
                index = listDesc.SelectedIndex;
            }

            // skipAheadTo counts items in tree order, and an item is tested only when the count
            // exceeds index. It starts far below any index and is set to 0 at the selected node,
            // so earlier nodes are passed over. For example, with index 2 in the selected node,
            // its rows 0 to 2 are skipped, row 3 is tested, and every row in later nodes is tested
            // too. With no selection it starts at 0 and everything is tested.
            int skipAheadTo = -9999999; //A high negative number that will never be reached.
            if (cmTree.SelectedItem == null || listDesc.Items.Count <= 0 || index == -1) //If we haven't even searched this topic yet.
            {
                skipAheadTo = 0; //Don't skip to the later items on this page.
            }

            foreach (TreeViewItem ti in cmTree.Items) //Search the categories
            {
                foreach (TreeViewItem tic in ti.Items) //Search the sub categories
                {
                    // Leaf categories are searched through their whole Tag array, sorted by Header
                    // as sysinfo_Selected shows them, so the counter matches list positions.
                    if (tic.Tag is SystemInfoItem[] && tic.Items.Count <= 0) //No sub categories, the tag contains a list of info.
                    {
                        SystemInfoItem[] infoArray = (SystemInfoItem[])tic.Tag;
                        ObservableCollection<SystemInfoItem> all = new ObservableCollection<SystemInfoItem>(new List<SystemInfoItem>(infoArray));
                        infoArray = SortUtils.SortedArray(all, new PropertyComparer<SystemInfoItem>("Header"));

                        if (tic.IsSelected) skipAheadTo = 0;
                        foreach (SystemInfoItem info in infoArray)
                        {
                            if (skipAheadTo > index)
                            {
                                // A match is a category name containing the text on its Caption
                                // row, or a header or value containing it, all compared in lower
                                // case.
                                if ((info.Category.ToLower().Contains(search) && info.Header.Equals("Caption")) || info.Header.ToLower().Contains(search) || info.Value.ToLower().Contains(search))
                                {
                                    SelectResult(info);
                                    searchInProgress = false;
                                    return;
                                }
                            }
                            skipAheadTo++;
                        }//Foreach info
                    }
                    else //Sub categories exist
                    {
                        // Categories with instance nodes are searched one instance at a time,
                        // narrowing the category's array by each instance's Tag as
                        // sysinfo_Selected does.
                        foreach (TreeViewItem tick in tic.Items) //Search the sub sub categories
                        {
                            SystemInfoItem[] infoArray = (SystemInfoItem[])tic.Tag;
                            ObservableCollection<SystemInfoItem> all = new ObservableCollection<SystemInfoItem>(new List<SystemInfoItem>(infoArray));

                            string[] paths = { "Instance" };
                            object[] multiple = { tick.Tag };
                            infoArray = SortUtils.SortedArray(all, new PropertyComparer<SystemInfoItem>("Header"), paths, multiple);
                            if (tick.IsSelected) skipAheadTo = 0;
                            foreach (SystemInfoItem info in infoArray)
                            {
                                if (skipAheadTo > index)
                                {
                                    if ((info.Category.ToLower().Contains(search) && info.Header.Equals("Caption")) || info.Header.ToLower().Contains(search) || info.Value.ToLower().Contains(search))
                                    {
                                        SelectResult(info);
                                        searchInProgress = false;
                                        return;
                                    }
                                }
                                skipAheadTo++;
                            }//Foreach info
                        }//Foreach sub-sub category
                    }
                }//Foreach sub category
            }//Foreach category

            // With no match after the selected row, clearing the selection makes index -1 on the
            // rerun, so the search restarts from the first node. The flag is reset first so the
            // guard lets the rerun through. With nothing selected, the whole tree was already
            // searched, so the user is told nothing matched.
            if (listDesc.SelectedItem != null)
            {
                listDesc.SelectedItem = null;
                searchInProgress = false;
                SearchTextBox_Search(sender, e);
            }
            else
            {
                Plugin.Application.Notify("No results were found for '" + search + "'.");
                searchInProgress = false;
            }
        } //end search stuff

        /// <summary>
        /// Checks only the direct children in tv, matching the header or the Tag's text; returns
        /// null when none match.
        /// </summary>
        private TreeViewItem FindInTreeView(string txt, ItemCollection tv)
        {
            foreach (TreeViewItem ti in tv)
            {
                if (ti.Header.Equals(txt) || (ti.Tag != null && ti.Tag.ToString().Equals(txt)))
                {
                    return ti;
                }
            }

            return null;
        }

        /// <summary>
        /// Selecting the topic first changes the tree selection, so the following category or
        /// instance selection raises Selected even if that node was already selected. Its handler
        /// then fills the list, and find_Selected highlights findResult, which is why findResult is
        /// set before any selection. Without an instance node, the match lives in a leaf category.
        /// </summary>
        private void SelectResult(SystemInfoItem item)
        {
            TreeViewItem topic = FindInTreeView(item.Topic, cmTree.Items);
            TreeViewItem category = FindInTreeView(item.Category, topic.Items);
            TreeViewItem instance = FindInTreeView(item.Instance.ToString(), category.Items);
            findResult = item;

            if (instance == null)
            {
                topic.IsSelected = true;
                category.IsSelected = true;

                topic.IsExpanded = true;
            }
            else
            {
                topic.IsSelected = true;
                instance.IsSelected = true;

                category.IsExpanded = true;
                topic.IsExpanded = true;
            }
        }

        /// <summary>
        /// Applies a pending search hit once and then forgets it, so later list fills select
        /// nothing.
        /// </summary>
        private void find_Selected(object sender, RoutedEventArgs e)
        {
            if (findResult != null)
            {
                listDesc.SelectedItem = findResult;
                listDesc.ScrollIntoView(findResult);
                findResult = null;
            }
        }

        /// <summary>
        /// Return and F3 both run the search, so repeated presses step to the next match.
        /// </summary>
        private void SearchTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.F3)
            {
                this.SearchTextBox_Search(sender, e);
            }
        }
        #endregion
        #region IReportViewer Members

        /// <summary>
        /// Plain flag set by the host; Select reads it.
        /// </summary>
        public bool IsTabSelected
        {
            get { return isTabSelected;}
            set { isTabSelected = value; }

        }
        #endregion

        /// <summary>
        /// For the live "Current" baseline on the visible tab, extended system information is
        /// requested once, between showing and closing a progress window. Closed is hooked before
        /// Close so that pw_Closed saves the library and releases pw. A null item clears the view.
        /// </summary>
        public void Select(BaselineLibraryItem bli)
        {
            if (bli != null)
            {
                if (this.IsTabSelected && bli.System.Name.Equals("Current"))
                {
                    if (!Plugin.Application.Data.IsExtendedSysInfoReady && pw == null)
                    {
                        pw = new ProgressWindow();
                        lock (pw)
                        {
                            pw.Show();
                            Plugin.Application.Data.RequestExtendedSysInfo();
                            pw.Closed += new EventHandler(pw_Closed);
                            pw.Close();
                        }
                    }
                }
                UpdateSelection(bli.System.GUID);
            }
            else
            {
                UpdateSelection(null);
            }
        }

        /// <summary>
        /// Saves the library after the extended request and clears pw so a later Select can request
        /// again.
        /// </summary>
        void pw_Closed(object sender, EventArgs e)
        {
            Plugin.Application.Data.SaveLibrary();
            pw = null;
        }

        /// <summary>
        /// The tooltip is a DockPanel whose children 0 and 2 are the header and description blocks.
        /// The description is looked up in the shown baseline's dictionary by topic, category and
        /// header. TryGetValue leaves desc null when the key is missing, which selects the fallback
        /// text.
        /// </summary>
        private void TextBlock_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            SystemInfoItem item = (SystemInfoItem)((TextBlock) sender).DataContext;
            DockPanel ToolTip = (DockPanel)((TextBlock)sender).ToolTip;
            TextBlock tbb = (TextBlock) ToolTip.Children[0];
            TextBlock tbd = (TextBlock) ToolTip.Children[2];
            
            string key = SystemInfoDictionary.BuildKey(item.Topic, item.Category, item.Header);
            string desc;
            Plugin.Application.Data.BaselineLibrary[selectedGUID].System.SystemInfoDictionary.TryGetValue(key, out desc);

            if (desc != null)
            {
                tbd.Text = desc;
                tbb.Text = item.Header;
            }
            else
            {
                tbd.Text = "Description is unavailable.";
                tbb.Text = item.Header;
            }
        }

        /// <summary>
        /// Uses a local window, so the pw field and its save-on-close step are not involved;
        /// RefreshSysInfo runs between showing and closing it.
        /// </summary>
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            ProgressWindow pw = new ProgressWindow();

            pw.Show();
            Plugin.Application.Data.RefreshSysInfo();
            pw.Close();
        }

        /// <summary>
        /// Writes each selected row as "Header: Value" on its own line, in SelectedItems order.
        /// </summary>
        private void CopyCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            StringBuilder sb = new StringBuilder();
            foreach (SystemInfoItem item in listDesc.SelectedItems)
            {
                sb.AppendFormat("{0}: {1}{2}", item.Header, item.Value, System.Environment.NewLine);
            }

            Clipboard.SetText(sb.ToString());
        }

        private void CopyCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void listDesc_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F3)
            {
                // F3 in the list continues the search with the search box's text, since
                // SearchTextBox_Search casts its sender to SearchTextBox.
                SearchTextBox_Search(searchBox, e);
            }
        }

        private void listDesc_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
    }
}
