// A stand-in for the Windows Phone platform: the app's isolated store as the phone services keep
// their state in it (settings, tiles, scheduled actions, the data protection key).

using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Threading;

namespace Microsoft.Phone
{
	/// <summary>
	/// Reads and writes whole files of the app's isolated store (the one LanvoNia's AppStorage
	/// uses), shared by the app and its background agent running in another process. The callers
	/// do every read and write (and each read-modify-write as a whole) under Locked, a named mutex
	/// shared by the two processes, so neither sees half a file.
	/// </summary>
	internal static class PhoneStore
	{
		private const string MUTEX_NAME = "WindowsPhone.PhoneStore.Mutex";

		/// <summary>
		/// Runs the action while holding the store's mutex, so that no other process changes the
		/// same file in between.
		/// </summary>
		public static T Locked<T>(Func<T> action)
		{
			using (Mutex mutex = new Mutex(false, MUTEX_NAME))
			{
				try
				{
					mutex.WaitOne();
				}
				catch (AbandonedMutexException)
				{
					// The other process ended while holding it; the mutex is now ours.
				}
				try
				{
					return action();
				}
				finally
				{
					mutex.ReleaseMutex();
				}
			}
		}

		public static void Locked(Action action)
		{
			Locked<object>(() => { action(); return null; });
		}

		/// <summary>
		/// The whole file, or null when the store does not hold it.
		/// </summary>
		public static byte[] ReadBytes(string path)
		{
			using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
			{
				if (store.FileExists(path) == false)
				{
					return null;
				}
				try
				{
					using (IsolatedStorageFileStream stream = store.OpenFile(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
					using (MemoryStream copy = new MemoryStream())
					{
						stream.CopyTo(copy);
						return copy.ToArray();
					}
				}
				catch (FileNotFoundException)
				{
					return null;
				}
				catch (IsolatedStorageException)
				{
					// Removed between the check and the open.
					if (store.FileExists(path) == false)
					{
						return null;
					}
					throw;
				}
			}
		}

		public static void WriteBytes(string path, byte[] bytes)
		{
			using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
			using (IsolatedStorageFileStream stream = store.OpenFile(path, FileMode.Create, FileAccess.Write))
			{
				stream.Write(bytes, 0, bytes.Length);
			}
		}
	}
}
