/*
 * Main application window. It builds the top-level menu and toolbar from command objects, lets
 * plugins add to them, and keeps the visible controls in step with those commands. The constructor
 * creates the shared application object and loads plugins. Once the window has loaded, handlers
 * are attached by command ID and saved view state is restored. The license is then checked, and
 * either a batch script named by the first command-line argument runs or a one-shot timer starts
 * the trial and activation checks. Each menu item and toolbar button stores its command in Tag,
 * which the click, hover, focus and property-change handlers use to find the command again.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Jalrerel.PluginSDK;
using Jalrerel.AppDomain;
using NETXPF.Library;
using NETXPF.WPF;
using Cylerio.Support;
using Microsoft.VisualBasic.FileIO;

namespace Jalrerel
{
    public partial class MainWindow : Window, IJalrerelWindow
    {
        /// <summary>
        /// Top-level commands shown in the main menu; each entry's Commands become its submenu
        /// items.
        /// </summary>
        ObservableCollection<IJalrerelCommand> menuCommands;
        /// <summary>
        /// Commands shown on the toolbar, one button or separator per entry, in collection order.
        /// </summary>
        ObservableCollection<IJalrerelCommand> toolbarCommands;
        /// <summary>
        /// Static, so the static Application property can hand it out; each constructed window
        /// replaces it.
        /// </summary>
        static JalrerelApplication app;

        public MainWindow()
        {
            this.Icon = App.AppIcon;

            // Created before plugins load and stored on App, so code that reaches the application
            // through App during loading finds it.
            app = new JalrerelApplication(this);
            App.JalrerelApp = app;

            // Only the first argument is logged, and only when arguments exist.
            if (App.Args != null && App.Args.Length > 0) App.JalrerelApp.WriteLog("Command line: " + App.Args[0]);

            this.Closed += new EventHandler(MainWindow_Closed);

            app.LoadPlugins();

            // Both collections are filled before InitializeComponent and before plugins load, so
            // plugins can find the standard menus and add to them. Their CollectionChanged
            // handlers are attached only in Loaded, so changes made during construction trigger no
            // rebuild.
            menuCommands = new ObservableCollection<IJalrerelCommand>();
            menuCommands.Add(AppCommands.FileMenu);
            menuCommands.Add(AppCommands.ViewMenu);
            menuCommands.Add(AppCommands.ToolsMenu);
            menuCommands.Add(AppCommands.HelpMenu);

            toolbarCommands = new ObservableCollection<IJalrerelCommand>();
            toolbarCommands.Add(AppCommands.HelpButton);

            InitializeComponent();

            // Plugins have to be loaded after components are initialized
            PluginSDK.JalrerelPlugins.LoadAll(app);

            // Runs after plugins load, so the first menu and toolbar built include whatever
            // commands plugins added.
            InitializeCommands();
            this.Loaded += new RoutedEventHandler(MainWindow_Loaded);
            this.KeyDown += new System.Windows.Input.KeyEventHandler(MainWindow_KeyDown);

        }

        void MainWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Ctrl+F1 is tested first because the plain F1 test matches either way. Ctrl+F1 opens
            // Options; F1 alone opens help.
            if (e.Key == Key.F1 && (e.KeyboardDevice.Modifiers &
               ModifierKeys.Control) ==
               ModifierKeys.Control)
            {
                toolsOptions_Execute(sender, e);
            }
            else if (e.Key == Key.F1)
            {
                helpContents_Execute(sender, e);
            }
            // Every key press, F1 included, is then passed to subscribers, wrapped in the plugin
            // SDK's own event args.
            if (windowKeyDown != null)
            {
                PluginSDK.KeyEventArgs evt = new PluginSDK.KeyEventArgs();
                evt.WrappedEventArgs = e;
                windowKeyDown(sender, evt);
            }
        }

        /// <summary>
        /// Backing delegate for the public WindowKeyDown event; when it is null, MainWindow_KeyDown
        /// skips wrapping the event.
        /// </summary>
        private event PluginSDK.KeyEventHandler windowKeyDown;

        public event PluginSDK.KeyEventHandler WindowKeyDown
        {
            add { windowKeyDown += value; }
            remove { windowKeyDown -= value; }
        }

        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // From here on, any add, remove or replace in either collection rebuilds the whole
            // menu or toolbar.
            menuCommands.CollectionChanged += new NotifyCollectionChangedEventHandler(menuCommands_CollectionChanged);
            toolbarCommands.CollectionChanged += new NotifyCollectionChangedEventHandler(toolbarCommands_CollectionChanged);

            // Events for commands

            JalrerelCommand.Find(menuCommands, "fileExit").Execute += new EventHandler(fileExit_Execute);
            // Each handler is attached by looking the command up by ID in menuCommands, so each of
            // these IDs is expected to exist under the top-level menus.
            JalrerelCommand.Find(menuCommands, "viewToolbar").Execute += new EventHandler(viewToolbar_Execute);
            JalrerelCommand.Find(menuCommands, "viewStatusBar").Execute += new EventHandler(viewStatusBar_Execute);
            JalrerelCommand.Find(menuCommands, "helpAbout").Execute += new EventHandler(helpAbout_Execute);
            JalrerelCommand.Find(menuCommands, "toolsWMIExplorer").Execute += new EventHandler(toolsWMIExplorer_Execute);
            JalrerelCommand.Find(menuCommands, "toolsOptions").Execute += new EventHandler(toolsOptions_Execute);
            JalrerelCommand.Find(menuCommands, "helpOnline").Execute += new EventHandler(helpOnline_Execute);

            JalrerelCommand.Find(menuCommands, "helpUpdate").Execute += new EventHandler(helpUpdate_Execute);
            JalrerelCommand.Find(menuCommands, "toolsTransfer").Execute += new EventHandler(toolsTransfer_Execute);
            JalrerelCommand.Find(menuCommands, "helpHelpContents").Execute += new EventHandler(helpContents_Execute);
            JalrerelCommand.Find(menuCommands, "helpSupport").Execute += new EventHandler(helpSupport_Execute);
            JalrerelCommand.Find(menuCommands, "toolsActivate").Execute += new EventHandler(toolsActivate_Execute);
            JalrerelCommand.Find(menuCommands, "toolsDeactivate").Execute += new EventHandler(toolsDeactivate_Execute);
            JalrerelCommand.Find(menuCommands, "toolsOrderOnline").Execute += new EventHandler(toolsOrderOnline_Execute);
            (AppCommands.ViewMenu.Find("viewToolbar") as System.ComponentModel.INotifyPropertyChanged).PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(viewToolbarPropertyChanged);
            (AppCommands.ViewMenu.Find("viewStatusBar") as System.ComponentModel.INotifyPropertyChanged).PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(viewStatusBarPropertyChanged);

            // The property-change subscriptions just above come before Checked is restored from
            // saved state (default true). A restored value that changes Checked therefore reaches
            // viewStatusBar_Execute or viewToolbar_Execute and shows or hides the bar.
            AppCommands.ViewMenu.Find("viewStatusBar").Checked = (bool)app.GetState("StatusBarVisible", true);
            AppCommands.ViewMenu.Find("viewToolbar").Checked = (bool)app.GetState("ToolbarVisible", true);

            // Subscribed before any batch script runs below, so an Exit call in a script closes
            // this window.
            app.BatchCall += new Action<PluginSDK.Batch.Call>(app_BatchCall);

            // A beta build past its fixed cutoff tells the user and throws. Nothing after this in
            // Loaded runs: no license prompt, no script and no trial timer.
            if (app.Beta && DateTime.Now > new DateTime(2011, 1, 10))
            {
                app.Notify("This beta software has expired. Please go to www.vendor.example to download the final version.");
                throw new Exception("Beta version expired.");
            }

            // License agreement

            if (!PresentLicenseAgreement())
                return;

            // With arguments, the trial timer below is never started; the first argument is either
            // a help switch or the path of an XML batch script.
            if (App.Args.Length > 0)
            {
                // Stays null when the script can't be opened or parsed, which skips the run step
                // below.
                System.Collections.ObjectModel.ObservableCollection<PluginSDK.Batch.Call> cmds = null;
                // Any of the four help switches asks for a sample script through the batch
                // mechanism, then closes the window without reading a file.
                if (App.Args[0].Equals("-h") || App.Args[0].Equals("/h") || App.Args[0].Equals("/?") || App.Args[0].Equals("-?"))
                {
                    Application.InvokeBatchCall(new PluginSDK.Batch.Call { Command = "GenerateSampleScript" });
                    this.Close();
                    return;
                }
                // The stream is closed whether or not the script reads.
                try
                {
                    using (FileStream stream = File.OpenRead(App.Args[0]))
                    {
                        // The file must be an XML-serialized ObservableCollection of batch calls.
                        // DTD processing is prohibited and no resolver is set, so parsing fetches
                        // no external resources.
                        System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(System.Collections.ObjectModel.ObservableCollection<Jalrerel.PluginSDK.Batch.Call>));
                        System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings { DtdProcessing = System.Xml.DtdProcessing.Prohibit, XmlResolver = null };
                        cmds = (System.Collections.ObjectModel.ObservableCollection<Jalrerel.PluginSDK.Batch.Call>)serializer.Deserialize(System.Xml.XmlReader.Create(stream, settings));
                    }
                }
                catch (Exception ex)
                {
                    // The full exception goes to the log and a short message to the user; the
                    // window stays open.
                    Application.WriteLog(ex.ToString());
                    Application.Notify("Could not load batch script '" + App.Args[0] + "'. Check that the file exists and that it is formatted correctly. Error message: " + ex.Message);
                }

                if (cmds != null)
                {
                    // Calls run ordered by their Index property rather than by their position in
                    // the file, each passed to InvokeBatchCall in turn.
                    var sortedCalls = SortUtils.SortedArray(cmds, new SortUtils.PropertyComparer<PluginSDK.Batch.Call>("Index"));
                    foreach (PluginSDK.Batch.Call call in sortedCalls)
                        Application.InvokeBatchCall(call);
                }
            }
            else
            {
                // Without arguments, beta builds only show a notice; other builds start the trial
                // timer.
                if (app.Beta)
                {
                    app.Notify("This software is a beta (pre-release) version, for testing purposes only. It will expire on January 10, 2011. Do not use this software on a mission-critical machine.");
                }
                else
                {
                    // One-second timer. timer_Tick stops it on the first tick, so the trial and
                    // activation checks run once, about a second after loading.
                    var timer = new System.Windows.Threading.DispatcherTimer();
                    timer.Interval = new TimeSpan(0, 0, 1);

                    timer.Tick += new EventHandler(timer_Tick);
                    timer.Start();
                }
            }
        }

        /// <summary>
        /// Returns true when the license was already accepted or is accepted now. Acceptance is
        /// read back from saved state after the License dialog closes, so the dialog has to record
        /// it under LicenseAccepted. If it is still false, the window closes, the application shuts
        /// down, and false tells Loaded to stop.
        /// </summary>
        private bool PresentLicenseAgreement()
        {
            bool accepted = (bool)App.JalrerelApp.GetState("LicenseAccepted", false);

            if (!accepted)
            {
                App.JalrerelApp.WriteLog("Show license agreement");
                var lic = new License();
                lic.ShowDialog();

                accepted = (bool)App.JalrerelApp.GetState("LicenseAccepted", false);
                if (!accepted)
                {
                    App.JalrerelApp.WriteLog("License declined");
                    this.Close();
                    System.Windows.Application.Current.Shutdown();
                    return false;
                }
                App.JalrerelApp.WriteLog("License accepted");
            }
            return true;
        }

        /// <summary>
        /// Opens the ordering page through ProcessLaunch.Web; timer_Tick also calls this when the
        /// user chooses to order.
        /// </summary>
        void toolsOrderOnline_Execute(object sender, EventArgs e)
        {
            ProcessLaunch.Web("http://www.vendor.example/webapp");
        }

        /// <summary>
        /// Stopping the sender first makes this a one-shot handler. For a copy that isn't
        /// activated, the Trial dialog offers ordering or activation, and with an expired trial
        /// either route ends by closing the window unless activation succeeded. An activated copy,
        /// including one activated just now, gets a background activation check. Every non-beta run
        /// gets a background update check.
        /// </summary>
        void timer_Tick(object sender, EventArgs e)
        {
            (sender as System.Windows.Threading.DispatcherTimer).Stop();

            if (app.Beta)
                return;

            app.WriteLog("Inside trial timer");

            if (!app.IsActivated)
            {
                Trial trial = new Trial();
                trial.ShowDialog();
                if (trial.Result == TrialResult.Order)
                {
                    // Opening the order page unlocks nothing, so an expired trial still exits
                    // afterwards.
                    toolsOrderOnline_Execute(this, new EventArgs());

                    if (app.TrialExpired)
                    {
                        fileExit_Execute(this, new EventArgs());
                    }
                }

                if (trial.Result == TrialResult.Activate)
                {
                    // Shows the Activate dialog modally, so IsActivated below already reflects its
                    // outcome.
                    toolsActivate_Execute(this, new EventArgs());

                    if (app.TrialExpired && !app.IsActivated)
                    {
                        toolsOrderOnline_Execute(this, new EventArgs());
                        fileExit_Execute(this, new EventArgs());
                    }
                }
            }

            if (app.IsActivated)
            {
                app.WriteLog("Is activated. Let's check activation online...");
                app.BackgroundCheckActivation();
            }

            app.BackgroundCheckUpdates();
        }

        /// <summary>
        /// Refuses when not activated; otherwise deactivates and tells the user the copy is now a
        /// demo.
        /// </summary>
        void toolsDeactivate_Execute(object sender, EventArgs e)
        {
            if (!app.IsActivated)
            {
                app.Notify("This product is not activated.");
                return;
            }

            app.Deactivate();
            app.Notify("Deactivation was completed successfully. The product is now a demo version.");
        }

        /// <summary>
        /// Blocked when already activated or on a beta build. The dialog is modal, and
        /// activate_Closed does the actual activation when it closes.
        /// </summary>
        void toolsActivate_Execute(object sender, EventArgs e)
        {
            if (app.IsActivated)
            {
                app.Notify("This product is already activated.");
                return;
            }

            if (app.Beta)
            {
                app.Notify("This beta product does not have activation.");
                return;
            }

            Activate act = new Activate();
            act.Closed += new EventHandler(activate_Closed);
            act.ShowDialog();
        }

        void activate_Closed(object sender, EventArgs e)
        {

            // A null Key means the dialog closed without a key, so no activation is attempted.
            string key = (sender as Activate).Key;

            if (key == null)
                return;

            // app.Activate returns null on success; otherwise it returns error text, which is
            // shown to the user as the reason.
            string err = app.Activate(key);
            if (err == null)
            {
                app.Notify("Activation completed successfully. Your product is now unlocked." +
                    " If you need to move Cylerio Benchmarks to another PC, please Deactivate this copy first, unless you are licensed to use Cylerio Benchmarks on multiple PCs.");
            }
            else
            {
                app.Notify("Activation was unsuccessful. The reason: " + err);
            }
        }

        void helpSupport_Execute(object sender, EventArgs e)
        {
            ProcessLaunch.Web("http://www.vendor.example/article.aspx?name=support");
        }


#region IJalrerelWindow Members

        /// <summary>
        /// Beta and release builds open different help pages; plain F1 also lands here.
        /// </summary>
        void helpContents_Execute(object sender, EventArgs e)
        {
            if (App.JalrerelApp.Beta)
            {
                ProcessLaunch.Web("http://new.vendor.example/benchmarks/help_introduction.aspx");
            }
            else
            {
                ProcessLaunch.Web("http://www.vendor.example/benchmarks/help_introduction.aspx");
            }
        }

        /// <summary>
        /// Copies the program's own folder to a location the user picks. When TrialLock returns
        /// true, the method stops before any dialog. Otherwise an explanation is shown, then a
        /// folder browser rooted at the desktop, and Export runs only when the user confirms with
        /// OK.
        /// </summary>
        void toolsTransfer_Execute(object sender, EventArgs e)
        {
            App.JalrerelApp.WriteLog("We're going to make Cylerio Benchmarks portable!");

            if (app.TrialLock())
            {
                return;
            }

            App.JalrerelApp.Notify("Take Cylerio Benchmarks with you..." + Environment.NewLine + Environment.NewLine +
                "You can copy Cylerio Benchmarks to a USB key or any other location and run Cylerio Benchmarks from that location without installing it. All that is required is 100 MB of space at the target location. After files are transferred, you will be able to immediately start Cylerio Benchmarks from that location." + 
                    Environment.NewLine + Environment.NewLine + "Click OK to continue.");

            var dlg = new System.Windows.Forms.FolderBrowserDialog
            {
                Description = "Use the tree below to select a location where you wish to copy all Cylerio Benchmarks files. 100 MB of space is required. You can then start Cylerio Benchmarks by running 'Benchmarks.exe' from that location.",
                RootFolder = Environment.SpecialFolder.Desktop,
                ShowNewFolderButton = true
            };

            System.Windows.Forms.DialogResult result = dlg.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                Export(dlg.SelectedPath);
            }
        }

        /// <summary>
        /// Recursively copies every file and subdirectory of source into target, creating target
        /// when needed and overwriting files with the same name. Any exception is logged and shown
        /// and false is returned; whatever was copied before the failure stays in place.
        /// </summary>
        public bool CopyAll(DirectoryInfo source, DirectoryInfo target)
        {
            try
            {
                // Check if the target directory exists, if not, create it.
                if (Directory.Exists(target.FullName) == false)
                {
                    Directory.CreateDirectory(target.FullName);
                }

                // Copy each file into its new directory.
                foreach (FileInfo fi in source.GetFiles())
                {
                    fi.CopyTo(Path.Combine(target.ToString(), fi.Name), true);
                }

                // Copy each subdirectory using recursion.
                foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
                {
                    DirectoryInfo nextTargetSubDir = target.CreateSubdirectory(diSourceSubDir.Name);
                    // Each subdirectory is created under target first, then filled by the
                    // recursive call. That call's result isn't checked: a failure inside it is
                    // logged and shown there, and copying moves on to the next subdirectory.
                    CopyAll(diSourceSubDir, nextTargetSubDir);
                }
                return true;
            }
            catch (Exception ex)
            {
                App.JalrerelApp.WriteLog(ex.ToString());
                App.JalrerelApp.Notify("There is nothing more frustrating than an error when copying files. Yet this is exactly what has occurred. Check that you have enough free space (100 MB) at the target location and that the target location is not read-only. The error was: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Copies the folder holding the running executable into path. A write probe comes first;
        /// if it fails, the user is told and nothing is copied.
        /// </summary>
        void Export(string path)
        {
            App.JalrerelApp.WriteLog("Exporting program to " + path);
            try
            {
                // A test file shows that the path exists and can be written.
                File.WriteAllText(Path.Combine(path, "__cylerio_jalrerel_testfile1"), "Test");
                // The probe file is removed again, so a passing check leaves the target unchanged.
                File.Delete(Path.Combine(path, "__cylerio_jalrerel_testfile1"));
            }
            catch (Exception ex)
            {
                App.JalrerelApp.WriteLog("Path '" + path + "' is invalid. Right? Exception: " + ex.ToString());

                App.JalrerelApp.Notify("The target location '" + path + "' is invalid. Make sure you have write access to this location.");
                return;
            }
            try
            {
                // Visual Basic's FileSystem.CopyDirectory shows the system progress and conflict
                // dialogs, and cancelling throws. The catch below turns that into a message, so
                // the open-folder question is asked only after a full copy.
                FileSystem.CopyDirectory(Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName), path, UIOption.AllDialogs, UICancelOption.ThrowException); 

                if (App.JalrerelApp.NotifyAsk("Do you now wish to open the target location?"))
                {
                    // The folder path goes through ProcessLaunch.Web, the same call used for web
                    // pages.
                    ProcessLaunch.Web(path);
                }
            }
            catch (Exception ex)
            {
                App.JalrerelApp.Notify(ex.Message);
            }
        }

        void helpUpdate_Execute(object sender, EventArgs e)
        {
            // Runs the update check on request; timer_Tick uses BackgroundCheckUpdates instead.
            app.CheckUpdates(true);
        }

        void helpOnline_Execute(object sender, EventArgs e)
        {
            if (App.JalrerelApp.Beta)
            {
                ProcessLaunch.Web("http://new.vendor.example/benchmarks/community.aspx");
            }
            else
            {
                ProcessLaunch.Web("http://www.vendor.example/benchmarks/community.aspx");
            }
        }

        /// <summary>
        /// Only the Exit command is handled here; this window ignores every other batch command.
        /// </summary>
        void app_BatchCall(PluginSDK.Batch.Call obj)
        {
            if (obj.Command.Equals("Exit"))
            {
                Close();
            }
        }

        /// <summary>
        /// Modal; Ctrl+F1 also lands here.
        /// </summary>
        void toolsOptions_Execute(object sender, EventArgs e)
        {
            Options options = new Options();
            options.ShowDialog();
        }

        void toolsWMIExplorer_Execute(object sender, EventArgs e)
        {
            // ProcessLaunch.Start may return null, so the handle is released only when a process
            // came back. Close frees the handle and leaves the launched program running.
            System.Diagnostics.Process proc = ProcessLaunch.Start("WMIExplorer.exe");
            if (proc != null)
                proc.Close();
        }

        void helpAbout_Execute(object sender, EventArgs e)
        {
            About about = new About();
            about.ShowDialog();
        }

        /// <summary>
        /// Only changes to Checked matter. The command arrives as sender, and viewToolbar_Execute
        /// reads Checked from it.
        /// </summary>
        void viewToolbarPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Checked"))
            {
                viewToolbar_Execute(sender, e);
            }
        }

        void viewStatusBarPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Checked"))
            {
                viewStatusBar_Execute(sender, e);
            }
        }

        /// <summary>
        /// Plugins are unloaded while the application object still exists. App.JalrerelApp is cleared
        /// before app.Unload, so nothing reaches the application through App afterwards.
        /// </summary>
        void MainWindow_Closed(object sender, EventArgs e)
        {
            PluginSDK.JalrerelPlugins.UnloadAll();
            App.JalrerelApp = null;
            app.Unload();
        }

        /// <summary>
        /// Shows or hides the status bar from the command's Checked flag and saves the result as
        /// StatusBarVisible, which Loaded reads back on the next start.
        /// </summary>
        void viewStatusBar_Execute(object sender, EventArgs e)
        {
            mainStatusBar.Visibility = ((IJalrerelCommand)sender).Checked ? Visibility.Visible : Visibility.Collapsed;
            app.SetState("StatusBarVisible", mainStatusBar.Visibility == Visibility.Visible);
        }

        /// <summary>
        /// Same for the toolbar, saved as ToolbarVisible.
        /// </summary>
        void viewToolbar_Execute(object sender, EventArgs e)
        {
            mainToolbar.Visibility = ((IJalrerelCommand)sender).Checked ? Visibility.Visible : Visibility.Collapsed;
            app.SetState("ToolbarVisible", mainToolbar.Visibility == Visibility.Visible);
        }

        /// <summary>
        /// Closing raises Closed, which unloads the plugins and the application object.
        /// </summary>
        void fileExit_Execute(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Any change to the collection rebuilds every top-level menu from scratch, not just the
        /// changed entry.
        /// </summary>
        void menuCommands_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            PopulateMainMenu();
        }

        void toolbarCommands_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            PopulateToolbar();
        }

        public ObservableCollection<IJalrerelCommand> MenuCommands
        {
            get { return menuCommands; }
        }

        public ObservableCollection<IJalrerelCommand> ToolbarCommands
        {
            get { return toolbarCommands; }
        }

        /// <summary>
        /// Control currently hosted in the client area; null when the area is empty.
        /// </summary>
        System.Windows.UIElement clientControl = null;
        /// <summary>
        /// Setting this replaces whatever is in the client area, and null just empties it. A
        /// non-null value must be a UIElement, or the cast throws.
        /// </summary>
        public object ClientAreaControl
        {
            get { return clientControl; }
            set 
            {
                mainClientArea.Children.Clear();
                clientControl = (System.Windows.UIElement)value;
                if (value != null)
                {
                    mainClientArea.Children.Add(clientControl);
                }
            }
        }
        /// <summary>
        /// Hands plugins and batch code the application object held in the static field.
        /// </summary>
        public static IJalrerelApplication Application { get { return app; } }
        public string StatusBarText
        {
            // The status text lives in the mainStatusPanel label, which the hover and focus
            // handlers overwrite with command descriptions.
            get { return mainStatusPanel.Content.ToString(); }
            set { mainStatusPanel.Content = value; }
        }

#endregion

        /// <summary>
        /// Builds both bars once from the current collections; later rebuilds come from the
        /// CollectionChanged handlers.
        /// </summary>
        private void InitializeCommands()
        {
            PopulateMainMenu();
            PopulateToolbar();
        }

        /// <summary>
        /// Top-level items are built with isTopLevel true, which gives them plain string headers;
        /// their subitems are built recursively through PopulateMenu.
        /// </summary>
        void PopulateMainMenu()
        {
            mainMenu.Items.Clear();
            foreach (IJalrerelCommand cmd in menuCommands)
            {
                object item = CreateMenuItem(cmd, true);
                mainMenu.Items.Add(item);
            }
        }

        /// <summary>
        /// Each toolbar command becomes a button or separator, in collection order.
        /// </summary>
        void PopulateToolbar()
        {
            mainToolbar.Items.Clear();
            foreach (IJalrerelCommand cmd in toolbarCommands)
            {
                mainToolbar.Items.Add(CreateToolbarItem(cmd));
            }

            // So we don't need a status bar anymore
            mainToolbar.Items.Add(new Label());
        }

        /// <summary>
        /// Fills mi with one item per subcommand. CreateMenuItem calls back here for each item, so
        /// together they walk the whole command tree; a command without subcommands yields an empty
        /// submenu.
        /// </summary>
        void PopulateMenu(ItemsControl mi, IJalrerelCommand cmd)
        {
            mi.Items.Clear();
            foreach (IJalrerelCommand subCMD in cmd.Commands)
            {
                mi.Items.Add(CreateMenuItem(subCMD, false));
            }
        }

        /// <summary>
        /// Builds a button face in a horizontal panel. First comes a 32x32 image converted from
        /// cmd.ImageSource and styled by the ToolbarImageStyle resource. The title follows when
        /// ShowLabel is set, and a drop-down marker when the command has subcommands.
        /// </summary>
        object GetButtonContent(IJalrerelCommand cmd)
        {

            ImageSourceConverter conv = new ImageSourceConverter();

            Image img = new Image
            {
                Source = (ImageSource)conv.ConvertFrom(cmd.ImageSource),
                Height = 32,
                Width = 32,
                SnapsToDevicePixels = true
            };

            // This uses ToolbarImageStyle
            img.SetResourceReference(Image.StyleProperty, "ToolbarImageStyle");

            // NOTE use stackpanel if we want to add text label
            StackPanel panel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(6, 5, 6, 5)
            };
            panel.Children.Add(img);

            if (cmd.ShowLabel)
            {
                panel.Children.Add(new Label()
                {
                    Content = cmd.Title,
                    Padding = new Thickness(2),
                    VerticalAlignment = VerticalAlignment.Center,
                });
            }

            // A one-character label in the Webdings font marks buttons that open a drop-down of
            // subcommands.
            if (cmd.Commands.Count > 0)
            {
                // DropDown button
                panel.Children.Add(new Label()
                {
                    Content = "6",
                    Padding = new Thickness(2),
                    VerticalAlignment = VerticalAlignment.Center,
                    FontFamily = new FontFamily("Webdings")
                });
            }

            return panel;
        }

        /// <summary>
        /// Separator commands come back as a Separator. A command without subcommands becomes a
        /// ToggleButton when IsCheckBox is set, otherwise a Button. A command with subcommands
        /// becomes a DropDownButton whose context menu holds them. Every button then gets its
        /// tooltip, status-bar hover, enabled and visible state, the command in Tag, and a click
        /// handler.
        /// </summary>
        object CreateToolbarItem(IJalrerelCommand cmd)
        {
            if (cmd.IsSeparator)
            {
                Separator sep = new Separator
                {
                    SnapsToDevicePixels = true,
                    Margin = new Thickness(4),
                };
                return sep;
            }

            ButtonBase btn;
            if (cmd.Commands.Count <= 0)
            {
                if (cmd.IsCheckBox)
                {
                    btn = new ToggleButton
                    {
                        Content = GetButtonContent(cmd)
                    };
                    btn.SetResourceReference(Control.StyleProperty, "TBToggleButton");
                    (btn as ToggleButton).IsChecked = cmd.Checked;
                }
                else
                {
                    btn = new Button
                    {
                        Content = GetButtonContent(cmd)
                    };
                    btn.SetResourceReference(Control.StyleProperty, "TBButton");
                }
            }
            else
            {
                btn = new DropDownButton
                {
                    Content = GetButtonContent(cmd)
                };

                btn.SetResourceReference(Control.StyleProperty, "TBButtonToggle");

                ContextMenu ctx = new ContextMenu();
                PopulateMenu(ctx, cmd);

                // The drop-down menu is built once here; when this command changes,
                // cmd_PropertyChanged replaces the whole button.
                btn.SetValue(DropDownButton.DropDownProperty, ctx);
            }

            // Tooltip
            if (cmd.Description.Length > 0)
            {
                // Built only for a non-empty Description: a 48x48 image beside a bold title line
                // and the description. With Title "Help" and Shortcut "F1", the title line reads
                // "Help (F1)".
                ToolTip tt = new ToolTip();

                // Tooltip content
                StackPanel panel = new StackPanel();
                panel.Orientation = Orientation.Horizontal;
                panel.Margin = new Thickness(2);

                var imgConv = new ImageSourceConverter();

                panel.Children.Add(new Image
                {
                    Source = (ImageSource)imgConv.ConvertFrom(cmd.ImageSource),
                    SnapsToDevicePixels = true,
                    Height = 48,
                    Width = 48
                });

                DockPanel itemPanel = new DockPanel()
                {
                    Margin = new Thickness(12, 4, 2, 4)
                };

                Label item = new Label
                {
                    Content = cmd.Title,
                    FontWeight = FontWeights.Bold,
                };
                Label desc = new Label
                {
                    Content = cmd.Description
                };
                if (cmd.Shortcut.Length > 0)
                {
                    item.Content = cmd.Title + " (" + cmd.Shortcut + ")";
                }

                item.SetValue(DockPanel.DockProperty, Dock.Top);
                itemPanel.Children.Add(item);
                itemPanel.Children.Add(desc);

                panel.Children.Add(itemPanel);

                tt.Content = panel;
                tt.VerticalOffset = 10;
                tt.PlacementTarget = btn;
                tt.Placement = PlacementMode.Bottom;
                btn.ToolTip = tt;
            }

            btn.SnapsToDevicePixels = true;
            btn.MouseEnter += new MouseEventHandler(btn_MouseEnter);
            btn.MouseLeave += new MouseEventHandler(btn_MouseLeave);
            btn.IsEnabled = cmd.Enabled;
            btn.Visibility = cmd.Visible ? Visibility.Visible : Visibility.Collapsed;
            // Tag is the only link back from the button to its command, used by btn_Click,
            // btn_MouseEnter and cmd_PropertyChanged.
            btn.Tag = cmd;
            btn.Click += new RoutedEventHandler(btn_Click);

            (cmd as System.ComponentModel.INotifyPropertyChanged).PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(cmd_PropertyChanged);

            // The subscription just above means every later property change of this command
            // replaces this button through cmd_PropertyChanged.
            return btn;
        }

        /// <summary>
        /// Logs the command's ID, title and current time, skipping IDs that end in "Menu": fileExit
        /// is logged, but an ID such as viewMenu is not. If building the log line throws, only the
        /// ID goes to debug output.
        /// </summary>
        void cmd_Execute(object sender, EventArgs e)
        {
            try
            {
                if (!(sender as IJalrerelCommand).ID.EndsWith("Menu"))
                {
                    app.WriteLog(string.Format(
                        "CMD: {0} ({1}) at {2}",
                        (sender as IJalrerelCommand).ID,
                        (sender as IJalrerelCommand).Title,
                        DateTime.Now));
                }
            }
            catch (Exception)
            {
                System.Diagnostics.Debug.WriteLine((sender as IJalrerelCommand).ID);
            }
        }

        /// <summary>
        /// Clears the description that btn_MouseEnter showed.
        /// </summary>
        void btn_MouseLeave(object sender, MouseEventArgs e)
        {
            mainStatusPanel.Content = "";
        }

        /// <summary>
        /// Shows the hovered button's command description in the status bar; a button without a Tag
        /// leaves the text as it is.
        /// </summary>
        void btn_MouseEnter(object sender, MouseEventArgs e)
        {
            if ((sender as ButtonBase).Tag != null)
            {
                mainStatusPanel.Content = ((sender as ButtonBase).Tag as IJalrerelCommand).Description;
            }
        }

        /// <summary>
        /// Logs the command first, then runs it through DoExecute.
        /// </summary>
        void btn_Click(object sender, RoutedEventArgs e)
        {
            cmd_Execute((sender as ButtonBase).Tag, e);
            ((sender as ButtonBase).Tag as IJalrerelCommand).DoExecute();
        }

        /// <summary>
        /// Separator commands become a Separator, with zero margin and padding inside submenus.
        /// Anything else becomes a MenuItem carrying the command in Tag. Top-level items get the
        /// title as a plain string header; nested ones get a padded Label. The item is checked only
        /// when the command is both a checkbox and checked. It shows the shortcut as gesture text,
        /// gets a 16x16 icon when ImageSource is set, and is filled with its subcommands.
        /// </summary>
        object CreateMenuItem(IJalrerelCommand cmd, bool isTopLevel)
        {
            if (cmd.IsSeparator)
            {
                if (!isTopLevel)
                {
                    Separator sep = new Separator
                    {
                        SnapsToDevicePixels = true,
                        Margin = new Thickness(0),
                        Padding = new Thickness(0)
                    };
                    return sep;
                }
                else
                    return new Separator();
            }

            MenuItem mi = new MenuItem
            {
                SnapsToDevicePixels = true
            };
            mi.GotFocus += new RoutedEventHandler(mi_GotFocus);
            mi.LostFocus += new RoutedEventHandler(mi_LostFocus);
            mi.Click += new RoutedEventHandler(mi_Click);
            mi.Tag = cmd;
            if (!isTopLevel)
            {
                mi.Header = new Label
                {
                    Content = cmd.Title,
                    Margin = new Thickness(0),
                    Padding = new Thickness(3, 1, 3, 1),
                    VerticalAlignment = VerticalAlignment.Center
                };
            }
            else
            {
                mi.Header = cmd.Title;
            }
            mi.IsCheckable = cmd.IsCheckBox;
            mi.IsChecked = cmd.IsCheckBox && cmd.Checked;
            mi.IsEnabled = cmd.Enabled;
            // From here on, every change of IsEnabled, including one made by
            // RecursiveUpdateSearch, adjusts the icon's opacity.
            mi.IsEnabledChanged += new DependencyPropertyChangedEventHandler(mi_IsEnabledChanged);
            mi.Visibility = cmd.Visible ? Visibility.Visible : Visibility.Collapsed;
            if (cmd.Shortcut.Length > 0)
            {
                mi.InputGestureText = cmd.Shortcut;
            }
            if (cmd.ImageSource != null)
            {
                ImageSourceConverter conv = new ImageSourceConverter();
                mi.Icon = new Image
                {
                    Source = (ImageSource)conv.ConvertFrom(cmd.ImageSource),
                    SnapsToDevicePixels = true,
                    Height = 16,
                    Width = 16,
                };
            }

            // Recurses into subcommands before subscribing to this command, so nested items are
            // built and subscribed first.
            PopulateMenu(mi, cmd);

            (cmd as System.ComponentModel.INotifyPropertyChanged).PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(cmd_PropertyChanged);

            return mi;

        }

        /// <summary>
        /// MenuItem.Click bubbles, so clicking a nested item also runs this handler for each
        /// enclosing MenuItem, with that item's own command in Tag. The ID check in cmd_Execute
        /// keeps IDs ending in "Menu" out of the log.
        /// </summary>
        void mi_Click(object sender, RoutedEventArgs e)
        {
            cmd_Execute((sender as MenuItem).Tag, e);
            ((sender as MenuItem).Tag as IJalrerelCommand).DoExecute();
        }

        /// <summary>
        /// e.NewValue is the new IsEnabled value; menu icons here are set only as Image objects, so
        /// the cast holds.
        /// </summary>
        void mi_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((sender as MenuItem).Icon != null)
            {
                // Dimmed while disabled, whole again once enabled.
                ((sender as MenuItem).Icon as Image).Opacity = (bool)e.NewValue ? 1.0 : 0.5;
            }
        }

        /// <summary>
        /// Depth-first walk of a menu item and its descendants, looking for items whose Tag is this
        /// same command object. A matching item gets the changed property copied over; for example,
        /// an Enabled change sets IsEnabled, which fires mi_IsEnabledChanged and dims or restores
        /// the icon.
        /// </summary>
        void RecursiveUpdateSearch(MenuItem mi, IJalrerelCommand cmd, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (mi.Tag == cmd)
            {
                if (e.PropertyName.Equals("Title"))
                {
                    mi.Header = cmd.Title;
                }
                if (e.PropertyName.Equals("Enabled"))
                {
                    mi.IsEnabled = cmd.Enabled;
                }
                if (e.PropertyName.Equals("Visible"))
                {
                    mi.Visibility = cmd.Visible ? Visibility.Visible : Visibility.Collapsed;
                }
                if (e.PropertyName.Equals("Checked"))
                {
                    mi.IsChecked = cmd.Checked;
                }
                if (e.PropertyName.Equals("ImageSource"))
                {
                    if (cmd.ImageSource != null)
                    {
                        ImageSourceConverter conv = new ImageSourceConverter();
                        mi.Icon = new Image
                        {
                            Source = (ImageSource)conv.ConvertFrom(cmd.ImageSource),
                            SnapsToDevicePixels = true,
                            Height = 16,
                            Width = 16
                        };
                    }
                    else
                    {
                        mi.Icon = null;
                    }
                }
                // A Commands change rebuilds the matched item's children, which are fresh and need
                // no search. For any other property the search continues below, since the same
                // command may appear deeper.
                if (e.PropertyName.Equals("Commands"))
                {
                    PopulateMenu(mi, cmd);
                }
                else if (mi.Items != null)
                {
                    foreach (object subMI in mi.Items)
                    {
                        if (subMI is MenuItem)
                        {
                            RecursiveUpdateSearch((MenuItem)subMI, cmd, e);
                        }
                    }
                }
            }
            else
            {
                foreach (object subMI in mi.Items)
                {
                    if (subMI is MenuItem)
                    {
                        RecursiveUpdateSearch((MenuItem)subMI, cmd, e);
                    }
                }
            }
        }

        /// <summary>
        /// Runs for every property change of any command that has a menu item or button. Menu items
        /// are updated in place through RecursiveUpdateSearch over each top-level item. Toolbar
        /// buttons for the command are rebuilt and put back at the same index.
        /// </summary>
        void cmd_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Find menu item in hierarchy
            IJalrerelCommand cmd = sender as IJalrerelCommand;

            foreach (object subMI in mainMenu.Items)
            {
                if (subMI is MenuItem)
                {
                    MenuItem mi = (MenuItem)subMI;
                    RecursiveUpdateSearch(mi, cmd, e);
                }
            }

            // An indexed loop, because items are replaced during the loop. The trailing Label and
            // any separators aren't ButtonBase, so they are skipped.
            for (int i = 0; i < mainToolbar.Items.Count; ++i)
            {
                object mi = mainToolbar.Items[i];
                if (mi is ButtonBase)
                {
                    ButtonBase btn = (ButtonBase)mi;
                    if (btn.Tag == cmd)
                    {
                        (cmd as System.ComponentModel.INotifyPropertyChanged).PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(cmd_PropertyChanged);
                        // CreateToolbarItem attaches a new subscription, so detaching one first
                        // keeps the number of cmd_PropertyChanged subscriptions on this command
                        // from growing with each rebuild.
                        object item = CreateToolbarItem(cmd);
                        mainToolbar.Items[i] = item;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the description that mi_GotFocus showed.
        /// </summary>
        void mi_LostFocus(object sender, RoutedEventArgs e)
        {
            mainStatusPanel.Content = "";
        }

        /// <summary>
        /// Leaf items show their description in the status bar on focus; items that open a submenu
        /// leave the text unchanged.
        /// </summary>
        void mi_GotFocus(object sender, RoutedEventArgs e)
        {
            if ((sender as MenuItem).Tag != null)
            {
                if ((((sender as MenuItem).Tag as IJalrerelCommand).Commands.Count > 0))
                {

                }
                else
                {
                    mainStatusPanel.Content = ((sender as MenuItem).Tag as IJalrerelCommand).Description;
                }
            }
        }
    }
}
