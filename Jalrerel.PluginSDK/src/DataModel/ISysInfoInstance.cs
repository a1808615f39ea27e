/*
 * Models a system-information instance; the names in Properties are passed to the value and
 * description getters.
 */
using System;

namespace Jalrerel.PluginSDK.DataModel
{
    public interface ISysInfoInstance
    {
        String[] Properties { get; }
        String Descriptor { get; }
        String Description { get; }
        String GetPropertyValue(String property);
        String GetPropertyDescription(String property);
        void LoadProperties();
    }
}
