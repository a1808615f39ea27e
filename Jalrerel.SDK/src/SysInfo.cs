using Jalrerel.PluginSDK.DataModel;
using Jalrerel.SysInfo;

namespace Jalrerel.SDK
{
    public class SysInfo
    {
        #region Public Methods

        /// <summary>
        /// Gets the current systems info and fills it into the given baseline.
        /// </summary>
        public static void GetSystemInfo(Baseline b, bool extended)
        {
            License.Validate();
            SysInfoBuilder.RebuildSysInfo(b, extended);
        }

        #endregion
    }
}
