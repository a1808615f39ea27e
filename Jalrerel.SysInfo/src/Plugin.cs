/*
 * Acts as the host's plugin entry point: Load keeps the host application in a static field exposed
 * through Application, builds the system information, saves the host's current baseline, and logs
 * the elapsed milliseconds after each of those two steps.
 */
using Jalrerel.PluginSDK;
using Jalrerel.SysInfo.WMI;
using System.Diagnostics;
using Microsoft.VisualBasic.Devices;

namespace Jalrerel.SysInfo
{
    public class Plugin : IJalrerelPlugin
    {
        /// <summary>
        /// Null until Load runs; WMISysInfo checks it before writing to the log.
        /// </summary>
        static IJalrerelApplication app = null;

        public Plugin()
        {
            
        }

        #region Module properties

        public static IJalrerelApplication Application
        {
            get { return Plugin.app; }
        }

        #endregion

        public void Load(IJalrerelApplication application)
        {
            app = application;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            SysInfoBuilder.BuildSysInfo();
            app.WriteLog("T5 " + stopwatch.ElapsedMilliseconds);
            app.Data.SaveCurrentBaseline();
            app.WriteLog("T6 " + stopwatch.ElapsedMilliseconds);
            stopwatch.Stop();
        }

        public void Unload()
        {
        }
    }
}
