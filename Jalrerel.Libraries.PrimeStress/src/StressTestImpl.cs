/*
 * Adapts the static native stress-test wrapper to an instance interface: StartTest subscribes to
 * the static output event and starts one worker per processor, output is relayed with the thread
 * number as text, and the other members pass straight through.
 */
using System;
using Jalrerel.PluginSDK.Diagnostics;

namespace Jalrerel.Libraries.PrimeStress
{
    public class StressTestImpl : IStressTest
    {
        #region OutputEvent
        public event StressTestOutput Output;
        #endregion

        public int ThreadsRunning
        {
            get
            {
                return StressTest.WorkerThreadsActive;
            }
        }
        public void StartTest()
        {
            // Removing first stops repeated starts from subscribing twice and relaying each line
            // twice.
            StressTest.Output -= new StressTest.OutputEvent(StressTest_Output);
            StressTest.Output += new StressTest.OutputEvent(StressTest_Output);
            StressTest.StartTest(Environment.ProcessorCount);
        }

        void StressTest_Output(int threadNum, string output)
        {
            if (Output != null)
            {
                Output(threadNum.ToString(), output);
            }
        }
        public void StopTest()
        {
            StressTest.StopTest();
       }
    }
}
