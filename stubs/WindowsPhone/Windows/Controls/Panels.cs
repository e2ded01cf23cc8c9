// A stand-in for the Windows Phone platform (Silverlight's System.Windows.Controls): the element
// collections, Panel, Grid, StackPanel, Canvas and Border. Plain: no measuring or arranging.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
	public enum Orientation
	{
		Vertical = 0,
		Horizontal = 1
	}

	/// <summary>
	/// The list behind Children, Items, RowDefinitions; derived collections hear of every change.
	/// </summary>
	public abstract class PresentationFrameworkCollection<T> : IList<T>, IList
	{
		private readonly List<T> m_items = new List<T>();

		internal PresentationFrameworkCollection()
		{
		}

		public int Count
		{
			get { return m_items.Count; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public T this[int index]
		{
			get { return m_items[index]; }
			set
			{
				T old = m_items[index];
				m_items[index] = value;
				OnRemoved(old, index);
				OnAdded(value, index);
			}
		}

		public void Add(T value)
		{
			Insert(m_items.Count, value);
		}

		public void Insert(int index, T value)
		{
			m_items.Insert(index, value);
			OnAdded(value, index);
		}

		public bool Remove(T value)
		{
			int index = m_items.IndexOf(value);
			if (index < 0)
			{
				return false;
			}
			RemoveAt(index);
			return true;
		}

		public void RemoveAt(int index)
		{
			T old = m_items[index];
			m_items.RemoveAt(index);
			OnRemoved(old, index);
		}

		public void Clear()
		{
			T[] old = m_items.ToArray();
			m_items.Clear();
			OnCleared(old);
		}

		public bool Contains(T value)
		{
			return m_items.Contains(value);
		}

		public int IndexOf(T value)
		{
			return m_items.IndexOf(value);
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			m_items.CopyTo(array, arrayIndex);
		}

		public IEnumerator<T> GetEnumerator()
		{
			return m_items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return m_items.GetEnumerator();
		}

		internal List<T> Items
		{
			get { return m_items; }
		}

		internal virtual void OnAdded(T item, int index)
		{
		}

		internal virtual void OnRemoved(T item, int index)
		{
		}

		internal virtual void OnCleared(T[] oldItems)
		{
			for (int i = 0; i < oldItems.Length; i++)
			{
				OnRemoved(oldItems[i], i);
			}
		}

		#region IList

		bool IList.IsFixedSize
		{
			get { return false; }
		}

		bool ICollection.IsSynchronized
		{
			get { return false; }
		}

		object ICollection.SyncRoot
		{
			get { return m_items; }
		}

		object IList.this[int index]
		{
			get { return this[index]; }
			set { this[index] = (T)value; }
		}

		int IList.Add(object value)
		{
			Add((T)value);
			return m_items.Count - 1;
		}

		bool IList.Contains(object value)
		{
			return value is T && Contains((T)value);
		}

		int IList.IndexOf(object value)
		{
			return value is T ? IndexOf((T)value) : -1;
		}

		void IList.Insert(int index, object value)
		{
			Insert(index, (T)value);
		}

		void IList.Remove(object value)
		{
			if (value is T)
			{
				Remove((T)value);
			}
		}

		void ICollection.CopyTo(Array array, int index)
		{
			((ICollection)m_items).CopyTo(array, index);
		}

		#endregion
	}

	/// <summary>
	/// A panel's children; adding makes the panel their parent.
	/// </summary>
	public sealed class UIElementCollection : PresentationFrameworkCollection<UIElement>
	{
		private readonly UIElement m_owner;

		internal UIElementCollection(UIElement owner)
		{
			m_owner = owner;
		}

		internal override void OnAdded(UIElement item, int index)
		{
			m_owner.AttachChild(item);
		}

		internal override void OnRemoved(UIElement item, int index)
		{
			m_owner.DetachChild(item);
		}
	}

	[ContentProperty("Children")]
	public class Panel : FrameworkElement
	{
		private readonly UIElementCollection m_children;

		public Panel()
		{
			m_children = new UIElementCollection(this);
		}

		public UIElementCollection Children
		{
			get { return m_children; }
		}

		/// <summary>
		/// Background is a plain property here, whereas the platform's Panel backs it with a
		/// dependency property, so in this stub it cannot be a binding target or be styled.
		/// </summary>
		public Brush Background { get; set; }

		internal override IList<UIElement> GetVisualChildren()
		{
			return m_children.Items;
		}
	}

	public class RowDefinition : DependencyObject
	{
		public RowDefinition()
		{
			Height = new GridLength(1, GridUnitType.Star);
			MaxHeight = double.PositiveInfinity;
		}

		/// <summary>
		/// The platform's RowDefinition backs these with dependency properties and also reports an
		/// ActualHeight; here they are plain stored values that no layout reads.
		/// </summary>
		public GridLength Height { get; set; }

		public double MinHeight { get; set; }

		public double MaxHeight { get; set; }
	}

	public class ColumnDefinition : DependencyObject
	{
		public ColumnDefinition()
		{
			Width = new GridLength(1, GridUnitType.Star);
			MaxWidth = double.PositiveInfinity;
		}

		/// <summary>
		/// As with RowDefinition, these are plain stored values and there is no ActualWidth.
		/// </summary>
		public GridLength Width { get; set; }

		public double MinWidth { get; set; }

		public double MaxWidth { get; set; }
	}

	public sealed class RowDefinitionCollection : PresentationFrameworkCollection<RowDefinition>
	{
		internal RowDefinitionCollection()
		{
		}
	}

	public sealed class ColumnDefinitionCollection : PresentationFrameworkCollection<ColumnDefinition>
	{
		internal ColumnDefinitionCollection()
		{
		}
	}

	/// <summary>
	/// Rows and columns are kept as numbers on the children; nothing is arranged.
	/// </summary>
	public class Grid : Panel
	{
		public static readonly DependencyProperty RowProperty = DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), new PropertyMetadata(0));
		public static readonly DependencyProperty ColumnProperty = DependencyProperty.RegisterAttached("Column", typeof(int), typeof(Grid), new PropertyMetadata(0));
		public static readonly DependencyProperty RowSpanProperty = DependencyProperty.RegisterAttached("RowSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));
		public static readonly DependencyProperty ColumnSpanProperty = DependencyProperty.RegisterAttached("ColumnSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));

		private readonly RowDefinitionCollection m_rowDefinitions = new RowDefinitionCollection();
		private readonly ColumnDefinitionCollection m_columnDefinitions = new ColumnDefinitionCollection();

		public RowDefinitionCollection RowDefinitions
		{
			get { return m_rowDefinitions; }
		}

		public ColumnDefinitionCollection ColumnDefinitions
		{
			get { return m_columnDefinitions; }
		}

		public static int GetRow(FrameworkElement element)
		{
			return (int)element.GetValue(RowProperty);
		}

		public static void SetRow(FrameworkElement element, int value)
		{
			element.SetValue(RowProperty, value);
		}

		public static int GetColumn(FrameworkElement element)
		{
			return (int)element.GetValue(ColumnProperty);
		}

		public static void SetColumn(FrameworkElement element, int value)
		{
			element.SetValue(ColumnProperty, value);
		}

		public static int GetRowSpan(FrameworkElement element)
		{
			return (int)element.GetValue(RowSpanProperty);
		}

		public static void SetRowSpan(FrameworkElement element, int value)
		{
			element.SetValue(RowSpanProperty, value);
		}

		public static int GetColumnSpan(FrameworkElement element)
		{
			return (int)element.GetValue(ColumnSpanProperty);
		}

		public static void SetColumnSpan(FrameworkElement element, int value)
		{
			element.SetValue(ColumnSpanProperty, value);
		}
	}

	public class StackPanel : Panel
	{
		/// <summary>
		/// Orientation is a plain property here, not a dependency property as on the platform; its
		/// default, Vertical, matches.
		/// </summary>
		public Orientation Orientation { get; set; }
	}

	/// <summary>
	/// Children at given offsets (kept, not applied).
	/// </summary>
	public class Canvas : Panel
	{
		public static readonly DependencyProperty LeftProperty = DependencyProperty.RegisterAttached("Left", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));
		public static readonly DependencyProperty TopProperty = DependencyProperty.RegisterAttached("Top", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));

		public static double GetLeft(UIElement element)
		{
			return (double)element.GetValue(LeftProperty);
		}

		public static void SetLeft(UIElement element, double length)
		{
			element.SetValue(LeftProperty, length);
		}

		public static double GetTop(UIElement element)
		{
			return (double)element.GetValue(TopProperty);
		}

		public static void SetTop(UIElement element, double length)
		{
			element.SetValue(TopProperty, length);
		}
	}

	/// <summary>
	/// A frame around one child.
	/// </summary>
	[ContentProperty("Child")]
	public sealed class Border : FrameworkElement
	{
		private UIElement m_child;

		public UIElement Child
		{
			get { return m_child; }
			set
			{
				DetachChild(m_child);
				m_child = value;
				AttachChild(m_child);
			}
		}

		/// <summary>
		/// These four are plain properties here, whereas on the platform they are dependency
		/// properties; nothing is drawn from them.
		/// </summary>
		public Brush Background { get; set; }

		public Brush BorderBrush { get; set; }

		public Thickness BorderThickness { get; set; }

		public Thickness Padding { get; set; }

		internal override IList<UIElement> GetVisualChildren()
		{
			return m_child == null ? base.GetVisualChildren() : new UIElement[] { m_child };
		}
	}
}
