/*
 * Shows the about window, with activation status, version and license type taken from the
 * application object. The constructor fills the labels and disables the website button in beta
 * builds. It then wires the OK and website buttons and logs the opening. OK logs and closes the
 * window, and the website button logs and opens the web address. The license handler opens NDA.txt
 * in beta builds and License.txt otherwise, and the credits handler opens a Credits window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using NETXPF.Library;

namespace Jalrerel {
    /// <summary>
    /// Interaktionslogik für About.xaml
    /// </summary>
    public partial class About : Window {
        public About() {
            Icon = BitmapFrame.Create(new Uri("pack://application:,,,/Resources;component/Images/Application/ApplicationMenu.png"));
            InitializeComponent();

            // Beta is tested first, so a beta build shows the testing text even when IsActivated
            // is also true.
            if (MainWindow.Application.Beta == true) {
                ActivationStatus.Content = "For testing purposes only.";
            } else if (MainWindow.Application.IsActivated == true) {
                ActivationStatus.Content = "Activated";
            } else {
                ActivationStatus.Content = "Trial Version";
            }

            AssemblyVersion.Content = "Version " + MainWindow.Application.CurrentVersion.ToString() + (MainWindow.Application.Beta ? " [Beta]" : "");
            LicenseType.Text = (App.JalrerelApp.Beta ? "NDA" : "EULA");
            CmdCylerio.IsEnabled = !App.JalrerelApp.Beta;

            CmdCylerio.Click += new RoutedEventHandler(CmdCylerio_Click);
            CmdOK.Click += new RoutedEventHandler(CmdOK_Click);

            App.JalrerelApp.WriteLog("AboutBox opened");
        }

        private void CmdOK_Click(object sender, RoutedEventArgs e) {
            App.JalrerelApp.WriteLog("AboutBox closed");
            this.Close();
        }

        private void CmdCylerio_Click(object sender, RoutedEventArgs e) {
            App.JalrerelApp.WriteLog("About - cylerio.example");
            ProcessLaunch.Web("http://www.cylerio.example/webapp");
        }

        private void CmdLicense_Click(object sender, RoutedEventArgs e) {
            ProcessLaunch.Start(App.JalrerelApp.Beta ? "NDA.txt" : "License.txt");
        }

        private void CmdCredits_Click(object sender, RoutedEventArgs e) {
            // A new modeless window is made on each click; Show returns at once and Activate
            // brings it to the front.
            Credits credits = new Credits();
            credits.Show();
            credits.Activate();
        }
    }
}
