using System.Windows;
using System.Windows.Controls;
using System.IO;

namespace Jalrerel {
    /// <summary>
    /// Interaktionslogik für License.xaml
    /// </summary>
    public partial class License : Window {
        #region Constructors

        // Creates a License window
        public License() {
            Icon = App.AppIcon;
            InitializeComponent();
            Loaded += new RoutedEventHandler(License_Loaded);
        }
        #endregion Constructors

        #region Fields

        #endregion Fields

        #region Events

        #endregion Events

        #region Properties

        #endregion Properties

        #region Methods

        #region Form Loading Functionality
        // Load the license into the textbox
        private void License_Loaded(object sender, RoutedEventArgs e) {
            // Beta builds show NDA.txt, others License.txt. The relative name resolves against the
            // working directory and the file is read as ASCII.
            StreamReader reader = new StreamReader(App.JalrerelApp.Beta ? "NDA.txt" : "License.txt", System.Text.Encoding.ASCII);
            this.rtfLic.AppendText(reader.ReadToEnd());
            reader.Close();
        }
        #endregion Form Loading Functionality

        #region Form's Buttons Clicked Functionality
        // When the user clicks Agree, save the fact that they have agreed and close the dialog window
        private void btnAgree_Click(object sender, RoutedEventArgs e) {
            // Only Agree records acceptance, and it does so before the window closes.
            App.JalrerelApp.SetState("LicenseAccepted", true);
            Close();
        }

        // When the user clicks Disagree, close the dialog window without saving anything
        private void btnDisagree_Click(object sender, RoutedEventArgs e) {
            // SetState is not called, so "LicenseAccepted" keeps whatever value it already had.
            Close();
        }
        #endregion Form's Buttons Clicked Functionality

        #endregion Methods
    }
}
