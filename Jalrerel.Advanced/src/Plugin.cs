/*
 * Adds monitoring and stress-test commands to the host application's Tools menu and toolbar, and
 * starts helper executables when they run. Load stores the application and a new list of running
 * helpers, then HookUI builds the commands and wires their Execute handlers. The monitor command
 * goes through RunAs, which refuses to start a helper already listed. A background thread waits
 * for each started helper to exit and removes its name. Load must run before any command, since
 * both static fields start null.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Jalrerel.PluginSDK;

using System.Diagnostics;
using System.Threading;
using System.ComponentModel;

namespace Jalrerel.Advanced
{
  public class Plugin : IJalrerelPlugin
  {
    private static IJalrerelApplication app;
    /// <summary>
    /// Names of running helpers, touched by RunAs and by the waiting threads, so every access locks
    /// it.
    /// </summary>
    private static List<String> openProcesses;
    public static IJalrerelApplication Application
    {
      get { return app; }
    }


    private void HookUI()
    {
      IJalrerelCommand menu = JalrerelCommand.Find(app.Window.MenuCommands, "toolsMenu");

      IJalrerelCommand cmdMonitor = new JalrerelCommand()
      {
        ID = "toolsMonitor",
        Title = "_Monitoring",
        ImageSource = new Uri("pack://application:,,,/Resources;component/Images/Monitoring/ViewLogsWithOverlay.png"),
        Description = "Monitor CPU/RAM usage for the current system and all running processes."
      };

      IJalrerelCommand cmdDiagnostics = new JalrerelCommand()
      {
        ID = "toolsDiagnostics",
        Title = "_Stress Test",
        ImageSource = new Uri("pack://application:,,,/Resources;component/Images/Diagnostics/BurnIn.png"),
        Description = "Run a stress test on your CPU to check stability."
      };

      // Fixed indexes require the Tools menu to already hold at least two commands.
      menu.Commands.Insert(2, cmdMonitor);
      menu.Commands.Insert(3, cmdDiagnostics);
      menu.Commands.Insert(4, JalrerelCommand.Separator);

      // Each index is taken from the current end. With items [A, X]: the separator goes before X,
      // Diagnostics before the separator, then Monitor before Diagnostics, giving [A, Monitor,
      // Diagnostics, separator, X].
      app.Window.ToolbarCommands.Insert(app.Window.ToolbarCommands.Count - 1, JalrerelCommand.Separator);
      app.Window.ToolbarCommands.Insert(app.Window.ToolbarCommands.Count - 2, cmdDiagnostics);
      app.Window.ToolbarCommands.Insert(app.Window.ToolbarCommands.Count - 3, cmdMonitor);

      cmdMonitor.Execute += this.cmdMonitor_Execute;
      cmdDiagnostics.Execute += this.cmdDiagnostics_Execute;
    }

    private void cmdDiagnostics_Execute(object sender, EventArgs e)
    {
      using (Process p = NETXPF.Library.ProcessLaunch.Start("StressTest.exe"))
      {
        // A zero timeout checks idle state without waiting; disposing the handle leaves the
        // program running.
        p.WaitForInputIdle(0);
      }
    }

    private void RunAs(string exeFile)
    {
      app.WriteLog("Launching " + exeFile);

      bool isOpen;
      lock (openProcesses)
        isOpen = openProcesses.Contains(exeFile);
      if (isOpen)
      {
        app.Notify("This feature is already active. Please switch to it from the taskbar or by pressing Alt+Tab.");
        return;
      }

      ProcessStartInfo psi = new ProcessStartInfo();
      psi.UseShellExecute = true;
      psi.WorkingDirectory = Environment.CurrentDirectory;
      // The helper path is built from the host's lowercased path. For example,
      // "C:\App\Jalrerel.exe" becomes "c:\app\SysMonitor.exe".
      psi.FileName = Process.GetCurrentProcess().MainModule.FileName.ToLower().Replace("\\jalrerel.exe", "\\" + exeFile);

      if (Environment.OSVersion.Version.Major >= 6) psi.Verb = "runas"; //UAC required


      try
      {
        Process started = Process.Start(psi);
        // With shell execute, Start can return null; then nothing is tracked.
        if (started != null)
        {
          lock (openProcesses)
            openProcesses.Add(exeFile);
          // A background thread, so the main program can end while the program still runs.
          Thread t = new Thread(AsyncWaitForProcess) { IsBackground = true };
          t.Start(new KeyValuePair<String, Process>(exeFile, started));
        }
      }
      catch (Win32Exception)
      {
        if (Environment.OSVersion.Version.Major >= 6) app.Notify("This feature requires administrator privileges. Please accept the UAC prompt to use this feature.");
      }
    }

    private void AsyncWaitForProcess(object o)
    {
      try
      {
        // The pair carries the name so the matching list entry is removed after exit.
        KeyValuePair<String, Process> kvp = (KeyValuePair<String, Process>)o;
        kvp.Value.WaitForExit();
        kvp.Value.Close();
        lock (openProcesses)
          openProcesses.Remove(kvp.Key);
      }
      catch (Exception) { }
    }

    private void cmdMonitor_Execute(object sender, EventArgs e)
    {
      // A true result from TrialLock stops the launch.
      if (Application.TrialLock()) return;
      RunAs("SysMonitor.exe");
    }


    #region IJalrerelPlugin Members

    public void Load(IJalrerelApplication application)
    {
      app = application;
      openProcesses = new List<string>();
      HookUI();
    }

    public void Unload()
    {
    }

    #endregion
  }
}
