// A stand-in for the Windows Phone platform: DeviceNetworkInformation, the phone's network state,
// here the machine's.

using System;
using System.Net.NetworkInformation;

namespace Microsoft.Phone.Net.NetworkInformation
{
	public static class DeviceNetworkInformation
	{
		/// <summary>
		/// True when the machine has a network connection that is up.
		/// </summary>
		public static bool IsNetworkAvailable
		{
			get { return NetworkInterface.GetIsNetworkAvailable(); }
		}
	}
}
