/*
 * Collects system information into a Baseline. It builds a fixed five-row summary (processor,
 * memory, hard drive, video card, operating system) from cached single-value WMI queries and the
 * VisualBasic Computer object. When extended data is wanted, it also adds rows from every Autogen
 * ISysInfo source found by reflection, each loaded on its own thread. BuildSysInfo hooks the
 * host's ExtendedSysInfoRequested and SysInfoRefreshed events and runs a first build without
 * extended data. Every row goes into b.SystemInfo, and a description goes into
 * b.SystemInfoDictionary keyed by category, name and property. Worker threads lock both
 * collections while adding.
 */
using System;
using System.Collections.Generic;
using Jalrerel.PluginSDK.DataModel;
using Microsoft.VisualBasic.Devices;
using Jalrerel.SysInfo.WMI.Autogen;
using System.Management;
using NETXPF.Library;
using System.Threading;
using System.Reflection;

namespace Jalrerel.SysInfo
{
    public class SysInfoBuilder
    {
        /// <summary>
        /// Holds first-row results under keys like "Win32_Processor_Name" for the whole process
        /// lifetime and is never cleared, so later rebuilds reuse the values read by the first
        /// query.
        /// </summary>
        private static Dictionary<string, string> WMICache = new Dictionary<string, string>();

        /// <summary>
        /// Every member is static; the private constructor keeps the class from being instantiated.
        /// </summary>
        private SysInfoBuilder()
        {
        }

        /// <summary>
        /// Calls ToString on value, so value must not be null. It strips (R)/(TM) marks and
        /// collapses space runs. Each pass maps a run of n spaces to ceil(n/2), so four passes
        /// reduce runs of up to 16 spaces to one (16, 8, 4, 2, 1). Example: "Brand(R) Model(TM)  X"
        /// becomes "Brand Model X".
        /// </summary>
        private static SystemInfoItem Info(object value, string topic, string category, string header, int priority, int instance)
        {
            var info = new SystemInfoItem();
            info.Topic = topic;
            info.Category = category.CleanInvalidXmlChars();
            info.Header = header.CleanInvalidXmlChars();
            info.Instance = instance;
            info.Priority = priority;
            info.Value = value.ToString()
                            .Replace("(R)","")
                            .Replace("(r)","")
                            .Replace("(TM)","")
                            .Replace("(tm)","")
                            .Replace("  "," ")
                            .Replace("  "," ")
                            .Replace("  "," ")
                            .Replace("  "," ")
                            .Trim().CleanInvalidXmlChars();

            return info;
        }

        /// <summary>
        /// Runs on a worker thread: it loads the source's instances, then adds one row per property
        /// per instance. Priority restarts at 0 for each instance, and instance counts from 0. Two
        /// instances with three properties each give instance 0 with priorities 0-2 and instance 1
        /// with priorities 0-2.
        /// </summary>
        private static void AddSysInfo(Baseline b, ISysInfo p)
        {
            p.LoadInstances();

            int instance = 0;

            foreach (var inst in p.Instances)
            {
                int priority = 0;
                foreach (var prop in inst.Properties)
                {
                    // Several SysInfoThread workers add to the same Baseline at once, so each
                    // shared collection is locked around its update.
                    lock (b.SystemInfo)
                    {
                        b.SystemInfo.Add(Info(inst.GetPropertyValue(prop), p.Category, p.DisplayName, prop, priority, instance));
                    }
                    
                    lock (b.SystemInfoDictionary)
                    {
                        // The key omits the instance number, so every instance of a source
                        // produces the same key for a property and only the first instance's
                        // description is stored.
                        var key = SystemInfoDictionary.BuildKey(p.Category, p.DisplayName, prop).CleanInvalidXmlChars();
                        if (!b.SystemInfoDictionary.ContainsKey(key))
                        {
                            b.SystemInfoDictionary.Add(key, inst.GetPropertyDescription(prop).CleanInvalidXmlChars());
                        }
                    }

                    priority++;
                }
                
                instance++;
            }
        }

        /// <summary>
        /// Summary rows use this overload; they always have instance 0.
        /// </summary>
        private static SystemInfoItem Info(object value, string topic, string category, string header, int priority)
        {
            return Info(value, topic, category, header, priority, 0);
        }

        /// <summary>
        /// Maps null to "0", the same placeholder WMIQuery returns.
        /// </summary>
        private static string TryGet(object o)
        {
            if (o == null)
                return "0";

            return o.ToString();
        }

