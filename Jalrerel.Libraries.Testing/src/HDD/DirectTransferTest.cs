/*
 * Measures raw drive read speed. A single worker reads the file prepared by DriveTestBase in 256
 * KB blocks with the no-buffering flag. It jumps to a random block after each run of sequential
 * reads and adds half a megabyte to Counter per pair of blocks. A failed open or read zeroes
 * Counter and ends the run.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;

using Jalrerel.PluginSDK;
using Jalrerel.PluginSDK.Testing;

namespace Jalrerel.Libraries.Testing.HDD
{
    public class DirectTransferTest : DriveTestBase
    {
        public DirectTransferTest()
        {
            // Replaces the base default of twice the processor count; the base sizes the file from
            // this count.
            NumThreads = 1; //one thread uses about 100% of a single hard drive
        }

        public override void SingleRun()
        {
            Random rand = new Random();

            FileStream fs = null;
            byte[] data = new byte[ReadSize];
            try
            {
                // Passing the current thread to GetFileName finds the file the base Run wrote for
                // this same Thread object, since the name is built from the thread's hash code.
                fs = new FileStream(GetFileName(Thread.CurrentThread), FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 8192, (FileOptions)FileFlagNoBuffering);
            }
            catch (Exception ex)
            {
                Counter = 0;
                if (Application != null)
                {
                    Application.WriteLog("Could not access the '" + drive.Name + "' hard drive. Please report this error to Cylerio Software. Error: " + ex.Message);
                }
                return;
            }

            if (Application != null)
            {
                Application.WriteLog("Transfer Rate Testing Drive " + drive.Name + " with file size of " + FileSize + " bytes...");
            }

            int chunkcount = 2;
            int num = 0;

            // Example with one thread: FileSize 314572800 gives spots = 629145600 / 1572864 = 400
            // loop passes of 2 reads between random seeks.
            int spots = (2 * FileSize) / (ReadSize * 3 * chunkcount);
            // The same numbers give max = 314572800 - 262144 - 800*262144 = 104595456, which is
            // 399 blocks. A seek lands on block 0 to 398, and the 800 reads that follow end by
            // block 1198 of the file's 1200.
            long max = FileSize - ReadSize - (spots * chunkcount) * ReadSize;

            //start
            while ((DateTime.Now - StartTime).TotalMilliseconds < Interval)
            {
                if (!ContinueProgress) break;

                // num starts at 0, so the first run reads from offset 0 without seeking.
                if (num >= spots)
                {
                    fs.Seek((long)(rand.Next((int)(max / ReadSize)) * ReadSize), SeekOrigin.Begin);
                    num = 0;
                }

                for (int i = 0; i < chunkcount; i++)
                {
                    try
                    {
                        fs.Read(data, 0, ReadSize);
                    }
                    catch (Exception ex)
                    {
                        if (Application != null)
                        {
                            Application.WriteLog("Drive test failed - error: " + ex.ToString());
                        }
                        Counter = 0;
                        // Only the first error message is kept.
                        if (Errors.Count <= 0)
                        {
                            Errors.Add(ex.Message);
                        }
                        fs.Close();
                        return;
                    }
                }
                lock (this)
                    Counter += chunkcount * (double)ReadSize / 1048576.0;
                num++;
            }
            fs.Close();
        }
    }
}
