// A stand-in for the Windows Phone platform (Silverlight's System.Windows.Controls and .Primitives):
// buttons, toggle buttons, check boxes, radio buttons, range controls and the slider.
// A tap (MouseLeftButtonDown then Up, see UIElement.PerformTap) clicks a button as on the phone;
// setting IsChecked raises Checked/Unchecked; setting Value raises ValueChanged.

using System;
using System.Collections.Generic;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace System.Windows.Controls.Primitives
{
	/// <summary>
	/// A control that clicks when tapped: the press marks the mouse-down handled, the release clicks.
	/// </summary>
	public abstract class ButtonBase : ContentControl
	{
		private bool m_isPressed;

		public event RoutedEventHandler Click;

		public bool IsPressed
		{
			get { return m_isPressed; }
		}

		/// <summary>
		/// Stand-in for the host: clicks the button (when enabled) as a tap on it would.
		/// </summary>
		public void PerformClick()
		{
			if (IsEnabled)
			{
				OnClick();
			}
		}

		protected virtual void OnClick()
		{
			RoutedEventHandler handler = Click;
			if (handler != null)
			{
				handler(this, new RoutedEventArgs() { OriginalSource = this });
			}
		}

		internal override void OnMouseLeftButtonDownRouted(MouseButtonEventArgs e)
		{
			if (IsEnabled && !e.Handled)
			{
				e.Handled = true;
				m_isPressed = true;
			}
		}

		internal override void OnMouseLeftButtonUpRouted(MouseButtonEventArgs e)
		{
			if (m_isPressed && !e.Handled)
			{
				e.Handled = true;
				m_isPressed = false;
				if (IsEnabled)
				{
					OnClick();
				}
			}
		}
	}

	/// <summary>
	/// A button that is checked or not; a click toggles it.
	/// </summary>
	public class ToggleButton : ButtonBase
	{
		public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(ToggleButton), new PropertyMetadata(false, OnIsCheckedPropertyChanged));

		public event RoutedEventHandler Checked;

		public event RoutedEventHandler Unchecked;

		public event RoutedEventHandler Indeterminate;

		public bool? IsChecked
		{
			get { return (bool?)GetValue(IsCheckedProperty); }
			set { SetValue(IsCheckedProperty, value); }
		}

		public bool IsThreeState { get; set; }

		protected override void OnClick()
		{
			OnToggle();
			base.OnClick();
		}

		protected virtual void OnToggle()
		{
			if (IsChecked == true)
			{
				IsChecked = IsThreeState ? (bool?)null : false;
			}
			else
			{
				IsChecked = IsChecked.HasValue;
			}
		}

		protected virtual void OnCheckedChanged(bool? isChecked)
		{
			RoutedEventHandler handler = isChecked == true ? Checked : isChecked == false ? Unchecked : Indeterminate;
			if (handler != null)
			{
				handler(this, new RoutedEventArgs() { OriginalSource = this });
			}
		}

		private static void OnIsCheckedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ToggleButton)d).OnCheckedChanged((bool?)e.NewValue);
		}
	}

	/// <summary>
	/// A value between Minimum and Maximum; setting Value raises ValueChanged.
	/// </summary>
	public abstract class RangeBase : Control
	{
		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(RangeBase), new PropertyMetadata(0.0, OnValuePropertyChanged));

		private double m_minimum;
		private double m_maximum = 1;
		private bool m_coercing;
		private double m_requested;

		protected RangeBase()
		{
			SmallChange = 0.1;
			LargeChange = 1;
		}

		public event RoutedPropertyChangedEventHandler<double> ValueChanged;

		public double Value
		{
			get { return (double)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		public double Minimum
		{
			get { return m_minimum; }
			set
			{
				m_minimum = value;
				if (m_maximum < m_minimum)
				{
					m_maximum = m_minimum;
				}
				Coerce();
			}
		}

		public double Maximum
		{
			get { return m_maximum; }
			set
			{
				m_maximum = Math.Max(value, m_minimum);
				Coerce();
			}
		}

		public double SmallChange { get; set; }

		public double LargeChange { get; set; }

		/// <summary>
		/// Brings Value back toward the last value asked for, within the new range.
		/// </summary>
		private void Coerce()
		{
			double old = Value;
			double value = Math.Min(Math.Max(m_requested, m_minimum), m_maximum);
			if (value != old)
			{
				SetCoerced(value);
				OnValueChanged(old, value);
			}
		}

		private void SetCoerced(double value)
		{
			m_coercing = true;
			try
			{
				Value = value;
			}
			finally
			{
				m_coercing = false;
			}
		}

		protected virtual void OnValueChanged(double oldValue, double newValue)
		{
			RoutedPropertyChangedEventHandler<double> handler = ValueChanged;
			if (handler != null)
			{
				handler(this, new RoutedPropertyChangedEventArgs<double>(oldValue, newValue) { OriginalSource = this });
			}
		}

		private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			RangeBase range = (RangeBase)d;
			if (range.m_coercing)
			{
				return;
			}
			double value = (double)e.NewValue;
			range.m_requested = value;
			double coerced = Math.Min(Math.Max(value, range.m_minimum), range.m_maximum);
			if (coerced != value)
			{
				range.SetCoerced(coerced);
			}
			if ((double)e.OldValue != coerced)
			{
				range.OnValueChanged((double)e.OldValue, coerced);
			}
		}
	}
}

namespace System.Windows.Controls
{
	public class Button : ButtonBase
	{
	}

	public class CheckBox : ToggleButton
	{
	}

	/// <summary>
	/// Checking one unchecks the others of its group: same GroupName under the same root, or (no
	/// GroupName) the same parent.
	/// </summary>
	public class RadioButton : ToggleButton
	{
		public string GroupName { get; set; }

		protected override void OnToggle()
		{
			IsChecked = true;
		}

		protected override void OnCheckedChanged(bool? isChecked)
		{
			if (isChecked == true)
			{
				foreach (RadioButton other in GroupMembers())
				{
					if (other != this && other.IsChecked == true)
					{
						other.IsChecked = false;
					}
				}
			}
			base.OnCheckedChanged(isChecked);
		}

		private IEnumerable<RadioButton> GroupMembers()
		{
			UIElement scope = VisualParent;
			if (!string.IsNullOrEmpty(GroupName))
			{
				while (scope != null && scope.VisualParent != null)
				{
					scope = scope.VisualParent;
				}
			}
			List<RadioButton> found = new List<RadioButton>();
			if (scope == null)
			{
				return found;
			}
			Stack<UIElement> pending = new Stack<UIElement>(scope.GetVisualChildren());
			while (pending.Count > 0)
			{
				UIElement element = pending.Pop();
				RadioButton radio = element as RadioButton;
				if (radio != null && radio.GroupName == GroupName)
				{
					found.Add(radio);
				}
				if (!string.IsNullOrEmpty(GroupName))
				{
					foreach (UIElement child in element.GetVisualChildren())
					{
						pending.Push(child);
					}
				}
			}
			return found;
		}
	}

	public class Slider : RangeBase
	{
		public Slider()
		{
			Maximum = 10;
			SmallChange = 0.1;
			LargeChange = 1;
		}

		public Orientation Orientation { get; set; }

		public bool IsDirectionReversed { get; set; }
	}
}
