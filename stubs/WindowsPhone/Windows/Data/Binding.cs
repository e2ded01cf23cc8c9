// A stand-in for the Windows Phone platform (Silverlight's System.Windows.Data): {Binding Path}
// from the DataContext or Source=, OneWay (updated on INotifyPropertyChanged or a dependency
// property's change) and TwoWay (the target's changes written back at once).

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Markup;

namespace System.Windows.Data
{
	public enum BindingMode
	{
		OneWay = 1,
		OneTime = 2,
		TwoWay = 3
	}

	/// <summary>
	/// {Binding Path, Source=..., Mode=..., ElementName=...}.
	/// </summary>
	public class Binding
	{
		public Binding()
		{
			Mode = BindingMode.OneWay;
			Path = new PropertyPath(string.Empty);
		}

		public Binding(string path)
			: this()
		{
			Path = new PropertyPath(path);
		}

		public PropertyPath Path { get; set; }

		public object Source { get; set; }

		public string ElementName { get; set; }

		public BindingMode Mode { get; set; }
	}

	/// <summary>
	/// One binding at work: reads the path from its source into the target property.
	/// </summary>
	public class BindingExpression
	{
		private readonly DependencyObject m_target;
		private readonly DependencyProperty m_property;
		private readonly PropertyInfo m_clrProperty;
		private readonly FrameworkElement m_mentor;
		private readonly List<Action> m_unsubscribe = new List<Action>();
		private object m_leafObject;
		private PropertyInfo m_leafProperty;
		private bool m_hasSetTarget;
		private bool m_updating;

		private BindingExpression(DependencyObject target, DependencyProperty property, PropertyInfo clrProperty, Binding binding, FrameworkElement mentor)
		{
			m_target = target;
			m_property = property;
			m_clrProperty = clrProperty;
			ParentBinding = binding;
			m_mentor = mentor ?? target as FrameworkElement;
		}

		public Binding ParentBinding { get; private set; }

		internal DependencyObject Target
		{
			get { return m_target; }
		}

		internal DependencyProperty TargetProperty
		{
			get { return m_property; }
		}

		public object DataItem { get; private set; }

		/// <summary>
		/// Binds a dependency property or (when it has none) a plain property of target; mentor is the
		/// element whose DataContext and name scope a non-element target uses.
		/// </summary>
		internal static BindingExpression Attach(DependencyObject target, DependencyProperty property, PropertyInfo clrProperty, Binding binding, FrameworkElement mentor)
		{
			BindingExpression expression = new BindingExpression(target, property, clrProperty, binding, mentor);
			if (expression.m_mentor != null)
			{
				expression.m_mentor.Bindings.Add(expression);
			}
			if (property != null && binding.Mode == BindingMode.TwoWay)
			{
				target.DependencyPropertyChanged += expression.OnTargetChanged;
			}
			expression.Refresh();
			return expression;
		}

		/// <summary>
		/// Re-reads every binding of an element that takes its source from the DataContext or a name.
		/// </summary>
		internal static void RefreshAll(FrameworkElement element)
		{
			if (element.BindingsOrNull == null)
			{
				return;
			}
			foreach (BindingExpression expression in element.BindingsOrNull.ToArray())
			{
				if (expression.ParentBinding.Source == null)
				{
					expression.Refresh();
				}
			}
		}

		private object ResolveSource()
		{
			Binding binding = ParentBinding;
			if (binding.Source != null)
			{
				return binding.Source;
			}
			if (!string.IsNullOrEmpty(binding.ElementName))
			{
				return m_mentor == null ? null : m_mentor.FindName(binding.ElementName);
			}
			if (m_mentor == null)
			{
				return null;
			}
			if (m_property == FrameworkElement.DataContextProperty && m_target == m_mentor)
			{
				FrameworkElement parent = m_mentor.VisualParent as FrameworkElement;
				return parent == null ? null : parent.DataContext;
			}
			return m_mentor.DataContext;
		}

