// A stand-in for the Windows Phone platform (the Silverlight for Windows Phone Toolkit controls in
// Microsoft.Phone.Controls): DatePicker, TimePicker, ListPicker, ToggleSwitch, ContextMenu, MenuItem,
// and the phone's WebBrowser. Host hooks: set DatePicker/TimePicker.Value (raises ValueChanged),
// ListPicker.SelectedIndex (raises SelectionChanged), ToggleSwitch.IsChecked or PerformTap (raises
// Checked/Unchecked), ContextMenu.IsOpen and MenuItem.PerformClick.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Microsoft.Phone.Controls
{
	public class DateTimeValueChangedEventArgs : EventArgs
	{
		public DateTimeValueChangedEventArgs(DateTime? oldDateTime, DateTime? newDateTime)
		{
			OldDateTime = oldDateTime;
			NewDateTime = newDateTime;
		}

		public DateTime? OldDateTime { get; private set; }

		public DateTime? NewDateTime { get; private set; }
	}

	/// <summary>
	/// A date or time shown as text (ValueString) and picked on a page of its own on the phone.
	/// </summary>
	public class DateTimePickerBase : Control
	{
		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(DateTime?), typeof(DateTimePickerBase), new PropertyMetadata(null, OnValuePropertyChanged));

		public event EventHandler<DateTimeValueChangedEventArgs> ValueChanged;

		public DateTime? Value
		{
			get { return (DateTime?)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		/// <summary>
		/// The value as the picker shows it, through ValueStringFormat.
		/// </summary>
		public string ValueString
		{
			get
			{
				DateTime? value = Value;
				return value.HasValue ? string.Format(CultureInfo.CurrentCulture, ValueStringFormat ?? "{0}", value.Value) : string.Empty;
			}
		}

		public string ValueStringFormat { get; set; }

		public object Header { get; set; }

		public Uri PickerPageUri { get; set; }

		private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			DateTimePickerBase picker = (DateTimePickerBase)d;
			EventHandler<DateTimeValueChangedEventArgs> handler = picker.ValueChanged;
			if (handler != null)
			{
				handler(picker, new DateTimeValueChangedEventArgs((DateTime?)e.OldValue, (DateTime?)e.NewValue));
			}
		}
	}

	/// <summary>
	/// Picks a date; starts at now, shows the short date.
	/// </summary>
	public class DatePicker : DateTimePickerBase
	{
		public DatePicker()
		{
			ValueStringFormat = "{0:d}";
			Value = DateTime.Now;
		}
	}

	/// <summary>
	/// Picks a time; starts at now, shows the short time.
	/// </summary>
	public class TimePicker : DateTimePickerBase
	{
		public TimePicker()
		{
			ValueStringFormat = "{0:t}";
			Value = DateTime.Now;
		}
	}

	/// <summary>
	/// A row of a ListPicker.
	/// </summary>
	public class ListPickerItem : ContentControl
	{
	}

	public enum ListPickerMode
	{
		Normal = 0,
		Expanded = 1,
		Full = 2
	}

	/// <summary>
	/// Picks one of its items; the first is selected as soon as there is one.
	/// </summary>
	public class ListPicker : Selector
	{
		public object Header { get; set; }

		public object FullModeHeader { get; set; }

		public DataTemplate FullModeItemTemplate { get; set; }

		public int ItemCountThreshold { get; set; }

		public ListPickerMode ListPickerMode { get; set; }

		internal override bool SelectsFirstItem
		{
			get { return true; }
		}

		protected override bool IsItemItsOwnContainerOverride(object item)
		{
			return item is ListPickerItem;
		}

		protected override DependencyObject GetContainerForItemOverride()
		{
			return new ListPickerItem();
		}
	}

	/// <summary>
	/// An on/off switch with a header; a tap toggles it. Its content reads "On"/"Off" until set.
	/// </summary>
	public class ToggleSwitch : ContentControl
	{
		public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(ToggleSwitch), new PropertyMetadata(false, OnIsCheckedPropertyChanged));

		private bool m_pressed;
		private bool m_settingDefaultContent;
		private bool m_hasOwnContent;

		public ToggleSwitch()
		{
			SetDefaultContent();
		}

		public event EventHandler<RoutedEventArgs> Checked;

		public event EventHandler<RoutedEventArgs> Unchecked;

		public event EventHandler<RoutedEventArgs> Indeterminate;

		public event EventHandler<RoutedEventArgs> Click;

		public bool? IsChecked
		{
			get { return (bool?)GetValue(IsCheckedProperty); }
			set { SetValue(IsCheckedProperty, value); }
		}

		public object Header { get; set; }

		public DataTemplate HeaderTemplate { get; set; }

		/// <summary>
		/// Stand-in for the host: a tap on the switch toggles it (when enabled).
		/// </summary>
		public void Toggle()
		{
			if (!IsEnabled)
			{
				return;
			}
			IsChecked = IsChecked != true;
			EventHandler<RoutedEventArgs> handler = Click;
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
				m_pressed = true;
			}
		}

		internal override void OnMouseLeftButtonUpRouted(MouseButtonEventArgs e)
		{
			if (m_pressed && !e.Handled)
			{
				e.Handled = true;
				m_pressed = false;
				Toggle();
			}
		}

		protected override void OnContentChanged(object oldContent, object newContent)
		{
			if (!m_settingDefaultContent)
			{
				m_hasOwnContent = true;
			}
			base.OnContentChanged(oldContent, newContent);
		}

		private void SetDefaultContent()
		{
			if (m_hasOwnContent)
			{
				return;
			}
			m_settingDefaultContent = true;
			try
			{
				Content = IsChecked == true ? "On" : "Off";
			}
			finally
			{
				m_settingDefaultContent = false;
			}
		}

		private static void OnIsCheckedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ToggleSwitch toggle = (ToggleSwitch)d;
			toggle.SetDefaultContent();
			bool? value = (bool?)e.NewValue;
			EventHandler<RoutedEventArgs> handler = value == true ? toggle.Checked : value == false ? toggle.Unchecked : toggle.Indeterminate;
			if (handler != null)
			{
				handler(toggle, new RoutedEventArgs() { OriginalSource = toggle });
			}
		}
	}

	/// <summary>
	/// A web page inside the app; Source is kept (the host may show it), nothing is fetched.
	/// </summary>
	public class WebBrowser : Control
	{
		public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(Uri), typeof(WebBrowser), new PropertyMetadata(null));

		public Uri Source
		{
			get { return (Uri)GetValue(SourceProperty); }
			set { SetValue(SourceProperty, value); }
		}

		public bool IsScriptEnabled { get; set; }

		public void Navigate(Uri uri)
		{
			Source = uri;
		}
	}

	/// <summary>
	/// A menu held on an element (ContextMenuService.ContextMenu). Opening it (IsOpen = true) raises
	/// Opened and Loaded, closing it Closed and Unloaded; it takes the DataContext of its element.
	/// </summary>
	public class ContextMenu : ItemsControl
	{
		private bool m_isOpen;

		public event RoutedEventHandler Opened;

		public event RoutedEventHandler Closed;

		/// <summary>
		/// The element the menu belongs to.
		/// </summary>
		public DependencyObject Owner { get; internal set; }

		public bool IsZoomEnabled { get; set; }

		public bool IsOpen
		{
			get { return m_isOpen; }
			set
			{
				if (m_isOpen == value)
				{
					return;
				}
				m_isOpen = value;
				if (value)
				{
					RaiseLoadedTree();
					RaiseRouted(Opened);
				}
				else
				{
					RaiseUnloadedTree();
					RaiseRouted(Closed);
				}
			}
		}

		private void RaiseRouted(RoutedEventHandler handler)
		{
			if (handler != null)
			{
				handler(this, new RoutedEventArgs() { OriginalSource = this });
			}
		}
	}

	/// <summary>
	/// A command of a ContextMenu; clicking it closes the menu.
	/// </summary>
	public class MenuItem : ButtonBase
	{
		public object Header { get; set; }

		protected override void OnClick()
		{
			base.OnClick();
			ContextMenu menu = VisualParent as ContextMenu;
			if (menu != null)
			{
				menu.IsOpen = false;
			}
		}
	}

	public static class ContextMenuService
	{
		public static readonly DependencyProperty ContextMenuProperty = DependencyProperty.RegisterAttached("ContextMenu", typeof(ContextMenu), typeof(ContextMenuService), new PropertyMetadata(null));

		public static ContextMenu GetContextMenu(DependencyObject element)
		{
			return (ContextMenu)element.GetValue(ContextMenuProperty);
		}

		public static void SetContextMenu(DependencyObject element, ContextMenu value)
		{
			element.SetValue(ContextMenuProperty, value);
			UIElement owner = element as UIElement;
			if (value != null)
			{
				value.Owner = element;
				if (owner != null)
				{
					value.SetLogicalParent(owner);
				}
			}
		}
	}
}
