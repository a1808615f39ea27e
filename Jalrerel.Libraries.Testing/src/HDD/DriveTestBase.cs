/*
 * Base for drive tests. Initialize picks a drive from the HDD.HardDrive setting and checks its
 * free space. Run writes one zero-filled test file per worker thread into a temp folder on that
 * drive, lets the inherited thread machinery run the workers, then deletes the files and removes
 * the folder once it is empty. File names are tied to each Thread object, so a worker finds its
 * file with GetFileName(Thread.CurrentThread). Run needs the drive set by Initialize and the
 * threads array built by Reset.
 */
using System;
using System.Linq;

using Jalrerel.PluginSDK;
using Jalrerel.PluginSDK.Testing;
using System.IO;
using System.Threading;

namespace Jalrerel.Libraries.Testing.HDD
{
    public abstract class DriveTestBase : ThreadedTest
    {
        /// <summary>
        /// Cast to FileOptions by subclasses when they open a test file.
        /// </summary>
        protected const int FileFlagNoBuffering = 0x20000000;

        //chunk of memory to read.
        //not to be smaller than one cluster (which is typically 4kb)
        //not to be larger than 768kb
        //the larger it is, the more accurate, but longer
        protected const int ReadSize = 0x40000;

        //data size per run
        protected const int BaseFileSize = 300;

        /// <summary>
        /// Per-thread file size: 300 MB split evenly across the threads.
        /// </summary>
        protected int FileSize;

        /// <summary>
        /// When false, Run skips writing the files and the workers use whatever is already on disk.
        /// </summary>
        protected bool RequiresInit = true;

        protected DriveInfo drive;

        public override void Initialize()
        {
            drive = null;
            // With 1 thread this is 314572800 bytes; with 4 threads it is 78643200 bytes each.
            FileSize = 300 * 1048576 / NumThreads;

            // Clears Errors first, so errors recorded below are kept.
            base.Initialize();

            // The setting is an offset from drive c: a value of 0 gives "c:\" and 2 gives "e:\".
            string drivename = (char)('c' + (int)TestSetting.FindNumericSetting(Settings, "HDD.HardDrive", "0")) + ":\\";

            try
            {
                drive = new DriveInfo(drivename.Substring(0, 2));

                long AvailableFreeSpace = drive.AvailableFreeSpace;

                // Requires more than 1.5 times the total file size: 471859200 bytes for a 300 MB
                // total, reported as 450 MB.
                if (!(AvailableFreeSpace > FileSize * NumThreads * 3 / 2))
                {
                    this.Errors.Add("Drive '" + drivename + "' does not have enough free disk space. The hard drive test requires at least " + (FileSize * NumThreads * 3 / 2097152) + " MB of free disk space.");
                    drive = null;
                }
            }
            catch (Exception ex)
            {
                if (Application != null)
                {
                    Application.WriteLog(ex.ToString());
                }
                drive = null;
            }

            // Every failure above leaves drive null; this general message is added only when no
            // more specific error was recorded.
            if (drive == null && Errors.Count <= 0)
            {
                this.Errors.Add("Could not access drive '" + drivename + "'. Please choose another drive by going to Tools - Options in the main menu.");
            }
        }

        protected DirectoryInfo GetDirectory()
        {
            // CreateDirectory returns the existing folder if it is already there, so every call
            // gets the same path.
            DirectoryInfo di = Directory.CreateDirectory(drive.RootDirectory.FullName + "JalrerelTemp");
            return di;
        }

        protected string GetFileName(Thread thread)
        {
            DirectoryInfo di = GetDirectory();
            // Combines the thread's hash code with this test's, giving each thread of each test
            // instance its own file.
            return di.FullName + "\\test" + thread.GetHashCode() + GetHashCode() + ".dat";
        }

        public override void Reset()
        {
            base.Reset();
        }

        void CleanUp()
        {
            DirectoryInfo di = GetDirectory();
            for (int i = 0; i < NumThreads; i++)
            {
                // File.Delete does not throw when the file does not exist, so files that were
                // never written cause no error here.
                string filename = GetFileName(threads[i]);
                File.Delete(filename);
                // Removes the shared folder only once it holds no files.
                RemoveSharedDirectory(di.FullName);
            }
        }

        public override void Run(IProgressOperation op)
        {
            // Without a usable drive, or with an interval under one second, nothing runs and
            // Result stays 0.
            if (drive == null) return;

            if (Interval < 1000)
                return;

            if (RequiresInit)
            {
                byte[] data = new byte[ReadSize];
                for (int j = 0; j < NumThreads; j++)
                {
                    if (op != null)
                        if (op.Cancel)
                            break;

                    string filename = GetFileName(threads[j]);
                    try
                    {
                        // The file is closed even when a write fails.
                        using (FileStream fs = File.Create(filename, 8192, FileOptions.WriteThrough))
                        {
                            //pre-allocate and write test file
                            for (int i = 0; i < FileSize / ReadSize; i++)
                            {
                                // Writes FileSize / ReadSize blocks, for example 1200 blocks of
                                // 262144 bytes for a one-thread file of 314572800 bytes.
                                fs.Write(data, 0, ReadSize);
                                if (op != null)
                                    if (op.Cancel)
                                        break;
                            }
                            //ok, file written.
                            fs.Flush();
                        }
                        //write things back to disk before letting the tests start
                        Thread.Sleep(50);
                        GC.WaitForPendingFinalizers();
                    }
                    catch (Exception ex)
                    {
                        if (Application != null)
                        {
                            // A failed write is only logged; it does not stop the remaining files
                            // or the test.
                            Application.WriteLog("Failed to write file " + filename + ", message = " + ex.ToString());
                        }
                    }
                }
                if (op != null)
                    if (op.Cancel)
                    {
                        // Cancelling during preparation removes the files already written and
                        // skips the test.
                        CleanUp();
                        return;
                    }
            }

            base.Run(op);

            // Runs after base.Run has joined every worker.
            CleanUp();
        }

        protected void RemoveSharedDirectory(string fullName)
        {
            lock (fullName)
            {
                string[] files = Directory.GetFiles(fullName);
                if (Directory.Exists(fullName) && files != null && files.Length <= 0)
                {
                    Directory.Delete(fullName);
                }
            }
        }
    }
}
