/*
 * Measures frame decoding speed. Reset loads an embedded video resource into a memory stream.
 * SingleRun then decodes every frame in parallel, pass after pass, until Interval milliseconds
 * have passed since StartTime, and adds a weighted megapixel count to Counter after each pass. Run
 * disposes the stream after the base run, so Reset has to run again before the next SingleRun.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Jalrerel.PluginSDK;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

namespace Jalrerel.Libraries.Testing.CPU
{
    public class VideoTest : ThreadedTest
    {
        private MemoryStream ms;

        private static void GenerateTestData(JLSVideo vid)
        {
            var files = Directory.GetFiles(@"C:\Users\Cylerio\Pictures", "*.jpg");
            var fileCount = files.Length;
            vid.StartSession(fileCount, 640, 480);

            Console.WriteLine("Generating source data...");
            var filesList = new List<string>(files);
            filesList.Sort();

            // encode them in parallel
            NETXPF.Library.Parallel.For(0, filesList.Count, i =>
            {
                using (var fs = new FileStream(filesList[i], FileMode.Open))
                {
                    vid.EncodeFrame(fs, i);
                }
            });

            vid.Write(@"C:\Users\Cylerio\Desktop\3.jls");
        }

        public VideoTest()
        {
            NumThreads = 1;
            ms = null;
        }

        public override void Reset()
        {
            base.Reset();

            // unload the old video
            byte[] buf = null;
            // The resource name is built from the namespace, which gives
            // Jalrerel.Libraries.Testing.CPU.test.jls.
            string name = GetType().Namespace;
            using (Stream str = Assembly.GetExecutingAssembly().GetManifestResourceStream(name + ".test.jls"))
            {
                buf = NETXPF.Library.IOUtils.ReadFully(str);
            }

            // Any stream from an earlier Reset is disposed before it is replaced.
            if (ms != null)
            {
                ms.Dispose();
                ms = null;
            }

            ms = new MemoryStream();
            ms.Write(buf, 0, buf.Length);
        }
        
        public override void SingleRun()
        {
            while((DateTime.Now - StartTime).TotalMilliseconds < Interval)
            {
                if (!ContinueProgress) return;

                var vid = new JLSVideo();
                // The previous pass left the stream positioned at its end, so it is rewound before
                // every read.
                ms.Seek(0, SeekOrigin.Begin);
                vid.ReadStream(ms);

                double pixels = 0;
                NETXPF.Library.Parallel.For(0, vid.FrameCount, i =>
                {
                    var bmp = vid.GetFrameImage(i);
                    var bmpdata = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), 
                        ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                    int len = bmpdata.Stride * bmp.Height;
                    bmp.UnlockBits(bmpdata);
                    // Parallel iterations share pixels, and a double += is not atomic, so every
                    // update is serialized on vid.
                    lock (vid)
                    {
                        const double factor = 1.6;
                        // Each frame adds width × height × 1.6; for example, a 640×480 frame adds
                        // 491520.
                        pixels += bmp.Width * bmp.Height * factor;
                    }
                    bmp.Dispose();
                });

                // pixels / 1,000,000 = megapixels
                this.Counter += pixels / 1000000;
            }
        }

        public override void Run(IProgressOperation op)
        {
            base.Run(op);
            // The stream is released once the run is over.
            if (ms != null)
            {
                ms.Dispose();
                ms = null;
            }
        }
    }
}
