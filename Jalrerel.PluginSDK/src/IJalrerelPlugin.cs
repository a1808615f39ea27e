using NETXPF.Library;

namespace Jalrerel.PluginSDK
{
    /// <summary>
    /// Every subscription made in Load needs a matching release in Unload.
    /// </summary>
    public interface IJalrerelPlugin
    {
        // make sure the plugin gets all of the interfaces
        void Load(IJalrerelApplication application);

        // last chance to do some cleanup, unsubscribe from evetns etc. if you don't use this method you will leak stuff, like window handles and file handles
        void Unload();
    }
}
