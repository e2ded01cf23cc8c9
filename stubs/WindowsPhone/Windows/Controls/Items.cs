// A stand-in for the Windows Phone platform (Silverlight's System.Windows.Controls): ItemsControl,
// Selector, ListBox and their item containers. Items follow ItemsSource (ObservableCollection
// changes included); every item gets its container at once (no virtualization): the item itself
// when it is its own container, else a ListBoxItem/ContentPresenter holding the ItemTemplate built
// for the item with DataContext = item. VisualTreeHelper walks items control -> containers -> template.
// Setting SelectedIndex or SelectedItem (from code, a binding, the host or a tap on a row) raises
// SelectionChanged.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;

namespace System.Windows.Controls
{
	public class SelectionChangedEventArgs : RoutedEventArgs
	{
		public SelectionChangedEventArgs(IList removedItems, IList addedItems)
		{
			RemovedItems = removedItems;
			AddedItems = addedItems;
		}

		public IList AddedItems { get; private set; }

		public IList RemovedItems { get; private set; }
	}

	public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

	/// <summary>
	/// The items of an items control; read-only while ItemsSource is set.
	/// </summary>
	public sealed class ItemCollection : PresentationFrameworkCollection<object>
	{
		private readonly ItemsControl m_owner;

		internal ItemCollection(ItemsControl owner)
		{
			m_owner = owner;
		}

		/// <summary>
		/// True while the owner copies its ItemsSource in.
		/// </summary>
		internal bool Syncing { get; set; }

		internal override void OnAdded(object item, int index)
		{
			CheckWritable();
			m_owner.OnItemAdded(item, index);
		}

		internal override void OnRemoved(object item, int index)
		{
			CheckWritable();
			m_owner.OnItemRemoved(item, index);
		}

		internal override void OnCleared(object[] oldItems)
		{
			CheckWritable();
			m_owner.OnItemsReset();
		}

		private void CheckWritable()
		{
			if (!Syncing && m_owner.ItemsSource != null)
			{
				throw new InvalidOperationException("Items cannot be changed while ItemsSource is in use.");
			}
		}
	}

	/// <summary>
	/// Maps items to their containers.
	/// </summary>
	public class ItemContainerGenerator
	{
		private readonly ItemsControl m_owner;

		internal ItemContainerGenerator(ItemsControl owner)
		{
			m_owner = owner;
		}

		/// <summary>
		/// Every item has its container from the start in this stub, so this gives null only for an
		/// index out of range; in Silverlight a virtualized ListBox also gives null for items whose
		/// rows have not been realized yet.
		/// </summary>
		public DependencyObject ContainerFromIndex(int index)
		{
			List<DependencyObject> containers = m_owner.Containers;
			return index >= 0 && index < containers.Count ? containers[index] : null;
		}

		public DependencyObject ContainerFromItem(object item)
		{
			return ContainerFromIndex(m_owner.Items.IndexOf(item));
		}

		public int IndexFromContainer(DependencyObject container)
		{
			return m_owner.Containers.IndexOf(container);
		}

		public object ItemFromContainer(DependencyObject container)
		{
			int index = IndexFromContainer(container);
			return index < 0 ? null : m_owner.Items[index];
		}
	}

