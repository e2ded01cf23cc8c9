// A stand-in for the Windows Phone platform: ShellTileSchedule, the main tile's background image
// fetched from the web on a schedule, kept in the app's isolated store.

using System;

namespace Microsoft.Phone.Shell
{
	public enum UpdateRecurrence
	{
		Interval,
		Onetime
	}

	public enum UpdateInterval
	{
		EveryHour,
		EveryDay,
		EveryWeek,
		EveryMonth
	}

	/// <summary>
	/// Has the phone set the main tile's background to RemoteImageUri at StartTime (once, or
	/// again after every Interval up to MaxUpdateCount times). Starting a schedule replaces the
	/// one before.
	/// </summary>
	public class ShellTileSchedule
	{
		public ShellTileSchedule()
		{
		}

		public UpdateRecurrence Recurrence { get; set; }

		public UpdateInterval Interval { get; set; }

		public int MaxUpdateCount { get; set; }

		public DateTime StartTime { get; set; }

		public Uri RemoteImageUri { get; set; }

		public void Start()
		{
			if (RemoteImageUri == null || RemoteImageUri.IsAbsoluteUri == false)
			{
				throw new ArgumentException("A tile schedule needs an absolute remote image URI.");
			}
			ScheduleRecord schedule = new ScheduleRecord
			{
				Recurrence = Recurrence,
				Interval = Interval,
				MaxUpdateCount = MaxUpdateCount,
				StartTime = StartTime,
				RemoteImageUri = RemoteImageUri.OriginalString,
				NextUpdate = StartTime
			};
			TileStore.Use(state =>
			{
				state.Schedule = schedule;
				return true;
			});
		}

		/// <summary>
		/// The schedule started last and not yet done, read from the store, or null. For the
		/// host's screen.
		/// </summary>
		public static ShellTileSchedule GetStarted()
		{
			ScheduleRecord schedule = TileStore.Use(state => false).Schedule;
			if (schedule == null)
			{
				return null;
			}
			return new ShellTileSchedule
			{
				Recurrence = schedule.Recurrence,
				Interval = schedule.Interval,
				MaxUpdateCount = schedule.MaxUpdateCount,
				StartTime = schedule.StartTime,
				RemoteImageUri = new Uri(schedule.RemoteImageUri, UriKind.Absolute)
			};
		}
	}
}
