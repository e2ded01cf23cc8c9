// A stand-in for the Windows Phone platform: LicenseInformation, the app's licence as the
// Marketplace knows it.

using System;

namespace Microsoft.Phone.Marketplace
{
	/// <summary>
	/// The app's licence. The Marketplace has no purchase of this app on record, so the app runs
	/// as a trial.
	/// </summary>
	public sealed class LicenseInformation
	{
		public bool IsTrial()
		{
			return true;
		}
	}
}
