// A stand-in for the Windows Phone platform: the data shown on a Start tile.

using System;

namespace Microsoft.Phone.Shell
{
	/// <summary>
	/// What a tile shows. A property left null keeps the tile's current value on Update.
	/// </summary>
	public abstract class ShellTileData
	{
		public string Title { get; set; }
	}

	/// <summary>
	/// The front (title, background image, count) and back (title, content) of a standard tile.
	/// </summary>
	public class StandardTileData : ShellTileData
	{
		public Uri BackgroundImage { get; set; }

		public int? Count { get; set; }

		public string BackTitle { get; set; }

		public string BackContent { get; set; }
	}
}
