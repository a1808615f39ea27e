/*
 * Event arguments that carry another event-args object, untyped, for handlers to cast back.
 */
using System;

namespace Jalrerel.PluginSDK
{
    public class KeyEventArgs : EventArgs
    {
        public object WrappedEventArgs { get; set; }
    }
}
