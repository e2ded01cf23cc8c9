// A stand-in for the Windows Phone platform: ShellTile, the app's tiles on the Start screen.

using System;
using System.Collections.Generic;

namespace Microsoft.Phone.Shell
{
	/// <summary>
	/// One of the app's tiles on the Start screen: the main tile (always there, first) or a tile
	/// pinned with Create. The tiles are kept in the app's isolated store, so every process of the
	/// app (the background agent too) sees the same ones.
	/// </summary>
	public sealed class ShellTile
	{
		private ShellTile(Uri navigationUri)
		{
			NavigationUri = navigationUri;
		}

		/// <summary>
		/// The app's tiles, read from the store: the main tile first, then the pinned tiles in the
		/// order they were created.
		/// </summary>
		public static IEnumerable<ShellTile> ActiveTiles
		{
			get
			{
				List<ShellTile> tiles = new List<ShellTile>();
				foreach (TileRecord tile in TileStore.Use(state => false).Tiles)
				{
					tiles.Add(new ShellTile(new Uri(tile.NavigationUri, UriKind.Relative)));
				}
				return tiles;
			}
		}

		/// <summary>
		/// The page the tile opens ("/" for the main tile).
		/// </summary>
		public Uri NavigationUri { get; private set; }

		/// <summary>
		/// What the tile shows now, as read from the store. For the host's screen.
		/// </summary>
		public StandardTileData CurrentData
		{
			get
			{
				TileRecord tile = TileStore.Use(state => false).Find(NavigationUri.OriginalString);
				if (tile == null)
				{
					throw new InvalidOperationException("The tile is no longer on the Start screen.");
				}
				return tile.ToData();
			}
		}

		/// <summary>
		/// Pins a new tile opening the given page; a tile for that page must not exist yet.
		/// </summary>
		public static void Create(Uri navigationUri, ShellTileData initialData)
		{
			if (navigationUri == null)
			{
				throw new ArgumentNullException("navigationUri");
			}
			if (initialData == null)
			{
				throw new ArgumentNullException("initialData");
			}
			if (navigationUri.IsAbsoluteUri)
			{
				throw new ArgumentException("A tile's navigation URI must be relative to the app.", "navigationUri");
			}
			TileStore.Use(state =>
			{
				if (state.Find(navigationUri.OriginalString) != null)
				{
					throw new InvalidOperationException("A tile for " + navigationUri.OriginalString + " already exists.");
				}
				TileRecord tile = new TileRecord { NavigationUri = navigationUri.OriginalString };
				tile.Apply(initialData);
				state.Tiles.Add(tile);
				return true;
			});
		}

		/// <summary>
		/// Sets what the tile shows; values left null in the data stay as they are.
		/// </summary>
		public void Update(ShellTileData data)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}
			TileStore.Use(state =>
			{
				TileRecord tile = state.Find(NavigationUri.OriginalString);
				if (tile == null)
				{
					throw new InvalidOperationException("The tile is no longer on the Start screen.");
				}
				tile.Apply(data);
				return true;
			});
		}

		/// <summary>
		/// Unpins the tile; the main tile cannot be removed.
		/// </summary>
		public void Delete()
		{
			if (NavigationUri.OriginalString == TileStore.MAIN_TILE_URI)
			{
				throw new InvalidOperationException("The main tile cannot be deleted.");
			}
			TileStore.Use(state => state.Tiles.Remove(state.Find(NavigationUri.OriginalString)));
		}
	}
}
