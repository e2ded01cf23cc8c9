// A stand-in for the Windows Phone platform (Silverlight's System.Windows.Application and Deployment).
// Application.Current is the app object (a plain one in a process that made none, as the agent's);
// its Resources start with the phone theme resources the app reads (dark theme, accent brush ...);
// LoadComponent builds a component's element tree from the XAML embedded in its assembly (see
// Markup/XamlLoader.cs).

using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;

namespace System.Windows
{
	public class Application
	{
		private static Application s_current;

		private ResourceDictionary m_resources;
		private UIElement m_rootVisual;
		private readonly List<object> m_lifetimeObjects = new List<object>();

		public Application()
		{
			s_current = this;
			m_resources = CreateThemeResources();
		}

		/// <summary>
		/// The application object of this process; a process that made none (the background agent's)
		/// gets a plain one, as the phone gives its agents.
		/// </summary>
		public static Application Current
		{
			get
			{
				if (s_current == null)
				{
					new Application();
				}
				return s_current;
			}
		}

		public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

		public event EventHandler Startup;

		public event EventHandler Exit;

		public ResourceDictionary Resources
		{
			get { return m_resources; }
			set { m_resources = value; }
		}

		public UIElement RootVisual
		{
			get { return m_rootVisual; }
			set
			{
				m_rootVisual = value;
				if (m_rootVisual != null && !m_rootVisual.IsLoadedInternal)
				{
					m_rootVisual.QueueLoaded();
				}
			}
		}

		/// <summary>
		/// Services App.xaml declares (the PhoneApplicationService).
		/// </summary>
		public IList ApplicationLifetimeObjects
		{
			get { return m_lifetimeObjects; }
		}

		/// <summary>
		/// Builds component's elements from the XAML embedded at resourceLocator ("/Assembly;component/X.xaml").
		/// </summary>
		public static void LoadComponent(object component, Uri resourceLocator)
		{
			XamlLoader.LoadComponent(component, resourceLocator);
		}

		/// <summary>
		/// Stand-in: offers an exception to UnhandledException; true when a handler marked it handled.
		/// </summary>
		internal static bool RaiseUnhandledException(Exception ex)
		{
			Application app = s_current;
			if (app == null || app.UnhandledException == null)
			{
				return false;
			}
			ApplicationUnhandledExceptionEventArgs e = new ApplicationUnhandledExceptionEventArgs(ex, false);
			app.UnhandledException(app, e);
			return e.Handled;
		}

		/// <summary>
		/// Stand-in for the host: raises Startup (the phone raises it before PhoneApplicationService.Launching).
		/// </summary>
		public void RaiseStartup()
		{
			EventHandler handler = Startup;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Stand-in for the host: raises Exit.
		/// </summary>
		public void RaiseExit()
		{
			EventHandler handler = Exit;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// The phone's theme resources (dark theme, blue accent) that the app's code and XAML read.
		/// </summary>
		private static ResourceDictionary CreateThemeResources()
		{
			ResourceDictionary resources = new ResourceDictionary();
			Color accent = Color.FromArgb(0xFF, 0x1B, 0xA1, 0xE2);
			resources["PhoneAccentColor"] = accent;
			resources["PhoneAccentBrush"] = new SolidColorBrush(accent);
			resources["PhoneForegroundColor"] = Colors.White;
			resources["PhoneForegroundBrush"] = new SolidColorBrush(Colors.White);
			resources["PhoneBackgroundColor"] = Colors.Black;
			resources["PhoneBackgroundBrush"] = new SolidColorBrush(Colors.Black);
			resources["PhoneSubtleColor"] = Color.FromArgb(0x99, 0xFF, 0xFF, 0xFF);
			resources["PhoneSubtleBrush"] = new SolidColorBrush(Color.FromArgb(0x99, 0xFF, 0xFF, 0xFF));
			resources["PhoneDisabledBrush"] = new SolidColorBrush(Color.FromArgb(0x66, 0xFF, 0xFF, 0xFF));
			resources["PhoneChromeBrush"] = new SolidColorBrush(Color.FromArgb(0xFF, 0x1F, 0x1F, 0x1F));
			resources["PhoneContrastBackgroundBrush"] = new SolidColorBrush(Colors.White);
			resources["PhoneContrastForegroundBrush"] = new SolidColorBrush(Colors.Black);
			resources["TransparentBrush"] = new SolidColorBrush(Colors.Transparent);
			resources["PhoneDarkThemeVisibility"] = Visibility.Visible;
			resources["PhoneLightThemeVisibility"] = Visibility.Collapsed;
			resources["PhoneFontFamilyNormal"] = new FontFamily("Segoe WP");
			resources["PhoneFontFamilyLight"] = new FontFamily("Segoe WP Light");
			resources["PhoneFontFamilySemiLight"] = new FontFamily("Segoe WP SemiLight");
			resources["PhoneFontFamilySemiBold"] = new FontFamily("Segoe WP Semibold");
			resources["PhoneFontSizeSmall"] = 18.667;
			resources["PhoneFontSizeNormal"] = 20.0;
			resources["PhoneFontSizeMedium"] = 22.667;
			resources["PhoneFontSizeMediumLarge"] = 25.333;
			resources["PhoneFontSizeLarge"] = 32.0;
			resources["PhoneFontSizeExtraLarge"] = 42.667;
			resources["PhoneFontSizeExtraExtraLarge"] = 72.0;
			resources["PhoneFontSizeHuge"] = 186.667;
			foreach (string style in new string[] { "PhoneTextNormalStyle", "PhoneTextSubtleStyle", "PhoneTextTitle1Style", "PhoneTextTitle2Style", "PhoneTextTitle3Style", "PhoneTextLargeStyle", "PhoneTextExtraLargeStyle", "PhoneTextGroupHeaderStyle", "PhoneTextSmallStyle", "PhoneTextContrastStyle", "PhoneTextAccentStyle" })
			{
				resources[style] = new Style();
			}
			return resources;
		}
	}

	/// <summary>
	/// The running application package; only its Dispatcher is used (by the background agent).
	/// </summary>
	public class Deployment : DependencyObject
	{
		private static readonly Deployment s_current = new Deployment();

		private Deployment()
		{
		}

		public static Deployment Current
		{
			get { return s_current; }
		}
	}
}
