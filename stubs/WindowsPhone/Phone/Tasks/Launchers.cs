// A stand-in for the Windows Phone platform: the launchers that hand the user over to another
// part of the phone (browser, phone dialer, maps, Marketplace).

using System;
using System.Collections.Generic;

namespace Microsoft.Phone.Tasks
{
	/// <summary>
	/// The launchers shown, oldest first, for the host to put on its screen (each one's ToString
	/// tells what was opened). The host may clear the list once it has shown them.
	/// </summary>
	public static class LaunchedTasks
	{
		private static readonly List<object> s_shown = new List<object>();

		public static IList<object> Shown
		{
			get { return s_shown; }
		}

		internal static void Add(object task)
		{
			lock (s_shown)
			{
				s_shown.Add(task);
			}
		}
	}

	/// <summary>
	/// Opens the web browser at Uri.
	/// </summary>
	public sealed class WebBrowserTask
	{
		public Uri Uri { get; set; }

		public void Show()
		{
			if (Uri == null)
			{
				throw new InvalidOperationException("The browser needs a URI to open.");
			}
			LaunchedTasks.Add(new WebBrowserTask { Uri = Uri });
		}

		public override string ToString()
		{
			return "Web browser: " + Uri;
		}
	}

	/// <summary>
	/// Offers to call PhoneNumber.
	/// </summary>
	public sealed class PhoneCallTask
	{
		public string PhoneNumber { get; set; }

		public void Show()
		{
			LaunchedTasks.Add(new PhoneCallTask { PhoneNumber = PhoneNumber });
		}

		public override string ToString()
		{
			return "Phone call: " + PhoneNumber;
		}
	}

	/// <summary>
	/// Opens the maps, searching for SearchTerm.
	/// </summary>
	public sealed class BingMapsTask
	{
		public string SearchTerm { get; set; }

		public void Show()
		{
			LaunchedTasks.Add(new BingMapsTask { SearchTerm = SearchTerm });
		}

		public override string ToString()
		{
			return "Bing Maps: search for " + SearchTerm;
		}
	}

	/// <summary>
	/// Opens the Marketplace page of the app.
	/// </summary>
	public sealed class MarketplaceDetailTask
	{
		public void Show()
		{
			LaunchedTasks.Add(new MarketplaceDetailTask());
		}

		public override string ToString()
		{
			return "Marketplace: this app's page";
		}
	}
}
