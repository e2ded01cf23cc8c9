// A stand-in for the Windows Phone platform: the Microsoft Advertising SDK's AdControl.

using System;
using System.Windows.Controls;

namespace Microsoft.Advertising.Mobile.UI
{
	/// <summary>
	/// The space where an ad is shown. The stand-in reaches no ad network, so the control is a
	/// plain, empty element of its page: it gets no ad and reports no error.
	/// </summary>
	public class AdControl : Control
	{
		public AdControl(string applicationId, string adUnitId, bool isAutoRefreshEnabled)
		{
		}

#pragma warning disable 0067 // with no ad network there is no error to report
		public event EventHandler<AdErrorEventArgs> ErrorOccurred;
#pragma warning restore 0067

		public bool IsAutoCollapseEnabled { get; set; }

		/// <summary>
		/// Asks for a new ad; there is none to show, and nothing changes.
		/// </summary>
		public void Refresh()
		{
		}
	}

	public class AdErrorEventArgs : EventArgs
	{
	}
}
