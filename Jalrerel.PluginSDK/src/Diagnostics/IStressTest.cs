/*
 * A startable, stoppable stress test that reports running threads and sends text messages through
 * Output.
 */
namespace Jalrerel.PluginSDK.Diagnostics
{
    public delegate void StressTestOutput(object source, string message);

    public interface IStressTest
    {
        int ThreadsRunning { get; }
        void StartTest();
        void StopTest();
        event StressTestOutput Output;
    }
}
