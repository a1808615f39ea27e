/*
 * Keeps one static, shared collection of plugins that starts as an empty list, and calls each
 * plugin's Load with a given application object, or its Unload, in the collection's enumeration
 * order.
 */
using System;
using System.Windows;
using Cylerio.Support;
using Jalrerel.PluginSDK;
using Jalrerel.PluginSDK.DataModel;
using Jalrerel.PluginSDK.Batch;
using System.Collections.Generic;

namespace Jalrerel.AppDomain
{
    public sealed class JalrerelPlugins
    {
        private static ICollection<IJalrerelPlugin> m_plugins;

        public static ICollection<IJalrerelPlugin> Plugins
        {
            get { return m_plugins; }
            // Replacing the collection drops the old plugins, and a null value makes LoadAll and
            // UnloadAll throw when they enumerate.
            set { m_plugins = value; }
        }

        static JalrerelPlugins()
        {
            Plugins = new List<IJalrerelPlugin>();
        }

        private JalrerelPlugins()
        {
        }

        public static void LoadAll(IJalrerelApplication app)
        {
            // If one plugin's Load throws, the plugins after it are not loaded.
            foreach (IJalrerelPlugin plugin in Plugins)
                plugin.Load(app);
        }

        public static void UnloadAll()
        {
            foreach (IJalrerelPlugin plugin in Plugins)
                plugin.Unload();
        }
    }
}
