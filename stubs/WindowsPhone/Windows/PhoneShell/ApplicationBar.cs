// A stand-in for the Windows Phone platform (Microsoft.Phone.Shell, the UI part): the application
// bar, its buttons and menu items, the system tray and its progress indicator.
// Host hooks: ApplicationBarIconButton.PerformClick(), ApplicationBarMenuItem.PerformClick(),
// SystemTray.GetProgressIndicator(page), SystemTray.GetIsVisible(page), SystemTray.Opacity.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;

namespace Microsoft.Phone.Shell
{
	public enum ApplicationBarMode
	{
		Default = 0,
		Minimized = 1
	}

	public class ApplicationBarStateChangedEventArgs : EventArgs
	{
		public ApplicationBarStateChangedEventArgs(bool isMenuVisible)
		{
			IsMenuVisible = isMenuVisible;
		}

		public bool IsMenuVisible { get; private set; }
	}

	public interface IApplicationBar
	{
		event EventHandler<ApplicationBarStateChangedEventArgs> StateChanged;

		bool IsVisible { get; set; }

		bool IsMenuEnabled { get; set; }

		double Opacity { get; set; }

		ApplicationBarMode Mode { get; set; }

		Color BackgroundColor { get; set; }

		Color ForegroundColor { get; set; }

		IList Buttons { get; }

		IList MenuItems { get; }
	}

	/// <summary>
	/// The bar at the bottom of a page: up to four icon buttons and a menu. XAML content goes to Buttons.
	/// </summary>
	[ContentProperty("Buttons")]
	public sealed class ApplicationBar : IApplicationBar
	{
		private readonly ArrayList m_buttons = new ArrayList();
		private readonly ArrayList m_menuItems = new ArrayList();

		public ApplicationBar()
		{
			IsVisible = true;
			IsMenuEnabled = true;
			Opacity = 1;
		}

		public event EventHandler<ApplicationBarStateChangedEventArgs> StateChanged;

		public bool IsVisible { get; set; }

		public bool IsMenuEnabled { get; set; }

		public double Opacity { get; set; }

		public ApplicationBarMode Mode { get; set; }

		public Color BackgroundColor { get; set; }

		public Color ForegroundColor { get; set; }

		public IList Buttons
		{
			get { return m_buttons; }
		}

		public IList MenuItems
		{
			get { return m_menuItems; }
		}

		/// <summary>
		/// Stand-in for the host: the menu was opened or closed.
		/// </summary>
		public void RaiseStateChanged(bool isMenuVisible)
		{
			EventHandler<ApplicationBarStateChangedEventArgs> handler = StateChanged;
			if (handler != null)
			{
				handler(this, new ApplicationBarStateChangedEventArgs(isMenuVisible));
			}
		}
	}

	public interface IApplicationBarMenuItem
	{
		event EventHandler Click;

		bool IsEnabled { get; set; }

		string Text { get; set; }
	}

	public interface IApplicationBarIconButton : IApplicationBarMenuItem
	{
		Uri IconUri { get; set; }
	}

	/// <summary>
	/// A menu entry of the application bar.
	/// </summary>
	public class ApplicationBarMenuItem : IApplicationBarMenuItem
	{
		public ApplicationBarMenuItem()
		{
			IsEnabled = true;
		}

		public ApplicationBarMenuItem(string text)
			: this()
		{
			Text = text;
		}

		public event EventHandler Click;

		public bool IsEnabled { get; set; }

		public string Text { get; set; }

		/// <summary>
		/// Stand-in for the host: the user picks the item (nothing happens when it is disabled).
		/// </summary>
		public void PerformClick()
		{
			EventHandler handler = Click;
			if (IsEnabled && handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}
	}

	/// <summary>
	/// An icon button of the application bar.
	/// </summary>
	public class ApplicationBarIconButton : IApplicationBarIconButton
	{
		public ApplicationBarIconButton()
		{
			IsEnabled = true;
		}

		public ApplicationBarIconButton(Uri iconUri)
			: this()
		{
			IconUri = iconUri;
		}

		public event EventHandler Click;

		public Uri IconUri { get; set; }

		public bool IsEnabled { get; set; }

		public string Text { get; set; }

		/// <summary>
		/// Stand-in for the host: the user taps the button (nothing happens when it is disabled).
		/// </summary>
		public void PerformClick()
		{
			EventHandler handler = Click;
			if (IsEnabled && handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}
	}

	/// <summary>
	/// The busy/progress line in the system tray of a page.
	/// </summary>
	public class ProgressIndicator : DependencyObject
	{
		public ProgressIndicator()
		{
			Text = string.Empty;
		}

		public bool IsIndeterminate { get; set; }

		public bool IsVisible { get; set; }

		public string Text { get; set; }

		public double Value { get; set; }
	}

	/// <summary>
	/// The status bar at the top of the screen; each page sets whether it shows and its progress indicator.
	/// </summary>
	public static class SystemTray
	{
		public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.RegisterAttached("IsVisible", typeof(bool), typeof(SystemTray), new PropertyMetadata(true));
		public static readonly DependencyProperty ProgressIndicatorProperty = DependencyProperty.RegisterAttached("ProgressIndicator", typeof(ProgressIndicator), typeof(SystemTray), new PropertyMetadata(null));
		public static readonly DependencyProperty OpacityProperty = DependencyProperty.RegisterAttached("Opacity", typeof(double), typeof(SystemTray), new PropertyMetadata(1.0));

		private static bool s_isVisible = true;
		private static double s_opacity = 1;

		/// <summary>
		/// The tray of the page shown now.
		/// </summary>
		public static bool IsVisible
		{
			get { return s_isVisible; }
			set { s_isVisible = value; }
		}

		public static double Opacity
		{
			get { return s_opacity; }
			set { s_opacity = value; }
		}

		public static bool GetIsVisible(DependencyObject element)
		{
			return (bool)element.GetValue(IsVisibleProperty);
		}

		public static void SetIsVisible(DependencyObject element, bool isVisible)
		{
			element.SetValue(IsVisibleProperty, isVisible);
		}

		public static ProgressIndicator GetProgressIndicator(DependencyObject element)
		{
			return (ProgressIndicator)element.GetValue(ProgressIndicatorProperty);
		}

		public static void SetProgressIndicator(DependencyObject element, ProgressIndicator progressIndicator)
		{
			element.SetValue(ProgressIndicatorProperty, progressIndicator);
		}

		public static double GetOpacity(DependencyObject element)
		{
			return (double)element.GetValue(OpacityProperty);
		}

		public static void SetOpacity(DependencyObject element, double opacity)
		{
			element.SetValue(OpacityProperty, opacity);
		}
	}
}
