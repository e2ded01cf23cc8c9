// A stand-in for the Windows Phone platform: the Start tiles of the app and their update
// schedule, kept in the app's isolated store so that the background agent's process sees them.

using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Microsoft.Phone.Shell
{
	/// <summary>
	/// The stored state of the app's tiles: the main tile first, then the tiles pinned with
	/// ShellTile.Create, and the main tile's schedule if one was started.
	/// </summary>
	internal sealed class TileStore
	{
		private const string TILES_FILE = "__ShellTiles";

		/// <summary>
		/// The main tile opens the app at its start page.
		/// </summary>
		public const string MAIN_TILE_URI = "/";

		public List<TileRecord> Tiles { get; set; }

		public ScheduleRecord Schedule { get; set; }

		/// <summary>
		/// Reads the state and lets the change alter it, all under the store's mutex; the state is
		/// written back when the change answers true. A schedule whose time has come is applied
		/// to the main tile first.
		/// </summary>
		public static TileStore Use(Func<TileStore, bool> change)
		{
			return Microsoft.Phone.PhoneStore.Locked(() =>
			{
				TileStore state = Read();
				bool scheduled = state.ApplySchedule(DateTime.Now);
				if (change(state) | scheduled)
				{
					Microsoft.Phone.PhoneStore.WriteBytes(TILES_FILE, JsonSerializer.SerializeToUtf8Bytes(state));
				}
				return state;
			});
		}

		public TileRecord Find(string navigationUri)
		{
			foreach (TileRecord tile in Tiles)
			{
				if (tile.NavigationUri == navigationUri)
				{
					return tile;
				}
			}
			return null;
		}

		private static TileStore Read()
		{
			byte[] bytes = Microsoft.Phone.PhoneStore.ReadBytes(TILES_FILE);
			TileStore state = (bytes == null) ? new TileStore() : JsonSerializer.Deserialize<TileStore>(bytes);
			if (state.Tiles == null)
			{
				state.Tiles = new List<TileRecord>();
			}
			if (state.Find(MAIN_TILE_URI) == null)
			{
				state.Tiles.Insert(0, new TileRecord { NavigationUri = MAIN_TILE_URI });
			}
			return state;
		}

		/// <summary>
		/// The phone fetches the schedule's remote image for the main tile at the start time and,
		/// for an interval schedule, again after each interval until MaxUpdateCount updates (0:
		/// no limit). Returns true when the tile or the schedule changed.
		/// </summary>
		private bool ApplySchedule(DateTime now)
		{
			if (Schedule == null || Schedule.NextUpdate > now)
			{
				return false;
			}
			Find(MAIN_TILE_URI).BackgroundImage = Schedule.RemoteImageUri;
			Schedule.UpdateCount++;
			if (Schedule.Recurrence == UpdateRecurrence.Onetime ||
				(Schedule.MaxUpdateCount > 0 && Schedule.UpdateCount >= Schedule.MaxUpdateCount))
			{
				Schedule = null;
				return true;
			}
			while (Schedule.NextUpdate <= now)
			{
				Schedule.NextUpdate = Schedule.Advance(Schedule.NextUpdate);
			}
			return true;
		}
	}

	internal sealed class TileRecord
	{
		public string NavigationUri { get; set; }

		public string Title { get; set; }

		public string BackgroundImage { get; set; }

		public int? Count { get; set; }

		public string BackTitle { get; set; }

		public string BackContent { get; set; }

		/// <summary>
		/// Takes the values the data sets; null ones keep the tile's value.
		/// </summary>
		public void Apply(ShellTileData data)
		{
			if (data.Title != null)
			{
				Title = data.Title;
			}
			StandardTileData standard = data as StandardTileData;
			if (standard == null)
			{
				return;
			}
			if (standard.BackgroundImage != null)
			{
				BackgroundImage = standard.BackgroundImage.OriginalString;
			}
			if (standard.Count != null)
			{
				Count = standard.Count;
			}
			if (standard.BackTitle != null)
			{
				BackTitle = standard.BackTitle;
			}
			if (standard.BackContent != null)
			{
				BackContent = standard.BackContent;
			}
		}

		public StandardTileData ToData()
		{
			return new StandardTileData
			{
				Title = Title,
				BackgroundImage = (BackgroundImage == null) ? null : new Uri(BackgroundImage, UriKind.RelativeOrAbsolute),
				Count = Count,
				BackTitle = BackTitle,
				BackContent = BackContent
			};
		}
	}

	internal sealed class ScheduleRecord
	{
		public UpdateRecurrence Recurrence { get; set; }

		public UpdateInterval Interval { get; set; }

		public int MaxUpdateCount { get; set; }

		public DateTime StartTime { get; set; }

		public string RemoteImageUri { get; set; }

		public DateTime NextUpdate { get; set; }

		public int UpdateCount { get; set; }

		public DateTime Advance(DateTime time)
		{
			switch (Interval)
			{
				case UpdateInterval.EveryHour:
					return time.AddHours(1);
				case UpdateInterval.EveryDay:
					return time.AddDays(1);
				case UpdateInterval.EveryWeek:
					return time.AddDays(7);
				default:
					return time.AddMonths(1);
			}
		}
	}
}
