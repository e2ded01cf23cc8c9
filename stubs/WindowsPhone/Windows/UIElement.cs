// A stand-in for the Windows Phone platform (Silverlight's System.Windows.UIElement).
// Plain: no layout or drawing. Every element knows its parent and lists its children (which
// VisualTreeHelper walks); mouse and key events bubble up the parents until one marks them handled.
// Host hooks: PerformTap, RaiseMouseLeftButtonDown/Up, RaiseMouseMove, RaiseMouseLeave, RaiseKeyUp.

using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows
{
	public class UIElement : DependencyObject
	{
		public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), typeof(UIElement), new PropertyMetadata(Visibility.Visible));
		public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), typeof(UIElement), new PropertyMetadata(1.0));
		public static readonly DependencyProperty IsHitTestVisibleProperty = DependencyProperty.Register("IsHitTestVisible", typeof(bool), typeof(UIElement), new PropertyMetadata(true));

		private static readonly UIElement[] s_noChildren = new UIElement[0];

		private List<UIElement> m_logicalChildren;

		internal UIElement()
		{
		}

		public event MouseButtonEventHandler MouseLeftButtonDown;

		public event MouseButtonEventHandler MouseLeftButtonUp;

		public event MouseEventHandler MouseMove;

		public event MouseEventHandler MouseEnter;

		public event MouseEventHandler MouseLeave;

		public event KeyEventHandler KeyDown;

		public event KeyEventHandler KeyUp;

		public event RoutedEventHandler GotFocus;

		public event RoutedEventHandler LostFocus;

		public event EventHandler<ManipulationStartedEventArgs> ManipulationStarted;

		public Visibility Visibility
		{
			get { return (Visibility)GetValue(VisibilityProperty); }
			set { SetValue(VisibilityProperty, value); }
		}

		public double Opacity
		{
			get { return (double)GetValue(OpacityProperty); }
			set { SetValue(OpacityProperty, value); }
		}

		public bool IsHitTestVisible
		{
			get { return (bool)GetValue(IsHitTestVisibleProperty); }
			set { SetValue(IsHitTestVisibleProperty, value); }
		}

		public Geometry Clip { get; set; }

		public Transform RenderTransform { get; set; }

		public Projection Projection { get; set; }

		/// <summary>
		/// The element holding this one (panel, content control, items control, item container ...).
		/// </summary>
		internal UIElement VisualParent { get; private set; }

		internal bool IsLoadedInternal { get; private set; }

		/// <summary>
		/// The children VisualTreeHelper lists, in order.
		/// </summary>
		internal virtual IList<UIElement> GetVisualChildren()
		{
			return s_noChildren;
		}

		/// <summary>
		/// Makes this element the parent of a child (null: nothing) and tells the child.
		/// </summary>
		internal void AttachChild(object child)
		{
			UIElement element = child as UIElement;
			if (element == null)
			{
				return;
			}
			element.VisualParent = this;
			element.OnParentChanged();
			if (IsLoadedInternal && !element.IsLoadedInternal)
			{
				element.QueueLoaded();
			}
		}

		/// <summary>
		/// Raises Loaded on this element's tree at the UI dispatcher's next turn (after layout on the
		/// phone), if it is then still in a loaded tree.
		/// </summary>
		internal void QueueLoaded()
		{
			System.Windows.Threading.Dispatcher.Current.BeginInvoke(() =>
			{
				if (!IsLoadedInternal && (VisualParent == null ? Application.Current != null && Application.Current.RootVisual == this : VisualParent.IsLoadedInternal))
				{
					RaiseLoadedTree();
				}
			});
		}

		/// <summary>
		/// Hangs this element under an owner it is not shown in (a context menu): it takes the owner's
		/// DataContext and its events bubble to the owner, but it is loaded on its own.
		/// </summary>
		internal void SetLogicalParent(UIElement owner)
		{
			VisualParent = owner;
			if (owner.m_logicalChildren == null)
			{
				owner.m_logicalChildren = new List<UIElement>();
			}
			owner.m_logicalChildren.Add(this);
			OnParentChanged();
		}

		/// <summary>
		/// The elements hung under this one without being shown in it (see SetLogicalParent).
		/// </summary>
		internal IList<UIElement> LogicalOnlyChildren
		{
			get { return (IList<UIElement>)m_logicalChildren ?? s_noChildren; }
		}

		/// <summary>
		/// Releases a child this element held.
		/// </summary>
		internal void DetachChild(object child)
		{
			UIElement element = child as UIElement;
			if (element == null || element.VisualParent != this)
			{
				return;
			}
			element.VisualParent = null;
			element.OnParentChanged();
			if (element.IsLoadedInternal)
			{
				element.RaiseUnloadedTree();
			}
		}

		internal virtual void OnParentChanged()
		{
		}

		/// <summary>
		/// Raises Loaded on this element and everything below it (parents first).
		/// </summary>
		internal void RaiseLoadedTree()
		{
			IsLoadedInternal = true;
			OnLoadedInternal();
			foreach (UIElement child in new List<UIElement>(GetVisualChildren()))
			{
				if (!child.IsLoadedInternal)
				{
					child.RaiseLoadedTree();
				}
			}
		}

		internal void RaiseUnloadedTree()
		{
			IsLoadedInternal = false;
			foreach (UIElement child in new List<UIElement>(GetVisualChildren()))
			{
				if (child.IsLoadedInternal)
				{
					child.RaiseUnloadedTree();
				}
			}
			OnUnloadedInternal();
		}

		internal virtual void OnLoadedInternal()
		{
		}

		internal virtual void OnUnloadedInternal()
		{
		}

		#region Input raised by the host

		/// <summary>
		/// Stand-in for the host: a finger tap on this element — MouseLeftButtonDown then MouseLeftButtonUp
		/// (buttons, check boxes and toggle switches also click/toggle as on the phone).
		/// </summary>
		public virtual void PerformTap()
		{
			RaiseMouseLeftButtonDown();
			RaiseMouseLeftButtonUp();
		}

		/// <summary>
		/// Stand-in for the host: raises MouseLeftButtonDown here and on the parents until handled.
		/// </summary>
		public MouseButtonEventArgs RaiseMouseLeftButtonDown()
		{
			MouseButtonEventArgs e = new MouseButtonEventArgs() { OriginalSource = this };
			for (UIElement element = this; element != null && !e.Handled; element = element.VisualParent)
			{
				element.OnMouseLeftButtonDownRouted(e);
				MouseButtonEventHandler handler = element.MouseLeftButtonDown;
				if (handler != null && !e.Handled)
				{
					handler(element, e);
				}
			}
			return e;
		}

		/// <summary>
		/// Stand-in for the host: raises MouseLeftButtonUp here and on the parents until handled.
		/// </summary>
		public MouseButtonEventArgs RaiseMouseLeftButtonUp()
		{
			MouseButtonEventArgs e = new MouseButtonEventArgs() { OriginalSource = this };
			for (UIElement element = this; element != null && !e.Handled; element = element.VisualParent)
			{
				element.OnMouseLeftButtonUpRouted(e);
				MouseButtonEventHandler handler = element.MouseLeftButtonUp;
				if (handler != null && !e.Handled)
				{
					handler(element, e);
				}
			}
			return e;
		}

		/// <summary>
		/// Stand-in for the host: raises MouseMove here and on the parents.
		/// </summary>
		public void RaiseMouseMove()
		{
			MouseEventArgs e = new MouseEventArgs() { OriginalSource = this };
			for (UIElement element = this; element != null; element = element.VisualParent)
			{
				MouseEventHandler handler = element.MouseMove;
				if (handler != null)
				{
					handler(element, e);
				}
			}
		}

		/// <summary>
		/// Stand-in for the host: raises MouseEnter on this element only.
		/// </summary>
		public void RaiseMouseEnter()
		{
			MouseEventHandler handler = MouseEnter;
			if (handler != null)
			{
				handler(this, new MouseEventArgs() { OriginalSource = this });
			}
		}

		/// <summary>
		/// Stand-in for the host: raises MouseLeave on this element only.
		/// </summary>
		public void RaiseMouseLeave()
		{
			MouseEventHandler handler = MouseLeave;
			if (handler != null)
			{
				handler(this, new MouseEventArgs() { OriginalSource = this });
			}
		}

		/// <summary>
		/// Stand-in for the host: raises KeyDown then KeyUp here and on the parents until handled.
		/// </summary>
		public void RaiseKeyUp(Key key)
		{
			KeyEventArgs down = new KeyEventArgs(key) { OriginalSource = this };
			for (UIElement element = this; element != null && !down.Handled; element = element.VisualParent)
			{
				KeyEventHandler handler = element.KeyDown;
				if (handler != null)
				{
					handler(element, down);
				}
			}
			KeyEventArgs up = new KeyEventArgs(key) { OriginalSource = this };
			for (UIElement element = this; element != null && !up.Handled; element = element.VisualParent)
			{
				KeyEventHandler handler = element.KeyUp;
				if (handler != null)
				{
					handler(element, up);
				}
			}
		}

		/// <summary>
		/// Stand-in for the host: raises ManipulationStarted here and on the parents until handled.
		/// </summary>
		public void RaiseManipulationStarted()
		{
			ManipulationStartedEventArgs e = new ManipulationStartedEventArgs() { OriginalSource = this };
			for (UIElement element = this; element != null && !e.Handled; element = element.VisualParent)
			{
				EventHandler<ManipulationStartedEventArgs> handler = element.ManipulationStarted;
				if (handler != null)
				{
					handler(element, e);
				}
			}
		}

		/// <summary>
		/// The element's own reaction to a MouseLeftButtonDown passing by, before its handlers (may mark it handled).
		/// </summary>
		internal virtual void OnMouseLeftButtonDownRouted(MouseButtonEventArgs e)
		{
		}

		/// <summary>
		/// The element's own reaction to a MouseLeftButtonUp passing by, before its handlers (may mark it handled).
		/// </summary>
		internal virtual void OnMouseLeftButtonUpRouted(MouseButtonEventArgs e)
		{
		}

		internal void RaiseGotFocus()
		{
			RoutedEventHandler handler = GotFocus;
			if (handler != null)
			{
				handler(this, new RoutedEventArgs() { OriginalSource = this });
			}
		}

		internal void RaiseLostFocus()
		{
			RoutedEventHandler handler = LostFocus;
			if (handler != null)
			{
				handler(this, new RoutedEventArgs() { OriginalSource = this });
			}
		}

		#endregion
	}
}
