// A stand-in for the Windows Phone platform: the actions the phone schedules for the app
// (reminders and the background agent's tasks).

using System;

namespace Microsoft.Phone.Scheduler
{
	public enum RecurrenceInterval
	{
		None
	}

	/// <summary>
	/// Something the phone does for the app at a time, known by a name unique in the app.
	/// </summary>
	public abstract class ScheduledAction
	{
		internal ScheduledAction(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentException("A scheduled action needs a name.", "name");
			}
			Name = name;
		}

		public string Name { get; private set; }

		public DateTime BeginTime { get; set; }

		public DateTime ExpirationTime { get; set; }
	}

	/// <summary>
	/// An action that shows the user a notification.
	/// </summary>
	public abstract class ScheduledNotification : ScheduledAction
	{
		internal ScheduledNotification(string name)
			: base(name)
		{
			BeginTime = DateTime.Now;
			ExpirationTime = DateTime.MaxValue;
		}

		public string Title { get; set; }

		public string Content { get; set; }

		public RecurrenceInterval RecurrenceType { get; set; }
	}

	/// <summary>
	/// A notification that, when tapped, opens the app at NavigationUri.
	/// </summary>
	public sealed class Reminder : ScheduledNotification
	{
		public Reminder(string name)
			: base(name)
		{
		}

		public Uri NavigationUri { get; set; }
	}

	/// <summary>
	/// An action that runs the app's background agent.
	/// </summary>
	public abstract class ScheduledTask : ScheduledAction
	{
		/// <summary>
		/// Unless set otherwise, a task expires two weeks after it is made.
		/// </summary>
		internal ScheduledTask(string name)
			: base(name)
		{
			BeginTime = DateTime.Now;
			ExpirationTime = DateTime.Now.AddDays(14);
		}

		public string Description { get; set; }
	}

	/// <summary>
	/// Runs the agent briefly, about every half hour.
	/// </summary>
	public sealed class PeriodicTask : ScheduledTask
	{
		public PeriodicTask(string name)
			: base(name)
		{
		}
	}

	/// <summary>
	/// Runs the agent longer, when the phone is on power and Wi-Fi.
	/// </summary>
	public sealed class ResourceIntensiveTask : ScheduledTask
	{
		public ResourceIntensiveTask(string name)
			: base(name)
		{
		}
	}
}
