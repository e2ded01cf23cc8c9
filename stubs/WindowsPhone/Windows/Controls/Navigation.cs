// A stand-in for the Windows Phone platform (System.Windows.Controls.Page and Frame, from
// Microsoft.Phone.dll). The frame creates the page whose XAML is the URI's file (its x:Class, found
// through the XAML embedded in the app's assembly, else a class of that name), keeps a back stack
// of page instances (going back shows the same instance again) and navigates at the UI dispatcher's
// next turn, as the phone does: Navigating, OnNavigatingFrom, OnNavigatedFrom on the old page,
// Navigated, OnNavigatedTo on the new page, then Loaded on its elements. GoBack with an empty back
// stack ends the application (PhoneApplicationFrame.Exit).

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Markup;
using System.Windows.Navigation;
using System.Xml.Linq;

namespace System.Windows.Controls
{
	/// <summary>
	/// A screen of the app, shown in the frame.
	/// </summary>
	public class Page : UserControl
	{
		private NavigationContext m_navigationContext;

		public NavigationService NavigationService { get; internal set; }

		public NavigationContext NavigationContext
		{
			get
			{
				if (m_navigationContext == null)
				{
					m_navigationContext = new NavigationContext(null);
				}
				return m_navigationContext;
			}
			internal set { m_navigationContext = value; }
		}

		public string Title { get; set; }

		protected virtual void OnNavigatedTo(NavigationEventArgs e)
		{
		}

		protected virtual void OnNavigatedFrom(NavigationEventArgs e)
		{
		}

		protected virtual void OnNavigatingFrom(NavigatingCancelEventArgs e)
		{
		}

		internal void InternalOnNavigatedTo(NavigationEventArgs e)
		{
			OnNavigatedTo(e);
		}

		internal void InternalOnNavigatedFrom(NavigationEventArgs e)
		{
			OnNavigatedFrom(e);
		}

		internal void InternalOnNavigatingFrom(NavigatingCancelEventArgs e)
		{
			OnNavigatingFrom(e);
		}
	}

	/// <summary>
	/// Shows one page at a time and navigates between pages.
	/// </summary>
	public class Frame : ContentControl
	{
		private static readonly Dictionary<string, Type> s_pageTypes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// A page left behind, with the URI it was shown for.
		/// </summary>
		private sealed class JournalEntry
		{
			public Uri Uri;
			public Page Page;
		}

		private readonly List<JournalEntry> m_backStack = new List<JournalEntry>();
		private readonly NavigationService m_navigationService;
		private object m_pending;
		private int m_pendingId;

		public Frame()
		{
			m_navigationService = new NavigationService(this);
		}

		public event NavigatingCancelEventHandler Navigating;

		public event NavigatedEventHandler Navigated;

		public event NavigationFailedEventHandler NavigationFailed;

		public event NavigationStoppedEventHandler NavigationStopped;

		/// <summary>
		/// The URI of the page shown (or being navigated to).
		/// </summary>
		public Uri Source { get; private set; }

		public Uri CurrentSource { get; private set; }

		public bool CanGoBack
		{
			get { return m_backStack.Count > 0; }
		}

		public bool CanGoForward
		{
			get { return false; }
		}

		/// <summary>
		/// Stand-in: the URIs of the back stack, most recent first.
		/// </summary>
		public IEnumerable<Uri> BackStackUris
		{
			get
			{
				for (int i = m_backStack.Count - 1; i >= 0; i--)
				{
					yield return m_backStack[i].Uri;
				}
			}
		}

		/// <summary>
		/// Starts navigating to the page of a relative URI ("/X.xaml?k=v"); it is shown at the UI
		/// dispatcher's next turn. A navigation still pending is stopped.
		/// </summary>
		public bool Navigate(Uri source)
		{
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}
			Schedule(source);
			return true;
		}

		/// <summary>
		/// Starts going back to the previous page instance; with nothing to go back to, the application ends.
		/// </summary>
		public void GoBack()
		{
			Schedule(null);
		}

		public void StopLoading()
		{
			StopPending();
		}

		private void Schedule(Uri source)
		{
			StopPending();
			int id = ++m_pendingId;
			m_pending = source ?? (object)NavigationMode.Back;
			if (source != null)
			{
				Source = source;
			}
			System.Windows.Threading.Dispatcher.Current.BeginInvoke(() =>
			{
				if (id != m_pendingId || m_pending == null)
				{
					return;
				}
				object request = m_pending;
				m_pending = null;
				if (request is Uri)
				{
					NavigateNow((Uri)request);
				}
				else
				{
					GoBackNow();
				}
			});
		}

		private void StopPending()
		{
			if (m_pending == null)
			{
				return;
			}
			Uri stopped = m_pending as Uri;
			m_pending = null;
			m_pendingId++;
			Source = CurrentSource;
			NavigationStoppedEventHandler handler = NavigationStopped;
			if (handler != null)
			{
				handler(this, new NavigationEventArgs(null, stopped));
			}
		}

		private void NavigateNow(Uri uri)
		{
			if (!RaiseNavigating(uri, NavigationMode.New))
			{
				Source = CurrentSource;
				return;
			}
			Page page;
			try
			{
				page = CreatePage(uri);
			}
			catch (Exception ex)
			{
				Exception cause = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
				Source = CurrentSource;
				NavigationFailedEventArgs failed = new NavigationFailedEventArgs(uri, cause);
				NavigationFailedEventHandler handler = NavigationFailed;
				if (handler != null)
				{
					handler(this, failed);
				}
				if (!failed.Handled)
				{
					System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(cause).Throw();
				}
				return;
			}
			page.NavigationService = m_navigationService;
			page.NavigationContext = new NavigationContext(uri);
			Page old = Content as Page;
			if (old != null)
			{
				m_backStack.Add(new JournalEntry() { Uri = CurrentSource, Page = old });
			}
			Show(page, uri, NavigationMode.New);
		}