		/// <summary>
		/// Walks the path from the source again, listening to every object on it, and sets the target.
		/// </summary>
		internal void Refresh()
		{
			foreach (Action unsubscribe in m_unsubscribe)
			{
				unsubscribe();
			}
			m_unsubscribe.Clear();
			m_leafObject = null;
			m_leafProperty = null;

			object source = ResolveSource();
			DataItem = source;
			if (source == null)
			{
				if (m_hasSetTarget)
				{
					SetTarget(null);
				}
				return;
			}
			string path = ParentBinding.Path == null ? string.Empty : ParentBinding.Path.Path.Trim();
			object current = source;
			if (path.Length > 0 && path != ".")
			{
				string[] parts = path.Split('.');
				for (int i = 0; i < parts.Length; i++)
				{
					if (current == null)
					{
						SetTarget(null);
						return;
					}
					string name = parts[i].Trim();
					if (ParentBinding.Mode != BindingMode.OneTime)
					{
						Listen(current, name);
					}
					PropertyInfo property = current.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
					if (property == null)
					{
						SetTarget(null);
						return;
					}
					if (i == parts.Length - 1)
					{
						m_leafObject = current;
						m_leafProperty = property;
					}
					current = property.GetValue(current);
				}
			}
			SetTarget(current);
		}

		private void Listen(object item, string propertyName)
		{
			INotifyPropertyChanged notifying = item as INotifyPropertyChanged;
			if (notifying != null)
			{
				PropertyChangedEventHandler handler = (sender, e) =>
				{
					if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == propertyName)
					{
						Refresh();
					}
				};
				notifying.PropertyChanged += handler;
				m_unsubscribe.Add(() => notifying.PropertyChanged -= handler);
				return;
			}
			DependencyObject dependencyObject = item as DependencyObject;
			if (dependencyObject != null)
			{
				Action<DependencyObject, DependencyProperty> handler = (sender, dp) =>
				{
					if (dp.Name == propertyName)
					{
						Refresh();
					}
				};
				dependencyObject.DependencyPropertyChanged += handler;
				m_unsubscribe.Add(() => dependencyObject.DependencyPropertyChanged -= handler);
			}
		}

		private void SetTarget(object value)
		{
			Type type = m_property != null ? m_property.PropertyType : m_clrProperty.PropertyType;
			object converted;
			if (value == null)
			{
				converted = m_property != null ? m_property.DefaultValue : (type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null);
			}
			else if (!XamlValues.TryConvert(value, type, out converted))
			{
				return;
			}
			m_updating = true;
			try
			{
				if (m_property != null)
				{
					m_target.SetValue(m_property, converted);
				}
				else
				{
					m_clrProperty.SetValue(m_target, converted);
				}
				m_hasSetTarget = true;
			}
			catch (ArgumentOutOfRangeException)
			{
				// as Silverlight: a value the target refuses (an index out of range) is a binding error, not a crash
			}
			finally
			{
				m_updating = false;
			}
		}

		private void OnTargetChanged(DependencyObject target, DependencyProperty property)
		{
			if (property == m_property && !m_updating)
			{
				UpdateSource();
			}
		}

		/// <summary>
		/// Writes the target's value back to the source property (TwoWay).
		/// </summary>
		public void UpdateSource()
		{
			if (m_leafObject == null || m_leafProperty == null || !m_leafProperty.CanWrite)
			{
				return;
			}
			object value = m_target.GetValue(m_property);
			object converted;
			if (value == null && (!m_leafProperty.PropertyType.IsValueType || Nullable.GetUnderlyingType(m_leafProperty.PropertyType) != null))
			{
				converted = null;
			}
			else if (value == null || !XamlValues.TryConvert(value, m_leafProperty.PropertyType, out converted))
			{
				return;
			}
			m_updating = true;
			try
			{
				m_leafProperty.SetValue(m_leafObject, converted);
			}
			catch (TargetInvocationException)
			{
				// as Silverlight without ValidatesOnExceptions: the source refusing the value is ignored
			}
			finally
			{
				m_updating = false;
			}
		}
	}
}
