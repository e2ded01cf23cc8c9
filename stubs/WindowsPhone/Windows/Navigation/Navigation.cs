// A stand-in for the Windows Phone platform (Silverlight's System.Windows.Navigation): the
// navigation service a page reaches its frame through, the query string of its URI, and the
// navigation events' arguments.

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;

namespace System.Windows.Navigation
{
	public enum NavigationMode
	{
		New = 0,
		Back = 1,
		Forward = 2,
		Refresh = 3,
		Reset = 4
	}

	public class NavigationEventArgs : EventArgs
	{
		public NavigationEventArgs(object content, Uri uri)
			: this(content, uri, NavigationMode.New, true)
		{
		}

		internal NavigationEventArgs(object content, Uri uri, NavigationMode mode, bool isNavigationInitiator)
		{
			Content = content;
			Uri = uri;
			NavigationMode = mode;
			IsNavigationInitiator = isNavigationInitiator;
		}

		/// <summary>
		/// The page navigated to.
		/// </summary>
		public object Content { get; private set; }

		public Uri Uri { get; private set; }

		public NavigationMode NavigationMode { get; private set; }

		public bool IsNavigationInitiator { get; private set; }
	}

	public sealed class NavigatingCancelEventArgs : CancelEventArgs
	{
		internal NavigatingCancelEventArgs(Uri uri, NavigationMode mode)
		{
			Uri = uri;
			NavigationMode = mode;
			// Always true here; in Silverlight it is false for navigations that cannot be stopped,
			// such as backing out of the app.
			IsCancelable = true;
		}

		public Uri Uri { get; private set; }

		public NavigationMode NavigationMode { get; private set; }

		public bool IsCancelable { get; private set; }

		/// <summary>
		/// Fixed at true in this stub; Silverlight reports false when the navigation does not start
		/// from within the app.
		/// </summary>
		public bool IsNavigationInitiator
		{
			get { return true; }
		}
	}

	public class NavigationFailedEventArgs : EventArgs
	{
		internal NavigationFailedEventArgs(Uri uri, Exception exception)
		{
			Uri = uri;
			Exception = exception;
		}

		public Uri Uri { get; private set; }

		public Exception Exception { get; private set; }

		public bool Handled { get; set; }
	}

	public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);

	public delegate void NavigatingCancelEventHandler(object sender, NavigatingCancelEventArgs e);

	public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

	public delegate void NavigationStoppedEventHandler(object sender, NavigationEventArgs e);

	/// <summary>
	/// The query string of the URI a page was navigated to ("/X.xaml?id=1&amp;k=v"), values unescaped.
	/// </summary>
	public sealed class NavigationContext
	{
		private readonly Dictionary<string, string> m_queryString = new Dictionary<string, string>(StringComparer.Ordinal);

		internal NavigationContext(Uri uri)
		{
			string text = uri == null ? string.Empty : uri.OriginalString;
			int question = text.IndexOf('?');
			if (question < 0)
			{
				return;
			}
			foreach (string pair in text.Substring(question + 1).Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int equals = pair.IndexOf('=');
				string key = equals < 0 ? pair : pair.Substring(0, equals);
				string value = equals < 0 ? string.Empty : pair.Substring(equals + 1);
				m_queryString[Uri.UnescapeDataString(key)] = Uri.UnescapeDataString(value);
			}
		}

		public IDictionary<string, string> QueryString
		{
			get { return m_queryString; }
		}
	}

	/// <summary>
	/// A page's way to its frame.
	/// </summary>
	public sealed class NavigationService
	{
		private readonly Frame m_frame;

		internal NavigationService(Frame frame)
		{
			m_frame = frame;
		}

		public bool CanGoBack
		{
			get { return m_frame.CanGoBack; }
		}

		public bool CanGoForward
		{
			get { return false; }
		}

		public Uri Source
		{
			get { return m_frame.Source; }
		}

		public Uri CurrentSource
		{
			get { return m_frame.CurrentSource; }
		}

		public bool Navigate(Uri source)
		{
			return m_frame.Navigate(source);
		}

		public void GoBack()
		{
			m_frame.GoBack();
		}

		public void StopLoading()
		{
			m_frame.StopLoading();
		}
	}
}
