/*
 * A cancellable operation, started by Start, that reports progress as Current out of Total, gives
 * status text, and raises events for progress, status, completion and errors.
 */
using System;

namespace Jalrerel.PluginSDK
{
    public interface IProgressOperation
    {
        bool Cancel { get; }
        int Total { get; }
        int Current { get; set; }
        String Status { get; }
        String SubStatus { get; }
        Object InfoTip { get; }
        void Start();
        void CancelAsync();
        Boolean Completed { get; }
        event EventHandler ProgressChanged;
        event EventHandler StatusChanged;
        event EventHandler Complete;
        event EventHandler<System.UnhandledExceptionEventArgs> Error;
    }
}
