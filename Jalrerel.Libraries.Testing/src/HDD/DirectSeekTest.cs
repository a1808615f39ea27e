/*
 * Measures random-read throughput on ten threads. Each thread opens its own test file with the
 * FileFlagNoBuffering option, then reads ReadSize bytes at random 256 KiB-aligned offsets until
 * Interval elapses. The megabytes read are added to the shared Counter.
 */
using System;
using System.Linq;
using Jalrerel.PluginSDK;
using System.IO;
using System.Threading;

namespace Jalrerel.Libraries.Testing.HDD
{
    public class DirectSeekTest : DriveTestBase
    {
        public DirectSeekTest()
        {
            NumThreads = 10;
        }

        public override void SingleRun()
        {

			Random r = new Random();
			byte[] buf = new byte[ReadSize];
			FileStream fs = null;
			try
			{
				fs = new FileStream(GetFileName(Thread.CurrentThread), 
					FileMode.Open, FileAccess.Read, FileShare.ReadWrite,
					8*1024, (FileOptions)FileFlagNoBuffering);
			}
			catch(Exception e)
			{
				// If the file cannot be opened, this thread sets Counter to zero and ends.
				this.Counter = 0;
                if (Application != null) Application.WriteLog("Could not access the '" + drive.Name + "' hard drive. Please report this error to Cylerio Software. Error: " + e.Message);
				return; // we couldn't open it
			}

			const int SEEK_LOOP = 2;
			// Offsets are r.Next(max/262144)×262144; for example, FileSize 1 MiB gives max 524288,
			// so each offset is 0 or 262144.
			long max = FileSize - 524288;
            if (Application != null) Application.WriteLog("Seek Testing Drive " + drive.Name + " with file size of " + FileSize + " bytes...");
			while ((DateTime.Now - StartTime).TotalMilliseconds < Interval)
			{	
			    if (!ContinueProgress) break;
			    for (int i = 0; i < SEEK_LOOP; i++)
			    {
				    fs.Seek(r.Next((int)(max / 262144L)) * 262144L, SeekOrigin.Begin);
				    try 
				    {
					    fs.Read(buf, 0, ReadSize);
				    }
				    catch(Exception e)
				    {                        
                        if (Application != null) Application.WriteLog("Drive test failed - error: " + e.ToString());
						this.Counter = 0;
						// Only the first error message is kept.
						if (Errors.Count <= 0) Errors.Add(e.Message);
						fs.Close();
                        return;
				    }
			    }
				
				// The threads share Counter, so the update is locked; each pass adds
				// ReadSize×2/1048576 MB.
				lock(this)
					Counter += (double)(ReadSize*SEEK_LOOP)/1048576;
			}
			fs.Close();
        }
    }
}
