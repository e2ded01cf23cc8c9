// A stand-in for the Windows Phone platform: the hooks a host (the console PhoneHost, tests) uses to
// play the phone's part. Everything here exists only in the stand-in.
//
//   PhoneScreen.MessageBoxHandler   answers MessageBox.Show (modal on the phone); unset: OK.
//   PhoneScreen.Dispatcher          the UI dispatcher: RunPending(), RunUntilIdle(timeout), RunFor(time).
//   PhoneScreen.Frame / Page        the app's root frame and the page it shows.
//   PhoneScreen.PressBackKey()      the hardware back key; PhoneScreen.HasExited once the app ended.
//   PhoneScreen.Descendants/NamedElements/FindElement/IsShown/Texts/Rows   reading the screen.
// Input is raised on the elements themselves: UIElement.PerformTap(), ButtonBase.PerformClick(),
// TextBox.Text, PasswordBox.Password, ToggleButton/ToggleSwitch.IsChecked, RangeBase.Value,
// Selector.SelectedIndex (ListBox, Pivot, ListPicker), DateTimePickerBase.Value,
// ApplicationBarIconButton/ApplicationBarMenuItem.PerformClick(), UIElement.RaiseKeyUp(Key);
// lifetime through PhoneApplicationService.Current.RaiseLaunching/Deactivated/Activated/Closing().

using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Phone.Controls;

namespace System.Windows.StandIn
{
	public static class PhoneScreen
	{
		/// <summary>
		/// Answers MessageBox.Show(text, caption, button) as the user would; null: every box answers OK.
		/// </summary>
		public static Func<string, string, MessageBoxButton, MessageBoxResult> MessageBoxHandler;

		/// <summary>
		/// The phone's UI dispatcher.
		/// </summary>
		public static Dispatcher Dispatcher
		{
			get { return Dispatcher.Current; }
		}

		/// <summary>
		/// The app's root frame (the PhoneApplicationFrame created last).
		/// </summary>
		public static PhoneApplicationFrame Frame
		{
			get { return PhoneApplicationFrame.Current; }
		}

		/// <summary>
		/// The page on the screen, or null.
		/// </summary>
		public static PhoneApplicationPage Page
		{
			get { return Frame == null ? null : Frame.Content as PhoneApplicationPage; }
		}

		/// <summary>
		/// True once the application has ended (back from its first page, or closed).
		/// </summary>
		public static bool HasExited
		{
			get { return Frame != null && Frame.HasExited; }
		}

		/// <summary>
		/// Presses the back key (see PhoneApplicationFrame.PressBackKey); run the dispatcher afterwards.
		/// </summary>
		public static bool PressBackKey()
		{
			return Frame != null && Frame.PressBackKey();
		}

		/// <summary>
		/// Every element under root, depth first in child order (panels' children, content, item
		/// containers and their built templates ...), root excluded.
		/// </summary>
		public static IEnumerable<DependencyObject> Descendants(DependencyObject root)
		{
			UIElement element = root as UIElement;
			if (element == null)
			{
				yield break;
			}
			foreach (UIElement child in new List<UIElement>(element.GetVisualChildren()))
			{
				yield return child;
				foreach (DependencyObject below in Descendants(child))
				{
					yield return below;
				}
			}
		}

		/// <summary>
		/// The elements under root that have a name (x:Name), in tree order.
		/// </summary>
		public static IEnumerable<FrameworkElement> NamedElements(DependencyObject root)
		{
			foreach (DependencyObject item in Descendants(root))
			{
				FrameworkElement element = item as FrameworkElement;
				if (element != null && !string.IsNullOrEmpty(element.Name))
				{
					yield return element;
				}
			}
		}

		/// <summary>
		/// The element of the page named so: its XAML name scope first, then any named element below it
		/// (inside its user controls); null when there is none.
		/// </summary>
		public static FrameworkElement FindElement(FrameworkElement root, string name)
		{
			if (root == null)
			{
				return null;
			}
			FrameworkElement found = root.FindName(name) as FrameworkElement;
			if (found != null)
			{
				return found;
			}
			foreach (FrameworkElement element in NamedElements(root))
			{
				if (element.Name == name)
				{
					return element;
				}
			}
			return null;
		}

		/// <summary>
		/// Whether the user can see the element: it and its parents are Visible, none has Opacity 0,
		/// and it is not on a pivot item other than the selected one.
		/// </summary>
		public static bool IsShown(UIElement element)
		{
			for (UIElement current = element; current != null; current = current.VisualParent)
			{
				if (current.Visibility != Visibility.Visible || current.Opacity <= 0)
				{
					return false;
				}
				Pivot pivot = current.VisualParent as Pivot;
				if (pivot != null && pivot.ItemContainerGenerator.ContainerFromIndex(pivot.SelectedIndex) != current)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// The texts of the shown TextBlocks under root (root included), in tree order — what a list row shows.
		/// </summary>
		public static IList<string> Texts(DependencyObject root)
		{
			List<string> texts = new List<string>();
			List<DependencyObject> all = new List<DependencyObject>();
			all.Add(root);
			all.AddRange(Descendants(root));
			foreach (DependencyObject item in all)
			{
				TextBlock block = item as TextBlock;
				if (block != null && !string.IsNullOrEmpty(block.Text) && IsShown(block))
				{
					texts.Add(block.Text);
				}
			}
			return texts;
		}

		/// <summary>
		/// The item containers (rows) of a list, picker or pivot, in item order.
		/// </summary>
		public static IList<DependencyObject> Rows(ItemsControl list)
		{
			return new List<DependencyObject>(list.Containers);
		}
	}
}
