using System;

namespace Jalrerel.PluginSDK
{
    /// <summary>
    /// Carries startup status text for the splash screen; the text starts as null until a sender
    /// sets it.
    /// </summary>
    public class SplashStatusChangedEventArgs : EventArgs
    {
		public SplashStatusChangedEventArgs()
		{
		}

		/// <summary>
		/// Gets or sets the current startup status.
		/// </summary>
		public string SplashStatus { get; set; }
	}
}
