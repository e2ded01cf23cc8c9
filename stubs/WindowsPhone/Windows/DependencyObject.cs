// A stand-in for the Windows Phone platform (Silverlight's System.Windows): dependency objects and properties.
// Plain: values live in a dictionary; SetValue calls the property's changed callback and tells bindings.

using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace System.Windows
{
	/// <summary>
	/// Called when a dependency property's value changes.
	/// </summary>
	public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

	/// <summary>
	/// Handler of a property-changed event (Control.IsEnabledChanged).
	/// </summary>
	public delegate void DependencyPropertyChangedEventHandler(object sender, DependencyPropertyChangedEventArgs e);

	/// <summary>
	/// The default value and change callback of a dependency property.
	/// </summary>
	public class PropertyMetadata
	{
		public PropertyMetadata(object defaultValue)
			: this(defaultValue, null)
		{
		}

		public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
		{
			DefaultValue = defaultValue;
			PropertyChangedCallback = propertyChangedCallback;
		}

		public object DefaultValue { get; private set; }

		public PropertyChangedCallback PropertyChangedCallback { get; private set; }
	}

	/// <summary>
	/// Tells what changed on a dependency property.
	/// </summary>
	public class DependencyPropertyChangedEventArgs
	{
		public DependencyPropertyChangedEventArgs(DependencyProperty property, object oldValue, object newValue)
		{
			Property = property;
			OldValue = oldValue;
			NewValue = newValue;
		}

		public DependencyProperty Property { get; private set; }

		public object OldValue { get; private set; }

		public object NewValue { get; private set; }
	}

	/// <summary>
	/// A registered property; compared by reference.
	/// </summary>
	public class DependencyProperty
	{
		private DependencyProperty(string name, Type propertyType, Type ownerType, PropertyMetadata metadata, bool attached)
		{
			Name = name;
			PropertyType = propertyType;
			OwnerType = ownerType;
			Metadata = metadata ?? new PropertyMetadata(null);
			IsAttached = attached;
		}

		/// <summary>
		/// The property's name (without the "Property" suffix).
		/// </summary>
		public string Name { get; private set; }

		public Type PropertyType { get; private set; }

		public Type OwnerType { get; private set; }

		internal PropertyMetadata Metadata { get; private set; }

		internal bool IsAttached { get; private set; }

		internal object DefaultValue
		{
			get
			{
				object value = Metadata.DefaultValue;
				if (value == null && PropertyType.IsValueType && Nullable.GetUnderlyingType(PropertyType) == null)
				{
					value = Activator.CreateInstance(PropertyType);
				}
				return value;
			}
		}

		public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
		{
			return new DependencyProperty(name, propertyType, ownerType, typeMetadata, false);
		}

		public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
		{
			return new DependencyProperty(name, propertyType, ownerType, defaultMetadata, true);
		}

		public override string ToString()
		{
			return OwnerType.Name + "." + Name;
		}
	}

	/// <summary>
	/// Base of everything that holds dependency properties.
	/// </summary>
	public class DependencyObject
	{
		private readonly Dictionary<DependencyProperty, object> m_values = new Dictionary<DependencyProperty, object>();

		/// <summary>
		/// Raised after a dependency property of this object changed (bindings listen to it).
		/// </summary>
		internal event Action<DependencyObject, DependencyProperty> DependencyPropertyChanged;

		/// <summary>
		/// The phone's one UI dispatcher.
		/// </summary>
		public Dispatcher Dispatcher
		{
			get { return Dispatcher.Current; }
		}

		public bool CheckAccess()
		{
			return Dispatcher.CheckAccess();
		}

		public object GetValue(DependencyProperty dp)
		{
			object value;
			if (m_values.TryGetValue(dp, out value))
			{
				return value;
			}
			return dp.DefaultValue;
		}

		public void SetValue(DependencyProperty dp, object value)
		{
			object oldValue = GetValue(dp);
			m_values[dp] = value;
			if (!Equals(oldValue, value))
			{
				OnDependencyPropertyChanged(dp, oldValue, value);
			}
		}

		public void ClearValue(DependencyProperty dp)
		{
			object oldValue = GetValue(dp);
			m_values.Remove(dp);
			object newValue = GetValue(dp);
			if (!Equals(oldValue, newValue))
			{
				OnDependencyPropertyChanged(dp, oldValue, newValue);
			}
		}

		internal bool HasLocalValue(DependencyProperty dp)
		{
			return m_values.ContainsKey(dp);
		}

		private void OnDependencyPropertyChanged(DependencyProperty dp, object oldValue, object newValue)
		{
			if (dp.Metadata.PropertyChangedCallback != null)
			{
				dp.Metadata.PropertyChangedCallback(this, new DependencyPropertyChangedEventArgs(dp, oldValue, newValue));
			}
			Action<DependencyObject, DependencyProperty> handler = DependencyPropertyChanged;
			if (handler != null)
			{
				handler(this, dp);
			}
		}
	}
}
