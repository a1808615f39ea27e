/*
 * Sets up the WPF application: the constructor picks the relative startup URI, the startup handler
 * fixes the thread cultures, and the dispatcher exception handler reports the full exception text
 * before ending the process.
 */
using System;
using System.Globalization;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using System.Threading;

namespace Jalrerel.SysMonitor {
/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public sealed partial class App : System.Windows.Application 
{
	private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
	{
		MessageBox.Show(StringTable.m(-349356776) + e.Exception.ToString() + System.Environment.NewLine + System.Environment.NewLine + StringTable.m(-349356313), StringTable.m(-349356511), MessageBoxButton.OK, MessageBoxImage.Hand);
		// Killing the process ends it at once, so no normal shutdown or cleanup follows the
		// message box.
		Process.GetCurrentProcess().Kill();
	}

	private void App_Startup(object sender, StartupEventArgs e)
	{
		// Both cultures get the same name, so formatting and resource lookup match on this thread.
		Thread.CurrentThread.CurrentCulture = new CultureInfo(StringTable.m(-349356095));
		Thread.CurrentThread.CurrentUICulture = new CultureInfo(StringTable.m(-349356095));
	}

	public App()
	{
		StartupUri = new Uri(StringTable.m(-349356083), UriKind.Relative);
	}
}
}