        /// <summary>
        /// Returns the column value of the first object the query yields, as a string. It returns
        /// "0" when that value is null, when no objects come back, or when the query throws. Only
        /// the first two outcomes (a row, or a null value) are cached, so empty or failed queries
        /// run again on the next call.
        /// </summary>
        private static string WMIQuery(string table, string column)
        {
            string key = table + "_" + column;
            if (WMICache.ContainsKey(key))
                return WMICache[key];

            try
            {
                ManagementObjectSearcher query = new ManagementObjectSearcher("SELECT " + column + " FROM " + table);

                // The loop returns on its first object, so on a machine with several matching
                // objects only the first one is reported.
                foreach (ManagementObject obj in query.Get())
                {
                    if (obj[column] == null)
                    {
                        WMICache.Add(key, "0");
                        return "0";
                    }

                    WMICache.Add(key, obj[column].ToString());
                    return obj[column].ToString();
                }
            }
            catch (Exception ex)
            {
                // The log is shared with worker threads, so writes take its lock.
                if (Plugin.Application != null)
                    lock (Plugin.Application.Log)
                        Plugin.Application.WriteLog(ex.ToString());
            }

            return "0";
        }

        /// <summary>
        /// ParameterizedThreadStart passes a single object, so the baseline and source travel
        /// together in this holder.
        /// </summary>
        private class SysInfoThreadParams
        {
            public Baseline Baseline;
            public ISysInfo Source;
        }

        /// <summary>
        /// Thread body for one source. It times AddSysInfo in milliseconds with TickCount and logs
        /// "&lt;DisplayName&gt; TOOK &lt;ms&gt;". Every exception is caught and logged, because an
        /// exception escaping a thread would end the process.
        /// </summary>
        private static void SysInfoThread(object o)
        {
            try
            {
                SysInfoThreadParams p = (SysInfoThreadParams)o;

                int start = Environment.TickCount;
                AddSysInfo(p.Baseline, p.Source);
                int time = Environment.TickCount - start;

                if (Plugin.Application != null)
                    lock (Plugin.Application.Log)
                        Plugin.Application.WriteLog(p.Source.DisplayName + " TOOK " + time);
            }
            catch (Exception ex)
            {
                if (Plugin.Application != null)
                    lock (Plugin.Application.Log)
                        Plugin.Application.WriteLog(ex.ToString());
            }
        }

        /// <summary>
        /// Does nothing without a host. Each call subscribes both handlers again, then builds the
        /// summary without extended data.
        /// </summary>
        internal static void BuildSysInfo()
        {
            // Initialize 
            if (Plugin.Application != null)
            {
                Plugin.Application.Data.ExtendedSysInfoRequested += 
                    new EventHandler(Data_ExtendedSysInfoRequested);
                Plugin.Application.Data.SysInfoRefreshed += 
                    new EventHandler(Data_SysInfoRefreshed);

                RebuildSysInfo(Plugin.Application.Data.CurrentBaseline, false);
            }
        }

        /// <summary>
        /// Passes extended=true, but RebuildSysInfo only reloads extended data once the host
        /// reports IsExtendedSysInfoReady.
        /// </summary>
        private static void Data_SysInfoRefreshed(object sender, EventArgs e)
        {
            if (Plugin.Application != null)
                RebuildSysInfo(Plugin.Application.Data.CurrentBaseline, true);
        }

