/*
 * Modal window that collects a serial number: OK stores the text box contents in Key and closes,
 * Cancel clears Key and closes, and Order opens the ordering web page without closing. The caller
 * reads Key after the window closes, and a null Key means no key was entered.
 */
using System.Windows;
using System.Windows.Media.Imaging;
using NETXPF.Library;

namespace Jalrerel
{
	/// <summary>
	/// Interaction logic for Activate.xaml
	/// </summary>
	public partial class Activate : Window 
    {
        //==================================================================================
        #region Properties

        // the Serial Number entered by the User
        public string Key { get; private set; } 
        
        #endregion
        //==================================================================================
        #region Constructor

        public Activate () {
            // The icon comes from an image packed in the Resources assembly and is set before
            // InitializeComponent builds the window's content.
            Icon = BitmapFrame.Create(new System.Uri(@"pack://application:,,,/Resources;component/Images/Application/ApplicationMenu.png"));
			InitializeComponent();
            App.JalrerelApp.WriteLog("Activation dialog opened");
        }

        #endregion
        //==================================================================================
        #region Events

        private void CmdOK_Click(object sender, RoutedEventArgs e) {
            // The text is taken as typed, and it may be empty; Key stays null if the window is
            // closed through its title bar.
            Key = SerialNumber.Text;
            App.JalrerelApp.WriteLog("Activation dialog closed - key entered");
            Close();
        }


        //==================================================================================
        private void CmdCancel_Click(object sender, RoutedEventArgs e) {
            // Null is set explicitly so that Cancel reads the same as closing the window without a
            // key.
            Key = null;
            Close();
        }


        //==================================================================================
        private void CmdOrder_Click (object sender, RoutedEventArgs e) {
            ProcessLaunch.Web("http://www.cylerio.example/webapp");
        }

        #endregion
	}
}
