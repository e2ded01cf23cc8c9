// A stand-in for the Windows Phone platform: IsolatedStorageSettings, the app's settings
// dictionary, kept in the app's isolated store.

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Phone;

namespace System.IO.IsolatedStorage
{
	/// <summary>
	/// A dictionary of the app's settings. It is read from the isolated store when first used and
	/// written back, whole, only by Save. Each value comes back with the CLR type it was stored
	/// with (string, long, int, bool, Guid, DateTime, byte[] or null).
	/// </summary>
	public sealed class IsolatedStorageSettings
	{
		private const string SETTINGS_FILE = "__ApplicationSettings";

		private enum StoredType : byte
		{
			Null,
			String,
			Int64,
			Int32,
			Boolean,
			Guid,
			DateTime,
			Bytes
		}

		private static readonly IsolatedStorageSettings s_applicationSettings = new IsolatedStorageSettings();

		private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();
		private bool m_loaded;

		private IsolatedStorageSettings()
		{
		}

		/// <summary>
		/// The settings of the application, one instance for the process.
		/// </summary>
		public static IsolatedStorageSettings ApplicationSettings
		{
			get { return s_applicationSettings; }
		}

		public object this[string key]
		{
			get
			{
				lock (m_values)
				{
					EnsureLoaded();
					return m_values[key];
				}
			}
			set
			{
				lock (m_values)
				{
					EnsureLoaded();
					m_values[key] = value;
				}
			}
		}

		public bool Contains(string key)
		{
			lock (m_values)
			{
				EnsureLoaded();
				return m_values.ContainsKey(key);
			}
		}

		/// <summary>
		/// Adds a new entry; a key already present throws ArgumentException.
		/// </summary>
		public void Add(string key, object value)
		{
			lock (m_values)
			{
				EnsureLoaded();
				m_values.Add(key, value);
			}
		}

		/// <summary>
		/// Empties the dictionary; the store keeps the old values until Save.
		/// </summary>
		public void Clear()
		{
			lock (m_values)
			{
				EnsureLoaded();
				m_values.Clear();
			}
		}

		/// <summary>
		/// Writes every entry to the isolated store.
		/// </summary>
		public void Save()
		{
			byte[] bytes;
			lock (m_values)
			{
				EnsureLoaded();
				bytes = Serialize(m_values);
			}
			PhoneStore.Locked(() => PhoneStore.WriteBytes(SETTINGS_FILE, bytes));
		}

		/// <summary>
		/// Drops the entries held in memory and reads them again from the isolated store, as a
		/// newly started process would. For the host and tests, after the store was cleared or
		/// another process saved its settings.
		/// </summary>
		public void Reload()
		{
			lock (m_values)
			{
				m_values.Clear();
				m_loaded = false;
				EnsureLoaded();
			}
		}

		private void EnsureLoaded()
		{
			if (m_loaded)
			{
				return;
			}
			byte[] bytes = PhoneStore.Locked(() => PhoneStore.ReadBytes(SETTINGS_FILE));
			if (bytes != null)
			{
				Deserialize(bytes, m_values);
			}
			m_loaded = true;
		}

		private static byte[] Serialize(Dictionary<string, object> values)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8, true))
				{
					writer.Write(values.Count);
					foreach (KeyValuePair<string, object> pair in values)
					{
						writer.Write(pair.Key);
						WriteValue(writer, pair.Key, pair.Value);
					}
				}
				return stream.ToArray();
			}
		}

		private static void WriteValue(BinaryWriter writer, string key, object value)
		{
			if (value == null)
			{
				writer.Write((byte)StoredType.Null);
			}
			else if (value is string)
			{
				writer.Write((byte)StoredType.String);
				writer.Write((string)value);
			}
			else if (value is long)
			{
				writer.Write((byte)StoredType.Int64);
				writer.Write((long)value);
			}
			else if (value is int)
			{
				writer.Write((byte)StoredType.Int32);
				writer.Write((int)value);
			}
			else if (value is bool)
			{
				writer.Write((byte)StoredType.Boolean);
				writer.Write((bool)value);
			}
			else if (value is Guid)
			{
				writer.Write((byte)StoredType.Guid);
				writer.Write(((Guid)value).ToByteArray());
			}
			else if (value is DateTime)
			{
				DateTime date = (DateTime)value;
				writer.Write((byte)StoredType.DateTime);
				writer.Write(date.Ticks);
				writer.Write((byte)date.Kind);
			}
			else if (value is byte[])
			{
				byte[] bytes = (byte[])value;
				writer.Write((byte)StoredType.Bytes);
				writer.Write(bytes.Length);
				writer.Write(bytes);
			}
			else
			{
				throw new NotSupportedException(string.Format("The setting '{0}' holds a {1}, which the settings store cannot keep.", key, value.GetType()));
			}
		}

		private static void Deserialize(byte[] bytes, Dictionary<string, object> values)
		{
			using (BinaryReader reader = new BinaryReader(new MemoryStream(bytes), Encoding.UTF8))
			{
				int count = reader.ReadInt32();
				for (int i = 0; i < count; i++)
				{
					string key = reader.ReadString();
					values[key] = ReadValue(reader);
				}
			}
		}

		private static object ReadValue(BinaryReader reader)
		{
			StoredType type = (StoredType)reader.ReadByte();
			switch (type)
			{
				case StoredType.Null:
					return null;
				case StoredType.String:
					return reader.ReadString();
				case StoredType.Int64:
					return reader.ReadInt64();
				case StoredType.Int32:
					return reader.ReadInt32();
				case StoredType.Boolean:
					return reader.ReadBoolean();
				case StoredType.Guid:
					return new Guid(reader.ReadBytes(16));
				case StoredType.DateTime:
					long ticks = reader.ReadInt64();
					return new DateTime(ticks, (DateTimeKind)reader.ReadByte());
				case StoredType.Bytes:
					return reader.ReadBytes(reader.ReadInt32());
				default:
					throw new InvalidDataException("The settings file of the isolated store is damaged.");
			}
		}
	}
}
