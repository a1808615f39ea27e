/*
 * Handles an exception that reaches the WPF dispatcher unhandled: it shows the full exception text
 * in an error box, then ends the process rather than letting the application keep running.
 */
using System;
using System.Windows;

namespace StressTest
{
    public partial class App : Application
    {
        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            MessageBox.Show("The program just crashed. In order to prevent data loss, the program must now close. Error details: "
                + e.Exception.ToString()
                + Environment.NewLine + Environment.NewLine
                + "Please contact Cylerio Software with this information. Press CTRL+C to copy this information to your clipboard, then press CTRL+V to paste it in an email message to contact@cylerio.example.", "Stress Test must exit.", MessageBoxButton.OK, MessageBoxImage.Error);
            // Kill ends the process at once, so e.Handled is never set and no window closing or
            // shutdown code runs after the box is dismissed.
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }
    }
}
