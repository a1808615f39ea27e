/*
 * Hosts the audit tab: a tree of audit tests from the SDK, a sub-test list with an explanation
 * box, and a button that runs the selected test. Select and Refresh both go through
 * UpdateSelection, which reloads the tests, attaches the stored results of the chosen baseline,
 * restores the previous tree selection by key, and then calls cmTree_SelectedItemChanged directly
 * to rebuild the detail panes. The fields selectedGUID and selectedAuditTest carry the chosen
 * baseline and the selected test key across these reloads. The run button is enabled only when the
 * baseline on show is the current baseline, because run results are written into and saved on that
 * baseline.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalrerel.PluginSDK;
using Jalrerel.PluginSDK.Diagnostics;
using Jalrerel.PluginSDK.DataModel;
using Jalrerel.SDK;

namespace Jalrerel.ReportUI.XAML
{
    /// <summary>
    ///   Interaction logic for Audit.xaml</summary>
    public partial class Audit : UserControl, IReportViewer
    {
        #region Content Variables

        private const string DefaultAuditDesc = "Select a test from the above list to view additional tips here.";

        /// <summary>
        /// UniqueKey of the selected tree test, kept so the selection can be restored after the
        /// tree's items are replaced.
        /// </summary>
        private string selectedAuditTest = null;
        /// <summary>
        /// GUID of the baseline on show; null when nothing is selected, which keeps the detail
        /// panes empty and the run button disabled.
        /// </summary>
        private string selectedGUID = null;
        private bool isTabSelected;
        private ObservableCollection<AuditTest> tests;

        #endregion

        #region Constructor

        /// <summary>
        ///   Constructor</summary>
        public Audit()
        {
            InitializeComponent();

            Jalrerel.SDK.License.Activate("YOUR_SDK_LICENSE_KEY");

            this.tests = new ObservableCollection<AuditTest>(SDK.Audit.GetAllAuditTests());
            cmTree.SelectedItemChanged += cmTree_SelectedItemChanged;
            cmTree.ItemsSource = this.tests;
            cmDesc.Text = DefaultAuditDesc;
        }

        #endregion

        #region Class Methods

        /// <summary>
        ///   Update the selected audit test item</summary>
        /// <param name="guid">
        ///   GUID of the baseline to update with</param>
        private void UpdateSelection(string guid)
        {
            selectedGUID = guid;
            // Rebuilds the collection from a new GetAllAuditTests call before stored results are
            // attached.
            tests = new ObservableCollection<AuditTest>(SDK.Audit.GetAllAuditTests());
            // The handler is detached while the items are swapped, because it sets
            // selectedAuditTest to null whenever the tree has no selection, and the key is needed
            // further down to reselect the test.
            cmTree.SelectedItemChanged -= cmTree_SelectedItemChanged;
            cmTree.ItemsSource = this.tests;
            cmTree.SelectedItemChanged += cmTree_SelectedItemChanged;

            // Show header test results unless TrialExpired
            if (selectedGUID != null && !Plugin.Application.TrialExpired)
            {
                // Stored results are not attached when the trial has expired or no baseline is
                // chosen.
                Baseline baseline = Plugin.Application.Data.BaselineLibrary[selectedGUID].System;
                foreach (AuditTest test in tests)
                {
                    // The first result whose key matches the test wins; one level of sub-tests is
                    // matched below.
                    foreach (AuditTestResult atr in baseline.AuditResults)
                    {
                        if (atr.AuditTestKey.Equals(test.UniqueKey))
                        {
                            test.ExecuteResult = atr;
                            break;
                        }
                    }
                    foreach (AuditTest subTest in test.SubTests)
                    {
                        foreach (AuditTestResult atr in baseline.AuditResults)
                        {
                            if (atr.AuditTestKey.Equals(subTest.UniqueKey))
                            {
                                subTest.ExecuteResult = atr;
                                break;
                            }
                        }
                    }
                }
            }

            // Find the current selected item
            if (selectedAuditTest != null)
            {
                // Only top-level tests are searched for the saved key.
                foreach (AuditTest test in tests)
                {
                    if (test.UniqueKey.Equals(selectedAuditTest))
                    {
                        // ContainerFromItem returns null when no container has been generated for
                        // the item yet; then nothing is selected.
                        TreeViewItem tvi = (TreeViewItem)cmTree.ItemContainerGenerator.ContainerFromItem(test);
                        if (tvi != null)
                            tvi.IsSelected = true;
                        break;
                    }
                }
            }
            // Called directly with the same old and new item, since the handler was detached
            // during the swap, so the panes match the restored selection.
            cmTree_SelectedItemChanged(cmTree, new RoutedPropertyChangedEventArgs<Object>(cmTree.SelectedItem, cmTree.SelectedItem));
        }

        #endregion

        #region Public Methods and Properties
        // implements IReportViewer

        /// <summary>
        ///   Refreshes the Audit tests.<para>
        ///   Resets the selected GUID.</para></summary>
        /// <param name="report">
        ///   Report to base refresh on</param>
        public void Refresh(Report report)
        {
            // The report argument is not used; the tests are reloaded for the baseline already
            // chosen.
            UpdateSelection(selectedGUID);
        }

        /// <summary>
        ///   Element associated with the report viewer</summary>
        public UIElement Control
        {
            get { return this; }
        }

        /// <summary>
        ///   Determines what tab is selected</summary>
        public Boolean IsTabSelected
        {
            get { return isTabSelected; }
            set { isTabSelected = value; }
        }

        /// <summary>
        ///   Updates the selection upon object selection or de-selection</summary>
        /// <param name="bli">
        ///   Selected Baseline Library Item</param>
        public void Select(BaselineLibraryItem bli)
        {
            if (bli != null)
            {
                // A null item clears the chosen baseline, so the panes stay at their defaults.
                UpdateSelection(bli.System.GUID);
            }
            else
            {
                UpdateSelection(null);
            }
        }

        #endregion

        #region Event Handlers

        private void listDesc_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }

        /// <summary>
        ///   Updates the Explanation TextBlock with the selected item</summary>
        /// <param name="sender">
        ///   Event sender</param>
        /// <param name="e">
        ///   Args associated with the event</param>
        private void listDesc_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // listDesc holds the sub-tests of the selected tree test; with no sub-test selected
            // the default hint is shown.
            if (listDesc.SelectedItem == null)
            {
                cmDesc.Text = DefaultAuditDesc;
            }
            else
                cmDesc.Text = ((AuditTest)listDesc.SelectedItem).Explanation;
        }

        /// <summary>
        ///   Runs an Audit test upon button click</summary>
        /// <param name="sender">
        ///   Event sender</param>
        /// <param name="e">
        ///   Args associated with the event</param>
        private void cmRun_Click(object sender, RoutedEventArgs e)
        {
            // Disabled while running to block a second click, and re-enabled after the catch
            // block.
            cmRun.IsEnabled = false;
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                AuditTest test = (AuditTest)cmTree.SelectedItem;
                test.Execute(test);
                // Results are copied into the current baseline before it is saved, which is why
                // the run button is tied to that baseline.
                test.CopyResults(Plugin.Application.Data.CurrentBaseline);
                Plugin.Application.Data.SaveCurrentBaseline();
                // Refreshes the panes so the new result shows for the same selection.
                cmTree_SelectedItemChanged(cmTree, new RoutedPropertyChangedEventArgs<Object>(cmTree.SelectedItem, cmTree.SelectedItem));
            }
            catch (Exception ex)
            {
                // Any failure in execute, copy or save lands here; the cursor and button are still
                // restored below.
                MessageBox.Show("An error occurred while running the audit test: " + ex.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            Mouse.OverrideCursor = null;
            cmRun.IsEnabled = true;
        }

        /// <summary>
        ///   Selects the main test item whose sub tests we populate the Explanation for</summary>
        /// <param name="sender">
        ///   Event sender</param>
        /// <param name="e">
        ///   Args associated with the event</param>
        private void cmTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<Object> e)
        {
            // Every pane is reset first, so any path that stops early leaves the defaults and a
            // disabled run button.
            cmRun.IsEnabled = false;
            listDesc.ItemsSource = null;
            cmGrid.DataContext = null;
            cmDesc.Text = DefaultAuditDesc;
            selectedAuditTest = null;

            if (cmTree.SelectedItem != null)
            {
                selectedAuditTest = ((AuditTest)cmTree.SelectedItem).UniqueKey;
            }

            if (selectedGUID != null)
            {
                if (cmTree.SelectedItem != null)
                {
                    listDesc.ItemsSource = ((AuditTest)cmTree.SelectedItem).SubTests;
                    cmGrid.DataContext = cmTree.SelectedItem;
                    // Reference comparison: running is allowed only when the baseline on show is
                    // the current baseline.
                    if (Plugin.Application.Data.BaselineLibrary[selectedGUID].System == Plugin.Application.Data.CurrentBaseline)
                    {
                        cmRun.IsEnabled = true;
                    }
                }
            }
        }

        #endregion

    }
}
