// A stand-in for the Windows Phone platform (Silverlight's System.Windows.FrameworkElement).
// Plain: sizes are what was set (ActualWidth falls back to the parent's, the phone screen is 480x800);
// DataContext is inherited from the parents; Resources hold x:Key/x:Name entries; FindName looks
// names up in the XAML name scope the element belongs to.

using System;
using System.Collections.Generic;
using System.Windows.Data;

namespace System.Windows
{
	public class FrameworkElement : UIElement
	{
		public static readonly DependencyProperty DataContextProperty = DependencyProperty.Register("DataContext", typeof(object), typeof(FrameworkElement), new PropertyMetadata(null, OnDataContextPropertyChanged));
		public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN, OnSizePropertyChanged));
		public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN, OnSizePropertyChanged));
		public static readonly DependencyProperty TagProperty = DependencyProperty.Register("Tag", typeof(object), typeof(FrameworkElement), new PropertyMetadata(null));
		public static readonly DependencyProperty MarginProperty = DependencyProperty.Register("Margin", typeof(Thickness), typeof(FrameworkElement), new PropertyMetadata(new Thickness()));

		/// <summary>
		/// The phone screen's size in portrait, the size of the frame.
		/// </summary>
		internal const double ScreenWidth = 480;
		internal const double ScreenHeight = 800;

		private ResourceDictionary m_resources;
		private List<BindingExpression> m_bindings;

		public FrameworkElement()
		{
			MinWidth = 0;
			MinHeight = 0;
			MaxWidth = double.PositiveInfinity;
			MaxHeight = double.PositiveInfinity;
		}

		public event RoutedEventHandler Loaded;

		public event RoutedEventHandler Unloaded;

		public event SizeChangedEventHandler SizeChanged;

		public event EventHandler LayoutUpdated;

		public string Name { get; set; }

		public object Tag
		{
			get { return GetValue(TagProperty); }
			set { SetValue(TagProperty, value); }
		}

		/// <summary>
		/// The local value, else the nearest parent's.
		/// </summary>
		public object DataContext
		{
			get
			{
				for (UIElement element = this; element != null; element = element.VisualParent)
				{
					FrameworkElement fe = element as FrameworkElement;
					if (fe != null && fe.HasLocalValue(DataContextProperty))
					{
						return fe.GetValue(DataContextProperty);
					}
				}
				return null;
			}
			set { SetValue(DataContextProperty, value); }
		}

		public double Width
		{
			get { return (double)GetValue(WidthProperty); }
			set { SetValue(WidthProperty, value); }
		}

		public double Height
		{
			get { return (double)GetValue(HeightProperty); }
			set { SetValue(HeightProperty, value); }
		}

		public double MinWidth { get; set; }

		public double MinHeight { get; set; }

		public double MaxWidth { get; set; }

		public double MaxHeight { get; set; }

		/// <summary>
		/// Width if set, else the parent's actual width less this element's margins (the frame: the screen).
		/// </summary>
		public double ActualWidth
		{
			get
			{
				if (Visibility == Visibility.Collapsed)
				{
					return 0;
				}
				if (!double.IsNaN(Width))
				{
					return Width;
				}
				FrameworkElement parent = VisualParent as FrameworkElement;
				if (parent == null)
				{
					return IsLoadedInternal ? ScreenWidth : 0;
				}
				return Math.Max(0, parent.ActualWidth - Margin.Left - Margin.Right);
			}
		}

		/// <summary>
		/// Height if set, else the parent's actual height less this element's margins (the frame: the screen).
		/// </summary>
		public double ActualHeight
		{
			get
			{
				if (Visibility == Visibility.Collapsed)
				{
					return 0;
				}
				if (!double.IsNaN(Height))
				{
					return Height;
				}
				FrameworkElement parent = VisualParent as FrameworkElement;
				if (parent == null)
				{
					return IsLoadedInternal ? ScreenHeight : 0;
				}
				return Math.Max(0, parent.ActualHeight - Margin.Top - Margin.Bottom);
			}
		}

		public Thickness Margin
		{
			get { return (Thickness)GetValue(MarginProperty); }
			set { SetValue(MarginProperty, value); }
		}

		public HorizontalAlignment HorizontalAlignment { get; set; }

		public VerticalAlignment VerticalAlignment { get; set; }

		public Style Style { get; set; }

		public DependencyObject Parent
		{
			get { return VisualParent; }
		}

		public ResourceDictionary Resources
		{
			get
			{
				if (m_resources == null)
				{
					m_resources = new ResourceDictionary();
				}
				return m_resources;
			}
			set { m_resources = value; }
		}

		internal bool HasResources
		{
			get { return m_resources != null; }
		}

		/// <summary>
		/// The x:Name table of the XAML this element was loaded from (set on that XAML's root).
		/// </summary>
		internal NameScope NameScope { get; set; }

		/// <summary>
		/// Finds an element named with x:Name in this element's XAML (or template) name scope.
		/// </summary>
		public object FindName(string name)
		{
			for (UIElement element = this; element != null; element = element.VisualParent)
			{
				FrameworkElement fe = element as FrameworkElement;
				if (fe != null && fe.NameScope != null)
				{
					object found = fe.NameScope.Find(name);
					if (found != null)
					{
						return found;
					}
					return null;
				}
			}
			return null;
		}

		public BindingExpression SetBinding(DependencyProperty dp, Binding binding)
		{
			return BindingExpression.Attach(this, dp, null, binding, this);
		}

		/// <summary>
		/// The bindings that take their source from this element's DataContext or name scope.
		/// </summary>
		internal List<BindingExpression> Bindings
		{
			get
			{
				if (m_bindings == null)
				{
					m_bindings = new List<BindingExpression>();
				}
				return m_bindings;
			}
		}

		internal List<BindingExpression> BindingsOrNull
		{
			get { return m_bindings; }
		}

		/// <summary>
		/// Whether a binding sets the given property of this element.
		/// </summary>
		internal bool HasBinding(DependencyProperty dp)
		{
			return m_bindings != null && m_bindings.Exists(b => b.Target == this && b.TargetProperty == dp);
		}

		internal override void OnParentChanged()
		{
			if (!HasLocalValue(DataContextProperty))
			{
				OnInheritedDataContextChanged();
			}
		}

		private static void OnDataContextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((FrameworkElement)d).OnInheritedDataContextChanged();
		}

		/// <summary>
		/// Re-reads the bindings of this element and of every child that takes its DataContext from here.
		/// </summary>
		internal void OnInheritedDataContextChanged()
		{
			BindingExpression.RefreshAll(this);
			List<UIElement> children = new List<UIElement>(GetVisualChildren());
			children.AddRange(LogicalOnlyChildren);
			foreach (UIElement child in children)
			{
				FrameworkElement fe = child as FrameworkElement;
				if (fe != null && !fe.HasLocalValue(DataContextProperty))
				{
					fe.OnInheritedDataContextChanged();
				}
			}
		}

		private static void OnSizePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			FrameworkElement element = (FrameworkElement)d;
			if (element.IsLoadedInternal)
			{
				element.RaiseSizeChanged();
			}
		}

		internal override void OnLoadedInternal()
		{
			RoutedEventHandler handler = Loaded;
			if (handler != null)
			{
				handler(this, new RoutedEventArgs() { OriginalSource = this });
			}
			RaiseSizeChanged();
			EventHandler layout = LayoutUpdated;
			if (layout != null)
			{
				layout(this, EventArgs.Empty);
			}
		}

		internal override void OnUnloadedInternal()
		{
			RoutedEventHandler handler = Unloaded;
			if (handler != null)
			{
				handler(this, new RoutedEventArgs() { OriginalSource = this });
			}
		}

		private void RaiseSizeChanged()
		{
			SizeChangedEventHandler handler = SizeChanged;
			if (handler != null)
			{
				handler(this, new SizeChangedEventArgs(new Size(), new Size(ActualWidth, ActualHeight)) { OriginalSource = this });
			}
		}
	}

	/// <summary>
	/// The x:Name table of one XAML file or one built template.
	/// </summary>
	internal sealed class NameScope
	{
		private readonly Dictionary<string, object> m_names = new Dictionary<string, object>();

		public void Register(string name, object element)
		{
			m_names[name] = element;
		}

		public object Find(string name)
		{
			object found;
			m_names.TryGetValue(name, out found);
			return found;
		}
	}
}
