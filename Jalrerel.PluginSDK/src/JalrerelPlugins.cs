using System.Collections.Generic;

namespace Jalrerel.PluginSDK
{
    /// <summary>
    /// Static class containing functions for manipulating the Jalrerel Plugins.
    /// </summary>
    public sealed class JalrerelPlugins
    {
        // Constructor
        static JalrerelPlugins()
        {
            Plugins = new List<IJalrerelPlugin>();
        }
        private JalrerelPlugins()
        {
        }

        // Properties
        /// <summary>
        /// Gets or sets the Jalrerel Plugins currently running.
        /// </summary>
        public static ICollection<IJalrerelPlugin> Plugins { get; set; }

        // Static functions
        /// <summary>
        /// Loads all of the Plugins
        /// </summary>
        /// <param name="app">The JalrerelApplication passed to each plugin.</param>
        public static void LoadAll(IJalrerelApplication app)
        {
            // Plugins has a public setter, so assigning null makes this loop throw; adding to or
            // removing from the collection during the loop also throws.
            foreach (IJalrerelPlugin plugin in JalrerelPlugins.Plugins)
            {
                // Plugins load in collection order and each gets the same app; an exception stops
                // the loop, leaving later plugins unloaded.
                plugin.Load(app);
            }
        }

        /// <summary>
        /// Unloads all of the Plugins
        /// </summary>
        public static void UnloadAll()
        {
            // Plugins unload in the same order they loaded, not reversed.
            foreach (IJalrerelPlugin plugin in JalrerelPlugins.Plugins)
            {
                plugin.Unload();
            }
        }
    }
}
