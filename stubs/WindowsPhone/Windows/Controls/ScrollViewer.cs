// A stand-in for the Windows Phone platform (Silverlight's System.Windows.Controls.ScrollViewer).
// Plain: the offsets are kept as numbers (ScrollToVerticalOffset sets VerticalOffset), nothing scrolls.

using System;

namespace System.Windows.Controls
{
	public enum ScrollBarVisibility
	{
		Disabled = 0,
		Auto = 1,
		Hidden = 2,
		Visible = 3
	}

	public sealed class ScrollViewer : ContentControl
	{
		public static readonly DependencyProperty VerticalScrollBarVisibilityProperty = DependencyProperty.RegisterAttached("VerticalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollViewer), new PropertyMetadata(ScrollBarVisibility.Visible));
		public static readonly DependencyProperty HorizontalScrollBarVisibilityProperty = DependencyProperty.RegisterAttached("HorizontalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollViewer), new PropertyMetadata(ScrollBarVisibility.Disabled));

		public double VerticalOffset { get; private set; }

		public double HorizontalOffset { get; private set; }

		public ScrollBarVisibility VerticalScrollBarVisibility
		{
			get { return GetVerticalScrollBarVisibility(this); }
			set { SetVerticalScrollBarVisibility(this, value); }
		}

		public ScrollBarVisibility HorizontalScrollBarVisibility
		{
			get { return GetHorizontalScrollBarVisibility(this); }
			set { SetHorizontalScrollBarVisibility(this, value); }
		}

		public void ScrollToVerticalOffset(double offset)
		{
			// On the platform the offset is also capped at the scrollable extent and changes only
			// after layout; here there is no extent, so any offset is stored at once and a
			// negative one becomes 0.
			VerticalOffset = Math.Max(0, offset);
		}

		public void ScrollToHorizontalOffset(double offset)
		{
			HorizontalOffset = Math.Max(0, offset);
		}

		public static ScrollBarVisibility GetVerticalScrollBarVisibility(DependencyObject element)
		{
			return (ScrollBarVisibility)element.GetValue(VerticalScrollBarVisibilityProperty);
		}

		public static void SetVerticalScrollBarVisibility(DependencyObject element, ScrollBarVisibility verticalScrollBarVisibility)
		{
			element.SetValue(VerticalScrollBarVisibilityProperty, verticalScrollBarVisibility);
		}

		public static ScrollBarVisibility GetHorizontalScrollBarVisibility(DependencyObject element)
		{
			return (ScrollBarVisibility)element.GetValue(HorizontalScrollBarVisibilityProperty);
		}

		public static void SetHorizontalScrollBarVisibility(DependencyObject element, ScrollBarVisibility horizontalScrollBarVisibility)
		{
			element.SetValue(HorizontalScrollBarVisibilityProperty, horizontalScrollBarVisibility);
		}
	}
}
