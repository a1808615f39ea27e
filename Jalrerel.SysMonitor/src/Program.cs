using System;
using System.Windows;

namespace Jalrerel.SysMonitor
{
    /// <summary>
    /// Starts the system monitor. (App.xaml stays out of the build: it reads its start window,
    /// culture and crash text from the original build's hidden string table.)
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            new Application().Run(new MonitorWindow());
        }
    }
}
