/*
 * Adds the benchmark commands to the host application and runs test groups. Load stores the host
 * in a static field, which the static Application property exposes. It then sets up TestGroups,
 * builds the menu and toolbar entries, and subscribes to batch calls. Each run, whether from a
 * command or a batch call, builds a TestDispatcher over the chosen groups, attaches GroupInfoTip
 * and shows a modal ProgressWindow. Batch settings from earlier Set* calls are kept in static
 * fields and applied to later RunTests calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Jalrerel.NorleTro.Advanced;
using Jalrerel.Libraries;
using Jalrerel.Libraries.Testing;
using Jalrerel.PluginSDK;
using Jalrerel.PluginSDK.Batch;
using Jalrerel.PluginSDK.Testing;
using NETXPF.Library;

namespace Jalrerel.NorleTro
{
    public class Plugin : IJalrerelPlugin
    {
        private static IJalrerelApplication app;

        public static IJalrerelApplication Application
        {
            get { return app; }
        }

        private void HookUI()
        {
            IJalrerelCommand jalrerelCmd = new JalrerelCommand() { ID = "fileJalrerel", Title = "_Benchmarks", ImageSource = new Uri("pack://application:,,,/Resources;component/Images/Application/ApplicationMenu.png"), Description = "Test your system's performance. You can run individual tests, run multiple tests, or schedule automated testing." };

            jalrerelCmd.Commands.Add(new JalrerelCommand() { ID = "fileJalrerelAll", Title = "Run _All", ImageSource = jalrerelCmd.ImageSource, Description = "Run all available benchmark tests." });
            jalrerelCmd.Commands.Add(JalrerelCommand.Separator);

            // This separator sits at toolbar position 0, so the group buttons inserted at 0, 1, 2
            // and so on land ahead of it in catalogue order.
            app.Window.ToolbarCommands.Insert(0, JalrerelCommand.Separator);

            int index = 0;
            IJalrerelCommand groupCmd;

            foreach (TestGroup tg in TestGroups.Groups.Values)
            {
                groupCmd = new JalrerelCommand() { ID = "fileJalrerel" + tg.ID, Tag = tg, Title = tg.AccelHeader, ImageSource = new Uri("pack://application:,,,/Resources;component/Images/Benchmarks/" + tg.ID + ".png"), Description = tg.Description };

                jalrerelCmd.Commands.Add(groupCmd);
                app.Window.ToolbarCommands.Insert(index, groupCmd);

                // Every group command shares one handler, which reads the group back from Tag.
                groupCmd.Execute += new EventHandler(jalrerelCmd_Execute);

                index++;
            }

            jalrerelCmd.Commands.Add(JalrerelCommand.Separator);
            jalrerelCmd.Commands.Add(new JalrerelCommand() { ID = "fileJalrerelAdv", Title = "Ad_vanced Testing", ImageSource = new Uri("pack://application:,,,/Resources;component/Images/Application/Diagnostics.png"), Description = "Run additional tests for your specific hardware." });
            
            jalrerelCmd.Commands.Add(JalrerelCommand.Separator);

            jalrerelCmd.Commands.Add(new JalrerelCommand() { ID = "fileJalrerelSched", Title = "_Batch Testing...", ImageSource = new Uri("pack://application:,,,/Resources;component/Images/Application/Schedule.png"), Description = "Run benchmark tests from the command line." });

            IJalrerelCommand fileMenu = JalrerelCommand.Find(app.Window.MenuCommands, "fileMenu");
            fileMenu.Commands.Insert(0, JalrerelCommand.Separator);
            // Inserting the separator first and then the command at index 0 leaves the menu as the
            // command, then the separator, then the old items.
            fileMenu.Commands.Insert(0, jalrerelCmd);

            app.Window.ToolbarCommands.Insert(0, JalrerelCommand.Separator);
            // The toolbar now reads Run All, separator, the group buttons, separator, then the
            // earlier toolbar items.
            app.Window.ToolbarCommands.Insert(0, jalrerelCmd.Commands[0] /* run all */);
 
            // Puts Advanced Testing just before the last two toolbar items.
            app.Window.ToolbarCommands.Insert(app.Window.ToolbarCommands.Count - 2, jalrerelCmd.Find("fileJalrerelAdv"));

            // Handlers are found by ID after all items exist, so an ID mismatch would make Find
            // fail here.
            jalrerelCmd.Find("fileJalrerelAll").Execute += new EventHandler(jalrerelAll_Execute);
            jalrerelCmd.Find("fileJalrerelSched").Execute += new EventHandler(jalrerelSched_Execute);
            jalrerelCmd.Find("fileJalrerelAdv").Execute += new EventHandler(cmdAdvanced_Execute);
        }

        void cmdAdvanced_Execute(object sender, EventArgs e)
        {
            Advanced.MainWindow advancedWindow = new Advanced.MainWindow();
           
            // Show is modeless, unlike the modal progress windows.
            advancedWindow.Show();
        }

        /// <summary>
        /// A single Random is shared by every dispatcher's tip requests.
        /// </summary>
        private static readonly Random tipRandom = new Random();

        /// <summary>
        /// One of the running group's tips (Tips\&lt;ID&gt;.txt), for the progress window.
        /// </summary>
        private static object GroupInfoTip(object sender, TestGroup group)
        {
            // Returns null when there is no group or the group has no tips; otherwise it picks one
            // line uniformly at random.
            if (group == null || group.InfoTips == null || group.InfoTips.Length == 0)
                return null;
            return group.InfoTips[tipRandom.Next(group.InfoTips.Length)];
        }

        private void jalrerelSched_Execute(object sender, EventArgs e)
        {
            // Sends the request through the host's batch mechanism, so it arrives in app_BatchCall
            // as GenerateSampleScript.
            Application.InvokeBatchCall(new Call() { Command = "GenerateSampleScript" });
        }

        private void jalrerelAll_Execute(object sender, EventArgs e)
        {
            // Runs every standard group in one dispatcher.
            TestDispatcher test = new TestDispatcher(app, TestGroups.Groups.Values);
            test.GenerateInfoTip += GroupInfoTip;

            ProgressWindow win = new ProgressWindow(test);

            win.ShowDialog();

            // The completion message is shown only when the run was not cancelled.
            if (!test.Cancel)
            {
                Application.Notify("The benchmark tests have completed successfully. You can review the results for the current system in the main window.");
            }
        }

        private void jalrerelCmd_Execute(object sender, EventArgs e)
        {
            IJalrerelCommand cmd = (IJalrerelCommand)sender;
            // Tag was set to the TestGroup in HookUI.
            TestGroup tg = (TestGroup)cmd.Tag;
            TestDispatcher test = new TestDispatcher(app,
                new List<TestGroup>(new TestGroup[] { tg }));
            test.GenerateInfoTip += GroupInfoTip;

            ProgressWindow win = new ProgressWindow(test);

            win.ShowDialog();

            // The result is announced only if the current baseline holds a root result for this
            // group and the run was not cancelled; the value goes through Format.FormatSigDigits
            // with 3.
            if (app.Data.CurrentBaseline.FindRootResult(tg.ID) != null &&
                !test.Cancel)
            {
                Application.WriteLog("Before notify - jalrerelCmd_Execute");
                Application.Notify(
                    string.Format("{0} Result: {1} {2}", tg.Header,
                    Format.FormatSigDigits(app.Data.CurrentBaseline.FindRootResult(tg.ID).Value, 3), tg.Unit));
            }
        }

        public void Load(IJalrerelApplication application)
        {
            // app must be assigned first, because Application, TestGroups.SetApplication and
            // HookUI all read it.
            app = application;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            TestGroups.SetApplication(app);

            // The T1 and T2 log lines record the milliseconds spent on group setup and on building
            // the UI.
            Application.WriteLog("T1 " + stopwatch.ElapsedMilliseconds);

            HookUI();

            Application.WriteLog("T2 " + stopwatch.ElapsedMilliseconds);

            stopwatch.Stop();

            // Subscribing last means batch calls reach the handler only after the commands and
            // groups exist.
            app.BatchCall += new Action<Call>(app_BatchCall);
        }

        /// <summary>
        /// Executed when a batch call is invoked.
        /// </summary>
        void app_BatchCall(Call obj)
        {
            // Logs the command and then each parameter as name=value inside braces.
            Application.WriteLog("Batch call - " + obj.Command);
            Application.WriteLog("With Params {");

            if (obj.Parameters != null)
                foreach (Parameter p in obj.Parameters)
                {
                    Application.WriteLog("  " + p.Name + "=" + p.Value);
                }
            Application.WriteLog("}");

            if (obj.Command.Equals("RunTests"))
            {
                // IDList is comma-separated integers; for example, "1,3" adds the standard groups
                // with keys 1 and 3. A non-numeric entry makes int.Parse throw, and an unknown key
                // throws on the dictionary lookup.
                string[] ids = obj.Param("IDList").Split(',');

                // Starts with an empty group list and fills it in the order of the IDs.
                TestDispatcher test = new TestDispatcher(app, new List<TestGroup>());
                test.GenerateInfoTip += GroupInfoTip;

                // Add each test id to the test dispatcher.
                foreach (string id in ids)
                {
                    int groupID = int.Parse(id);
                    test.Groups.Add(TestGroups.Groups[groupID]);
                }

                // Settings still at -1 or null fail these checks, so the dispatcher keeps its own
                // values; a duration is applied only from 2000 up and a pass count only from 1 up.
                if (testDuration >= 2000)
                    test.TestDuration = testDuration;

                if (numberOfPasses >= 1)
                    test.NumberOfPasses = numberOfPasses;

                if (hardDiskDrive != null && hardDiskDrive.Length > 0)
                    test.HardDiskDrive = hardDiskDrive.ToLower()[0] - 99;

                ProgressWindow win = new ProgressWindow(test);

                win.ShowDialog();
            }
            else if (obj.Command.Equals("SetTestDuration"))
            {
                // The Set* commands only store a value, which affects RunTests calls made after
                // them.
                testDuration = int.Parse(obj.Param("Value"));
            }
            else if (obj.Command.Equals("SetNumberOfPasses"))
            {
                numberOfPasses = int.Parse(obj.Param("Value"));
            }
            else if (obj.Command.Equals("SetHardDiskDrive"))
            {
                hardDiskDrive = obj.Param("Value");
            }
            else if (obj.Command.Equals("GenerateSampleScript"))
            {
                ObservableCollection<Call> calls = new ObservableCollection<Call>();
                string ids = "";

                foreach (TestGroup tg in TestGroups.Groups.Values)
                {
                    // Adds a comma only between IDs, giving "a,b,c" in the same format the
                    // RunTests parser splits.
                    if (ids.Length > 0) ids += ",";
                    ids += tg.ID;
                }

                // The script holds a single RunTests call covering every standard group.
                calls.Add(new Call() { Command = "RunTests", Index = 0, Parameters = new ObservableCollection<Parameter>(new Parameter[] { new Parameter() { Name = "IDList", Value = ids } }) });

                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(calls.GetType());

                // File.Create overwrites any earlier sample script in LocalPath\Temp.
                FileStream fs = File.Create(Application.LocalPath + "\\Temp\\SampleScript.txt");
                serializer.Serialize(fs, calls);
                fs.Close();

                // Opens the file with ProcessLaunch.Start; p may be null, and Close only releases
                // the process handle.
                Process p = ProcessLaunch.Start(Application.LocalPath + "\\Temp\\SampleScript.txt");

                if (p != null)
                    p.Close();

                Application.Notify("A sample batch script has been generated containing all standard benchmark tests. For more examples of commands you can call via a batch script, refer to Cylerio Benchmarks help." + Environment.NewLine + Environment.NewLine +
                    "You can run a batch script by executing Jalrerel.exe with the script filename as a command-line argument (e.g. Jalrerel.exe SampleScript.txt).");
            }
        }

        public void Unload()
        {
        }

        /// <summary>
        /// The values -1 and null mean that no batch setting has been given.
        /// </summary>
        private static int testDuration = -1;
        private static int numberOfPasses = -1;
        private static string hardDiskDrive = null;
    }
}