        /// <summary>
        /// b.SystemInfo must already exist because it is cleared unchecked, while the dictionary is
        /// created on demand. Both are emptied, then the five summary rows with priorities 0 to 4
        /// are added. Extended rows and a save follow only under the condition tested below.
        /// </summary>
        public static void RebuildSysInfo(Baseline b, bool extended)
        {
            b.SystemInfo.Clear();
            
            if (b.SystemInfoDictionary == null)
                b.SystemInfoDictionary = new SystemInfoDictionary();

            b.SystemInfoDictionary.Clear();

            // Supplies Info.TotalPhysicalMemory and Info.OSFullName for the memory and operating
            // system rows.
            Computer info = new Computer();

            // Support for the "System Summary"
            string processor = WMIQuery("Win32_Processor", "Name").Replace("CPU", "");
            // Example: "Brand(R) Model(TM) X CPU @ 3.40GHz" loses "CPU" and everything from '@'.
            // It gains " (8x)" for 8 logical processors and " @ 3401 MHz" from MaxClockSpeed. Info
            // then cleans it to "Brand Model X (8x) @ 3401 MHz".
            if (processor.Contains("@"))
                processor = processor.Remove(processor.IndexOf('@'));

            if (Environment.ProcessorCount > 1)
                processor = processor + " (" + Environment.ProcessorCount.ToString() + "x)";

            processor = processor + " @ " + WMIQuery("Win32_Processor", "MaxClockSpeed") + " MHz";

            b.SystemInfo.Add(Info(processor, "Overview", "System Summary", "Processor", 0));

            b.SystemInfoDictionary.Add(
                SystemInfoDictionary.BuildKey("Overview", "System Summary", "Processor"),
                "The main processor in this computer.");

            // TotalPhysicalMemory is an unsigned value and is cast to long for the Baseline field.
            b.TotalPhysicalMemory = (long)info.Info.TotalPhysicalMemory;

            b.SystemInfo.Add(Info(Format.FormatSize(b.TotalPhysicalMemory, 3), 
                "Overview", "System Summary", "Memory", 1));

            b.SystemInfoDictionary.Add(
                SystemInfoDictionary.BuildKey("Overview", "System Summary", "Memory"),
                "The total amount of physical memory in this computer.");

            // Caption and Size come from the first disk. A failed Size query yields "0", which
            // parses to 0.
            string hd = WMIQuery("Win32_DiskDrive", "Caption") + " " + Format.FormatSize(long.Parse(WMIQuery("Win32_DiskDrive", "Size")), 2);

            b.SystemInfo.Add(Info(hd, "Overview", "System Summary", "Hard Drive", 2));

            b.SystemInfoDictionary.Add(
                SystemInfoDictionary.BuildKey("Overview", "System Summary", "Hard Drive"),
                "The main physical drive in this computer.");

            b.SystemInfo.Add(Info(WMIQuery("Win32_VideoController", "Caption"), "Overview", "System Summary", "Video Card", 3));

            b.SystemInfoDictionary.Add(
                SystemInfoDictionary.BuildKey("Overview", "System Summary", "Video Card"),
                "The main video card in this computer.");
                        
            // IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one.
            b.SystemInfo.Add(Info(info.Info.OSFullName + " " + ((IntPtr.Size > 4) ? "64-bit" : "32-bit"), 
                "Overview", "System Summary", "Operating System", 4));

            b.SystemInfoDictionary.Add(
                SystemInfoDictionary.BuildKey("Overview", "System Summary", "Operating System"),
                "The current (running) operating system.");

            // Without a host, extended data loads whenever it is requested. With a host, it loads
            // only after Data_ExtendedSysInfoRequested has set IsExtendedSysInfoReady, so the
            // first BuildSysInfo pass never loads it.
            if (extended && (Plugin.Application == null || 
                Plugin.Application.Data.IsExtendedSysInfoReady))
            {
                ReloadExtendedSysInfo(b);

                if (Plugin.Application != null)
                {
                    Plugin.Application.Data.SaveCurrentBaseline();
                }
            }
        }

        private static void ReloadExtendedSysInfo(Baseline b)
        {
            // Instantiates every type whose full name contains "autogen" in any case, which
            // matches the Jalrerel.SysInfo.WMI.Autogen namespace. Each type needs a public
            // parameterless constructor. Instances that are not ISysInfo are skipped, and each
            // kept source gets its own thread.
            var assembly = Assembly.GetExecutingAssembly();

            var threads = new List<Thread>();
            foreach (var t in assembly.GetTypes())
            {
                if (!t.FullName.ToLower().Contains("autogen"))
                    continue;

                var o = assembly.CreateInstance(t.FullName);
                if (!(o is ISysInfo))
                    continue;

                Thread thr = new Thread(new ParameterizedThreadStart(SysInfoThread));
                // Copies the caller's cultures so values formatted by ToString on the worker look
                // the same as on the calling thread.
                thr.CurrentCulture = Thread.CurrentThread.CurrentCulture;
                thr.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;

                SysInfoThreadParams param = new SysInfoThreadParams();
                param.Baseline = b;
                param.Source = (ISysInfo)o;
                thr.Start(param);

                threads.Add(thr);
            }

            // Waits for every worker, so callers save the baseline only after all rows are in.
            foreach (var t in threads)
                t.Join();
        }

        /// <summary>
        /// Loads extended data at most once. It reloads, saves, and only then sets
        /// IsExtendedSysInfoReady, so later SysInfoRefreshed rebuilds include extended rows.
        /// </summary>
        private static void Data_ExtendedSysInfoRequested(object sender, EventArgs e)
        {
            if (Plugin.Application != null)
            {
                if (Plugin.Application.Data.IsExtendedSysInfoReady)
                    return;

                ReloadExtendedSysInfo(Plugin.Application.Data.CurrentBaseline);
                Plugin.Application.Data.SaveCurrentBaseline();
                Plugin.Application.Data.IsExtendedSysInfoReady = true;
            }
        }
    }
}