		private void GoBackNow()
		{
			if (m_backStack.Count == 0)
			{
				Page current = Content as Page;
				if (current != null)
				{
					current.InternalOnNavigatedFrom(new NavigationEventArgs(null, new Uri("app://external/"), NavigationMode.Back, false));
				}
				OnBackStackEmpty();
				return;
			}
			JournalEntry entry = m_backStack[m_backStack.Count - 1];
			if (!RaiseNavigating(entry.Uri, NavigationMode.Back))
			{
				return;
			}
			m_backStack.RemoveAt(m_backStack.Count - 1);
			Show(entry.Page, entry.Uri, NavigationMode.Back);
		}

		/// <summary>
		/// Called when GoBack finds nothing to go back to (the phone then leaves the application).
		/// </summary>
		internal virtual void OnBackStackEmpty()
		{
		}

		private bool RaiseNavigating(Uri uri, NavigationMode mode)
		{
			NavigatingCancelEventArgs e = new NavigatingCancelEventArgs(uri, mode);
			NavigatingCancelEventHandler handler = Navigating;
			if (handler != null)
			{
				handler(this, e);
			}
			Page current = Content as Page;
			if (!e.Cancel && current != null)
			{
				current.InternalOnNavigatingFrom(e);
			}
			return !e.Cancel;
		}

		/// <summary>
		/// Swaps the shown page and raises the navigation calls and events in the phone's order.
		/// </summary>
		private void Show(Page page, Uri uri, NavigationMode mode)
		{
			Page old = Content as Page;
			NavigationEventArgs e = new NavigationEventArgs(page, uri, mode, true);
			if (old != null)
			{
				old.InternalOnNavigatedFrom(e);
			}
			Content = page;
			Source = uri;
			CurrentSource = uri;
			NavigatedEventHandler handler = Navigated;
			if (handler != null)
			{
				handler(this, e);
			}
			page.InternalOnNavigatedTo(e);
		}

		/// <summary>
		/// Repeats the current page's navigation calls when the app is deactivated and activated again.
		/// </summary>
		internal void NotifyLeaving()
		{
			Page current = Content as Page;
			if (current != null)
			{
				current.InternalOnNavigatedFrom(new NavigationEventArgs(null, new Uri("app://external/"), NavigationMode.New, false));
			}
		}

		internal void NotifyReturning()
		{
			Page current = Content as Page;
			if (current == null)
			{
				return;
			}
			NavigationEventArgs e = new NavigationEventArgs(current, CurrentSource, NavigationMode.Back, false);
			NavigatedEventHandler handler = Navigated;
			if (handler != null)
			{
				handler(this, e);
			}
			current.InternalOnNavigatedTo(e);
		}

		#region Pages

		/// <summary>
		/// Creates the page of a URI: the x:Class of the embedded XAML with that path, else the app's
		/// class named as the file.
		/// </summary>
		private static Page CreatePage(Uri uri)
		{
			Type type = FindPageType(uri);
			if (type == null)
			{
				throw new InvalidOperationException("No page for " + uri.OriginalString);
			}
			return (Page)Activator.CreateInstance(type);
		}

		private static Type FindPageType(Uri uri)
		{
			string path = uri.OriginalString;
			int query = path.IndexOf('?');
			if (query >= 0)
			{
				path = path.Substring(0, query);
			}
			int fragment = path.IndexOf('#');
			if (fragment >= 0)
			{
				path = path.Substring(0, fragment);
			}
			lock (s_pageTypes)
			{
				Type cached;
				if (s_pageTypes.TryGetValue(path, out cached))
				{
					return cached;
				}
			}
			Assembly assembly = Application.Current == null ? Assembly.GetEntryAssembly() : Application.Current.GetType().Assembly;
			string local = path.TrimStart('/');
			int component = local.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
			if (component >= 0)
			{
				string name = local.Substring(0, component);
				local = local.Substring(component + ";component/".Length);
				foreach (Assembly loaded in AppDomain.CurrentDomain.GetAssemblies())
				{
					if (string.Equals(loaded.GetName().Name, name, StringComparison.OrdinalIgnoreCase))
					{
						assembly = loaded;
					}
				}
			}
			Type type = null;
			Stream stream = assembly == null ? null : XamlLoader.OpenResource(assembly, local);
			if (stream != null)
			{
				using (stream)
				{
					XAttribute className = XDocument.Load(stream).Root.Attribute(XName.Get("Class", "http://schemas.microsoft.com/winfx/2006/xaml"));
					if (className != null)
					{
						type = assembly.GetType(className.Value);
					}
				}
			}
			if (type == null && assembly != null)
			{
				string typeName = Path.GetFileNameWithoutExtension(local);
				foreach (Type candidate in assembly.GetTypes())
				{
					if (candidate.Name == typeName && typeof(Page).IsAssignableFrom(candidate) && !candidate.IsAbstract)
					{
						type = candidate;
						break;
					}
				}
			}
			if (type != null)
			{
				lock (s_pageTypes)
				{
					s_pageTypes[path] = type;
				}
			}
			return type;
		}

		#endregion
	}
}
