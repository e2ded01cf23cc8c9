// A stand-in for the Windows Phone platform (Microsoft.Phone.Controls): the phone's frame and pages.
// Host hooks: PhoneApplicationFrame.Current, PressBackKey(), HasExited / Exited.
// The back key asks the page (OnBackKeyPress may cancel), else goes back; going back from the first
// page (or GoBack with an empty back stack) ends the application: the page gets OnNavigatedFrom,
// PhoneApplicationService raises Closing, HasExited becomes true and Exited is raised.

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
	[Flags]
	public enum PageOrientation
	{
		None = 0,
		Portrait = 1,
		Landscape = 2,
		PortraitUp = 5,
		PortraitDown = 9,
		LandscapeLeft = 18,
		LandscapeRight = 34
	}

	public enum SupportedPageOrientation
	{
		Portrait = 1,
		Landscape = 2,
		PortraitOrLandscape = 3
	}

	public class OrientationChangedEventArgs : EventArgs
	{
		public OrientationChangedEventArgs(PageOrientation orientation)
		{
			Orientation = orientation;
		}

		public PageOrientation Orientation { get; private set; }
	}

	/// <summary>
	/// The application's root frame.
	/// </summary>
	public class PhoneApplicationFrame : Frame
	{
		private static PhoneApplicationFrame s_current;

		public PhoneApplicationFrame()
		{
			s_current = this;
			Orientation = PageOrientation.PortraitUp;
		}

		/// <summary>
		/// Stand-in for the host: the frame created last (the app's RootFrame).
		/// </summary>
		public static PhoneApplicationFrame Current
		{
			get { return s_current; }
		}

		public event EventHandler<CancelEventArgs> BackKeyPress;

		/// <summary>
		/// Stand-in for the host: raised when the application has ended.
		/// </summary>
		public event EventHandler Exited;

		public PageOrientation Orientation { get; private set; }

		/// <summary>
		/// Stand-in for the host: true once the application has ended (back from its first page).
		/// </summary>
		public bool HasExited { get; private set; }

		/// <summary>
		/// Stand-in for the host: the phone's back key. The page's OnBackKeyPress may cancel it; else the
		/// frame goes back (at the dispatcher's next turn), or the application ends when there is no page
		/// to go back to. Returns whether the press was cancelled.
		/// </summary>
		public bool PressBackKey()
		{
			CancelEventArgs e = new CancelEventArgs();
			EventHandler<CancelEventArgs> handler = BackKeyPress;
			if (handler != null)
			{
				handler(this, e);
			}
			PhoneApplicationPage page = Content as PhoneApplicationPage;
			if (!e.Cancel && page != null)
			{
				page.InternalOnBackKeyPress(e);
			}
			// An open notification box or list takes the press and closes, as on the phone.
			if (Tomers.Phone.Controls.NotificationBox.Current != null || Tomers.Phone.Controls.NotificationList.Current != null)
			{
				if (Tomers.Phone.Controls.NotificationBox.Current != null)
				{
					Tomers.Phone.Controls.NotificationBox.Current.Close();
				}
				if (Tomers.Phone.Controls.NotificationList.Current != null)
				{
					Tomers.Phone.Controls.NotificationList.Current.Close();
				}
				return true;
			}
			if (e.Cancel)
			{
				return true;
			}
			GoBack();
			return false;
		}

		internal override void OnBackStackEmpty()
		{
			if (HasExited)
			{
				return;
			}
			if (PhoneApplicationService.Current != null)
			{
				PhoneApplicationService.Current.RaiseClosing();
			}
			MarkExited();
		}

		internal void MarkExited()
		{
			if (HasExited)
			{
				return;
			}
			HasExited = true;
			EventHandler handler = Exited;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}
	}

	/// <summary>
	/// A page of the phone app: page State, application bar, orientation, back key.
	/// </summary>
	public class PhoneApplicationPage : Page
	{
		private readonly Dictionary<string, object> m_state = new Dictionary<string, object>();

		public PhoneApplicationPage()
		{
			Orientation = PageOrientation.PortraitUp;
			SupportedOrientations = SupportedPageOrientation.Portrait;
		}

		public event EventHandler<CancelEventArgs> BackKeyPress;

		public event EventHandler<OrientationChangedEventArgs> OrientationChanged;

		/// <summary>
		/// Values the page keeps while the app is away (the same instance is shown again).
		/// </summary>
		public IDictionary<string, object> State
		{
			get { return m_state; }
		}

		public IApplicationBar ApplicationBar { get; set; }

		public PageOrientation Orientation { get; set; }

		public SupportedPageOrientation SupportedOrientations { get; set; }

		protected virtual void OnBackKeyPress(CancelEventArgs e)
		{
			EventHandler<CancelEventArgs> handler = BackKeyPress;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		protected virtual void OnOrientationChanged(OrientationChangedEventArgs e)
		{
			EventHandler<OrientationChangedEventArgs> handler = OrientationChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		internal void InternalOnBackKeyPress(CancelEventArgs e)
		{
			OnBackKeyPress(e);
		}

		/// <summary>
		/// Stand-in for the host: turns the phone (Portrait..., Landscape...) and raises OnOrientationChanged.
		/// </summary>
		public void ChangeOrientation(PageOrientation orientation)
		{
			if (Orientation == orientation)
			{
				return;
			}
			Orientation = orientation;
			OnOrientationChanged(new OrientationChangedEventArgs(orientation));
		}
	}
}
