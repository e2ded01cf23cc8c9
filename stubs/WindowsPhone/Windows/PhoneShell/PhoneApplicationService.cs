// A stand-in for the Windows Phone platform (Microsoft.Phone.Shell.PhoneApplicationService): the
// app's lifetime events, declared in App.xaml's ApplicationLifetimeObjects.
// Host hooks: PhoneApplicationService.Current and RaiseLaunching(), RaiseDeactivated(),
// RaiseActivated(), RaiseClosing(). Deactivation keeps the process and its page instances (with
// their State): the page shown gets OnNavigatedFrom before Deactivated, and OnNavigatedTo after Activated.

using System;
using System.Collections.Generic;
using Microsoft.Phone.Controls;

namespace Microsoft.Phone.Shell
{
	public sealed class LaunchingEventArgs : EventArgs
	{
	}

	public sealed class ActivatedEventArgs : EventArgs
	{
		public ActivatedEventArgs(bool isApplicationInstancePreserved)
		{
			IsApplicationInstancePreserved = isApplicationInstancePreserved;
		}

		public bool IsApplicationInstancePreserved { get; private set; }
	}

	public sealed class DeactivatedEventArgs : EventArgs
	{
	}

	public sealed class ClosingEventArgs : EventArgs
	{
	}

	public enum IdleDetectionMode
	{
		Enabled = 0,
		Disabled = 1
	}

	public class PhoneApplicationService
	{
		private static PhoneApplicationService s_current;

		private readonly Dictionary<string, object> m_state = new Dictionary<string, object>();

		public PhoneApplicationService()
		{
			s_current = this;
			UserIdleDetectionMode = IdleDetectionMode.Enabled;
			ApplicationIdleDetectionMode = IdleDetectionMode.Enabled;
		}

		/// <summary>
		/// The service App.xaml created (the last one made).
		/// </summary>
		public static PhoneApplicationService Current
		{
			get { return s_current; }
		}

		public event EventHandler<LaunchingEventArgs> Launching;

		public event EventHandler<ActivatedEventArgs> Activated;

		public event EventHandler<DeactivatedEventArgs> Deactivated;

		public event EventHandler<ClosingEventArgs> Closing;

		/// <summary>
		/// Values the app keeps while it is away.
		/// </summary>
		public IDictionary<string, object> State
		{
			get { return m_state; }
		}

		public IdleDetectionMode UserIdleDetectionMode { get; set; }

		public IdleDetectionMode ApplicationIdleDetectionMode { get; set; }

		/// <summary>
		/// Stand-in for the host: the app is started from its tile.
		/// </summary>
		public void RaiseLaunching()
		{
			EventHandler<LaunchingEventArgs> handler = Launching;
			if (handler != null)
			{
				handler(this, new LaunchingEventArgs());
			}
		}

		/// <summary>
		/// Stand-in for the host: the user leaves the app (Start key, a launcher ...).
		/// </summary>
		public void RaiseDeactivated()
		{
			PhoneApplicationFrame frame = PhoneApplicationFrame.Current;
			if (frame != null)
			{
				frame.NotifyLeaving();
			}
			EventHandler<DeactivatedEventArgs> handler = Deactivated;
			if (handler != null)
			{
				handler(this, new DeactivatedEventArgs());
			}
		}

		/// <summary>
		/// Stand-in for the host: the user comes back to the app (its instance was kept).
		/// </summary>
		public void RaiseActivated()
		{
			EventHandler<ActivatedEventArgs> handler = Activated;
			if (handler != null)
			{
				handler(this, new ActivatedEventArgs(true));
			}
			PhoneApplicationFrame frame = PhoneApplicationFrame.Current;
			if (frame != null)
			{
				frame.NotifyReturning();
			}
		}

		/// <summary>
		/// Stand-in for the host: the app closes (raised also when the back key leaves the first page);
		/// the frame then reports HasExited.
		/// </summary>
		public void RaiseClosing()
		{
			EventHandler<ClosingEventArgs> handler = Closing;
			if (handler != null)
			{
				handler(this, new ClosingEventArgs());
			}
			PhoneApplicationFrame frame = PhoneApplicationFrame.Current;
			if (frame != null)
			{
				frame.MarkExited();
			}
		}
	}
}
