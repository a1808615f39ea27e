/*
 * Serializable pair of a string name and a string value.
 */
using System;

namespace Jalrerel.PluginSDK.Batch
{
    [Serializable]
    public class Parameter
    {
        public String Name { get; set; }

        public String Value { get; set; }
    }
}
