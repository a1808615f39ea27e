using System;
using System.Windows;
using System.Threading;
using System.Globalization;
using Cylerio.Support;
using System.Windows.Media.Imaging;
using Jalrerel.PluginSDK;

namespace Jalrerel {
	public partial class App : Application {
        internal static string[] Args = null;
		internal static IJalrerelApplication JalrerelApp = null;
        internal static BitmapFrame AppIcon = null;

        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e) {
			// The cast requires JalrerelApp to be a CylerioApplication. Every dispatcher exception
			// goes to its handler.
			CylerioApplication.HandleException((CylerioApplication)JalrerelApp, e.Exception);
		}
        private void Application_Startup(object sender, StartupEventArgs e) {
            Args = e.Args;
            // Windows read AppIcon in their constructors, so it is created here, before the
            // StartupUri window opens.
            AppIcon = BitmapFrame.Create(new Uri("pack://application:,,,/Resources;component/Images/Application/ApplicationMenu.png"));

            // Making sure that the culture is set to en-US (for eg. "," vs "." for float, etc )
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
        }

    }    
}