	/// <summary>
	/// Shows a list of items, each in a container.
	/// </summary>
	[ContentProperty("Items")]
	public class ItemsControl : Control
	{
		public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ItemsControl), new PropertyMetadata(null, OnItemsSourcePropertyChanged));

		private readonly ItemCollection m_items;
		private readonly List<DependencyObject> m_containers = new List<DependencyObject>();
		private readonly ItemContainerGenerator m_generator;
		private DataTemplate m_itemTemplate;
		private INotifyCollectionChanged m_observed;

		public ItemsControl()
		{
			m_items = new ItemCollection(this);
			m_generator = new ItemContainerGenerator(this);
		}

		public ItemCollection Items
		{
			get { return m_items; }
		}

		public IEnumerable ItemsSource
		{
			get { return (IEnumerable)GetValue(ItemsSourceProperty); }
			set { SetValue(ItemsSourceProperty, value); }
		}

		public DataTemplate ItemTemplate
		{
			get { return m_itemTemplate; }
			set
			{
				m_itemTemplate = value;
				for (int i = 0; i < m_containers.Count; i++)
				{
					if (m_containers[i] != m_items[i])
					{
						PrepareContainerForItem(m_containers[i], m_items[i]);
					}
				}
			}
		}

		/// <summary>
		/// Setting this has no effect in this stub, so an item without an ItemTemplate still shows
		/// its ToString text; in Silverlight it picks the member of each item that is shown.
		/// </summary>
		public string DisplayMemberPath { get; set; }

		public ItemContainerGenerator ItemContainerGenerator
		{
			get { return m_generator; }
		}

		internal List<DependencyObject> Containers
		{
			get { return m_containers; }
		}

		internal override IList<UIElement> GetVisualChildren()
		{
			List<UIElement> children = new List<UIElement>(m_containers.Count);
			foreach (DependencyObject container in m_containers)
			{
				UIElement element = container as UIElement;
				if (element != null)
				{
					children.Add(element);
				}
			}
			return children;
		}

		protected virtual bool IsItemItsOwnContainerOverride(object item)
		{
			return item is UIElement;
		}

		protected virtual DependencyObject GetContainerForItemOverride()
		{
			return new ContentPresenter();
		}

		protected virtual void PrepareContainerForItemOverride(DependencyObject element, object item)
		{
			ContentControl container = element as ContentControl;
			if (container != null)
			{
				container.DataContext = item;
				container.ContentTemplate = ItemTemplate;
				container.Content = item;
			}
		}

		private void PrepareContainerForItem(DependencyObject container, object item)
		{
			PrepareContainerForItemOverride(container, item);
		}

		/// <summary>
		/// Called after the items changed (added, removed or reset).
		/// </summary>
		internal virtual void OnItemsChangedInternal()
		{
		}

		internal void OnItemAdded(object item, int index)
		{
			DependencyObject container;
			if (IsItemItsOwnContainerOverride(item))
			{
				container = (DependencyObject)item;
			}
			else
			{
				container = GetContainerForItemOverride();
				PrepareContainerForItem(container, item);
			}
			m_containers.Insert(index, container);
			AttachChild(container);
			OnItemInserted(index);
			OnItemsChangedInternal();
		}

		internal void OnItemRemoved(object item, int index)
		{
			DependencyObject container = m_containers[index];
			m_containers.RemoveAt(index);
			DetachChild(container);
			OnItemRemovedAt(index, item);
			OnItemsChangedInternal();
		}

		internal void OnItemsReset()
		{
			foreach (DependencyObject container in m_containers)
			{
				DetachChild(container);
			}
			m_containers.Clear();
			OnItemsCleared();
			OnItemsChangedInternal();
		}

		/// <summary>
		/// Lets a selector shift its selection when an item is inserted before it.
		/// </summary>
		internal virtual void OnItemInserted(int index)
		{
		}

		internal virtual void OnItemRemovedAt(int index, object item)
		{
		}

		internal virtual void OnItemsCleared()
		{
		}

		private static void OnItemsSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ItemsControl)d).OnItemsSourceChanged((IEnumerable)e.NewValue);
		}

		private void OnItemsSourceChanged(IEnumerable source)
		{
			if (m_observed != null)
			{
				m_observed.CollectionChanged -= OnSourceCollectionChanged;
				m_observed = null;
			}
			m_observed = source as INotifyCollectionChanged;
			if (m_observed != null)
			{
				m_observed.CollectionChanged += OnSourceCollectionChanged;
			}
			ReloadFromSource(source);
		}

		private void ReloadFromSource(IEnumerable source)
		{
			m_items.Syncing = true;
			try
			{
				m_items.Clear();
				if (source != null)
				{
					foreach (object item in source)
					{
						m_items.Add(item);
					}
				}
			}
			finally
			{
				m_items.Syncing = false;
			}
		}

		private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			m_items.Syncing = true;
			try
			{
				if (e.Action == NotifyCollectionChangedAction.Add && e.NewStartingIndex >= 0)
				{
					for (int i = 0; i < e.NewItems.Count; i++)
					{
						m_items.Insert(e.NewStartingIndex + i, e.NewItems[i]);
					}
					return;
				}
				if (e.Action == NotifyCollectionChangedAction.Remove && e.OldStartingIndex >= 0)
				{
					for (int i = 0; i < e.OldItems.Count; i++)
					{
						m_items.RemoveAt(e.OldStartingIndex);
					}
					return;
				}
			}
			finally
			{
				m_items.Syncing = false;
			}
			ReloadFromSource(ItemsSource);
		}
	}

	/// <summary>
	/// The plain container of an ItemsControl item.
	/// </summary>
	public class ContentPresenter : ContentControl
	{
	}

	/// <summary>
	/// A row of a ListBox; a tap on it (or anything in it) selects it.
	/// </summary>
	public class ListBoxItem : ContentControl
	{
		/// <summary>
		/// Callers can only read this in this stub, and only the owning selector sets it; in
		/// Silverlight IsSelected is a settable dependency property, and setting it to true selects
		/// the row.
		/// </summary>
		public bool IsSelected { get; internal set; }

		internal override void OnMouseLeftButtonDownRouted(MouseButtonEventArgs e)
		{
			if (e.Handled)
			{
				return;
			}
			e.Handled = true;
			Selector owner = VisualParent as Selector;
			if (owner != null && IsEnabled)
			{
				int index = owner.Containers.IndexOf(this);
				if (index >= 0)
				{
					owner.SelectedIndex = index;
				}
			}
		}
	}

	public class ListBox : Selector
	{
		protected override bool IsItemItsOwnContainerOverride(object item)
		{
			return item is ListBoxItem;
		}

		protected override DependencyObject GetContainerForItemOverride()
		{
			return new ListBoxItem();
		}

		/// <summary>
		/// Does nothing in this stub, unlike Silverlight, which scrolls the list until the item's
		/// row is in view.
		/// </summary>
		public void ScrollIntoView(object item)
		{
		}
	}
}

