// A stand-in for the Windows Phone platform: the ShakeGestures library, which tells the app when
// the phone is shaken.

using System;

namespace ShakeGestures
{
	public class ShakeGestureEventArgs : EventArgs
	{
	}

	/// <summary>
	/// Raises ShakeGesture when the phone is shaken, while Active. The phone here is the host: its
	/// shake command calls Shake.
	/// </summary>
	public class ShakeGesturesHelper
	{
		private static readonly ShakeGesturesHelper s_instance = new ShakeGesturesHelper();

		private ShakeGesturesHelper()
		{
		}

		public static ShakeGesturesHelper Instance
		{
			get { return s_instance; }
		}

		public event EventHandler<ShakeGestureEventArgs> ShakeGesture;

		public bool Active { get; set; }

		/// <summary>
		/// How many strong moves make a shake; the host's shake is a whole shake.
		/// </summary>
		public int MinimumRequiredMovesForShake { get; set; }

		public double ShakeMagnitudeWithoutGravitationThreshold { get; set; }

		public double WeakMagnitudeWithoutGravitationThreshold { get; set; }

		/// <summary>
		/// The phone was shaken: raises ShakeGesture, on the calling thread, if the helper is
		/// Active. Returns whether it was raised.
		/// </summary>
		public bool Shake()
		{
			EventHandler<ShakeGestureEventArgs> handler = ShakeGesture;
			if (Active == false || handler == null)
			{
				return false;
			}
			handler(this, new ShakeGestureEventArgs());
			return true;
		}
	}
}
