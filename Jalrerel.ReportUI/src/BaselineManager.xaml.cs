/*
 * Shows the baseline library from Plugin.Application.Data as a checklist, newest first, and lets
 * the user import baseline XML files, delete entries, clear the library or toggle whether each
 * baseline appears in the report. Every change goes through the shared BaselineLibrary, then
 * SaveLibrary persists it. Where the visible entries change, PopulateList rebuilds the
 * BaselineItem rows and re-syncs the Select All box. The 'Current' baseline is kept out of
 * deletion and clearing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Jalrerel.PluginSDK.DataModel;
using Jalrerel.ReportDomain;
using NETXPF.Library;
using Swf = System.Windows.Forms;

namespace Jalrerel.ReportUI
{
    public partial class BaselineManager : Window
    {
        /// <summary>
        /// Used as a modulus in cmLoad_Click, so the over-limit question comes back at every
        /// multiple of 50, not only once.
        /// </summary>
        private const int MaxBaselines = 50;

        public BaselineManager()
        {
            // The window icon is set before InitializeComponent, so it is already in place when
            // the XAML is built.
            Icon = System.Windows.Media.Imaging.BitmapFrame.Create(
                new Uri("pack://application:,,,/Resources;component/Images/Application/ApplicationMenu.png"));
            InitializeComponent();
            cmClose.Click += cmClose_Click;
            Loaded += BaselineManager_Loaded;
        }

        private void BaselineManager_Loaded(object sender, RoutedEventArgs e)
        {
            Plugin.Application.WriteLog("Loaded Baseline Manager");

            PopulateList();

            // When TrialLock returns true, the window closes right after the list has been filled.
            if (Plugin.Application.TrialLock())
                Close();
        }

        /// <summary>
        /// Predicate for TrueForAll in PopulateList: a row counts as selected when its library
        /// entry is marked ShowInReport.
        /// </summary>
        private bool IsSelectedBaseline(BaselineItem b)
        {
            return b.LibraryItem.ShowInReport;
        }

        private void PopulateList()
        {
            var list = new List<BaselineItem>();

            foreach (BaselineLibraryItem lib in Plugin.Application.Data.BaselineLibrary.Values)
            {
                // Each row copies display text out of the baseline's "Overview"/"System Summary"
                // info. Processor drops "(tm)", the OS drops "®" and "Microsoft ", and Summary3
                // joins memory and video card with "NVIDIA " and "ATI " removed, e.g. "8 GB" and
                // "GeForce GTX" give "8 GB RAM, GeForce GTX".
                list.Add(new BaselineItem()
                    {
                        DateStamp = lib.System.DateStamp,
                        FriendlyDate = lib.System.DateStamp.ToLongDateString(),
                        Name = lib.System.Name,
                        LibraryItem = lib,
                        Summary1 =
                            lib.System.FindSysInfo("Overview", "System Summary", 0, "Processor").Value.Replace(
                                "(tm)", ""),
                        Summary2 =
                            lib.System.FindSysInfo("Overview", "System Summary", 0, "Operating System").Value.Replace(
                                "®", "").Replace("Microsoft ", ""),
                        Summary3 =
                            lib.System.FindSysInfo("Overview", "System Summary", 0, "Memory").Value + " RAM, " +
                            lib.System.FindSysInfo("Overview", "System Summary", 0, "Video Card").Value.Replace("NVIDIA ", "").Replace("ATI ",
                                "")
                    });
            }

            // The comparer picks DateStamp by property name and Reversed makes the order
            // descending, so the newest baseline comes first. Renaming BaselineItem.DateStamp
            // would break this lookup.
            cList.ItemsSource =
                SortUtils.SortedArray(list, new SortUtils.PropertyComparer<BaselineItem> {Reversed = true, PropertyName = "DateStamp"});
            // TrueForAll returns true for an empty list, so an empty library shows Select All
            // ticked. The handlers are detached while IsChecked follows the list, so only the
            // user's own tick rewrites ShowInReport for every listed item.
            cSelectAll.Checked -= cSelectAll_Checked;
            cSelectAll.Unchecked -= cSelectAll_Unchecked;
            cSelectAll.IsChecked = list.TrueForAll(IsSelectedBaseline);
            cSelectAll.Checked += cSelectAll_Checked;
            cSelectAll.Unchecked += cSelectAll_Unchecked;
        }

        private void cmClose_Click(object sender, RoutedEventArgs e)
        {
            Plugin.Application.WriteLog("Closed Baseline Manager");

            Close();
        }

        private void cmLoad_Click(object sender, RoutedEventArgs e)
        {
            Plugin.Application.WriteLog("Load baselines from files...");

            var ofd = new Swf.OpenFileDialog();

            ofd.DefaultExt = "xml";
            ofd.CheckFileExists = true;
            ofd.CheckPathExists = true;
            // AutoUpgradeEnabled is set through reflection, and only when the running framework's
            // dialog type has that property.
            if (ofd.GetType().GetProperty("AutoUpgradeEnabled") != null)
                ofd.GetType().GetProperty("AutoUpgradeEnabled").SetValue(ofd, true, null);
            ofd.DereferenceLinks = true;
            ofd.Filter = "XML Results (*.xml)|*.xml|All Files (*.*)|*.*";
            ofd.RestoreDirectory = true;
            ofd.Multiselect = true;
            // The browser starts in a Library folder beside the running assembly.
            ofd.InitialDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\Library";
            ofd.Title = "Load Results";

            if (ofd.ShowDialog() == Swf.DialogResult.OK)
            {
                foreach (String file in ofd.FileNames)
                {
                    Plugin.Application.WriteLog("Add baseline to library - " + file);

                    Baseline sys;
                    // The file is read fully and closed before the duplicate check, so a file
                    // whose GUID is already in the library is still parsed and then skipped.
                    using (var xmlfile = File.OpenRead(file))
                        sys = BaselineLoader.LoadBaseline(xmlfile);

                    if (Plugin.Application.Data.BaselineLibrary.ContainsKey(sys.GUID))
                        continue;

                    // The question is asked only when the library already holds a nonzero multiple
                    // of MaxBaselines. At 50 entries, adding the 51st asks first, and at 49 it
                    // does not. Declining breaks out of the loop, so the remaining selected files
                    // are skipped, but files added earlier in this loop stay saved.
                    if ((Plugin.Application.Data.BaselineLibrary.Count % MaxBaselines) == 0 &&
                        Plugin.Application.Data.BaselineLibrary.Count > 0)
                    {
                        if (
                            !Plugin.Application.NotifyAsk(
                                string.Format(
                                    "You are about to exceed the recommended maximum of {0} systems allowed. Performance will be slow if you continue loading more systems. Continue?",
                                    MaxBaselines)))
                        {
                            break;
                        }
                    }

                    // New baselines start hidden from the report.
                    Plugin.Application.Data.BaselineLibrary.Add(sys.GUID, new BaselineLibraryItem
                        {
                            System = sys,
                            ShowInReport = false
                        });

                    // Saving and repopulating once per file keeps every import persisted even if a
                    // later file stops the loop.
                    Plugin.Application.Data.SaveLibrary();

                    PopulateList();
                }
            }
        }

        /// <summary>
        /// The handler does not change ShowInReport itself. It logs the entry's current flag and
        /// then saves the whole library.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            var item = (BaselineItem) ((CheckBox) sender).DataContext;
            var lib = item.LibraryItem;

            Plugin.Application.WriteLog("Show In Report = " + lib.ShowInReport + " for " + lib.System.Name);

            Plugin.Application.Data.SaveLibrary();
        }

        private void cmDelete_Click(object sender, RoutedEventArgs e)
        {
            var item = (BaselineItem) ((Button) sender).DataContext;
            var lib = item.LibraryItem;

            Plugin.Application.WriteLog("Delete baseline from library - " + lib.System.Name);

            // The match is by GUID against CurrentBaseline. The Current entry can only be hidden,
            // never removed.
            if (lib.System.GUID.Equals(Plugin.Application.Data.CurrentBaseline.GUID))
            {
                Plugin.Application.WriteLog("Cannot delete Current");

                MessageBox.Show(this, "You cannot remove the 'Current' system. The 'Current' system is special. To hide it, uncheck 'View in Report'.",
                    "Cylerio Benchmarks", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            Plugin.Application.Data.BaselineLibrary.Remove(lib.System.GUID);
            Plugin.Application.Data.SaveLibrary();
            PopulateList();
        }

        private void cmClear_Click(object sender, RoutedEventArgs e)
        {
            Plugin.Application.WriteLog("Clear baseline library");

            // The current entry is taken out before Clear and added back under its GUID, so
            // clearing leaves exactly one baseline.
            BaselineLibraryItem current = Plugin.Application.Data.BaselineLibrary[Plugin.Application.Data.CurrentBaseline.GUID];
            Plugin.Application.Data.BaselineLibrary.Clear();
            Plugin.Application.Data.BaselineLibrary.Add(current.System.GUID, current);
            Plugin.Application.Data.SaveLibrary();
            PopulateList();
        }

        private void cmPublish_Click(object sender, RoutedEventArgs e)
        {
            ProcessLaunch.Web("http://www.cylerio.com/benchmarks/publish_results.aspx");
        }

        private void cmOnline_Click(object sender, RoutedEventArgs e)
        {
            ProcessLaunch.Web("http://www.cylerio.com/benchmarks/resultbrowser.aspx");
        }

        private void cmHelp_Click(object sender, RoutedEventArgs e)
        {
            ProcessLaunch.Web("http://www.cylerio.com/benchmarks/help_comparing_results.aspx#context_help");
        }

        private void cSelectAll_Checked(object sender, RoutedEventArgs e)
        {
            // This goes over the rows currently bound to the list, which PopulateList keeps in
            // step with the library, and marks each one for the report.
            foreach (BaselineItem item in cList.ItemsSource)
            {
                item.LibraryItem.ShowInReport = true;
            }
            Plugin.Application.Data.SaveLibrary();
        }

        private void cSelectAll_Unchecked(object sender, RoutedEventArgs e)
        {
            foreach (BaselineItem item in cList.ItemsSource)
            {
                // Rows whose Name is exactly "Current" stay marked, so unticking Select All hides
                // every other baseline. PopulateList will then find the list not all selected only
                // if such a row exists.
                if (!item.Name.Equals("Current"))
                    item.LibraryItem.ShowInReport = false;
            }
            Plugin.Application.Data.SaveLibrary();
        }

        #region Nested type: BaselineItem

        /// <summary>
        /// The rows are bound by property name from the window's XAML, so these property names must
        /// stay as they are.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public class BaselineItem
        {
            public DateTime DateStamp { get; set; }
            public string FriendlyDate { get; set; }
            public string Name { get; set; }
            public string Summary1 { get; set; }
            public string Summary2 { get; set; }
            public string Summary3 { get; set; }
            /// <summary>
            /// This holds a reference to the library entry itself, so the checkbox handlers and
            /// Select All change the stored ShowInReport flag that SaveLibrary writes out.
            /// </summary>
            public BaselineLibraryItem LibraryItem { get; set; }
        }

        #endregion
    }
}
