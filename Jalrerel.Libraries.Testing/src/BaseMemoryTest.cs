/*
 * Measures memory copy throughput. Run gives each worker thread its own pair of unmanaged buffers,
 * then the inherited thread machinery runs SingleRun on every thread. Each worker copies its pair
 * back and forth until the interval ends and adds the megabytes it moved to the shared Counter.
 * The buffers are allocated before base.Run starts the threads and freed only after it has joined
 * them. Reset has to run before Run, because the inherited Reset builds the thread array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using Jalrerel.PluginSDK;


namespace Jalrerel.Libraries.Testing
{
    public class BaseMemoryTest : ThreadedTest
    {
        /// <summary>
        /// Bytes per buffer, computed in Run from BufferSize and the thread count.
        /// </summary>
        int bufferSize;
        /// <summary>
        /// Indexed by copy side (0 or 1) and then thread number; each thread only touches its own
        /// pair.
        /// </summary>
        IntPtr[][] buffers;
        /// <summary>
        /// Started empty in each Run; its count hands out thread numbers 0, 1, 2 and so on, in the
        /// order workers enter SingleRun.
        /// </summary>
        List<int> threadNums;

        int BufferSizeF;

        #region API
        [DllImport("kernel32.dll", EntryPoint = "GlobalLock", SetLastError = true)]
        internal static extern IntPtr GlobalLock(IntPtr h);
        [DllImport("kernel32.dll", EntryPoint = "GlobalUnlock", SetLastError = true)]
        internal static extern bool GlobalUnLock(IntPtr h);
        [DllImport("msvcrt.dll", EntryPoint = "memcpy", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void CopyMemory(
            IntPtr Destination,

         IntPtr Source,
            UIntPtr Length);
        #endregion
        #region properties
        public int BufferSize
        {
            get
            {
                return BufferSizeF;
            }
            set
            {
                BufferSizeF = value;
            }
        }
        #endregion
        public BaseMemoryTest()
        {
        }

        public override void Reset()
        {
            base.Reset();
        }

        override public void Run(IProgressOperation op)
        {
            threadNums = new List<int>();

            // Splits BufferSize times 1024 bytes across the threads, rounded down to a multiple of
            // 512 with a floor of 512. Example: BufferSize 4096 with 8 threads gives 4096*1024/8 =
            // 524288 bytes, already a multiple of 512.
            bufferSize = Math.Max((512 * (BufferSize * 1024 / NumThreads / 512)), 512);

            //create base memory using the desired arch properties.
            buffers = new IntPtr[2][];
            for (int i = 0; i < 2; i++)
            {
                buffers[i] = new IntPtr[NumThreads];
                for (int j = 0; j < NumThreads; j++)
                {
                    buffers[i][j] = Marshal.AllocHGlobal(bufferSize);
                    GlobalLock(buffers[i][j]);
                }
            }

            base.Run(op);

            for (int i = 0; i < 2; i++)
            {
                for (int j = 0; j < NumThreads; j++)
                {
                    GlobalUnLock(buffers[i][j]);
                    Marshal.FreeHGlobal(buffers[i][j]);
                }
            }
        }

        public override void SingleRun()
        {
            int threadnum = -1;
            // Reading the count and adding to it happen under one lock, so two workers cannot take
            // the same number and share a buffer pair.
            lock (threadNums)
            {
                threadnum = threadNums.Count;
                threadNums.Add(threadnum);
            }

            if (threadnum < 0) return;

            UIntPtr size = new UIntPtr((uint)bufferSize);
            int stepO = 10;

            while ((DateTime.Now.Subtract(StartTime).TotalMilliseconds) < Interval)
            {
                if (!ContinueProgress)
                {
                    return;
                }

                long num = 0;
                long innerIter = 0;
                // Batches about 8 MB of copying between clock reads: a 524288-byte buffer gives 16
                // rounds per batch, and buffers over 8 MB still get one round.
                long innerStep = Math.Max((8388608/*8 << 20*/ / bufferSize), 1/*minimum one*/);
                double oldms = DateTime.Now.Subtract(StartTime).TotalMilliseconds;
                // Runs at least one batch, then stops once 10 ms have passed, so cancellation and
                // progress are checked about every 10 ms.
                while ((DateTime.Now.Subtract(StartTime).TotalMilliseconds - oldms) < stepO || (num == 0))
                {
                    innerIter = 0;
                    for (; innerIter < innerStep; innerIter++)
                    {
                        CopyMemory(buffers[1][threadnum], buffers[0][threadnum], size);
                        CopyMemory(buffers[0][threadnum], buffers[1][threadnum], size);
                    }
                    // Each round does two copies and adds 4 to num; Counter below multiplies num
                    // by the buffer size and divides by 1048576 to get megabytes.
                    num += (innerIter * 4);
                }

                // All workers add to the same Counter, so the update is locked.
                lock (this)
                    Counter += ((uint)size.ToUInt32()) * ((double)num) / 1048576.0;
            }
        }
    }
}