namespace System.Windows.Controls.Primitives
{
	/// <summary>
	/// An items control with one selected item.
	/// </summary>
	public class Selector : ItemsControl
	{
		public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(Selector), new PropertyMetadata(-1, OnSelectedIndexPropertyChanged));
		public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(Selector), new PropertyMetadata(null, OnSelectedItemPropertyChanged));

		private bool m_syncing;

		public event SelectionChangedEventHandler SelectionChanged;

		public int SelectedIndex
		{
			get { return (int)GetValue(SelectedIndexProperty); }
			set { SetValue(SelectedIndexProperty, value); }
		}

		public object SelectedItem
		{
			get { return GetValue(SelectedItemProperty); }
			set { SetValue(SelectedItemProperty, value); }
		}

		/// <summary>
		/// Whether an empty selection takes the first item as soon as there is one, quietly (Pivot, ListPicker).
		/// </summary>
		internal virtual bool SelectsFirstItem
		{
			get { return false; }
		}

		private static void OnSelectedIndexPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			Selector selector = (Selector)d;
			if (selector.m_syncing)
			{
				return;
			}
			int index = (int)e.NewValue;
			if (index < -1 || index >= selector.Items.Count)
			{
				selector.SetQuietly((int)e.OldValue, selector.SelectedItem);
				throw new ArgumentOutOfRangeException("value", "SelectedIndex " + index + " is outside the " + selector.Items.Count + " items.");
			}
			selector.ChangeSelection(index, index < 0 ? null : selector.Items[index], (int)e.OldValue, selector.SelectedItem, true);
		}

		private static void OnSelectedItemPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			Selector selector = (Selector)d;
			if (selector.m_syncing)
			{
				return;
			}
			int index = e.NewValue == null ? -1 : selector.Items.IndexOf(e.NewValue);
			if (e.NewValue != null && index < 0)
			{
				selector.SetQuietly(selector.SelectedIndex, e.OldValue);
				return;
			}
			selector.ChangeSelection(index, e.NewValue, selector.SelectedIndex, e.OldValue, true);
		}

		/// <summary>
		/// Sets both properties to the new selection and raises SelectionChanged.
		/// </summary>
		private void ChangeSelection(int index, object item, int oldIndex, object oldItem, bool raise)
		{
			SetQuietly(index, item);
			if (oldIndex == index && Equals(oldItem, item))
			{
				return;
			}
			UpdateContainers(oldIndex, index);
			if (raise)
			{
				OnSelectionChanged(new SelectionChangedEventArgs(oldItem == null ? new object[0] : new object[] { oldItem }, item == null ? new object[0] : new object[] { item }) { OriginalSource = this }, oldIndex, index);
			}
		}

		private void SetQuietly(int index, object item)
		{
			m_syncing = true;
			try
			{
				SelectedIndex = index;
				SelectedItem = item;
			}
			finally
			{
				m_syncing = false;
			}
		}

		private void UpdateContainers(int oldIndex, int index)
		{
			for (int i = 0; i < Containers.Count; i++)
			{
				ListBoxItem container = Containers[i] as ListBoxItem;
				if (container != null)
				{
					container.IsSelected = i == index;
				}
			}
		}

		/// <summary>
		/// Raises SelectionChanged; derived pickers also load their selected item here.
		/// </summary>
		internal virtual void OnSelectionChanged(SelectionChangedEventArgs e, int oldIndex, int newIndex)
		{
			SelectionChangedEventHandler handler = SelectionChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		internal override void OnItemInserted(int index)
		{
			if (SelectedIndex >= index && SelectedIndex >= 0)
			{
				SetQuietly(SelectedIndex + 1, SelectedItem);
			}
			SelectFirstIfEmpty();
		}

		internal override void OnItemRemovedAt(int index, object item)
		{
			int selected = SelectedIndex;
			if (selected == index)
			{
				ChangeSelection(-1, null, selected, SelectedItem, true);
				SelectFirstIfEmpty();
			}
			else if (selected > index)
			{
				SetQuietly(selected - 1, SelectedItem);
			}
		}

		internal override void OnItemsCleared()
		{
			if (SelectedIndex >= 0)
			{
				ChangeSelection(-1, null, SelectedIndex, SelectedItem, true);
			}
		}

		private void SelectFirstIfEmpty()
		{
			// as the toolkit: not while a binding is to give the selection
			if (SelectsFirstItem && SelectedIndex < 0 && Items.Count > 0 && !HasBinding(SelectedIndexProperty) && !HasBinding(SelectedItemProperty))
			{
				SetQuietly(0, Items[0]);
				UpdateContainers(-1, 0);
			}
		}
	}
}
