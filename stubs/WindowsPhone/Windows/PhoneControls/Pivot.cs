// A stand-in for the Windows Phone platform (Microsoft.Phone.Controls.Pivot and PivotItem).
// Items are PivotItems (other items are wrapped in one); the first item is selected as soon as there
// is one. Host hook: set SelectedIndex (a swipe). Once the pivot is loaded, the selected item gets
// LoadingPivotItem/LoadedPivotItem (at the dispatcher's next turn, after "layout"), and the item left
// gets UnloadingPivotItem/UnloadedPivotItem.

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace Microsoft.Phone.Controls
{
	public class PivotItemEventArgs : EventArgs
	{
		public PivotItemEventArgs()
		{
		}

		public PivotItemEventArgs(PivotItem item)
		{
			Item = item;
		}

		public PivotItem Item { get; private set; }
	}

	/// <summary>
	/// One page of a pivot.
	/// </summary>
	public class PivotItem : ContentControl
	{
		public object Header { get; set; }
	}

	public class Pivot : Selector
	{
		public event EventHandler<PivotItemEventArgs> LoadingPivotItem;

		public event EventHandler<PivotItemEventArgs> LoadedPivotItem;

		public event EventHandler<PivotItemEventArgs> UnloadingPivotItem;

		public event EventHandler<PivotItemEventArgs> UnloadedPivotItem;

		public object Title { get; set; }

		public DataTemplate HeaderTemplate { get; set; }

		public DataTemplate TitleTemplate { get; set; }

		internal override bool SelectsFirstItem
		{
			get { return true; }
		}

		protected override bool IsItemItsOwnContainerOverride(object item)
		{
			return item is PivotItem;
		}

		protected override DependencyObject GetContainerForItemOverride()
		{
			return new PivotItem();
		}

		internal override void OnSelectionChanged(SelectionChangedEventArgs e, int oldIndex, int newIndex)
		{
			base.OnSelectionChanged(e, oldIndex, newIndex);
			if (!IsLoadedInternal)
			{
				return;
			}
			PivotItem old = oldIndex >= 0 && oldIndex < Containers.Count ? Containers[oldIndex] as PivotItem : null;
			if (old == null && e.RemovedItems.Count > 0)
			{
				old = e.RemovedItems[0] as PivotItem;
			}
			if (old != null)
			{
				Raise(UnloadingPivotItem, old);
				Raise(UnloadedPivotItem, old);
			}
			QueueLoadedItem();
		}

		internal override void OnLoadedInternal()
		{
			base.OnLoadedInternal();
			QueueLoadedItem();
		}

		private void QueueLoadedItem()
		{
			PivotItem item = SelectedIndex >= 0 && SelectedIndex < Containers.Count ? Containers[SelectedIndex] as PivotItem : null;
			if (item == null)
			{
				return;
			}
			Dispatcher.Current.BeginInvoke(() =>
			{
				int index = SelectedIndex;
				if (IsLoadedInternal && index >= 0 && index < Containers.Count && Containers[index] == item)
				{
					Raise(LoadingPivotItem, item);
					Raise(LoadedPivotItem, item);
				}
			});
		}

		private void Raise(EventHandler<PivotItemEventArgs> handler, PivotItem item)
		{
			if (handler != null)
			{
				handler(this, new PivotItemEventArgs(item));
			}
		}
	}
}
