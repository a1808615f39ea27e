using System;
using Jalrerel.PluginSDK;
using System.IO;
using System.Threading;

namespace Jalrerel.Libraries.Testing.HDD
{
    public class DirectWriteTest : DriveTestBase
    {
        public DirectWriteTest()
        {
            NumThreads = 10;
            // no initialize required for write test
            RequiresInit = false;
        }

        /// <summary>
        /// Runs base.Reset with drive cleared and restores it afterwards, all under a lock on the
        /// drive object, so other code locking that drive waits until it is set again.
        /// </summary>
        public override void Reset()
        {
            var savedDrive = drive;
			lock (savedDrive)
			{
                drive = null;
				base.Reset();
				drive = savedDrive;
			}
        }

        public override void SingleRun()
        {
			byte[] buf = new byte[ReadSize];
			FileStream fs = null;
            // Each test file is one twentieth of FileSize; for example, a FileSize of 104857600
            // gives 5242880-byte files.
            int fileSize = FileSize / 20;
            if (Application != null) Application.WriteLog("Write Testing Drive " + drive.Name + " with file size of " + fileSize + " bytes...");
            while ((DateTime.Now - StartTime).TotalMilliseconds < Interval)
            {
                if (!ContinueProgress) return;
                try
                {
                    // write-through, FILE_FLAG_NO_BUFFERING
		            fs = new FileStream(GetFileName(Thread.CurrentThread),
                        FileMode.Create, FileAccess.Write, FileShare.Write,
                        8*1024, FileOptions.WriteThrough | (FileOptions)0x20000000);
                }
                catch(Exception e)
                {
					// A failed open zeroes the shared result, so the test reports no throughput.
					lock(this)
					    this.Counter = 0;
                    if (Application != null) Application.WriteLog("Could not access the '" + drive.Name + "' hard drive for writing. Please report this error to Cylerio Software. Error: " + e.Message);
                    return;
                }
			
                try
                {
			        // Only whole ReadSize blocks are written; a remainder smaller than ReadSize is
			        // skipped. The file is closed even when a write fails.
			        using (fs)
			        {
			            for (int pos = 0; pos < fileSize / ReadSize; pos++)
			            {
				            fs.Write(buf, 0, ReadSize);
			            }
			            fs.Flush();
			        }
                }
                catch(Exception e)
                {
                    // A file that was not written is not counted, and this thread writes no more.
                    if (Application != null) Application.WriteLog("Drive test failed - error: " + e.ToString());
                    return;
                }

				// Counter is in megabytes of 1048576 bytes and is shared by all threads, hence the
				// lock.
				lock(this)
				    Counter += fileSize / 1048576.0;
            } // while interval
        }
    }
}
