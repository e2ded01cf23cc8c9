// A stand-in for the Windows Phone platform (Silverlight's System.Windows): ResourceDictionary,
// Style and Setter. Plain: styles are kept but not applied (nothing is drawn).

using System;
using System.Collections;
using System.Collections.Generic;

namespace System.Windows
{
	/// <summary>
	/// Keyed resources (x:Key or x:Name in XAML). A missing key reads as null.
	/// </summary>
	public class ResourceDictionary : DependencyObject, IDictionary<object, object>
	{
		private readonly Dictionary<object, object> m_items = new Dictionary<object, object>();

		public object this[object key]
		{
			get
			{
				object value;
				m_items.TryGetValue(key, out value);
				return value;
			}
			set { m_items[key] = value; }
		}

		public int Count
		{
			get { return m_items.Count; }
		}

		public ICollection<object> Keys
		{
			get { return m_items.Keys; }
		}

		public ICollection<object> Values
		{
			get { return m_items.Values; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public void Add(object key, object value)
		{
			m_items.Add(key, value);
		}

		public bool Contains(object key)
		{
			return m_items.ContainsKey(key);
		}

		public bool ContainsKey(object key)
		{
			return m_items.ContainsKey(key);
		}

		public bool Remove(object key)
		{
			return m_items.Remove(key);
		}

		public bool TryGetValue(object key, out object value)
		{
			return m_items.TryGetValue(key, out value);
		}

		public void Clear()
		{
			m_items.Clear();
		}

		void ICollection<KeyValuePair<object, object>>.Add(KeyValuePair<object, object> item)
		{
			m_items.Add(item.Key, item.Value);
		}

		bool ICollection<KeyValuePair<object, object>>.Contains(KeyValuePair<object, object> item)
		{
			return ((ICollection<KeyValuePair<object, object>>)m_items).Contains(item);
		}

		void ICollection<KeyValuePair<object, object>>.CopyTo(KeyValuePair<object, object>[] array, int arrayIndex)
		{
			((ICollection<KeyValuePair<object, object>>)m_items).CopyTo(array, arrayIndex);
		}

		bool ICollection<KeyValuePair<object, object>>.Remove(KeyValuePair<object, object> item)
		{
			return ((ICollection<KeyValuePair<object, object>>)m_items).Remove(item);
		}

		public IEnumerator<KeyValuePair<object, object>> GetEnumerator()
		{
			return m_items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return m_items.GetEnumerator();
		}
	}

	/// <summary>
	/// A set of property values for one element type; kept, not applied.
	/// </summary>
	public sealed class Style : DependencyObject
	{
		private readonly List<Setter> m_setters = new List<Setter>();

		public Style()
		{
		}

		public Style(Type targetType)
		{
			TargetType = targetType;
		}

		public Type TargetType { get; set; }

		public Style BasedOn { get; set; }

		public IList<Setter> Setters
		{
			get { return m_setters; }
		}
	}

	public sealed class Setter : DependencyObject
	{
		/// <summary>
		/// Property is a string here, whereas in Silverlight Setter.Property is a
		/// DependencyProperty.
		/// </summary>
		public string Property { get; set; }

		public object Value { get; set; }
	}
}
