/*
 * Declares a delegate that takes a sender and a TestGroup and returns an object.
 */
using Jalrerel.PluginSDK.Testing;

namespace Jalrerel.Libraries.Testing
{
	public delegate object GenerateInfoTipDelegate(object sender, TestGroup group);
}
