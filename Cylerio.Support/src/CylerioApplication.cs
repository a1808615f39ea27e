/*
 * Runs the shared lifecycle of a WPF desktop app. Start creates the per-user folders under
 * LocalPath, opens the errors.txt log and counts trial runs, and Unload closes that log. Licence
 * data lives in a key/value store that GetState and SetState load lazily from the viewstate file
 * and rewrite in full on every change; IsActivated, the trial counters, Activate, Deactivate and
 * CheckActivation all use it. Update and licence checks reach the network asynchronously. Their
 * user messages go through Notify and NotifyAsk, which marshal onto MainWindow's dispatcher, so
 * MainWindow must be set to a Window before any message can be shown.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Net;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Serialization;
using System.IO.Compression;
using System.Runtime.Serialization.Formatters.Binary;

using NETXPF.Library;

namespace Cylerio.Support
{
    /// <summary>
    /// Derive from this base class to have your application handle overall Cylerio application lifecycles, logging and authentication.
    /// </summary>
    public class CylerioApplication
    {
        #region Variables

        /// <summary>
        /// Lazily loaded key/value store; it stays null until the first GetState or SetState call
        /// reads the viewstate file.
        /// </summary>
        private ViewState state;
        /// <summary>
        /// Opened by Start; while it is null, WriteLog does nothing.
        /// </summary>
        private StreamWriter log;

        private object mainWindow;

        private string product;
        private string productNamespace;
        private string appNamespace;
        private string assemblyPath;
        private bool beta;
        private bool isTrial;
        private int trialTotalRuns;
        private Version version;

        #endregion

        public CylerioApplication()
        {
            state = null;
        }

        /// <summary>
        /// True when the stored order id converts to a number above zero. Deactivate writes "0", so
        /// IsActivated then reads false. The lookup also stores the default "0" when the key is
        /// absent.
        /// </summary>
        public bool IsActivated
        {
            get
            {
                return Convert.ToInt64(GetState("oid", "0")) > 0;
            }
        }

        #region Check Updates / Activate

        /// <summary>
        /// Starts a download of the product's CurrentVersion.xml and returns at once; the handler
        /// below runs when the download ends. When verboseNotification is true, the user also hears
        /// about an up-to-date version and about failures, and the stored release date is ignored.
        /// When it is false, only a newer release that has not been offered before produces a
        /// prompt.
        /// </summary>
        public void CheckUpdates(bool verboseNotification)
        {
            WriteLog("OnCheckUpdates()");

            WebClient client = new WebClient();
            // Cancellation and Error are tested before Result is touched, because reading Result
            // of a failed download throws.
            client.DownloadStringCompleted += (sender, e) =>
                {
                    if (!e.Cancelled && e.Error == null && e.Result != null && e.Result.Length > 0)
                    {
                        WriteLog("DownloadStringCompleted");

                        try
                        {
                            // DTDs are refused and no resolver is set while the update description
                            // is read.
                            XmlReader reader = XmlReader.Create(new StringReader(e.Result), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });
                            XmlSerializer serializer = new XmlSerializer(typeof(Update));
                            Update update = (Update)serializer.Deserialize(reader);

                            WriteLog("ReleaseDate: " + update.ReleaseDate.ToShortDateString());

                            DateTime d = AssemblyUtils.RetrieveLinkerTimestamp(AssemblyPath);

                            // Release date of the last update that was offered. Storing it below
                            // stops later background checks from prompting again for the same
                            // release, even if the user declined.
                            DateTime latestRelease = (DateTime)GetState("release", DateTime.MinValue);

                            if (update.ReleaseDate > latestRelease || (bool)e.UserState)
                            {
                                // Only a strictly higher version is offered. A version string that
                                // Version cannot parse throws, and the catch below handles it.
                                if (new Version(update.Version) > CurrentVersion)
                                {
                                    // Recorded before the user is asked, so the answer does not
                                    // change it.
                                    SetState("release", update.ReleaseDate);
                                    if (NotifyAsk("A new update has been released." + Environment.NewLine + Environment.NewLine +
                                        update.ReleaseDate.ToShortDateString() + Environment.NewLine +
                                        "VERSION: " + update.Version + Environment.NewLine + Environment.NewLine +
                                        update.ReleaseNotes + Environment.NewLine + Environment.NewLine +
                                        "Do you wish to download the update?"))
                                    {
                                        ProcessLaunch.Web(update.URL);
                                    }
                                }
                                else if ((bool)e.UserState)
                                {
                                    Notify("You have the most recent version.");
                                }
                            }
                        }
                        catch (Exception x)
                        {
                            // Parse and compare failures are always logged but shown only for a
                            // check the user asked for.
                            if ((bool)e.UserState)
                                Notify("Unable to check for updates." + x.Message);
                            WriteLog(x.ToString());
                        }
                    }
                    else if (e.Error != null)
                    {
                        if ((bool)e.UserState)
                            Notify("Unable to check for updates." + e.Error.Message);
                        WriteLog(e.Error.ToString());
                    }
                };
            // The boolean travels as the download's UserState and is cast back in the handler
            // above.
            client.DownloadStringAsync(new Uri("https://cylerio.com/files/" + ProductNamespace + "/CurrentVersion.xml"), verboseNotification);
        }

        /// <summary>
        /// CheckUpdates only starts an asynchronous download, so the worker returns quickly. The
        /// try block covers exceptions raised while starting it; failures of the download itself
        /// are handled in CheckUpdates' callback.
        /// </summary>
        public void BackgroundCheckUpdates()
        {
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (sender, e) =>
                {
                    try
                    {
                        CheckUpdates(false);
                    }
                    catch (Exception x)
                    {
                        WriteLog(x.ToString());
                    }
                };
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Runs CheckActivation off the calling thread; any exception it throws is only logged.
        /// </summary>
        public void BackgroundCheckActivation()
        {
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (sender, e) =>
            {
                try
                {
                    CheckActivation();
                }
                catch (Exception x)
                {
                    WriteLog(x.ToString());
                }
            };
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Checks to see if the version of application has been superceeded or is about to expire.
        /// </summary>
        public void CheckActivation()
        {
            // A copy that is not activated has nothing to verify.
            if (!IsActivated)
                return;

            WriteLog("CheckActivation()");

            // Expirations are measured against this date, which AssemblyUtils takes from the
            // assembly at AssemblyPath.
            DateTime d = AssemblyUtils.RetrieveLinkerTimestamp(AssemblyPath);
            // Set by Activate. It is MinValue when no expiration was ever stored, and then the
            // first test below deactivates.
            DateTime exp = (DateTime)GetState("expiration", DateTime.MinValue);

            WriteLog("THIS VERSION: " + d.ToShortDateString());
            WriteLog("EXPIRES: " + exp.ToShortDateString());

            // A licence that ended before this date cannot run this build. The copy is deactivated
            // and the method stops without contacting the server.
            if (exp < d)
            {
                Deactivate();
                Notify("YOUR LICENSE HAS EXPIRED ON " + exp.ToShortDateString() + " AND EXPIRED THE COPY OF " + Product + ". PLEASE PURCHASE A VALID LICENSE KEY FROM CYLERIO.COM.");
                return;
            }
            else if (exp < DateTime.Now.AddDays(30))
            {
                // The about_to_expire flag makes the 30-day warning appear once; Activate and
                // Deactivate reset it. Example: with exp 12 days ahead, the first check shows "12
                // DAYS" and later checks show nothing. With less than one whole day left, Days is
                // 0 and no warning is shown or recorded.
                if (!(bool)GetState("about_to_expire", false))
                {
                    if ((exp - DateTime.Now).Days > 0)
                    {
                        SetState("about_to_expire", true);
                        Notify("PLEASE NOTE YOUR LICENSE WILL EXPIRE IN " + (exp - DateTime.Now).Days + " DAYS.");
                    }
                }

                // Past the expiration date but not before the build date, the copy keeps running;
                // preexpire_notify limits this notice to one showing.
                if (exp < DateTime.Now)
                {
                    if (exp >= d)
                        if (!(bool)GetState("preexpire_notify", false))
                        {
                            SetState("preexpire_notify", true);
                            Notify("THIS VERSION EXPIRED ON " + exp.ToShortDateString() + " AND PERFORMANCE MAY BE DEGRADED." +
                                " PLEASE VISIT CYLERIO.COM TO LEARN MORE ABOUT HOW TO RENEW.");
                        }
                }
            }

            // The server check runs after the local ones, and its answer arrives later through the
            // completion event.
            Cylerio.Support.api.CheckActivation ws = new Cylerio.Support.api.CheckActivation();
            ws.IsOrderValidCompleted += (sender2, e) =>
                {
                    try
                    {
                        WriteLog("CheckActivation: OnIsOrderValidCompleted()");
                        // Only a definite false from the server deactivates. Cancellations and
                        // errors leave the activation in place and are just logged.
                        if (!e.Cancelled && e.Error == null && e.Result == false)
                        {
                            WriteLog("NOT VALID!");
                            Deactivate();
                            // TrialRunsRemaining then reports TrialTotalRuns - (TrialTotalRuns -
                            // 3) = 3 runs left. Example: 30 total runs stores 27 and leaves 3.
                            SetState("runs", (TrialTotalRuns - 3).ToString());
                            Notify(string.Format("YOUR LICENSE HAS EXPIRED AND THE COPY OF {0} HAS BEEN DEACTIVATED. PLEASE PURCHASE A VALID LICENSE FROM CYLERIO.COM.", Product));
                            // Notify returns only after its message box is dismissed, so the
                            // window is asked to close after the user has read the message.
                            Process.GetCurrentProcess().CloseMainWindow();
                        }
                        if (e.Error != null)
                            WriteLog("CheckActivation: OnIsOrderValidCompleted() ERROR: " + e.Error.ToString());
                        WriteLog("CheckActivation: DONE()");
                    }
                    catch (Exception x)
                    {
                        WriteLog(x.ToString());
                    }
                };
            // The order id is stored as a string and converted back to the long the web method
            // takes.
            ws.IsOrderValidAsync(Convert.ToInt64(GetState("oid", "0").ToString()));
        }

        /// <summary>
        /// Clears the order id, so IsActivated turns false. It also sets the trial run count to
        /// zero and re-arms both one-time expiry notices.
        /// </summary>
        public void Deactivate()
        {
            SetState("oid", "0");
            SetState("runs", "0");
            SetState("about_to_expire", false);
            SetState("preexpire_notify", false);
        }

        /// <summary>
        /// Returns null if successful. If not, then will contain the error description.
        /// </summary>
        public string Activate(string key)
        {
            try
            {
                // Each non-null return is a message for the user; null means the licence was
                // stored.
                if (key == null || key.Length < 1)
                    return "Please enter your license code.";

                // After base64 decoding and two decryptions, the key holds a three-byte marker, a
                // 16-bit day count at offset 3 and a 64-bit order id at offset 5. Bad base64
                // raises FormatException and a failed decryption raises CryptographicException;
                // both are reported as an invalid code.
                byte[] content1 = Convert.FromBase64String(key);
                byte[] content2 = Encryption.Decrypt("LICENSE_PASSPHRASE_PLACEHOLDER", content1);
                // The second layer is keyed by ProductNamespace, which must match the namespace
                // the key was made for.
                byte[] content3 = Encryption.Decrypt(ProductNamespace, content2);

                if (content3[0] != 'X' || content3[1] != '*' || content3[2] != 'q')
                    return "Invalid License Code. Please enter your license code.";

                Int16 expirationDays = BitConverter.ToInt16(content3, 3);
                Int64 oid = BitConverter.ToInt64(content3, 5);

                DateTime d = AssemblyUtils.RetrieveLinkerTimestamp(this.AssemblyPath);

                // The expiration is a day count added to a fixed base date. Example:
                // expirationDays = 400 gives the base date plus 400 days. A key whose date falls
                // before the assembly date is refused without storing anything.
                DateTime expirationDate = new DateTime(2010, 1, 1).AddDays(expirationDays);
                if (expirationDate < d)
                    return "The actual version of this product expired on " + expirationDate.ToShortDateString() +
                        ". Please visit www.cylerio.com to purchase a new license.";

                // Nothing is written until every check has passed, so a rejected key leaves an
                // existing activation untouched.
                SetState("oid", oid.ToString());
                SetState("expiration", expirationDate);
                // A new licence re-arms both one-time expiry notices.
                SetState("about_to_expire", false);
                SetState("preexpire_notify", false);

                return null;
            }
            catch (CryptographicException)
            {
                return "Invalid License Code. Please enter your license code.";
            }
            catch (FormatException)
            {
                return "Invalid License Code. Please enter your license code.";
            }
        }

        #endregion

        #region Application Starting Helpers

        /// <summary>
        /// Runs threadProc with arguments p on the current thread. An exception it throws is
        /// rethrown inside a synchronous call on appDispatcher, so it surfaces on that dispatcher's
        /// thread.
        /// </summary>
        public static void ForwardThreadExceptions(Dispatcher appDispatcher, Delegate threadProc, params object[] p)
        {
            try
            {
                threadProc.DynamicInvoke(p);
            }
            catch (Exception x)
            {
                // The string.Empty argument only fills the Action<string> parameter.
                appDispatcher.Invoke(DispatcherPriority.Normal, (Action<string>)delegate { throw x; }, string.Empty);
            }
        }

        #endregion

        #region Exception Handler

        /// <summary>
        /// Last-resort handler. It logs x when an app is given and otherwise shows x in a message
        /// box. It then opens the error log, tells the user the application will close and kills
        /// the process, so it does not return normally.
        /// </summary>
        public static void HandleException(CylerioApplication app, Exception x)
        {
            string fileName = "errors.txt";

            if (app != null)
            {
                app.WriteLog("CAUGHT ERROR!");
                app.WriteLog(x.ToString());
                // Points at the log Start opened. Without an app, the relative errors.txt resolves
                // against the current directory.
                fileName = app.LocalPath + @"\errors.txt";
            }
            else
            {
                MessageBox.Show(x.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // The result is null-checked before use. Close releases this process's handle on the
            // viewer, not the viewer itself.
            Process errorLog = ProcessLaunch.Start(fileName);
            if (errorLog != null)
                errorLog.Close();

            MessageBox.Show("The application has experienced an error and was unable to continue."
                + Environment.NewLine +
                "Please try restarting."
                + Environment.NewLine + Environment.NewLine + 
                "Please review the error log for more information. This is a full copy of the system diagnostics. It contains " +
                    "when the error occured and at what point in the application. Send this to our support team for review and " +
                    "we are happy to assist you."
                + Environment.NewLine + Environment.NewLine +
                "THE APPLICATION WILL NOW CLOSE. PLEASE RESTART FOR CONTINUED OPERATION.",
                "Unhandled Application Error", MessageBoxButton.OK, MessageBoxImage.Error);

            // Kill ends the process at once, so Unload does not run.
            Process.GetCurrentProcess().Kill();
        }

        #endregion

        #region Application Starting

        /// <summary>
        /// Must run before anything is logged. It makes sure LocalPath and its recent_files,
        /// backup_files and Temp subfolders exist, then opens the log. CreateDirectory also creates
        /// missing parents, such as the product folder when IncludeVersionInAppPath adds a version
        /// level.
        /// </summary>
        public void Start()
        {
            //-> Check/Create folders
            if (!Directory.Exists(this.LocalPath))
                Directory.CreateDirectory(this.LocalPath);
            if (!Directory.Exists(this.LocalPath + @"\recent_files"))
                Directory.CreateDirectory(this.LocalPath + @"\recent_files");
            if (!Directory.Exists(this.LocalPath + @"\backup_files"))
                Directory.CreateDirectory(this.LocalPath + @"\backup_files");
            if (!Directory.Exists(this.LocalPath + @"\Temp"))
                Directory.CreateDirectory(this.LocalPath + @"\Temp");

            //-> Log
            try
            {
                // Opening the path this way overwrites errors.txt, so the log holds only the
                // current session. AutoFlush keeps the file current for HandleException, which
                // opens it while the app is still running.
                this.log = new StreamWriter(LocalPath + @"\errors.txt");
                this.log.AutoFlush = true;
                this.log.WriteLine();
                this.log.WriteLine("TIMESTAMP, OS VERSION, ProcessorCount, Runtime, CurrDir");
                this.log.WriteLine();
                this.log.WriteLine("=====" + Product + ", " + CurrentVersion + ", " + Beta + ", " + IsActivated + "=====");
                this.log.WriteLine("\t" + "------" + DateTime.Now + "------");
                this.log.WriteLine("\t" + Environment.OSVersion + ", " + Environment.ProcessorCount + ", " + Environment.Version + ", " + Environment.CurrentDirectory);

                // Each start of a trial copy adds one to the stored run count, which
                // TrialRunsRemaining subtracts from TrialTotalRuns. The count is kept as a string.
                if (IsTrial)
                {
                    SetState("runs", (int.Parse(GetState("runs", "0").ToString()) + 1).ToString());
                }
            }
            catch (Exception)
            {
                // Any failure in the block above, whether opening the log or saving the run count,
                // is reported as a read-only disk, and the process is killed.
                MessageBox.Show(string.Format("You can not run {0} from a read-only memory device / disk.", Product),
                    string.Format("{0}", Product), MessageBoxButton.OK, MessageBoxImage.Information);
                Process.GetCurrentProcess().Kill();
            }
        }

        /// <summary>
        /// Dispatcher-side half of Notify(string): p[0] is the message, shown modally over
        /// MainWindow.
        /// </summary>
        private void Notify(object[] p)
        {
            MessageBox.Show((Window)MainWindow, p[0].ToString(), string.Format("{0}", Product), MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Dispatcher-side half of NotifyAsk(string). It writes whether OK was pressed into p[1],
        /// the array the caller still holds.
        /// </summary>
        private void NotifyAsk(object[] p)
        {
            MessageBoxResult r = MessageBox.Show((Window)MainWindow, p[0].ToString(), string.Format("{0}", Product), MessageBoxButton.OKCancel, MessageBoxImage.Information);
            p[1] = r == MessageBoxResult.OK;
        }

        /// <summary>
        /// A null MainWindow makes this throw NullReferenceException; a MainWindow that is not a
        /// Window makes it throw InvalidCastException.
        /// </summary>
        private Dispatcher getDispatcher()
        {
            return ((Window)MainWindow).Dispatcher;
        }

        /// <summary>
        /// Held as object, but Notify, NotifyAsk and getDispatcher cast it to Window, so it must be
        /// one.
        /// </summary>
        public object MainWindow { get { return this.mainWindow; } set { this.mainWindow = value; } }

        public string Product { get { return this.product; } set { this.product = value; } }

        public string ProductNamespace { get { return this.productNamespace; } set { this.productNamespace = value; } }

        public string Namespace { get { return this.appNamespace; } set { this.appNamespace = value; } }

        public string AssemblyPath { get { return this.assemblyPath; } set { this.assemblyPath = value; } }

        public StreamWriter Log { get { return this.log; } }

        #endregion

        #region Logging/Notification/Command Function Wrapper

        /// <summary>
        /// Logs the method's name, then runs d synchronously on MainWindow's dispatcher thread.
        /// </summary>
        public void Invoke(ThreadStart d)
        {
            WriteLog("Invoke(): " + d.Method.Name);
            getDispatcher().Invoke(DispatcherPriority.Normal, d);
        }

        public void Notify(string message)
        {
            WriteLog("NOTIFY: " + message);
            // The array lets one MessageHandler signature serve both calls. The (object) cast
            // makes the array reach the handler as its single argument rather than being spread
            // out as several arguments.
            object[] rt = new object[] { message };
            ((Window)MainWindow).Dispatcher.Invoke(DispatcherPriority.Normal, new MessageHandler(Notify), (object)rt);
        }

        public bool NotifyAsk(string message)
        {
            WriteLog("ASK: " + message);
            // Slot 1 starts false and receives the answer. Dispatcher.Invoke is synchronous, so
            // the slot is filled by the time it is read below.
            object[] rt = new object[] { message, false };
            ((Window)MainWindow).Dispatcher.Invoke(DispatcherPriority.Normal, new MessageHandler(NotifyAsk), (object)rt);
            return (bool)rt[1];
        }

        /// <summary>
        /// Skips messages until Start has opened the log.
        /// </summary>
        public void WriteLog(string message)
        {
            if (log != null && log.BaseStream.CanWrite)
                log.WriteLine(DateTime.Now.ToLongTimeString() + " " + message);
        }

        /// <summary>
        /// Requires Start to have run, because log is null otherwise.
        /// </summary>
        public void Unload()
        {
            log.WriteLine(@"------------------------CLOSED " + DateTime.Now + " ------");
            log.Flush();
            log.Close();
        }

        #endregion

        #region Persistent Per-User State

        public bool Beta { get { return this.beta; } set { this.beta = value; } }

        public bool IsTrial { get { return this.isTrial; } set { this.isTrial = value; } }

        public int TrialTotalRuns { get { return this.trialTotalRuns; } set { this.trialTotalRuns = value; } }
        
        /// <summary>
        /// Clamped at zero. Example: TrialTotalRuns 10 with 4 recorded runs gives 6; with 12
        /// recorded runs, 10 - 12 = -2 becomes 0.
        /// </summary>
        public int TrialRunsRemaining
        {
            get
            {
                int runs = int.Parse(GetState("runs", "0").ToString());
                int remaining = TrialTotalRuns - runs;

                if (remaining <= 0)
                    return 0;

                return remaining;
            }
        }

        public Version CurrentVersion { get { return this.version; } set { this.version = value; } }

        /// <summary>
        /// Whether each version keeps its local files (state, log) in a folder of its own under LocalPath.
        /// </summary>
        public bool IncludeVersionInAppPath { get; set; }

        public string LocalPath
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\" + this.Product +
                    (IncludeVersionInAppPath ? @"\" + this.CurrentVersion : "");
            }
        }

        private void fetch_state()
        {
            // Starts from an empty store, so a missing file on first run, or an unreadable one,
            // still leaves a usable empty state. Read errors other than a missing file are only
            // logged.
            this.state = new ViewState();

            FileStream stream = null;
            try
            {
                stream = new FileStream(LocalPath + @"\viewstate", FileMode.Open);
                this.state = ViewState.Deserialize(stream);
                stream.Close();
            }
            catch (FileNotFoundException)
            {
            }
            catch (Exception x)
            {
                WriteLog(x.ToString());
            }
            finally
            {
                // Closes the stream if the read failed partway; errors while closing are ignored.
                try
                {
                    if (stream != null)
                        stream.Close();
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>
        /// Rewrites the whole file from the in-memory store, and FileMode.Create truncates older
        /// content first.
        /// </summary>
        private void save_state()
        {
            if (this.state != null)
            {
                FileStream fileStream = new FileStream(this.LocalPath + @"\viewstate", FileMode.Create);
                ViewState.Serialize(fileStream, this.state);
                fileStream.Close();
            }
        }

        /// <summary>
        /// Returns the stored value as object, so callers cast to the type that was stored: strings
        /// for oid and runs, DateTime for release and expiration, bool for the flags. A missing key
        /// is stored with the default and saved, so later reads return the same value.
        /// </summary>
        public object GetState(string key, object defaultValue)
        {
            if (this.state == null)
                fetch_state();

            if (this.state.State.ContainsKey(key))
                return this.state.State[key];

            SetState(key, defaultValue);
            return defaultValue;
        }

        /// <summary>
        /// Every call saves the whole store to disk straight away.
        /// </summary>
        public void SetState(string key, object value)
        {
            if (this.state == null)
                fetch_state();

            if (this.state.State.ContainsKey(key))
                this.state.State[key] = value;
            else
                this.state.State.Add(key, value);

            save_state();
        }

        #endregion

        /// <summary>
        /// Signature shared by the private Notify and NotifyAsk overloads that run on the
        /// dispatcher.
        /// </summary>
        private delegate void MessageHandler(object[] p);
    }
}
