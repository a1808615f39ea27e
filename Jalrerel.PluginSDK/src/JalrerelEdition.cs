using System;

namespace Jalrerel.PluginSDK
{
    /// <summary>
    /// Enumerated Type to Distinguish Editions of Jalrerel
    /// </summary>
    public enum JalrerelEdition
    {
        /// <summary>
        /// Home is the first member, so a default edition value is Home.
        /// </summary>
        Home,
        Professional
    }
}
