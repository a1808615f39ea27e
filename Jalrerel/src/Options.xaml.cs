/*
 * Edits three stored settings: test drive, number of passes and test duration. On Loaded it lists
 * drives and selects the stored one, then sets the sliders, whose change handlers rewrite the
 * label texts and log them. Save writes all three settings back and closes, unless TrialLock
 * returns true; then it closes without writing. Cancel closes without writing. The drive is stored
 * as its letter's character code minus 99, so 'c' is 0, and the duration is stored in milliseconds
 * but shown in seconds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;


namespace Jalrerel {
    /// <summary>
    /// Interaktionslogik für Options.xaml
    /// </summary>
    public partial class Options : Window {
        public Options() {
            Icon = App.AppIcon;
            InitializeComponent();

            Loaded += new RoutedEventHandler(Options_Loaded);

            CmdSliderDuration.ValueChanged += new RoutedPropertyChangedEventHandler<double>(CmdSliderDuration_ValueChanged);
            CmdSliderPasses.ValueChanged += new RoutedPropertyChangedEventHandler<double>(CmdSliderPasses_ValueChanged);
            CmdSave.Click += new RoutedEventHandler(CmdSave_Click);
            CmdCancel.Click += new RoutedEventHandler(CmdCancel_Click);

            App.JalrerelApp.WriteLog("Options window opened");
        }

        #region Fields

        #endregion Fields


        #region Events

        #endregion Events

        #region Properties

        #endregion Properties

        #region Methods

        #region Form Loading Functionality

        private void CmdSliderPasses_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            // The count is cast to int for display; the singular form is chosen only when the
            // value is exactly 1, so 1 gives "1 pass" and 3 gives "3 passes".
            CmdTextPasses.Text = ((int)CmdSliderPasses.Value).ToString() + ((CmdSliderPasses.Value != 1) ? " passes" : " pass");
            App.JalrerelApp.WriteLog("New Passes value = " + CmdTextPasses.Text);
        }

        private void CmdCancel_Click(object sender, RoutedEventArgs e) {
            App.JalrerelApp.WriteLog("Closing options - no save");
            Close();
        }

        private void CmdSave_Click(object sender, RoutedEventArgs e) {
            if (App.JalrerelApp.TrialLock()) {
                Close();
            } else {
                App.JalrerelApp.WriteLog("Closing options - Saving settings");
                // The selected DriveInfo's name, such as "D:\", is lowered and its first letter
                // shifted by 99, giving 1 for 'd'; Options_Loaded reverses this.
                App.JalrerelApp.Data.Settings.HDD_HardDrive = (CmdDrive.SelectedItem.ToString().ToLower()[0] - 99);
                App.JalrerelApp.Data.Settings.Global_NumberOfPasses = (int)CmdSliderPasses.Value;
                // Slider seconds become milliseconds, e.g. 30 becomes 30000; the cast drops any
                // fraction before multiplying.
                App.JalrerelApp.Data.Settings.Global_TestDuration = (int)CmdSliderDuration.Value * 1000;
                Close();
            }
        }

        private void CmdSliderDuration_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            CmdTextDuration.Text = ((int)CmdSliderDuration.Value).ToString() + ((CmdSliderDuration.Value != 1) ? " seconds" : " second");
            App.JalrerelApp.WriteLog("New Duration value = " + CmdTextDuration.Text);
        }

        private void Options_Loaded(object sender, RoutedEventArgs e) {
            CmdDrive.Items.Clear();
            DriveInfo[] drives = DriveInfo.GetDrives();
            // Turns the stored number back into a lowercase letter: 0 gives 'c', 2 gives 'e'.
            char selectedDrive = (char)(App.JalrerelApp.Data.Settings.HDD_HardDrive + 99);

            foreach (DriveInfo drive in drives) {
                // Drives lettered a or b are skipped and only logged.
                if (drive.Name.ToLower()[0] >= 'c') {
                    CmdDrive.Items.Add(drive);
                    App.JalrerelApp.WriteLog("Options: Drive available -- " + drive.Name);
                    if (selectedDrive == drive.Name.ToLower()[0]) {
                        CmdDrive.SelectedItem = drive;
                    }
                } else {
                    App.JalrerelApp.WriteLog("Options: Skipping drive --" + drive.Name);
                }
            }

            // When the stored letter matches no listed drive, a DriveInfo for it is added and
            // selected, so the list still shows the saved choice.
            if (CmdDrive.SelectedItem == null) {
                App.JalrerelApp.WriteLog("Options: Invalid drive selection '" + selectedDrive + "' - adding it to list");
                DriveInfo d = new DriveInfo(selectedDrive.ToString());
                CmdDrive.Items.Add(d);
                CmdDrive.SelectedItem = d;
            }

            // Assigning the sliders raises their ValueChanged handlers whenever the value differs,
            // and those fill in the label texts.
            CmdSliderDuration.Value = App.JalrerelApp.Data.Settings.Global_TestDuration / 1000;
            CmdSliderPasses.Value = App.JalrerelApp.Data.Settings.Global_NumberOfPasses;
        }

        #endregion Form Loading Functionality


        #endregion Methods

    }
}
