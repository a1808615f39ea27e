/*
 * Modal trial prompt that records the user's choice in Result as Continue, Activate or Order,
 * closes on any button, and lets the caller act on Result afterwards.
 */
using System.Windows;

namespace Jalrerel
{
	/// <summary>
	/// Interaction logic for Trial.xaml
	/// </summary>
	public partial class Trial : Window 
    {
        //==================================================================================
        #region Properties

        public TrialResult Result { set; get; }
       
        #endregion
        //==================================================================================
        #region Constructor

        public Trial() {
            Icon  = App.AppIcon;
            InitializeComponent();
            // Once the trial has expired, only Activate or Order can be chosen.
            if (App.JalrerelApp.TrialExpired) cmContinue.IsEnabled = false;
            // The label's text from the XAML serves as a format string, so a {0} placeholder in it
            // becomes the count of remaining trial runs, read through a cast of the running
            // application to its base application type.
            txtTrial.Text = string.Format(txtTrial.Text,((Cylerio.Support.CylerioApplication)App.JalrerelApp).TrialRunsRemaining);
            // Order is the default, so closing the window without pressing a button yields Order.
            Result = TrialResult.Order;
        }
        #endregion
        //==================================================================================
        #region Events

        private void cmContinue_Click(object sender, RoutedEventArgs e) {
            Result = TrialResult.Continue;
            Close();
        }


        //==================================================================================
        private void cmActivate_Click(object sender, RoutedEventArgs e) {
            Result = TrialResult.Activate;
            Close();
        }


        //==================================================================================
        private void cmOrder_Click(object sender, RoutedEventArgs e) {
            Result = TrialResult.Order;
            Close();
        }
        #endregion

    }
}
