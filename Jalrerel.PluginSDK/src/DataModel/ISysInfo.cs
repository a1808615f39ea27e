/*
 * Describes one system-information item by display name and categories, with the instances it
 * holds.
 */
using System;

namespace Jalrerel.PluginSDK.DataModel
{
    public interface ISysInfo
    {
        String DisplayName { get; }
        String Category { get; }
        String SubCategory { get; }
        String Description { get; }
        ISysInfoInstance[] Instances { get; }
        void LoadInstances();
    }
}
